/*
 * Plays the horse's sounds. There are three looping gait tracks whose volumes follow the animation
 * blend weights, or the show calls in show mode. There are one-shot jump, landing and push
 * effects, timed breaths or snorts, random snorts and whinnies, and voice lines limited in rate.
 * Awake creates six AudioSources on this object. Update then mixes the gait loops each frame and
 * schedules breathing, while the public and message methods swap clips on the shared one-shot
 * sources.
 */
using UnityEngine;

public class PlayerSounds : MonoBehaviour {
	public AudioClip walkClip;
	public AudioClip trotClip;
	public AudioClip gallopClip;
	public AudioClip jumpClip;
	public AudioClip landingClip;
	public AudioClip pushClip;
	/// <summary>
	/// Each clip array must hold at least one clip, since the index is drawn with Random.Range(0,
	/// Length) and an empty array has no index 0.
	/// </summary>
	public AudioClip[] whinnyClips;
	public AudioClip[] snortClips;
	public AudioClip[] breathClips;
	public AudioClip[] voiceClips;

	protected AudioSource walkSource;
	protected AudioSource trotSource;
	protected AudioSource gallopSource;
	protected AudioSource actionSource;
	protected AudioSource jumpSource;
	protected AudioSource voiceSource;
	protected Animation horseAnim;
	/// <summary>
	/// Set by a barrel-mode jump and cleared by PlayLandSound; while it is true, Update mutes all
	/// three gait loops.
	/// </summary>
	protected bool wasJumping = false;
	protected bool jumping = false;
	protected AnimationController animCtrl;
	protected ThirdPersonController _3rdPersonCtrl;
	/// <summary>
	/// Starts at 0, so the first frame that qualifies for breathing plays a sound at once.
	/// </summary>
	protected float nextBreathSoundTime;

	private Game gGame;
	protected float lastVoiceTime = -1.9f;

	void Awake(){
		gGame = (Game) GameObject.Find("Game").GetComponent("Game");
		
		// Each gait loop is handed to PlaySource right away and is not stopped in this class;
		// Update and the show methods change only its volume, so changing gait shifts volumes
		// instead of restarting clips.
		walkSource = (AudioSource)gameObject.AddComponent("AudioSource");
		walkSource.loop = true;
		walkSource.playOnAwake = false;
		walkSource.clip = walkClip;
		SoundsManager.Instance.PlaySource(walkSource);
		
		trotSource = (AudioSource)gameObject.AddComponent("AudioSource");
		trotSource.loop = true;
		trotSource.playOnAwake = false;
		trotSource.clip = trotClip;
		SoundsManager.Instance.PlaySource(trotSource);
		
		gallopSource = (AudioSource)gameObject.AddComponent("AudioSource");
		gallopSource.loop = true;
		gallopSource.playOnAwake = false;
		gallopSource.clip = gallopClip;
		SoundsManager.Instance.PlaySource(gallopSource);

		voiceSource = (AudioSource)gameObject.AddComponent("AudioSource");
		voiceSource.loop = false;
		voiceSource.playOnAwake = false;
		
		// The child "horse" supplies the animation states whose weights set the gait volumes in
		// Update.
		horseAnim = transform.Find("horse").animation;
		
		actionSource = (AudioSource)gameObject.AddComponent("AudioSource");
		actionSource.loop = false;
		actionSource.playOnAwake = false;
		
		jumpSource = (AudioSource)gameObject.AddComponent("AudioSource");
		jumpSource.loop = false;
		jumpSource.playOnAwake = false;

		animCtrl = (AnimationController) gameObject.GetComponent("AnimationController");
		// _3rdPersonCtrl is fetched only outside the stable, and Update tests isInStable the same
		// way before reading speed from it, so both checks must stay in agreement.
		if(!animCtrl.isInStable)
		{
			_3rdPersonCtrl = (ThirdPersonController) gameObject.GetComponent("ThirdPersonController");
		}
	}

	void OnWalkStateChanged(AnimationController.WalkState newWalkState)
	{
		switch(newWalkState)
		{
		case AnimationController.WalkState.backWalk:
			break;
		case AnimationController.WalkState.idle:
			break;
		case AnimationController.WalkState.walk:
			break;
		case AnimationController.WalkState.trot:
			break;
		case AnimationController.WalkState.gallop:
		case AnimationController.WalkState.fastGallop:
			break;
		}
	}

	/// <summary>
	/// Barrel and show modes use the jump clip and other modes the push clip. Only barrel mode sets
	/// jumping, so only there are the gait loops silenced until PlayLandSound.
	/// </summary>
	public void JumpRequest()
	{
		if(gGame.gameplayType == Game.GameplayTypes.barrel || gGame.gameplayType == Game.GameplayTypes.show)
		{
			jumpSource.clip = jumpClip;
			if(gGame.gameplayType != Game.GameplayTypes.show)
			{
				wasJumping = true;
				jumping = true;
			}
		}
		else
		{
			jumpSource.clip = pushClip;
		}
		SoundsManager.Instance.PlaySource(jumpSource);
	}

	/// <summary>
	/// Reuses jumpSource, so a landing replaces any jump clip still on it. Clearing jumping lets
	/// Update resume the gait loops on its next frame.
	/// </summary>
	public void PlayLandSound()
	{
		jumpSource.clip = landingClip;
		SoundsManager.Instance.PlaySource(jumpSource);

		jumping = false;
	}

	/// <summary>
	/// OnRandomHead and OnRandomTail both put a random snort on actionSource, which Update also
	/// uses for breathing, so the latest request replaces the clip.
	/// </summary>
	void OnRandomHead()
	{
		actionSource.clip = snortClips[Random.Range(0, snortClips.Length)];
		SoundsManager.Instance.PlaySource(actionSource);
	}
	
	void OnRandomTail()
	{
		actionSource.clip = snortClips[Random.Range(0, snortClips.Length)];
		SoundsManager.Instance.PlaySource(actionSource);
	}
	
	void OnRandomHorseGirl()
	{
		actionSource.clip = whinnyClips[Random.Range(0, whinnyClips.Length)];
		SoundsManager.Instance.PlaySource(actionSource);

	}

	/// <summary>
	/// In show mode these three methods are the only code here that sets gait volumes, because
	/// Update skips its weight-based mixing; each leaves at most one loop audible.
	/// </summary>
	public void OnShowWalk()
	{
		walkSource.volume = 1.0f;
		trotSource.volume = 0;
		gallopSource.volume = 0;
		// Reads the clip's name, so walkClip must be assigned before this is called.
		Debug.Log("SHOW WALK" + walkSource.clip.name);
	}

	public void OnShowTrot()
	{
		walkSource.volume = 0;
		trotSource.volume = 1.0f;
		gallopSource.volume = 0;
	}

	public void OnShowStop()
	{
		walkSource.volume = 0;
		trotSource.volume = 0;
		gallopSource.volume = 0;
	}

	public void PlayVoice()
	{
		// Voice lines play at most once per 1.9 s. The starting value of -1.9 lets the first call
		// play.
		if(TimeManager.Instance.MasterSource.TotalTime - lastVoiceTime < 1.9f)
		{
			return;
		}
		lastVoiceTime = TimeManager.Instance.MasterSource.TotalTime;
		voiceSource.clip = voiceClips[Random.Range(0, voiceClips.Length)];
		SoundsManager.Instance.PlaySource(voiceSource);
	}
	
	void Update()
	{
		// While a barrel jump is in the air, all loops stay silent and no breath is scheduled.
		if(jumping)
		{
			walkSource.volume = gallopSource.volume = trotSource.volume = 0.0f;
			return;
		}
		
		float movementSpeed;
		if (animCtrl.isInStable){
			movementSpeed = 0;
		} else {
			movementSpeed = _3rdPersonCtrl.GetSpeed();
		}
		if(gGame.gameplayType != Game.GameplayTypes.show)
		{
			// walkSource takes the larger of the walk and backwalk weights, so it also covers
			// walking backwards: weights of 0.3 and 0.7 give volume 0.7.
			walkSource.volume = DALTETEC.Math.DALTETECMath.Max(horseAnim["walk"].weight, horseAnim["backwalk"].weight);
			trotSource.volume = horseAnim["trot"].weight;
			gallopSource.volume = horseAnim["gallop"].weight;
		}

		// A stable horse has speed 0, so it breathes only in show mode, and there it always takes
		// the snort branch; outside the stable, speed 9 picks a breath clip and speed 5 a snort.
		if(movementSpeed > 2 || gGame.gameplayType == Game.GameplayTypes.show)
		{
			float time = TimeManager.Instance.MasterSource.TotalTime;
			if(time > nextBreathSoundTime)
			{
				if(movementSpeed > 8)
				{
					actionSource.clip = breathClips[Random.Range(0, breathClips.Length)];
				}
				else
				{
					actionSource.clip = snortClips[Random.Range(0, snortClips.Length)];
				}
				SoundsManager.Instance.PlaySource(actionSource);
				
				// Faster movement means shorter gaps. At speed 4, minGap = 1 + 8*0.25 = 3 s, so the
				// gap is 3 to 4.8 s. At speed 12 or more, minGap = 1.25, so the gap is 1.25 to 2 s.
				float minGap = 1 + DALTETEC.Math.DALTETECMath.Max(1, 12 - movementSpeed) * 0.25f;
				nextBreathSoundTime = time + Random.Range(minGap, minGap*1.6f);
			}
		}
	}
}
