/*
 * Picks the calf's locomotion clip each frame from CalfController's current and target speed, and
 * layers occasional tail and head movements on top. The idle, walk and trot clips share layer -1
 * and are cross-faded. The random clips play on higher layers limited to the tail or head bones,
 * driven by timers that are cancelled while the calf runs fast or turns.
 */
using UnityEngine;

public class CalfAnimationController : MonoBehaviour 
{
	private CalfController calfController;
	
	private Transform Calf;
	
	private float nextRandomTailTime = -1;
	private float nextRandomHeadTime = -1;
	
	private float trotSpeed = 1.6f;
	private float walkSpeed;
	
	public bool isInStable;
	
	void Awake () {
		calfController = transform.GetComponent<CalfController>();
		Calf = transform.Find("calf");
	}
	
	void Start () {
		
		Calf.animation["idle"].layer = -1;
		Calf.animation["walk"].layer = -1;
		Calf.animation["trot"].layer = -1;
		
		Calf.animation["idle"].speed = 0.3f;
		Calf.animation["walk"].speed = 0.5f;
		Calf.animation["trot"].speed = 0.5f;
		
		Calf.animation.SyncLayer(-1);
		Calf.animation.Stop();
		Calf.animation.Play("idle");
		
		// Mixing transforms limit each random clip to its own bones, so it blends over the
		// locomotion clip without replacing it.
		Calf.animation["randomTail"].layer = 10;
		Transform curTransform = transform.Find("calf/calf_:ROOT/calf_:tail_j_1");
		Calf.animation["randomTail"].AddMixingTransform(curTransform);
		
		Calf.animation["randomHead"].layer = 11;
		curTransform = transform.Find("calf/calf_:ROOT/calf_:spine_j_2/calf_:spine_j_3/calf_:spine_j_4/calf_:head_j_1");
		Calf.animation["randomHead"].AddMixingTransform(curTransform);
		
	}
	
	
	void Update () 
	{
		float speed = calfController.GetSpeed();
		float targetSpeed = calfController.GetTargetSpeed();
		
		// walkSpeed is never assigned, so it is 0 and any positive speed up to trotSpeed walks.
		if (targetSpeed > 0) {
			if (speed > trotSpeed) {
				Calf.animation.CrossFade("trot",1);
			}
			else if (speed > walkSpeed) {
				Calf.animation.CrossFade("walk");	
			}
			else {
				Calf.animation.CrossFade("idle");		
			}
		}
		else {
			// When the target speed is 0, the thresholds are lower: idle below 0.3, walk below
			// trotSpeed - 0.1, otherwise trot.
			if (speed < 0.3f) {
				Calf.animation.CrossFade("idle");		
			}
			else if (speed < trotSpeed - 0.1f){
				Calf.animation.CrossFade("walk", 0.3f);	
			}
			else {
				Calf.animation.CrossFade("trot", 0.3f);	
			}
		}
		HandleRandomAnimations();
	}
	
	void LateUpdate() {
	}
	
	/// <summary>
	/// Above trot speed both timers are cancelled. Above 0.2 only the tail is scheduled. Slower
	/// speeds schedule both. The tail plays 4–7 s ahead and the head 5–8.5 s ahead.
	/// </summary>
	private void HandleRandomAnimations() {
	
		float speed = calfController.GetSpeed();
		if (speed > trotSpeed) {
			nextRandomTailTime = -1;
			nextRandomHeadTime = -1;
			return;
		}
		
		else if (speed > 0.2) {
			nextRandomHeadTime = -1;
			if (nextRandomTailTime < 0) {
				nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2 + Random.Range(2f,5f);
			}
		}	
		
		else {
			if (nextRandomTailTime < 0) {
				nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2 + Random.Range(2f,5f);
			}
	
			if (nextRandomHeadTime < 0) {
				nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 3 + Random.Range(2f,5.5f);
			}
		}
		if (!isInStable) {
			if (calfController.IsTurningLeft() || calfController.IsTurningRight()) {
				nextRandomHeadTime = -1;
			}
		}
		
		// A timer of -1 means cancelled, so the check for a value above 0 keeps a cancelled clip
		// from playing.
		if (TimeManager.Instance.MasterSource.TotalTime > nextRandomTailTime && nextRandomTailTime > 0) {
			Calf.animation.CrossFade("randomTail");
			nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2 + Random.Range(2f,5f);
		}

		if (TimeManager.Instance.MasterSource.TotalTime > nextRandomHeadTime && nextRandomHeadTime > 0) {
			Calf.animation.CrossFade("randomHead");
			nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 3 + Random.Range(2f,5.5f);
		}
	}
}
