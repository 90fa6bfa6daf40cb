/*
 * Drives the rider and horse Animation components together in the stable. Start puts the gait
 * clips on one synced layer and adds tail and head clips on higher layers limited to their bones.
 * It also sets clip speeds and starts idle. Update chooses a gait from speed thresholds and
 * crossfades both models to it, then HandleRandomAnimations fires the tail and head clips on
 * five-second timers. JumpRequest and isJumping let other code start and test the jump clip.
 */
using UnityEngine;

public class StableAnimationController : MonoBehaviour {

	/// <summary>
	/// Found in Awake so that Start can use them; the children "girl" and "horse" must exist.
	/// </summary>
	private Transform Girl;
	private Transform Horse;
	
	/// <summary>
	/// Keeps its default of 0 and serves as the lowest forward threshold, for walking.
	/// </summary>
	private float walkSpeed;
	private float trotSpeed = 2.0f;
	private float gallopSpeed = 6.0f;
		
	/// <summary>
	/// A negative time means the timer is off; HandleRandomAnimations arms a timer at now plus 5
	/// and fires it only while it is positive.
	/// </summary>
	private float nextRandomTailTime = -1.0f;
	private float nextRandomHeadTime = -1.0f;

	void Awake () {

		Girl = transform.Find ("girl");
	    Horse = transform.Find ("horse");
	
	}
	
	void Start () {
	
		// All five gait clips share layer -1, and SyncLayer keeps their cycles in step, so
		// crossfades between gaits keep the legs in phase.
		Girl.animation["idle"].layer = -1;
		Horse.animation["idle"].layer = -1;
		Girl.animation["walk"].layer = -1;
		Horse.animation["walk"].layer = -1;
		Girl.animation["trot"].layer = -1;
		Horse.animation["trot"].layer = -1;
		Girl.animation["gallop"].layer = -1;
		Horse.animation["gallop"].layer = -1;
		Girl.animation["backwalk"].layer = -1;
		Horse.animation["backwalk"].layer = -1;
		
		Girl.animation.SyncLayer(-1);
		Horse.animation.SyncLayer(-1);
		
		// On layer 10 and, through AddMixingTransform, limited to the tail bone and its children,
		// so the tail motion plays over any gait.
		Horse.animation["randomTail"].layer = 10;
	    Transform bone = transform.Find("horse/horse_:ROOT/horse_:tail_j_1");
	    Horse.animation["randomTail"].AddMixingTransform(bone);
		
		// Additive on layer 11 and limited to the head bone, so it adds to the gait pose instead
		// of replacing it.
		Horse.animation["randomHead"].layer = 11;
	    Horse.animation["randomHead"].blendMode = AnimationBlendMode.Additive;
	    bone = transform.Find("horse/horse_:ROOT/horse_:spine_j_2/horse_:spine_j_3/horse_:spine_j_4/horse_:head_j_1");
	    Horse.animation["randomHead"].AddMixingTransform(bone);
		
	    // The two head-turn clips share additive layer 12 with weight 0 and play once, so they add
	    // nothing while their weight stays 0.
	    Horse.animation["headToLeft"].layer = 12;
	    Horse.animation["headToLeft"].blendMode = AnimationBlendMode.Additive;
		Horse.animation["headToLeft"].weight = 0.0f;
		Horse.animation["headToLeft"].wrapMode = WrapMode.Once;
		
	    Horse.animation["headToRight"].layer = 12;
	    Horse.animation["headToRight"].blendMode = AnimationBlendMode.Additive;
		Horse.animation["headToRight"].weight = 0.0f;
		Horse.animation["headToRight"].wrapMode = WrapMode.Once;
		
		Girl.animation["idle"].speed = 0.3f;
		Horse.animation["idle"].speed = 0.3f;
		Girl.animation["walk"].speed = 0.5f;
		Horse.animation["walk"].speed = 0.5f;
		Girl.animation["trot"].speed = 0.5f;
		Horse.animation["trot"].speed = 0.5f;
		Girl.animation["jump"].speed = 1.15f;
		Horse.animation["jump"].speed = 1.15f;
		Girl.animation["gallop"].speed = 1.0f;
		Horse.animation["gallop"].speed = 1.0f;
		Girl.animation["backwalk"].speed = 1.1f;
		Horse.animation["backwalk"].speed = 1.1f;
		
		// Stopping every clip first means only the clips played below are running when play
		// begins.
		Girl.animation.Stop();
		Horse.animation.Stop();
		
		Horse.animation.Play("headToLeft");
		Horse.animation.Play("headToRight");
		
		Girl.animation.Play("idle");
		Horse.animation.Play("idle");
		
		// The tail first fires five seconds after start; the head timer is armed on the first
		// Update.
		nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 5;
	
	}
	
	void Update () {
	
	
		// Both locals start at 0 and are not changed here, so each frame takes the idle branch;
		// the branches below map speed and direction to a gait.
		float movementSpeed = 0.0f;
		float movementDir = 0.0f;
		float animSpeed;
		
		if(movementDir > 0)
		{
			if(movementSpeed > gallopSpeed)
			{
				// Above gallopSpeed the gallop plays 0.04 faster per unit of speed: at speed 8
				// that is 1 + 2 × 0.04 = 1.08.
				animSpeed = 1 + (movementSpeed - gallopSpeed) * 0.04f;
				Girl.animation["gallop"].speed = animSpeed;
				Horse.animation["gallop"].speed = animSpeed;
			}
			// Moving forward, the gallop starts one unit below gallopSpeed, above 5, with a 1 s
			// crossfade; above 2 the horse trots and above walkSpeed it walks.
			if(movementSpeed > gallopSpeed - 1)
			{
				Girl.animation.CrossFade("gallop",1.0f);
				Horse.animation.CrossFade("gallop",1.0f);
			}
			else if(movementSpeed > trotSpeed)
			{
				Girl.animation.CrossFade("trot",1.0f);
				Horse.animation.CrossFade("trot",1.0f);
		        Horse.animation.Blend("randomHead", 0.0f, 0.5f);
			}
			else if(movementSpeed > walkSpeed)
			{
				Girl.animation.CrossFade("walk");
				Horse.animation.CrossFade("walk");
		        Horse.animation.Blend("randomHead", 0.0f, 0.5f);
			}
		}
		else if(movementSpeed < 0)
		{
			Girl.animation.CrossFade("backwalk");
			Horse.animation.CrossFade("backwalk");
		}
		else if(movementSpeed < 0.25f)
		{
			Girl.animation.CrossFade("idle");
			Horse.animation.CrossFade("idle");
		}
		else if(movementSpeed < 3)
		{
			Girl.animation.CrossFade("walk", 0.5f);
			Horse.animation.CrossFade("walk", 0.5f);
		}
		else if(movementSpeed < gallopSpeed)
		{
			Girl.animation.CrossFade("trot", 0.5f);
			Horse.animation.CrossFade("trot", 0.5f);
		}
		else
		{
			animSpeed = 1 + (movementSpeed - gallopSpeed) * 0.04f;
			Girl.animation["gallop"].speed = animSpeed;
			Horse.animation["gallop"].speed = animSpeed;
			Girl.animation.CrossFade("gallop", 0.5f);
			Horse.animation.CrossFade("gallop", 0.5f);
		}
		
		HandleRandomAnimations();
	}

	void LateUpdate()
	{
	}
	
	/// <summary>
	/// Above trotSpeed both timers are switched off. At a walk only the tail timer runs, and near
	/// standstill both run. A timer that was off is armed at now plus 5 rather than fired at once.
	/// </summary>
	void HandleRandomAnimations()
	{
		// Fixed at 0, so only the standstill branch runs and both timers stay armed.
		float movementSpeed = 0;
		if(movementSpeed > trotSpeed)
		{
			nextRandomTailTime = -1.0f;
			nextRandomHeadTime = -1.0f;
		}
		else if( movementSpeed > 0.2f)
		{
			nextRandomHeadTime = -1.0f;
			if(nextRandomTailTime < 0)
			{
				nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 5;
			}
		}
		else
		{
			if(nextRandomTailTime < 0)
			{
				nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 5;
			}
			if(nextRandomHeadTime < 0)
			{
				nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 5;
			}
		}
		// The positive check keeps a switched-off timer of -1 from firing; after each firing the
		// next one is set five seconds later.
		if(TimeManager.Instance.MasterSource.TotalTime > nextRandomTailTime && nextRandomTailTime > 0)
		{
			Horse.animation.CrossFade("randomTail");
			nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 5;
		}
		if(TimeManager.Instance.MasterSource.TotalTime > nextRandomHeadTime && nextRandomHeadTime > 0)
		{
			Horse.animation.CrossFade("randomHead");
			nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 5;
		}
	}
	
	/// <summary>
	/// Checks only the horse, since JumpRequest starts the jump on both models together.
	/// </summary>
	public bool isJumping()
	{
		return Horse.animation.IsPlaying("jump");
	}
	public void JumpRequest()
	{
		// Crossfades both models into the jump over 0.1 s, at the 1.15 speed set in Start.
		Girl.animation.CrossFade("jump", 0.1f);
		Horse.animation.CrossFade("jump", 0.1f);
	}
}
