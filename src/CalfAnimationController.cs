using UnityEngine;

public class CalfAnimationController : MonoBehaviour 
{
	private CalfController thirdPersonController;
	
	private Transform Horse;
	
	private float nextRandomTailTime = -1;
	private float nextRandomHeadTime = -1;
	
	private float trotSpeed = 1.6f;
	private float walkSpeed;
	
	public bool isInStable;
	
	void Awake () {
		thirdPersonController = transform.GetComponent<CalfController>();
		Horse = transform.Find("calf");
	}
	
	void Start () {
		
		// Locomotion clips share layer -1, below the random tail (10) and head (11) clips. The
		// mixing transforms limit those clips to the tail and head bones, so they play over
		// walking.
		Horse.animation["idle"].layer = -1;
		Horse.animation["walk"].layer = -1;
		Horse.animation["trot"].layer = -1;
		
		Horse.animation["idle"].speed = 0.3f;
		Horse.animation["walk"].speed = 0.5f;
		Horse.animation["trot"].speed = 0.5f;
		
		// Keeps idle, walk and trot cycles in step while cross-fading.
		Horse.animation.SyncLayer(-1);
		Horse.animation.Stop();
		Horse.animation.Play("idle");
		
		Horse.animation["randomTail"].layer = 10;
		Transform curTransform = transform.Find("calf/calf_:ROOT/calf_:tail_j_1");
		Horse.animation["randomTail"].AddMixingTransform(curTransform);
		
		Horse.animation["randomHead"].layer = 11;
		curTransform = transform.Find("calf/calf_:ROOT/calf_:spine_j_2/calf_:spine_j_3/calf_:spine_j_4/calf_:head_j_1");
		Horse.animation["randomHead"].AddMixingTransform(curTransform);
		
	}
	
	
	void Update () 
	{
		float speed = thirdPersonController.GetSpeed();
		float targetSpeed = thirdPersonController.GetTargetSpeed();
		
		if (targetSpeed > 0) {
			if (speed > trotSpeed) {
				Horse.animation.CrossFade("trot",1);
			}
			else if (speed > walkSpeed) {
				Horse.animation.CrossFade("walk");	
			}
			else {
				Horse.animation.CrossFade("idle");		
			}
		}
		else {
			if (speed < 0.3f) {
				Horse.animation.CrossFade("idle");		
			}
			else if (speed < trotSpeed - 0.1f){
				Horse.animation.CrossFade("walk", 0.3f);	
			}
			else {
				Horse.animation.CrossFade("trot", 0.3f);	
			}
		}
		HandleRandomAnimations();
	}
	
	void LateUpdate() {
	}
	
	/// <summary>
	/// Above trot speed there are no random clips. While walking only the tail plays. When nearly
	/// still, the tail plays every 4–7 s and the head every 5–8.5 s. Turning outside the stable
	/// cancels the head clip.
	/// </summary>
	private void HandleRandomAnimations() {
	
		float speed = thirdPersonController.GetSpeed();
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
			if (thirdPersonController.IsTurningLeft() || thirdPersonController.IsTurningRight()) {
				nextRandomHeadTime = -1;
			}
		}
		
		if (TimeManager.Instance.MasterSource.TotalTime > nextRandomTailTime && nextRandomTailTime > 0) {
			Horse.animation.CrossFade("randomTail");
			nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2 + Random.Range(2f,5f);
		}

		if (TimeManager.Instance.MasterSource.TotalTime > nextRandomHeadTime && nextRandomHeadTime > 0) {
			Horse.animation.CrossFade("randomHead");
			nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 3 + Random.Range(2f,5.5f);
		}
	}
}
