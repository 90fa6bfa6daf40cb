/*
 * Knocks a barrel over once when hit. It plays a sped-up fall animation, turns the barrel away
 * from the player, plays sounds and removes the collider, so later hits do nothing.
 */
using UnityEngine;
using DALTETEC.Math;

public class Barrel : MonoBehaviour {
	private bool hit;
	
	void Awake() {
		hit = false;
		animation["fall"].speed = 1.65f;
	}
	
	void Update () {
		
	}
	
	public void OnHit(DALTETECVector3 playerPos) {
		if (hit) {
			return;
		}
		
		hit = true;
		animation.enabled = true;
		animation.Play("fall");
		
		// Zeroing y keeps the turn horizontal.
		DALTETECVector3 awayFromPlayer = transform.parent.position - playerPos;
		awayFromPlayer.y = 0;
		awayFromPlayer.Normalize();
		transform.parent.transform.LookAt(transform.parent.position+awayFromPlayer*10);
		HorseEventingSounds.Instance.PlayBarrelSound();
		HorseEventingSounds.Instance.PlayBadApplauseSound();
		
		Destroy(collider);
	}
	
	void OnTriggerEnter(Collider other) {
	}
}
