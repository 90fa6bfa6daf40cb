using UnityEngine;

/// <summary>
/// The first level, "horse_eventing_3": only the persistent object. GameInterface.Awake marks it
/// DontDestroyOnLoad, so the framework's singletons and the game's sound, weather and reward
/// holders on it live through every later level; GameInterface.Update then loads the stable.
/// </summary>
public static class FirstLevel
{
	/// <summary>
	/// Placeholder address of the game portal's pages (no real site).
	/// </summary>
	public const string PortalUrl = "http://localhost/portal/";

	public static void Build()
	{
		GameObject root = new GameObject("HorseEventing");
		root.AddComponent<UIManager>();
		root.AddComponent<OverlaysLayer>();
		root.AddComponent<TimeManager>();
		root.AddComponent<SoundsManager>();

		DaltavikUIManager portal = root.AddComponent<DaltavikUIManager>();
		portal.moreGamesUrl = PortalUrl + "more-games";
		portal.addToYourSiteUrl = PortalUrl + "add-to-your-site";

		root.AddComponent<GameInterface>();

		// Ambient colour, sky texture and scene light are indexed by WeatherType: Midday, Rain, Sunset.
		WeatherManager weather = root.AddComponent<WeatherManager>();
		weather.ambientColors = new Color[] { new Color(0.6f, 0.6f, 0.6f), new Color(0.35f, 0.35f, 0.4f), new Color(0.6f, 0.45f, 0.35f) };
		weather.skyTextures = new Texture[] { Levels.Blank("sky_midday", 4, 4), Levels.Blank("sky_rain", 4, 4), Levels.Blank("sky_sunset", 4, 4) };
		weather.skyMaterial = Levels.Material("sky", weather.skyTextures[0]);
		weather.rain = Levels.Blank("rain", 64, 64);
		weather.rainSpeed = new Vector2(0f, -40f);

		// Music: 0 stable, 1 barrel, 2 calf, 3 show. Clicks: 0 click, 1 buy. Eating: 1 water, 0 the
		// rest. Care: groom, clamp, shower, shower2, broom, toothbrush, happyness.
		HorseEventingSounds sounds = root.AddComponent<HorseEventingSounds>();
		sounds.applauseClip = Levels.Sounds("applause", 2);
		sounds.calfClips = Levels.Sounds("calf", 2);
		sounds.musicClips = Levels.Sounds("music", 4);
		sounds.rainClip = Levels.Sound("rain");
		sounds.ambientClip = Levels.Sound("ambient");
		sounds.crowdBadClip = Levels.Sound("crowd_bad");
		sounds.jingleClip = Levels.Sound("jingle");
		sounds.happyClip = Levels.Sound("happy");
		sounds.barrelClip = Levels.Sound("barrel");
		sounds.trophyClip = Levels.Sound("trophy");
		sounds.rewardEnterClip = Levels.Sound("reward_enter");
		sounds.rewardXpBarClip = Levels.Sound("reward_xp_bar");
		sounds.rewardLevelUpClip = Levels.Sound("reward_level_up");
		sounds.rewardPrizeClip = Levels.Sound("reward_prize");
		sounds.rewardAchievOkClip = Levels.Sound("reward_mission_ok");
		sounds.rewardAchievKoClip = Levels.Sound("reward_mission_ko");
		sounds.eatClips = Levels.Sounds("eat", 2);
		sounds.careClips = Levels.Sounds("care", 7);
		sounds.clickClips = Levels.Sounds("click", 2);

		root.AddComponent<RewardParameters>();
	}
}
