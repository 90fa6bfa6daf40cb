/*
 * Holds a singleton that owns the game's audio sources, all added to its own GameObject in Awake.
 * Each play method sets a clip and hands the source to SoundsManager: PlaySource for effects and
 * PlayMusicSource for music. Several sounds share one source, so a new sound cuts off the current
 * one. Applause, calf and bad crowd share one source. Eat and care share one, click and buy share
 * one, ambient and rain share one, and music and the jingle share one. Reward one-shots rotate
 * over three sources so up to three can overlap, and the prize loop has its own source. Instance
 * stays null until Awake runs.
 */
using UnityEngine;

using DALTETEC.Core;

public class HorseEventingSounds : MonoBehaviour
{
	/// <summary>
	/// Each applause picks one of these clips at random.
	/// </summary>
	public AudioClip[] applauseClip;
	/// <summary>
	/// Each calf sound picks one of these at random, with at least 3 seconds between sounds.
	/// </summary>
	public AudioClip[] calfClips;
	/// <summary>
	/// ChangeMusic indexes this array; Awake plays index 0, so it must have at least one clip.
	/// </summary>
	public AudioClip[] musicClips;
	public AudioClip rainClip;
	public AudioClip ambientClip;
	public AudioClip crowdBadClip;
	public AudioClip jingleClip;
	public AudioClip happyClip;
	public AudioClip barrelClip;
	public AudioClip trophyClip;
	public AudioClip rewardEnterClip;
	public AudioClip rewardXpBarClip;
	public AudioClip rewardLevelUpClip;
	public AudioClip rewardPrizeClip;
	public AudioClip rewardAchievOkClip;
	public AudioClip rewardAchievKoClip;
	
		
	protected AudioSource applauseSource;
	protected AudioSource ambientSource;
	protected AudioSource calfSource;
	protected AudioSource musicSource;
	protected AudioSource careFeedSource;
	protected AudioSource barFeedback;
	protected AudioSource clickSource;
	protected AudioSource happySource;
	protected AudioSource barrelSource;
	protected AudioSource trophySource;
	/// <summary>
	/// Holds the round-robin pool for reward one-shots; rewardSourceIndex is the next slot to use.
	/// </summary>
	protected AudioSource[] rewardSources;
	protected int rewardSourceIndex;
	protected AudioSource rewardLoopSource;
	
	public AudioClip[] eatClips;
    public AudioClip[] careClips;
    public AudioClip[] clickClips;
	
	/// <summary>
	/// Starting at -1 gives a gap of 1 when TotalTime is 0, so the first bad applause passes its
	/// 0.5 s check. A calf call before TotalTime reaches 2 is still skipped.
	/// </summary>
	protected float lastBadApplauseTime = -1;
	protected float lastCalfTime = -1;
	
	
	protected static HorseEventingSounds instance = null; 
	public static HorseEventingSounds Instance
	{
		get { return instance; }
	}
	
	private void Awake()
	{
		// Registers this object as the single instance after asserting none exists yet.
		Asserts.Assert(null == instance);
		instance = this;
		
		applauseSource = gameObject.AddComponent<AudioSource>();
		applauseSource.loop = false;
		applauseSource.playOnAwake = false;
		
		// Ambient noise.
		ambientSource = gameObject.AddComponent<AudioSource>();
		ambientSource.loop = true;
		ambientSource.playOnAwake = true;
		ambientSource.clip = ambientClip;
		// The ambient loop is started right away through SoundsManager.
		SoundsManager.Instance.PlaySource(ambientSource);
		
		calfSource = gameObject.AddComponent<AudioSource>();
		calfSource.loop = false;
		calfSource.playOnAwake = false;

		happySource = gameObject.AddComponent<AudioSource>();
		happySource.loop = false;
		happySource.playOnAwake = false;

		barrelSource = gameObject.AddComponent<AudioSource>();
		barrelSource.loop = false;
		barrelSource.playOnAwake = false;

		// Music
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.loop = true;
		musicSource.playOnAwake = false;
		// Music starts on clip 0 as soon as the object wakes, so musicClips must be filled before
		// Awake.
		ChangeMusic(0);
		
		careFeedSource = gameObject.AddComponent<AudioSource>();
		careFeedSource.loop = false;
		careFeedSource.playOnAwake = false; 
		
		clickSource = gameObject.AddComponent<AudioSource>();
		clickSource.loop = false;
		clickSource.playOnAwake = false; 
		
		trophySource = gameObject.AddComponent<AudioSource>();
		trophySource.loop = false;
		trophySource.playOnAwake = false;
		// The trophy clip is assigned once here; PlayTrophySound does not set it again.
		trophySource.clip = trophyClip;
		
		// Reward music.
		int nbRewardSources = 3;
		rewardSources = new AudioSource[nbRewardSources];
		for(int i = 0; i < nbRewardSources; i++)
		{
			rewardSources[i] = gameObject.AddComponent<AudioSource>();
			rewardSources[i].loop = false;
			rewardSources[i].playOnAwake = false;
		}
		
		// The prize loop has its own source so the rotating one-shots never cut it off; only
		// StopRewardPrize stops it.
		rewardLoopSource = gameObject.AddComponent<AudioSource>();
		rewardLoopSource.loop = true;
		rewardLoopSource.playOnAwake = false;
		
	}
	
	public void StartRewardPrize()
	{
		rewardLoopSource.clip = rewardPrizeClip;
		SoundsManager.Instance.PlaySource(rewardLoopSource);
	}
	
	public void StopRewardPrize()
	{
		rewardLoopSource.Stop();
	}
	
	public void StartRewardXpBar()
	{		
		AudioSource source = rewardSources[rewardSourceIndex];
		// Indexes run 0, 1, 2, 0. A fourth call reuses the first source and cuts off whatever it
		// was playing.
		rewardSourceIndex = (rewardSourceIndex + 1) % rewardSources.Length;
		
		source.clip = rewardXpBarClip;
		
		SoundsManager.Instance.PlaySource(source);
	}
	
	public void StopRewardXpBar()
	{		
		// Stops only the first source playing the XP bar clip; any other source still playing it
		// keeps going.
		foreach (AudioSource rewardSource in rewardSources)
			if (rewardSource.clip == rewardXpBarClip && rewardSource.isPlaying)
			{
				rewardSource.Stop();
				break;
			}
	}
	
	public void PlayRewardEnter()
	{
		AudioSource source = rewardSources[rewardSourceIndex];
		rewardSourceIndex = (rewardSourceIndex + 1) % rewardSources.Length;
		
		source.clip = rewardEnterClip;
		
		SoundsManager.Instance.PlaySource(source);
	}
	
	public void PlayRewardLevelUp()
	{		
		AudioSource source = rewardSources[rewardSourceIndex];
		rewardSourceIndex = (rewardSourceIndex + 1) % rewardSources.Length;
		
		source.clip = rewardLevelUpClip;
		
		SoundsManager.Instance.PlaySource(source);
	}	
	
	public void PlayRewardAchievOk()
	{
		AudioSource source = rewardSources[rewardSourceIndex];
		rewardSourceIndex = (rewardSourceIndex + 1) % rewardSources.Length;
		
		source.clip = rewardAchievOkClip;
		
		SoundsManager.Instance.PlaySource(source);
	}	
	
	public void PlayRewardAchievKo()
	{
		AudioSource source = rewardSources[rewardSourceIndex];
		rewardSourceIndex = (rewardSourceIndex + 1) % rewardSources.Length;
		
		source.clip = rewardAchievKoClip;
		
		SoundsManager.Instance.PlaySource(source);
	}	


	
	public void ChangeMusic(int Idx)
	{
		// Also records the clip in SoundsManager.musicClip.
		musicSource.clip = musicClips[Idx];
		musicSource.loop = true;
		SoundsManager.Instance.musicClip = musicClips[Idx];
		SoundsManager.Instance.PlayMusicSource(musicSource);
	}
	
	public void PlayJingle()
	{
		// The jingle turns off looping and replaces the music clip on the same source. Music comes
		// back only through ChangeMusic, which sets loop again.
		musicSource.loop = false;
		musicSource.clip = jingleClip;
		SoundsManager.Instance.PlayMusicSource(musicSource);
	}
	
	public void PlayTrophySound()
	{
		SoundsManager.Instance.PlaySource(trophySource);
	}



	public void PlayHappy()
	{
		happySource.clip = happyClip;
		
		SoundsManager.Instance.PlaySource(happySource);
	}
	public void PlayBarrelSound()
	{
		barrelSource.clip = barrelClip;
		
		SoundsManager.Instance.PlaySource(barrelSource);
	}
	public void PlayRainSound()
	{
		// Rain replaces the ambient clip on the looping ambient source; PlayAmbientSound switches
		// it back.
		ambientSource.clip = rainClip;
		
		SoundsManager.Instance.PlaySource(ambientSource);
	}
	
	public void PlayAmbientSound()
	{
		ambientSource.clip = ambientClip;
		
		SoundsManager.Instance.PlaySource(ambientSource);

	}
	
	public void PlayClickSound()
	{

		// Click uses clickClips[0] and buy uses clickClips[1], so the array needs two clips.
		clickSource.clip = clickClips[0];
		
		SoundsManager.Instance.PlaySource(clickSource);
	}
	
	public void PlayBuySound()
	{
		clickSource.clip = clickClips[1];
		
		SoundsManager.Instance.PlaySource(clickSource);
	}
	
	public void PlayEatSound(string eatType)
	{		
		Debug.Log("EAT SOUND" + eatType);
		// "water" plays eatClips[1]; every other type plays eatClips[0].
		switch(eatType)
		{
			case ("water"):
				careFeedSource.clip = eatClips[1];
				break;
			default:
				careFeedSource.clip = eatClips[0];
				break;
		}
		// Looping is turned off because care sounds on this shared source may have left it on.
		careFeedSource.loop = false;
		
		SoundsManager.Instance.PlaySource(careFeedSource);
	}

	public void PlayCareSound(string careType)
	{
		// Care sounds loop until StopCareSound, except "happyness". Unknown types fall back to the
		// groom clip, and the array needs seven clips.
		bool isLoop = true;
		print("CARETYPE"+careType);
		switch(careType)
		{
			case ("groom"):
				careFeedSource.clip = careClips[0];
				break;
			case ("clamp"):
				careFeedSource.clip = careClips[1];
				break;
			case ("shower"):
				careFeedSource.clip = careClips[2];
				break;
			case ("shower2"):
				careFeedSource.clip = careClips[3];
				break;	
			case ("broom"):
				careFeedSource.clip = careClips[4];
				break;
			case ("toothbrush"):
				careFeedSource.clip = careClips[5];
				break;
			case ("happyness"):
				careFeedSource.clip = careClips[6];
				isLoop = false;
				break;

			default:
				careFeedSource.clip = careClips[0];
				break;
		}
		careFeedSource.loop = isLoop;
		SoundsManager.Instance.PlaySource(careFeedSource);
	}

	public void StopCareSound()
	{
		careFeedSource.Stop();
	}
	
	public void PlayApplauseSound()
	{
		// The integer Random.Range excludes its upper bound, so any index from 0 to Length - 1 can
		// come up.
		applauseSource.clip = applauseClip[Random.Range(0, applauseClip.Length)];
		
		SoundsManager.Instance.PlaySource(applauseSource);
	}

	public void PlayCalfSound()
	{
		// Calf sounds use the applause source, so one replaces any applause that is playing.
		if ((TimeManager.Instance.MasterSource.TotalTime - lastCalfTime) < 3)
			return;
		
		lastCalfTime = TimeManager.Instance.MasterSource.TotalTime;
		applauseSource.clip = calfClips[Random.Range(0, calfClips.Length)];
		
		SoundsManager.Instance.PlaySource(applauseSource);
	}
	
	public void PlayBadApplauseSound()
	{
		// Bad crowd reactions are kept at least 0.5 seconds apart.
		if ((TimeManager.Instance.MasterSource.TotalTime - lastBadApplauseTime) < 0.5f)
			return;
	
		lastBadApplauseTime = TimeManager.Instance.MasterSource.TotalTime;
		
		applauseSource.clip = crowdBadClip;
		
		SoundsManager.Instance.PlaySource(applauseSource);
	}
}
