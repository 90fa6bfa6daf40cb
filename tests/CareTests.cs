/*
 * UI-driven checks of the stable's care page, each built on a Session started from a few saved
 * prefs, then driven by clicks, pointer moves and waits at fixed screen fractions, then read back
 * through the game's singletons, PlayerPrefs and the lines Screen returns. The prefs always mark
 * the tutorial done, and Owning adds an owned item with its count so a test can pick it up.
 * MinutesAgo turns a span into a save timestamp, so a test can set lock times and last-played
 * times in the past and check the lock timers and the mood decay they drive.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The care page: rubbing care items, cure items, feeding, the mood over time, and the
/// progress saved and loaded.
/// </summary>
public class CareTests
{
	/// <summary>
	/// The main page's care button; the tests wait a second after it before touching any cell.
	/// </summary>
	const string Care = "click 0.858 0.55";
	/// <summary>
	/// The second tab of the care page; FeedCell is only valid after this click.
	/// </summary>
	const string FeedTab = "click 0.66 0.18";
	// The horse on the care page (camera 1), as fractions of the screen.
	const string Body = "move 0.45 0.5", Muzzle = "move 0.26 0.39", FrontLegs = "move 0.34 0.60", RearLegs = "move 0.49 0.60", Ground = "move 0.3 0.85";
	// The centres of the nine cells of the care tab (ten items, a scroll bar) and of the feed tab (eight).
	static readonly string[] CareCell = { "", "0.58 0.32", "0.70 0.32", "0.82 0.32", "0.58 0.47", "0.70 0.47", "0.82 0.47", "0.58 0.61", "0.70 0.61", "0.82 0.61" };
	/// <summary>
	/// The unused first entry of both arrays makes the indexes one-based, so CareCell[9] is the
	/// ninth cell.
	/// </summary>
	static readonly string[] FeedCell = { "", "0.60 0.32", "0.72 0.32" };

	static GameInterface.Item Item(string name)
	{
		return GameInterface.Instance.GetItemByName(name);
	}

	static Animation HorseAnimation()
	{
		return GameObject.Find("World/Player/PlayerBase/horse").animation;
	}

	/// <summary>
	/// The first six slots are always the tutorial flag, the owned flag stored as the string "true"
	/// and the count; caller prefs follow from index 6.
	/// </summary>
	static Session Owning(string item, int count, params object[] prefs)
	{
		object[] all = new object[prefs.Length + 6];
		new object[] { "TutorialStep", -1, item + "_owned", "true", item + "_count", count }.CopyTo(all, 0);
		prefs.CopyTo(all, 6);
		return new Session(all);
	}

	static int MinutesAgo(double minutes)
	{
		// A timestamp the given minutes before now; fractions work, so 0.5 gives 30 seconds ago.
		return (int)(GameInterface.DateTimeToTimestamp(DateTime.UtcNow) - minutes * 60);
	}

	[Fact]
	public void RubbingTheBodyBrushOnTheBodyCaresForTheHorseAndLocksTheBrush()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			// Pick up the first care item (the body brush), press, move onto the body and hold
			// there for a second.
			game.Run(Care, "wait 1", "move " + CareCell[1], "down", Body, "wait 1");
			Assert.True(GameObject.Find("MouseParticle").GetComponent<ParticleSystem>().isPlaying);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)), s => ((AudioSource)s).isPlaying && ((AudioSource)s).clip.name == "care_0");
			// After the first second the mood still reads the default 55; a second more takes it
			// to 63, and that value is already in the saved MoodLevel pref.
			Assert.Equal(55f, GameInterface.Instance.MoodLevel, 0);
			game.Run("wait 1");
			Assert.Equal(63f, GameInterface.Instance.MoodLevel, 0);
			Assert.Equal(63f, PlayerPrefs.GetFloat("MoodLevel"), 0);
			Assert.True(game.Shows("Objects_atlas/item_small_gh"));
			// Either reading of the lock timer is accepted, because it may tick from 30 to 29
			// between the use and the check.
			Assert.True(game.Shows("\"00:30\"") || game.Shows("\"00:29\""));
			Assert.True(Item("bodybrush").timeStamp > MinutesAgo(1));
			// The icon flies off toward the status panel and is gone after a second.
			game.Run("up");
			// Right after release the bodybrush icon appears twice, once in its cell and once
			// flying.
			Assert.Equal(2, game.Screen().FindAll(line => line.EndsWith("Objects_atlas/bodybrush")).Count);
			game.Run("wait 1");
			Assert.Single(game.Screen().FindAll(line => line.EndsWith("Objects_atlas/bodybrush")));
		}
	}

	[Theory]
	[InlineData("bodybrush", 1, Body, true)]
	[InlineData("bodybrush", 1, Muzzle, false)]
	[InlineData("broom", 2, Ground, true)]
	[InlineData("broom", 2, Body, false)]
	[InlineData("toothbrush", 7, Muzzle, true)]
	[InlineData("toothbrush", 7, FrontLegs, false)]
	[InlineData("clamp", 6, RearLegs, true)]
	[InlineData("clamp", 6, Body, false)]
	[InlineData("shower", 4, FrontLegs, true)]
	public void ACareItemIsUsedOnlyOnItsZones(string item, int cell, string zone, bool used)
	{
		// A count of 2 lets the check below tell a bought item that was used (count 1) from one
		// left alone.
		using (Session game = Owning(item, 2)) {
			game.Run(Care, "wait 1", "move " + CareCell[cell], "down", zone, "wait 2", "up", "wait 0.5");
			// Each case starts at the default mood of 55, so a mood above 60 shows the item took
			// effect.
			Assert.Equal(used, GameInterface.Instance.MoodLevel > 60f);
			// A used item either has a fresh lock timestamp or has lost one from its count; an
			// unused one has neither.
			Assert.Equal(used, Item(item).timeStamp > MinutesAgo(1) || Item(item).count == 1);
		}
	}

	[Theory]
	[InlineData(RearLegs, true)]
	[InlineData(FrontLegs, false)]
	public void ACureItemDroppedOnItsZoneShowsOnTheHorseForTwoSeconds(string zone, bool used)
	{
		// curehorse_01 is for the rear legs, in the ninth cell.
		using (Session game = Owning("curehorse_01", 1)) {
			// The third attachable's bone is where the rear-leg cure icon is hung.
			Transform bone = GameObject.Find("Player").GetComponent<AssetComponent>().listAttachables[2].bone;
			game.Run(Care, "wait 1", "move " + CareCell[9], "down", zone, "up", "wait 0.5");
			Assert.Equal(used, bone.Find("head_care_back_band") != null);
			// With a count of 1 a successful use leaves the item no longer owned.
			Assert.Equal(used, !Item("curehorse_01").owned);
			Assert.Equal(used, GameInterface.Instance.MoodLevel > 60f);
			game.Run("wait 2");
			// Whether or not the cure was used, the icon is gone two seconds later.
			Assert.Null(bone.Find("head_care_back_band"));
		}
	}

	[Fact]
	public void ACureItemUsedAgainWhileShownKeepsOneIconForTwoSecondsMore()
	{
		using (Session game = Owning("curehorse_01", 2)) {
			Transform bone = GameObject.Find("Player").GetComponent<AssetComponent>().listAttachables[2].bone;
			// The second drop comes a second after the first; the check comes 2.5 s after the
			// first drop, when the first two-second display alone would have ended.
			game.Run(Care, "wait 1", "move " + CareCell[9], "down", RearLegs, "up", "wait 1", "move " + CareCell[9], "down", RearLegs, "up", "wait 1.5");
			Assert.NotNull(bone.Find("head_care_back_band"));
			// At 3.5 s after the first drop, and so 2.5 s after the second, the icon has gone.
			game.Run("wait 1");
			Assert.Null(bone.Find("head_care_back_band"));
		}
	}

	[Fact]
	public void AnAppleDroppedOnTheHorseIsEatenFromTheBucket()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			Transform bucket = GameObject.Find("bucket").transform;
			game.Run(Care, "wait 1", FeedTab, "move " + FeedCell[1], "down", Body, "up");
			// The bucket sits at height 0 while the horse eats and returns to -10 about five
			// seconds later.
			Assert.Equal(0f, bucket.position.y);
			Assert.True(HorseAnimation().IsPlaying("stableBucketStart"));
			// The apple raises the default mood of 55 to 61, and the bucket's contents are saved
			// under bucket_bucket_assets.
			Assert.Equal(61f, GameInterface.Instance.MoodLevel, 0);
			Assert.Equal("bucket_apple", PlayerPrefs.GetString("bucket_bucket_assets"));
			game.Run("wait 2");
			Assert.True(HorseAnimation().IsPlaying("stableBucketLoop"));
			game.Run("wait 3");
			Assert.Equal(-10f, bucket.position.y);
			Assert.True(HorseAnimation().IsPlaying("stableIdle"));
		}
	}

	[Theory]
	[InlineData("apple", 1, 0, 0, true, true)]   // free: locked for a while
	[InlineData("carrot", 2, 1, 0, false, false) ] // bought: the last one used up
	[InlineData("carrot", 2, 2, 1, true, false)]
	public void UsingAnItemLocksAFreeOneAndUsesUpABoughtOne(string item, int cell, int count, int left, bool owned, bool locked)
	{
		// Rows: a free apple with count 0 stays owned and gets locked; one bought carrot is used
		// up; of two carrots one remains.
		using (Session game = Owning(item, count)) {
			game.Run(Care, "wait 1", FeedTab, "move " + FeedCell[cell], "down", Body, "up", "wait 0.5");
			Assert.Equal(left, Item(item).count);
			Assert.Equal(owned, Item(item).owned);
			Assert.Equal(locked, game.Shows("item_small_gh"));
			// A locked cell can't be picked up again.
			game.Run("move " + FeedCell[cell], "down", Body, "up", "wait 0.5");
			// A second use takes one more only when the item is neither locked nor used up: two
			// carrots go 2 to 1 to 0.
			Assert.Equal(locked || !owned ? left : left - 1, Item(item).count);
		}
	}

	[Theory]
	[InlineData(30, true)]
	[InlineData(36, false)]
	public void AFreeItemStaysLockedForItsDurationAfterItsLastUse(int secondsAgo, bool locked)
	{
		// The apple locks for 35 s; the lock is real time, saved with the progress.
		using (Session game = new Session("TutorialStep", -1, "apple_timestamp", MinutesAgo(secondsAgo / 60.0))) {
			game.Run(Care, "wait 1", FeedTab);
			// 30 seconds into the 35-second lock leaves about 5 s, shown as 00:05 or 00:04; at 36
			// seconds the lock has run out.
			Assert.Equal(locked, game.Shows("item_small_gh"));
			Assert.Equal(locked, game.Shows("\"00:05\"") || game.Shows("\"00:04\""));
		}
	}

	[Fact]
	public void ReachingFullMoodMakesTheHorseHappyAndGrantsTheFirstTrophy()
	{
		using (Session game = new Session("TutorialStep", -1, "MoodLevel", 95f)) {
			// Two seconds of brushing from a mood of 95 reach the cap of 100.
			game.Run(Care, "wait 1", "move " + CareCell[1], "down", Body, "wait 2", "up", "wait 0.5");
			Assert.Equal(100f, GameInterface.Instance.MoodLevel, 1);
			// At full mood the hunger level reads 97.5.
			Assert.Equal(97.5f, GameInterface.Instance.HungerLevel);
			Assert.Equal(1, GameInterface.Instance.GameplayTrophies[0]);
			// The first trophy is set in memory and saved under Trophies0.
			Assert.Equal(1, PlayerPrefs.GetInt("Trophies0"));
		}
	}

	[Fact]
	public void AnHourAwayMakesTheHorseSadAndCaringCheersItUp()
	{
		using (Session game = new Session("TutorialStep", -1, "MoodLevel", 55f, "LastTimePlayed", MinutesAgo(60))) {
			// Sixty minutes at the slow rate: 55 - 60 x 0.131 x 0.675 is about 49.69.
			float mood = 55f - 60f * 0.131f * 0.675f;
			// The range lets the mood sit up to 0.1 below the figure but only 0.01 above it.
			Assert.InRange(GameInterface.Instance.MoodLevel, mood - 0.1f, mood + 0.01f);
			Assert.True(HorseAnimation().IsPlaying("idleSad"));
			Rect full = UIManager.Instance.GetOverlayRect("Offgame_atlas", "h_happybar");
			// The expected screen line of the mood bar: its width is the mood's share of the full
			// bar, floored, divided by 640 and printed with three decimals beside the height
			// 0.027.
			string bar = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.000} 0.027  Offgame_atlas/h_happybar", Mathf.Floor(mood / 100f * full.width) / 640f);
			Assert.Contains(game.Screen(), line => line.EndsWith(bar));
			// The next check, 5 s later, reads the saved mood again.
			PlayerPrefs.SetFloat("MoodLevel", 70f);
			// Waiting past the five-second check lets the game read the pref set above.
			game.Run("wait 5.5");
			Assert.Equal(70f, GameInterface.Instance.MoodLevel, 1);
			Assert.True(HorseAnimation().IsPlaying("stableIdle"));
		}
	}

	[Theory]
	[InlineData(5, 55f - 5 * 0.131f * 4.5f)]
	[InlineData(10, 55f - 10 * 0.131f * 0.675f)]
	[InlineData(60 * 24 * 30, 0f)]
	public void MoodFallsFastForNineMinutesThenSlowlyAndNeverBelowZero(double minutes, float mood)
	{
		// With no MoodLevel pref the mood decays from the default 55.
		using (Session game = new Session("TutorialStep", -1, "LastTimePlayed", MinutesAgo(minutes))) {
			Assert.InRange(GameInterface.Instance.MoodLevel, mood - 0.1f, mood + 0.01f);
		}
	}

	[Theory]
	[InlineData(9.9f, "horse_skin_00", "dirt_2")]
	[InlineData(24.9f, "horse_skin_00", "dirt_1")]
	[InlineData(49.9f, "horse_skin_00", "dirt_0")]
	[InlineData(50f, "horse_skin_00", null)]
	[InlineData(9.9f, "horse_skin_10", "dirt_5")] // the dark coats have their own dirt
	public void TheCleanLevelPicksTheDirtOnTheHorse(float clean, string coat, string dirt)
	{
		// The prefs unequip the default coat, then own and equip the given one, so the dirt
		// texture for that coat is chosen.
		using (Session game = new Session("TutorialStep", -1, "CleanLevel", clean, "horse_skin_00_equipped", "false", coat + "_owned", "true", coat + "_equipped", "true")) {
			Renderer renderer = GameObject.Find("World/Player/PlayerBase/horse/horse_dirt").renderer;
			// Rows: just below 10, 25 and 50 give dirt_2, dirt_1 and dirt_0; at 50 the dirt
			// renderer is switched off.
			Assert.Equal(dirt != null, renderer.enabled);
			if (dirt != null)
				Assert.Equal(dirt, renderer.material.mainTexture.name);
		}
	}

	[Fact]
	public void ProgressSurvivesQuittingAndStartingAgain()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			GameInterface gi = GameInterface.Instance;
			// Each value changed here is read back after the restart below.
			gi.Money = 321;
			gi.Xp = 42;
			gi.XpLevel = 3;
			gi.HorseName = "Blaze";
			gi.TutorialStep = 7;
			Item("carrot").count = 3;
			Item("carrot").owned = true;
			gi.GetDressesByName("horse_skin_02").owned = true;
			gi.EquippDress(gi.GetDressesByName("horse_skin_02"));
			gi.ColorDress(gi.GetDressesByName("horse_socks_01"), GameInterface.Dresses.ColorStringToColor("020020090"));
			gi.barrelMedals[1] = 2;
			gi.GameplayTrophies[6] = 1;
			gi.GameplayVictories[4] = 1;
			// The instance is read again so the checks run against what the restart loaded.
			game.Restart();
			gi = GameInterface.Instance;
			Assert.Equal(new object[] { 321, 42, 3, "Blaze", 7, 3, true },
				new object[] { gi.Money, gi.Xp, gi.XpLevel, gi.HorseName, gi.TutorialStep, Item("carrot").count, Item("carrot").owned });
			Assert.True(gi.GetDressesByName("horse_skin_02").equipped);
			Assert.False(gi.GetDressesByName("horse_skin_00").equipped);
			Assert.Equal("020020090", gi.GetDressesByName("horse_socks_01").GetColorString());
			// Difficulties without a medal read -1; only the medium medal set above survives.
			Assert.Equal(new int[] { -1, 2, -1 }, gi.barrelMedals);
			Assert.Equal(1, gi.GameplayTrophies[6]);
			Assert.Equal(1, gi.GameplayVictories[4]);
			// The saved horse name appears as a button on the main page.
			Assert.NotNull(game.Button("Blaze"));
		}
	}
}
