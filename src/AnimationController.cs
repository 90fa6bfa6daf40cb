/*
 * Drives the paired "girl" and "horse" child animations of a rider and picks one of three modes in
 * each Update: stable when isInStable is set, show when the Game reports the show gameplay type,
 * otherwise the riding mode in UpdateBarrelCalf. Awake sets layers, speeds and mixing transforms
 * on both Animation components and starts the first clips for the chosen mode. Times on
 * TimeManager's master clock, with -1 meaning unset, schedule random tail and head idles, trick
 * phases, and the eat and care sequences. Public methods such as PlayTrick, PlayEatAnimation and
 * PlayCareAnimation set these times, and the per-frame methods act on them and reset them.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour {

	private ThirdPersonController thirdPersonController;
	
	/// <summary>
	/// Master-clock times at which the next random tail or head clip fires. A value of -1 means
	/// nothing is scheduled; HandleRandomAnimations both sets and cancels them.
	/// </summary>
	private float nextRandomTailTime = -1.0f;
	private float nextRandomHeadTime = -1.0f;

	private Transform Girl;
	private Transform Horse;
	
	/// <summary>
	/// Speed thresholds compared with ThirdPersonController.GetSpeed. gallopSpeed also sets the
	/// base of the gallop playback-rate formula and the dust threshold in HandleParticles.
	/// </summary>
	private float gallopSpeed = 6.0f;
	private float trotSpeed = 2.0f;
	
	//Particles
	private ParticleSystem _particleSystem = null;
	/// <summary>
	/// Records whether _particleSystem was last started, so Play and Stop are called only when the
	/// wanted state changes.
	/// </summary>
	private bool particlesActive = false;
	
	/// <summary>
	/// Values of this enum are sent with OnWalkStateChanged whenever UpdateBarrelCalf changes
	/// walkState.
	/// </summary>
	public enum WalkState {backWalk, idle, walk, trot, gallop, fastGallop};
	
	/// <summary>
	/// movements holds one of three fixed trick orders chosen in Awake, and PlayTrick walks through
	/// it in a cycle. movementIdx starts at -1, so the first PlayTrick reads index 0.
	/// </summary>
	private int[] movements;
	private int movementIdx;
	
	public bool isInStable = false;
	/// <summary>
	/// Master-clock deadlines for the phases of the current trick. UpdateShow fires each one once
	/// and then resets it to -1; IsInTrick tests endTrickTime.
	/// </summary>
	private float endTrickTime = -1.0f;
	private float firstActionTime = -1.0f;
	private float secondActionTime = -1.0f;
	
	/// <summary>
	/// Read only as the lower bound of the walk branch in UpdateBarrelCalf. Nothing in this class
	/// assigns it, so it holds the default 0.
	/// </summary>
	private float walkSpeed;
	
	private Game gGame;
	
	private int currentTrick;
	
	private WalkState walkState;
	
	private enum MoodState{happy, sad, normal, none};
	
	/// <summary>
	/// Tracks which stable idle was last chosen. It starts as none, so the first PlayIdleAnimation
	/// or PlaySadAnimation call always plays its clip.
	/// </summary>
	private MoodState mood = MoodState.none;
	
	/// <summary>
	/// lastEatTime is the time the bucket sequence started or was extended, and -1 when no eating
	/// is under way. lastCareTime is set by the care and mane clips, and UpdateStableAnim clears it
	/// 2 s later.
	/// </summary>
	private float lastEatTime = -1.0f;
	private float lastCareTime = -1.0f;
	
	/// <summary>
	/// Eat sequence phase: 0 while stableBucketStart plays, 1 during stableBucketLoop, 2 once
	/// stableBucketEnd has been started.
	/// </summary>
	private int eatStep = 0;
	
	void Awake ()
	{
		print("AWAKE" + transform);
		// isInStable is read here, so it must be set before Awake runs. Code paths used in the
		// stable test isInStable before they touch thirdPersonController.
		if(!isInStable)
		{
			thirdPersonController = transform.GetComponent<ThirdPersonController>();
		}
		
		_particleSystem = transform.GetComponentInChildren<ParticleSystem>();
		Girl = transform.Find("girl");
		Horse = transform.Find("horse");
		print("HORSE: " + Horse);
		walkState = WalkState.idle;
		
		print("AWAKE");
		
		// If no "Game" object exists, gGame stays null and showType stays false below. Update
		// still dereferences gGame outside the stable.
		GameObject gameObj = GameObject.Find("Game");
		
		if(gameObj != null)
		{
			gGame = gameObj.GetComponent<Game>();
		}
	
		// The locomotion clips go on layer -1, below every overlay layer set later, so
		// SyncLayer(-1) can keep their normalized times aligned as they cross-fade.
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
		
		// The integer Random.Range excludes its upper bound, so exactly one of the three cases
		// runs and movements is never null.
		switch (Random.Range(0, 3))
		{
		case 0:
			movements = new int[] {2, 1, 5, 4, 6, 3};
			break;
		case 1:
			movements = new int[] {3, 2, 4, 1, 5, 6};
			break;
		case 2:
			movements = new int[] {6, 4, 2, 5, 3, 1};
			break;
		}
		movementIdx = -1;
				
		Girl.animation.SyncLayer(-1);
		Horse.animation.SyncLayer(-1);
		
		// The mixing transform limits randomTail to the tail joint hierarchy, so on layer 10 it
		// overlays only the tail while locomotion keeps running.
		Horse.animation["randomTail"].layer = 10;
		Transform tail = transform.Find("horse/horse_:ROOT/horse_:tail_j_1");
		Horse.animation["randomTail"].AddMixingTransform(tail);
		
		// randomHead and pushCalf share layer 11 and the same head joint, so either one overrides
		// the head pose.
		Horse.animation["randomHead"].layer = 11;
		Transform head = transform.Find("horse/horse_:ROOT/horse_:spine_j_2/horse_:spine_j_3/horse_:spine_j_4/horse_:head_j_1");
		Horse.animation["randomHead"].AddMixingTransform(head);
		
		Horse.animation["pushCalf"].layer = 11;
		Horse.animation["pushCalf"].speed = 2.7f;
		Horse.animation["pushCalf"].AddMixingTransform(head);
		
		// These additive clips have speed 0 and ClampForever, so they never advance on their own.
		// UpdateBarrelCalf enables one of them and sets normalizedTime directly to bend the head
		// with steering.
		Horse.animation["headToLeft"].layer = 12;
		Horse.animation["headToLeft"].blendMode = AnimationBlendMode.Additive;
		Horse.animation["headToLeft"].weight = 1.0f;
		Horse.animation["headToLeft"].wrapMode = WrapMode.ClampForever;
		Horse.animation["headToLeft"].speed = 0;
		
		Horse.animation["headToRight"].layer = 13;
		Horse.animation["headToRight"].blendMode = AnimationBlendMode.Additive;
		Horse.animation["headToRight"].weight = 1.0f;
		Horse.animation["headToRight"].wrapMode = WrapMode.ClampForever;
		Horse.animation["headToRight"].speed = 0;
		
		Girl.animation["headToLeft"].layer = 12;
		Girl.animation["headToLeft"].blendMode = AnimationBlendMode.Additive;
		Girl.animation["headToLeft"].weight = 1.0f;
		Girl.animation["headToLeft"].wrapMode = WrapMode.ClampForever;
		Girl.animation["headToLeft"].speed = 0;
		
		Girl.animation["headToRight"].layer = 13;
		Girl.animation["headToRight"].blendMode = AnimationBlendMode.Additive;
		Girl.animation["headToRight"].weight = 1.0f;
		Girl.animation["headToRight"].wrapMode = WrapMode.ClampForever;
		Girl.animation["headToRight"].speed = 0;
		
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
		Girl.animation["pushCalfLeft"].speed = 3.3f;
		Girl.animation["pushCalfRight"].speed = 3.2f;
		
		// Clips used only in the stable. The bucket clips sit on layer 1, above the layer -1 idles
		// they overlay.
		if(isInStable)
		{
			Horse.animation["idleSad"].layer = -1;
			Horse.animation["idleSad"].speed = 0.8f;
			Girl.animation["idleSad"].layer = -1;
			Girl.animation["idleSad"].speed = 0.8f;
			
			Horse.animation["stableIdle"].layer = -1;
			Horse.animation["stableIdle"].speed = 0.3f;
			Girl.animation["stableIdle"].layer = -1;
			Girl.animation["stableIdle"].speed = 0.3f;
			
			Horse.animation["stableEat"].layer = -1;
			Horse.animation["stableEat"].speed = 1f;
			
			Horse.animation["stableCare"].layer = -1;
			Horse.animation["stableCare"].speed = 1f;
			
			Horse.animation["stableClean"].layer = -1;
			Horse.animation["stableClean"].speed = 1f;
			
			Horse.animation["stableMane"].layer = -1;
			Horse.animation["stableMane"].speed = 1f;
			
			Horse.animation["idleHappy"].layer = -1;			
			
			Horse.animation["stableBucketStart"].layer = 1;
			Horse.animation["stableBucketLoop"].layer = 1;
			Horse.animation["stableBucketEnd"].layer = 1;
			
			Horse.animation["rewardHappyLoop"].layer = -1;
			Horse.animation["rewardHappyLoop"].speed = 0.8f;
			Girl.animation["rewardHappyLoop"].layer = -1;
			Girl.animation["rewardHappyLoop"].speed = 0.8f;
			Horse.animation["rewardSadLoop"].layer = -1;
			Girl.animation["rewardSadLoop"].layer = -1;
		}
		
		// Stops every clip before the mode's first clips start, so only the clips started below
		// play.
		Girl.animation.Stop();
		Horse.animation.Stop();
		
		bool showType = false;
		
		if(gameObj != null)
		{
			showType = gGame.GetGameplayType() == Game.GameplayTypes.show;
		}
		
		if(!showType)
		{
			if(!isInStable)
			{
				// The head clips run at the same time as idle because they sit on their own
				// layers. Later code only toggles their enabled flag.
				Horse.animation.Play("headToLeft");				
				Horse.animation.Play("headToRight");
				Girl.animation.Play("headToLeft");
				Girl.animation.Play("headToRight");
				Girl.animation.Play("idle");
				Horse.animation.Play("idle");
			}
			else
			{	 
				// On the reward page no idle is started here and mood stays none. The reward loops
				// are started through PlayRewardHappyAnimation or PlayRewardSadAnimation.
				if(InterfaceController.Instance.State != InterfaceController.RewardPage)
				{
					Debug.Log("QUIQUIQUIU" + Horse.animation.IsPlaying("rewardHappyLoop"));
					Girl.animation.Play("stableIdle");
					
					// A mood level at or above the threshold counts as normal. Anything below it
					// plays the sad idle.
					if(GameInterface.Instance.MoodLevel >= GameInterface.Instance.SadAnimationThreshold)
					{
						PlayIdleAnimation();
					}
					else
					{
						PlaySadAnimation();
					}
				}
			}
		}
		else
		{
			// Show clips go on layer 15, the highest used, so they override locomotion and the
			// head overlays.
			Girl.animation["showWalk"].layer = 15;
			Horse.animation["showWalk"].layer = 15;
			
			Girl.animation["showStop"].layer = 15;
			Horse.animation["showStop"].layer = 15;
			
			Girl.animation["showTurn"].layer = 15;
			Horse.animation["showTurn"].layer = 15;
			
			Girl.animation["showStartReverse"].layer = 15;
			Horse.animation["showStartReverse"].layer = 15;
			
			Girl.animation["showReverseLoop"].layer = 15;
			Horse.animation["showReverseLoop"].layer = 15;
			
			Girl.animation["showReverseEnd"].layer = 15;
			Horse.animation["showReverseEnd"].layer = 15;
			
			Girl.animation["showRunOne"].layer = 15;
			Horse.animation["showRunOne"].layer = 15;
			
			Girl.animation["showRunTwo"].layer = 15;
			Horse.animation["showRunTwo"].layer = 15;
			
			Girl.animation["showBow"].layer = 15;
			Horse.animation["showBow"].layer = 15;
			
			Girl.animation["showJump"].layer = 15;
			Horse.animation["showJump"].layer = 15;
			
			Girl.animation["showJump"].speed = 1.1f;
			Horse.animation["showJump"].speed = 1.1f;
			
			Girl.animation["showAngledRun"].layer = 15;
			Horse.animation["showAngledRun"].layer = 15;
			
			Horse.animation["showAngledRun"].speed = 1.1f;
			Girl.animation["showAngledRun"].speed = 1.1f;
			
			Girl.animation["showStopLoop"].layer = 15;
			
			Girl.animation["showReverseLoop"].speed = 0.8f;
			Horse.animation["showReverseLoop"].speed = 0.8f;
			
			Girl.animation["showWalk"].speed = 0.78f;
			Horse.animation["showWalk"].speed = 0.78f;
			
			Girl.animation["showStop"].speed = 0.85f;
			Horse.animation["showStop"].speed = 0.85f;
		}
	}
	
	/// <summary>
	/// Fetches gGame again and sends the show-stop sound cue if a PlayerSounds component is
	/// present.
	/// </summary>
	void Start ()
	{
		GameObject gameObj = GameObject.Find("Game");
		
		if(gameObj != null)
		{
			gGame = gameObj.GetComponent<Game>();
		}
		
		PlayerSounds ps = transform.GetComponent<PlayerSounds>();
		
		if(ps != null)
		{
			ps.OnShowStop();
		}
	}
	
	/// <summary>
	/// Unlike Start, this uses GetComponent&lt;PlayerSounds&gt;() without a null check, so the
	/// component must exist.
	/// </summary>
	public void StartShowWalk()
	{
		Horse.animation.Play("showWalk");
		Girl.animation.Play("showWalk");
		
		transform.GetComponent<PlayerSounds>().OnShowWalk();
	}
	
	/// <summary>
	/// HideHorse sets horseHided so the hide happens only once per tutorial pass. horseShowed
	/// controls whether UpdateStableAnim runs its per-frame logic, and ResetData restores both
	/// flags.
	/// </summary>
	protected bool horseHided = false;
	
	/// <summary>
	/// Hides the horse by turning off every Renderer under it and the sibling "shadow_player"
	/// renderer. The girl switches to a standing loop with StopAll.
	/// </summary>
	protected void HideHorse()
	{
		Girl.animation.Play("loopGirlStanding", PlayMode.StopAll);
		
		Renderer[] renderers = Horse.gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			rend.enabled = false;
		}
		
		Horse.parent.Find("shadow_player").renderer.enabled = false;
		horseHided = true;
		horseShowed = false;
	}
	
	public void ResetData()
	{
		horseHided = false;
		horseShowed = true;
	}
	
	protected bool horseShowed = true;
	
	/// <summary>
	/// Turns the renderers back on, then stops both characters so ResetIdleAnimation starts clean.
	/// horseHided is not cleared, so the tutorial check will not hide the horse again until
	/// ResetData runs.
	/// </summary>
	public void ShowHorse()
	{
		Renderer[] renderers = Horse.gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			rend.enabled = true;
		}
		
		Horse.parent.Find("shadow_player").renderer.enabled = true;		
		
		Girl.animation.Stop();
		Horse.animation.Stop();
		
		ResetIdleAnimation();
		
		horseShowed = true;
	}
	
	/// <summary>
	/// Per-frame stable update. It hides the horse during tutorial steps 1 and 2 and, while the
	/// horse is shown, runs the random and eat sequences.
	/// </summary>
	private void UpdateStableAnim()
	{
		if( GameInterface.Instance.TutorialStep == 1 || GameInterface.Instance.TutorialStep == 2 )
		{
			if( horseHided == false )
			{
				HideHorse();
			}
		}
		
		if(horseShowed)
		{
			HandleRandomAnimations();
			
			HandleEatAnimations();
			
			//Play idle after care animation finishes
			if(TimeManager.Instance.MasterSource.TotalTime - lastCareTime > 2 && lastCareTime > 0 )
			{
				// Clearing lastCareTime lets PlayCareAnimation run again. For example, a care clip
				// started at 10.0 returns to idle on the first frame after 12.0.
				lastCareTime = -1;
				
				Debug.Log("QUIQUIQUIQIQQIUQIQIUQIUQIUQIUQIQI");
				
				if(mood == MoodState.sad)
				{
					Horse.animation.CrossFade("idleSad");
				}
				else
				{
					Horse.animation.CrossFade("stableIdle");
				}
			}
		}
	}
	
	private void UpdateBarrelCalf()
	{
		// In the stable, speed, input speed and inclination are forced to 0 because
		// thirdPersonController is not fetched there.
		float speed = isInStable ? 0 : thirdPersonController.GetSpeed();
		float inputSpeed = isInStable ? 0 : thirdPersonController.GetTargetSpeed();
		float fastSpeed = 0.0f;
		
		float headInclination = isInStable ? 0 : thirdPersonController.headInclination;
		
		WalkState _prevWalkState = walkState;
		
		// Both ifs can match: for speed 7, the first sets the gallop rate to 1 + (7 - 6) * 0.04 =
		// 1.04 and the second cross-fades to gallop. At speed 5.5 only the second matches, and
		// gallop keeps whatever rate was last set.
		if(inputSpeed > 0)
		{
			if(speed > gallopSpeed )
			{
				fastSpeed = 1.0f + (speed - gallopSpeed) * 0.04f;
				Girl.animation["gallop"].speed = fastSpeed;
				Horse.animation["gallop"].speed = fastSpeed;
				walkState = WalkState.gallop;
			}
			
			if(speed > gallopSpeed - 1.0f )
			{
				Girl.animation.CrossFade("gallop", 1);
				Horse.animation.CrossFade("gallop", 1);
				walkState = WalkState.gallop;
			}
			else if(speed > trotSpeed)
			{
				Girl.animation.CrossFade("trot", 1);
				Horse.animation.CrossFade("trot", 1);
				Horse.animation.Blend("randomHead", 0, 0.5f);
				Horse.animation.Blend("randomHorseGirl", 0, 0.2f);
				walkState = WalkState.trot;
				
			}
			else if(speed > walkSpeed)
			{
				Girl.animation.CrossFade("walk");
				Horse.animation.CrossFade("walk");
				Horse.animation.Blend("randomHead", 0, 0.5f);
				Horse.animation.Blend("randomHorseGirl", 0, 0.2f);
				walkState = WalkState.walk;
			}
		}
		else if(speed < 0)
		{
			Girl.animation.CrossFade("backwalk", 0.5f);
			Horse.animation.CrossFade("backwalk", 0.5f);
			walkState = WalkState.backWalk;
		}
		else if(speed < 0.25f)
		{
			Girl.animation.CrossFade("idle");
			Horse.animation.CrossFade("idle");
			walkState = WalkState.idle;
		}
		else if(speed < 3.0f)
		{
			Girl.animation.CrossFade("walk", 0.5f);
			Horse.animation.CrossFade("walk", 0.5f);
			walkState = WalkState.walk;
		}
		else if(speed < gallopSpeed )
		{
			Girl.animation.CrossFade("trot", 0.5f);
			Horse.animation.CrossFade("trot", 0.5f);
			walkState = WalkState.trot;
		}
		else
		{
			fastSpeed = 1.0f + (speed - gallopSpeed) * 0.04f;
			Girl.animation["gallop"].speed = fastSpeed;
			Horse.animation["gallop"].speed = fastSpeed;
			walkState = WalkState.gallop;
		}
		
		// SendMessage uses its default options here, so some component on this object must
		// implement OnWalkStateChanged.
		if(_prevWalkState != walkState)
		{
			gameObject.SendMessage("OnWalkStateChanged", walkState);
		}
		
		HandleRandomAnimations();
		
		// The stable returns before particles and head steering, because both read
		// thirdPersonController.
		if(isInStable) return;
		
		HandleParticles();
		
		// Inclinations within ±0.1 leave the head straight. Otherwise normalizedTime is
		// |inclination / max|; with a max of 1, an inclination of -0.5 poses headToLeft at 0.5.
		// The right side is scaled by 0.9, so +0.5 gives 0.45.
		if(headInclination < -0.1)
		{			
			Horse.animation["headToLeft"].enabled = true;
			Horse.animation["headToRight"].enabled = false;
			Horse.animation["headToLeft"].normalizedTime = Mathf.Abs(headInclination / thirdPersonController.headMaxInclination);
			
			Girl.animation["headToLeft"].enabled = true;
			Girl.animation["headToRight"].enabled = false;
			Girl.animation["headToLeft"].normalizedTime = Mathf.Abs (headInclination / thirdPersonController.headMaxInclination);
		}
		else if(headInclination > 0.1)
		{
			Horse.animation["headToLeft"].enabled = false;
			Horse.animation["headToRight"].enabled = true;
			Horse.animation["headToRight"].normalizedTime = Mathf.Abs (headInclination * 0.9f / thirdPersonController.headMaxInclination);
			
			Girl.animation["headToLeft"].enabled = false;
			Girl.animation["headToRight"].enabled = true;
			Girl.animation["headToRight"].normalizedTime = Mathf.Abs (headInclination * 0.9f / thirdPersonController.headMaxInclination);
		}
		else
		{
			Horse.animation["headToLeft"].enabled = false;
			Horse.animation["headToRight"].enabled = false;
			
			Girl.animation["headToLeft"].enabled = false;
			Girl.animation["headToRight"].enabled = false;
		}
	}
	
	/// <summary>
	/// Checks the three deadlines each frame in this order: first action, second action, end. Each
	/// one fires once and is reset to -1.
	/// </summary>
	private void UpdateShow()
	{		
		// Mid-trick events: trick 3 starts reversing, trick 6 bows and trick 8 plays the jump
		// sound.
		if(firstActionTime > -1.0f  && TimeManager.Instance.MasterSource.TotalTime > firstActionTime)
		{
			switch (currentTrick)
			{
				case 3:
					thirdPersonController.SetShowSpeed(-1.6f, 1.0f);
					transform.GetComponent<PlayerSounds>().OnShowTrot();
					break;
				case 6:
					Girl.animation.CrossFade("showBow", 0.25f);
					Horse.animation.CrossFade("showBow", 0.25f);
					break;
				case 8:
					transform.GetComponent<PlayerSounds>().JumpRequest();
					transform.GetComponent<PlayerSounds>().OnShowStop();
					break;
			}
			
			firstActionTime = -1.0f;
		}
		
		if(secondActionTime > -1.0f  && TimeManager.Instance.MasterSource.TotalTime > secondActionTime)
		{
			switch (currentTrick)
			{
			case 3:
				thirdPersonController.SetShowSpeed(0f, 0.5f);
				Girl.animation.CrossFade("showReverseEnd", 0.25f);
				Horse.animation.CrossFade("showReverseEnd", 0.25f);
				transform.GetComponent<PlayerSounds>().OnShowStop();
				break;
			}
			
			secondActionTime = -1.0f;
		}
		
		// At the end of a trick, every trick cross-fades back to showWalk and most restore the
		// forward show speed. The arrows manager is told when the movement finished.
		if(endTrickTime > -1.0f && TimeManager.Instance.MasterSource.TotalTime > endTrickTime)
		{			
			print("END");
			
			switch (currentTrick)
			{
				case 1:
					thirdPersonController.SetShowSpeed(1.6f, 0.7f);
					Girl.animation.CrossFade("showWalk", 0.5f);
					Horse.animation.CrossFade("showWalk", 0.5f);
					break;
				case 2:
					thirdPersonController.SetShowSpeed(1.6f, 0.9f);
					Girl.animation.CrossFade("showWalk", 0.5f);
					Horse.animation.CrossFade("showWalk", 0.5f);
					break;
				case 3:
					thirdPersonController.SetShowSpeed(1.6f, 1f);
					Girl.animation.CrossFade("showWalk", 0.8f);
					Horse.animation.CrossFade("showWalk", 0.8f);
					break;
				case 4:
					Girl.animation.CrossFade("showWalk", 0.5f);
					Horse.animation.CrossFade("showWalk", 0.5f);
					break;
				case 5:
					thirdPersonController.SetShowSpeed(1.6f, 1.7f);
					Girl.animation.CrossFade("showWalk", 0.5f);
					Horse.animation.CrossFade("showWalk", 0.5f);
					break;
				case 6:
					thirdPersonController.SetShowSpeed(1.6f, 1.7f);
					Girl.animation.CrossFade("showWalk", 0.6f);
					Horse.animation.CrossFade("showWalk", 0.6f);
					break;
				case 7:
					thirdPersonController.SetShowSpeed(1.6f, 1.7f);
					Girl.animation.CrossFade("showWalk", 0.6f);
					Horse.animation.CrossFade("showWalk", 0.6f);
					break;
				case 8:
					thirdPersonController.SetShowSpeed(1.6f, 1.7f);
					Girl.animation.CrossFade("showWalk", 0.3f);
					Horse.animation.CrossFade("showWalk", 0.3f);
					break;
			}
			
			endTrickTime = -1;
			
			transform.GetComponent<PlayerSounds>().OnShowWalk();
			
			gGame.GetArrowsManager().NotifyEndMovement(TimeManager.Instance.MasterSource.TotalTime);
		}
	
		HandleRandomAnimations();
	}
	
	/// <summary>
	/// True from PlayTrick until UpdateStableAnim's counterpart UpdateShow passes endTrickTime and
	/// resets it to -1.
	/// </summary>
	public bool IsInTrick()
	{
		return endTrickTime > 0;
	}
	
	/// <summary>
	/// Advances through movements in a cycle. With {2,1,5,4,6,3}, the first call gives 2 (turn),
	/// the third gives 5, which is remapped to 8 (jump), and the seventh wraps back to 2.
	/// </summary>
	public void PlayTrick()
	{
		movementIdx ++;
		if(movementIdx >= movements.Length)
		{
			movementIdx = 0;
		}
		
		currentTrick = movements[movementIdx];
		
		// Outside a race, every trick becomes 1, a stop. Case 1 below then extends its end by 100
		// s.
		if(gGame.GetGameplay()._isInRace == false)
		{
			currentTrick = 1;
		}
		
		// The remapping runs after the race check, so the value 1 forced outside a race is left
		// unchanged.
		if (currentTrick == 5)
		{
			currentTrick = 8;
		}
		if (currentTrick == 3)
		{
			currentTrick = 7;
		}
		
		switch (currentTrick)
		{
			case 1:
				thirdPersonController.SetShowSpeed(0f, 2.2f);
				Girl.animation.CrossFade("showStop", 0.25f);
				Horse.animation.CrossFade("showStop", 0.25f);
				Girl.animation.PlayQueued("showStopLoop");
				// Only the girl queues showStopLoop, and only the girl's copy was given layer 15
				// in Awake.
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 3f;
				transform.GetComponent<PlayerSounds>().OnShowStop();
				
				if( gGame.GetGameplay()._isInRace == false )
				{
					endTrickTime += 100.0f;
				}
				break;
			case 2:
				thirdPersonController.SetShowSpeed(0f, 0.9f);
				Girl.animation.CrossFade("showTurn", 0.25f);
				Horse.animation.CrossFade("showTurn", 0.25f);
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 4.8f;
				break;
			case 3:
				thirdPersonController.SetShowSpeed(0f, 2.1f);
				Girl.animation.CrossFade("showStartReverse", 0.25f);
				Horse.animation.CrossFade("showStartReverse", 0.25f);
				Girl.animation.PlayQueued("showReverseLoop");
				Horse.animation.PlayQueued("showReverseLoop");
				// Timeline: reverse at +1.9 s, stop reversing at +4 s, return to walking at +5.2
				// s.
				firstActionTime = TimeManager.Instance.MasterSource.TotalTime + 1.9f;
				secondActionTime = TimeManager.Instance.MasterSource.TotalTime + 4f;
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 5.2f;
				transform.GetComponent<PlayerSounds>().OnShowStop();
				break;
			case 4:
				Girl.animation.CrossFade("showRunOne", 0.35f);
				Horse.animation.CrossFade("showRunOne", 0.35f);
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 3f;
				transform.GetComponent<PlayerSounds>().OnShowTrot();
				break;
			case 5:
				thirdPersonController.SetShowSpeed(4.5f, 1.5f);
				Girl.animation.CrossFade("showRunTwo", 0.35f);
				Horse.animation.CrossFade("showRunTwo", 0.35f);
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 3f;
				transform.GetComponent<PlayerSounds>().OnShowTrot();
				break;
			case 6:
				thirdPersonController.SetShowSpeed(0f, 1.9f);
				Girl.animation.CrossFade("showStop", 0.25f);
				Horse.animation.CrossFade("showStop", 0.25f);
				// The bow cross-fade fires at +0.8 s through firstActionTime, and the trick ends
				// at +3 s.
				firstActionTime = TimeManager.Instance.MasterSource.TotalTime + 0.8f;
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 3f;
				transform.GetComponent<PlayerSounds>().OnShowStop();
				break;
			case 7:
				thirdPersonController.SetShowSpeed(1.4f, 1f);
				Girl.animation.CrossFade("showAngledRun", 0.9f);
				Horse.animation.CrossFade("showAngledRun", 0.7f);
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 3.25f;
				transform.GetComponent<PlayerSounds>().OnShowTrot();
				break;
			case 8:
				thirdPersonController.SetShowSpeed(2.9f, 1f);
				Girl.animation.CrossFade("showJump", 0.3f);
				Horse.animation.CrossFade("showJump", 0.3f);
				// The jump and stop sounds fire at +0.9 s, and walking resumes at +1.8 s.
				firstActionTime = TimeManager.Instance.MasterSource.TotalTime + 0.9f;
				endTrickTime = TimeManager.Instance.MasterSource.TotalTime + 1.8f;
				transform.GetComponent<PlayerSounds>().OnShowTrot();
				break;
		}
	}
	
	/// <summary>
	/// Does nothing if mood is already sad. Only the horse changes clip.
	/// </summary>
	public void PlaySadAnimation()
	{
		Debug.Log("PlaySadAnimation");
		if(mood != MoodState.sad )
		{
			print("PLAY SAD");
			Horse.animation.CrossFade("idleSad");
			mood = MoodState.sad;
		}
	}
	
	/// <summary>
	/// Does nothing if mood is already normal. Both characters restart stableIdle.
	/// </summary>
	public void PlayIdleAnimation()
	{
		Debug.Log("PlayIdleAnimation");
		if(mood != MoodState.normal)
		{
			print("PLAY NORMAL");
			Horse.animation.Play("stableIdle");
			Girl.animation.Play("stableIdle");
			mood = MoodState.normal;
		}
	}
	
	/// <summary>
	/// Unlike the two methods above, this always plays the chosen idle, even when mood already
	/// matches.
	/// </summary>
	public void ResetIdleAnimation()
	{
		Debug.Log("RESET IDLE ANIM");
		
		if(GameInterface.Instance.MoodLevel >= GameInterface.Instance.SadAnimationThreshold)
		{
			Horse.animation.Play("stableIdle");
			Girl.animation.Play("stableIdle");
			mood = MoodState.normal;
		}
		else
		{
			Horse.animation.Play("idleSad");
			Girl.animation.Play("stableIdle");
			mood = MoodState.sad;
		}
	}
	
	public void PlayCareAnimation()
	{
		// Any care clip still inside its 2 s window makes later calls return without effect.
		if(lastCareTime > 0)
			return;
		
		lastCareTime = TimeManager.Instance.MasterSource.TotalTime;
		
		switch (Random.Range(0, 3))
		{
		case 0:
			Horse.animation.Play("stableEat");
			break;
		case 1:
			Horse.animation.Play("stableCare");
			break;
		case 2:
			Horse.animation.Play("stableClean");
			break;
		}
	}
	
	/// <summary>
	/// There is no guard here, so each call restarts the mane clip and the 2 s care window. Random
	/// clips are held back while stableMane plays.
	/// </summary>
	public void PlayManeAnimation()
	{
		Horse.animation.Play("stableMane");
		
		lastCareTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	/// <summary>
	/// Moves the timer 2 s earlier so the 3 s loop in HandleEatAnimations ends sooner. Extended at
	/// 20.0, the loop ends after 21.0 instead of 23.0.
	/// </summary>
	public void ForceStopEatAnimation()
	{
		if(lastEatTime > 0)
		{
			lastEatTime = lastEatTime - 2;
		}
	}
	
	public void PlayEatAnimation()
	{
		// During the loop (step 1), a call only refreshes the timer, which lengthens the loop.
		// During step 0 it falls through and restarts the sequence.
		if(lastEatTime > 0)
		{
			switch(eatStep)
			{
				case 1:
					lastEatTime = TimeManager.Instance.MasterSource.TotalTime;
					return;
				case 2:
					break;
			}
		}
		
		lastEatTime = TimeManager.Instance.MasterSource.TotalTime;
		eatStep = 0;
		
		// Stops every horse clip so stableBucketStart starts alone.
		Horse.animation.Stop();
		Horse.animation.Play("stableBucketStart");
	}
	
	public void PlayHappyAnimation()
	{
		Horse.animation.Play("idleHappy");
	}
	
	/// <summary>
	/// While either reward loop plays, HandleRandomAnimations skips its random clips in the stable.
	/// </summary>
	public void PlayRewardHappyAnimation()
	{
		Debug.Log("PLAY REWARD ANIM");
		
		Horse.animation.Stop();
		Girl.animation.Stop();
		
		Horse.animation.Play("rewardHappyLoop");
		Girl.animation.Play("rewardHappyLoop");
	}
	
	public void PlayRewardSadAnimation()
	{
		Horse.animation.Stop();
		Girl.animation.Stop();
		
		Horse.animation.Play("rewardSadLoop");
		Girl.animation.Play("rewardSadLoop");
	}
	
	
	
	/// <summary>
	/// In the stable, gGame is never touched. Any other mode needs the "Game" object, because
	/// GetGameplayType is called on it.
	/// </summary>
	void Update ()
	{
		if(isInStable)
		{
			UpdateStableAnim();
		}
		else if(!isInStable && gGame.GetGameplayType () == Game.GameplayTypes.show)
		{
			UpdateShow();
		}
		else
		{
			UpdateBarrelCalf();
		}
	}
	
	void LateUpdate ()
	{
	}
	
	/// <summary>
	/// Dust is wanted above 4.95 speed, except from 0.2 to 0.7 s after a jump. For example, at
	/// speed 5.5 after a jump at 10.0, dust is off at 10.3 and restarts at 10.8 with the landing
	/// sound.
	/// </summary>
	private void HandleParticles()
	{
		float speed = thirdPersonController.GetSpeed();
		float lastJumpTime = thirdPersonController.lastJumpTime;
		
		bool dustWanted = speed > gallopSpeed - 1.05f && !(lastJumpTime > -1.0f  && (TimeManager.Instance.MasterSource.TotalTime - lastJumpTime) > 0.2f &&  (TimeManager.Instance.MasterSource.TotalTime - lastJumpTime) < 0.7f);
		
		if(particlesActive && !dustWanted)
		{
			print("STOP");
			particlesActive = false;
			_particleSystem.Stop();
		}
		else if(!particlesActive && dustWanted)
		{
			print("PLAY");
			// The landing sound plays whenever dust starts after any jump has been recorded, not
			// only right after landing.
			if(lastJumpTime > -1f)
			{
				transform.GetComponent<PlayerSounds>().PlayLandSound();
			}
			particlesActive = true;
			_particleSystem.Play();
		}
	}
	
	
	/// <summary>
	/// Above trotSpeed both timers are cancelled. Above 0.2 only the tail is scheduled, 4–7 s
	/// ahead. When nearly still, the head is also scheduled 5–8.5 s ahead.
	/// </summary>
	private void HandleRandomAnimations()
	{
		float speed = isInStable ? 0 : thirdPersonController.GetSpeed();
		
		if(speed > trotSpeed)
		{
			nextRandomTailTime = -1;
			nextRandomHeadTime = -1;
		}
		else if(speed > 0.2)
		{
			nextRandomHeadTime = -1;
			if(nextRandomTailTime < 0.0f)
			{
				nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2.0f + Random.Range(2.0f, 5.0f);
			}
		}
		else
		{
			if(nextRandomTailTime < 0.0f)
			{
				nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2.0f + Random.Range(2.0f, 5.0f);
			}
			
			if(nextRandomHeadTime < 0.0f)
			{
				nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 3.0f + Random.Range(2.0f, 5.5f);
			}
		}
		
		if(!isInStable)
		{
			if(thirdPersonController.IsTurningLeft() || thirdPersonController.IsTurningRight())
			{
				nextRandomHeadTime = -1;
			}
		}
		
		// This check comes after scheduling, so timers can expire while clips are held back. The
		// held-back clips then fire on the first frame after the block lifts.
		if(isInStable)
		{
			if(lastEatTime > 0 || Horse.animation.IsPlaying("stableMane") || Horse.animation.IsPlaying("rewardHappyLoop") || Horse.animation.IsPlaying("rewardSadLoop")) return;
		}
		
		if(TimeManager.Instance.MasterSource.TotalTime > nextRandomTailTime && nextRandomTailTime > 0.0f)
		{
			Horse.animation.CrossFade("randomTail");
			nextRandomTailTime = TimeManager.Instance.MasterSource.TotalTime + 2.0f + Random.Range(2.0f, 5.0f);
			gameObject.SendMessage("OnRandomTail", SendMessageOptions.DontRequireReceiver);
		}
		
		if(TimeManager.Instance.MasterSource.TotalTime > nextRandomHeadTime && nextRandomHeadTime > 0.0f)
		{	
			// The integer range yields 1 or 2, so head-only and horse-and-girl clips are equally
			// likely. When sad, idleSad is queued so the horse returns to it.
			if(Random.Range(1, 3) == 1)
			{
				Horse.animation.CrossFade("randomHead");
				
				if(mood == MoodState.sad )
				{
					Horse.animation.CrossFadeQueued("idleSad");
				}
				
				gameObject.SendMessage("OnRandomHead", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				Horse.animation.CrossFade("randomHorseGirl");
				Girl.animation.CrossFade("randomHorseGirl");
				gameObject.SendMessage("OnRandomHorseGirl", SendMessageOptions.DontRequireReceiver);
			}
			
			nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 3.0f + Random.Range(2.0f, 5.5f);
			
			// In the stable the next head event comes 6 s later, for a total of 11–14.5 s.
			if(isInStable)
			{
				nextRandomHeadTime += 6;
			}
		}
	}
	
	/// <summary>
	/// Eat state machine. Once stableBucketStart ends, the loop plays. More than 3 s after
	/// lastEatTime, the end clip plays, the bucket is hidden on "Player", the head is rescheduled 3
	/// s ahead and the idle for the current mood resumes.
	/// </summary>
	void HandleEatAnimations()
	{
		if( lastEatTime < 0 ) return;
		
		if(lastEatTime > 0 &&	 !Horse.animation.IsPlaying("stableBucketStart") && eatStep == 0)
		{
			Debug.Log("ANIM FINISHED");
			eatStep = 1;
			Horse.animation.Play("stableBucketLoop");
		}
		
		if( eatStep == 1 && TimeManager.Instance.MasterSource.TotalTime - lastEatTime > 3 )
		{	
			eatStep = 2;
			Debug.Log("FINISH ANIM");
			
			Horse.animation.CrossFade("stableBucketEnd");
			
			lastEatTime = -1;
			nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime + 3;
			
			GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("bucket", false);
			
			if(mood == MoodState.sad)
			{
				Horse.animation.Play("idleSad");
			}
			else
			{
				Horse.animation.Play("stableIdle");
			}
		}
	}

	public bool isJumping()
	{
		return Horse.animation.IsPlaying("jump");
	}
	
	/// <summary>
	/// For barrels, stopping jump first makes the cross-fade restart it from the beginning.
	/// Otherwise the calf is pushed, and the girl's side comes from the dot product of the
	/// flattened calf direction with the player's right: a calf directly to the left gives -1, so
	/// pushCalfLeft plays.
	/// </summary>
	public void JumpRequest()
	{
		if(gGame.GetGameplayType () == Game.GameplayTypes.barrel)
		{
			Girl.animation.Stop("jump");
			Horse.animation.Stop("jump");
			
			Girl.animation.CrossFade("jump", 0.1f);
			Horse.animation.CrossFade("jump", 0.1f);
		}
		else
		{
			gGame.GetCalf().GetComponent<CalfController>().Push(true);
			Girl.animation.Stop("pushCalfLeft");
			Girl.animation.Stop("pushCalfRight");
			
			Vector3 girlDir = gGame.GetPlayer().transform.right;
			Vector3 calfDir = gGame.GetCalf().transform.position - gGame.GetPlayer().transform.position;
			calfDir.y = 0;
			calfDir.Normalize();
			
			transform.GetComponent<PlayerSounds>().PlayVoice();
			
			if(Vector3.Dot(calfDir, girlDir) < 0)
			{
				Girl.animation.CrossFade("pushCalfLeft", 0.15f);
			}
			else
			{
				Girl.animation.CrossFade("pushCalfRight", 0.15f);
			}
			
			// Range(1, 4) yields 1 to 3, so the horse head push plays one time in three. The tail
			// flick below plays one time in two.
			if( Random.Range(1, 4) == 1 )
			{
				Horse.animation.CrossFade("pushCalf", 0.15f);
			}
			
			if(Random.Range(1, 3) == 1)
			{
				Horse.animation.CrossFade("randomTail");
			}
		}
	}
	
	public void MouseClickAnimation()
	{
		// The timer fires on the next frame in which the clock has moved past it, unless a speed
		// of 0.2 or more cancels it first.
		nextRandomHeadTime = TimeManager.Instance.MasterSource.TotalTime;
	}
}
