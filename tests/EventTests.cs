/*
 * UI-driven checks of the events, each starting a Session from saved prefs and playing it with
 * clicks, held keys and waits. Rider marks the barrel race's help as seen, so that the course
 * scripts run without the help popup. ToEasyBarrel and EasyCourse give the path through the easy
 * barrel race, and the checks read the race, the master clock, the missions and the screen. Reward
 * sets RewardParameters and switches the interface state directly, so the medal, coin, XP and
 * trophy rules can be tested without riding a race.
 */
using DALTETEC.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// The events as a player runs them: choosing one, the briefing, the barrel race, pause, help and
/// quit, the missions and the reward screen; then the rules they rest on.
/// </summary>
public class EventTests
{
	/// <summary>From the main page to the easy barrel race's briefing.</summary>
	static readonly string[] ToEasyBarrel = { "click 0.858 0.30", "wait 1", "click 0.166 0.597", "wait 4" };
	/// <summary>The easy barrel course, from the briefing's Play on (the help seen before).</summary>
	static readonly string[] EasyCourse = { "click 0.5 0.94", "wait 0.5", "key up 7.85", "key x", "key up 9.9", "key x", "key up 9.9", "key x", "key up 4" };
	/// <summary>
	/// The bottom bar's pause, help and exit buttons, used during a race.
	/// </summary>
	const string Pause = "click 0.196 0.973", Help = "click 0.141 0.973", Exit = "click 0.251 0.973";

	/// <summary>A finished tutorial, the race's help already seen, and the given prefs.</summary>
	static Session Rider(params object[] prefs)
	{
		// Four fixed slots, the tutorial flag and the race's played flag, come before the caller's
		// prefs.
		object[] all = new object[prefs.Length + 4];
		all[0] = "TutorialStep";
		all[1] = -1;
		all[2] = "GameplayPlayed0";
		all[3] = 1;
		prefs.CopyTo(all, 4);
		return new Session(all);
	}

	/// <summary>The time of the last save, for prefs whose mood must not decay.</summary>
	static int Now { get { return (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	/// <summary>
	/// The master time source, whose pause flag and total time show whether the game clock runs.
	/// </summary>
	static TimeSource Clock { get { return TimeManager.Instance.MasterSource; } }

	static Gameplay Race { get { return GameObject.Find("Game").GetComponent<Gameplay>(); } }

	static Transform Horse { get { return GameObject.Find("Game").GetComponent<Game>().GetPlayer().transform; } }

	/// <summary>The HUD's cone counter shows this number.</summary>
	static bool Counter(Session game, int cones)
	{
		// Finds the HUD cone counter by its place: a text line at x 0.8, at y 0.095, ending with
		// the quoted count.
		return game.Screen().Exists(l => l.StartsWith("text    0.8") && l.Contains(" 0.095 ") && l.EndsWith("\"" + cones + "\""));
	}

	[Theory]
	[InlineData(0, 55f, "Reach level ")]
	[InlineData(20, 10f, "Your horse must be this happy")]
	public void LockedEventsAreDisabledAndTellWhyOnHover(int level, float mood, string why)
	{
		// LastTimePlayed set to now keeps the mood at the given value while loading.
		using (Session game = new Session("TutorialStep", -1, "XpLevel", level, "MoodLevel", mood, "LastTimePlayed", Now)) {
			// Hovering over the medium event shows its lock reason.
			game.Run("click 0.858 0.30", "wait 1", "move 0.15 0.69", "wait 0.2");
			// Rows: level 0 fails on level; level 20 with a mood of 10 fails on mood.
			Assert.Contains("disabled", game.Button("Medium"));
			Assert.True(game.Shows(why));
			game.Run("click 0.15 0.69", "wait 1");
			// Clicking a disabled event leaves the event page in place.
			Assert.Equal(InterfaceController.EventPage, InterfaceController.Instance.State);
		}
	}

	[Fact]
	public void AFreeEventLoadsTheRaceWithTwoMissionsOfDifferentKinds()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			game.Run("click 0.858 0.30", "wait 1");
			game.Run("click 0.166 0.597", "wait 4");
			Assert.Equal("barrel", Application.loadedLevelName);
			Assert.Equal(InterfaceController.BarrelPage, InterfaceController.Instance.State);
			// Two barrel missions from two of the groups {0 1 2}, {3}, {4 5}.
			int[] missions = GameInterface.Instance.CurrentAchievements;
			// Maps each mission id to its group: ids 1 and 4 give groups 0 and 2, so those two
			// missions could be drawn together, but 0 and 2 could not.
			int[] group = { 0, 0, 0, 1, 2, 2 };
			Assert.NotEqual(group[missions[0]], group[missions[1]]);
		}
	}

	[Fact]
	public void TheBriefingRunsUnpausedAndPlayShowsTheHudThenTheHelpTheFirstTime()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			game.Run(ToEasyBarrel);
			Assert.True(game.Shows("Missions"));
			// The briefing shows 00:32, the time at which the medal test below still awards gold
			// on the easy race.
			Assert.True(game.Shows("00:32"));
			Assert.False(game.Shows("/ 6"));
			Assert.False(Clock.IsPaused);
			game.Run("click 0.5 0.94", "wait 0.5");
			Assert.False(game.Shows("Missions"));
			Assert.True(game.Shows("/ 6"));
			Assert.True(game.Shows("Jump over the barrels"));
			// On a first play the help opens with the clock paused, and the played flag is saved.
			Assert.True(Clock.IsPaused);
			Assert.Equal(1, PlayerPrefs.GetInt("GameplayPlayed0"));
			// Closing the help and riding two seconds shows the clock resumed and race time
			// counting.
			game.Run("click 0.498 0.663", "key up 2");
			Assert.False(Clock.IsPaused);
			Assert.True(Race.gameplayTime > 1f);
		}
	}

	[Fact]
	public void TheEasyCourseCountsEveryConeStopsTheClockAndLoadsTheRewardPage()
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			game.Run(EasyCourse);
			Assert.False(game.Shows("Jump over the barrels"));
			Assert.True(Counter(game, 6));
			Assert.True(game.Shows("Finished!"));
			Assert.Equal(0, Race.barrelsHit);
			float time = Race.gameplayTime;
			game.Run("wait 3");
			// The race clock stops at the finish; the level changes to the stable only between
			// three and six seconds later.
			Assert.Equal(time, Race.gameplayTime);
			Assert.Equal("barrel", Application.loadedLevelName);
			game.Run("wait 3");
			Assert.Equal("stable", Application.loadedLevelName);
			Assert.Equal(InterfaceController.RewardPage, InterfaceController.Instance.State);
		}
	}

	[Fact]
	public void RidingIntoABarrelShowsTheFlyerAndCountsAMistake()
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			// Riding nine seconds without jumping runs into the first barrel.
			game.Run("click 0.5 0.94", "key up 9");
			Assert.True(Counter(game, 1));
			Assert.True(game.Shows("Barrel hit!"));
			Assert.Equal(1, Race.barrelsHit);
			// A barrel hit fails the first mission at once.
			Assert.Equal(GameInterface.Achievement.state.failed, GameInterface.Instance.achievementsList[0].currentState);
			game.Run("wait 2");
			Assert.False(game.Shows("Barrel hit!"));
		}
	}

	[Fact]
	public void PauseHelpAndExitStopTheClockAndYesLeavesForTheMainPage()
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			game.Run("click 0.5 0.94", "key up 2", Pause);
			Assert.True(game.Shows("Game paused"));
			// Time, race time and horse position are taken when paused and must not change during
			// the wait.
			float time = Clock.TotalTime, raced = Race.gameplayTime;
			Vector3 horse = Horse.position;
			game.Run("wait 2");
			Assert.Equal(time, Clock.TotalTime);
			Assert.Equal(raced, Race.gameplayTime);
			Assert.Equal(horse, Horse.position);
			// Closing the pause message resumes the race.
			game.Run("click 0.488 0.66", "wait 1");
			Assert.False(game.Shows("Game paused"));
			Assert.True(Race.gameplayTime > raced);
			game.Run(Help);
			Assert.True(game.Shows("Jump over the barrels"));
			Assert.True(Clock.IsPaused);
			game.Run("click 0.498 0.663", Exit);
			Assert.True(game.Shows("Quit this event?"));
			Assert.True(Clock.IsPaused);
			// The right-hand choice of the quit dialog keeps the race and resumes the clock.
			game.Run("click 0.61 0.64");
			Assert.False(game.Shows("Quit this event?"));
			Assert.False(Clock.IsPaused);
			// The music and sound buttons turn both off, and the music button shows its off icon.
			game.Run("click 0.033 0.973", "click 0.088 0.973");
			Assert.True(game.Shows("btn_music_off"));
			Assert.False(SoundsManager.Instance.MusicActive);
			Assert.False(SoundsManager.Instance.SoundsActive);
			// The left-hand choice of the quit dialog leaves for the stable's main page.
			game.Run(Exit, "click 0.39 0.64", "wait 4");
			Assert.Equal("stable", Application.loadedLevelName);
			Assert.Equal(InterfaceController.MainPage, InterfaceController.Instance.State);
			Assert.NotNull(game.Button("Events"));
		}
	}

	[Fact]
	public void TheMissionsLeftOpenShowTheirRowsAtTheFinishForAWhile()
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			game.Run(EasyCourse);
			Assert.True(game.Shows("award_bg_large"));
			foreach (int id in GameInterface.Instance.CurrentAchievements)
				Assert.NotEqual(GameInterface.Achievement.state.none, GameInterface.Instance.achievementsList[id].currentState);
			// The mission rows shown at the finish are gone 2.7 s later.
			game.Run("wait 2.7");
			Assert.False(game.Shows("award_bg_large"));
		}
	}

	[Fact]
	public void TheRewardPagePaysTheGoldAndTheMissionsAndContinueReturns()
	{
		using (Session game = Rider("Money", 10)) {
			game.Run(ToEasyBarrel);
			game.Run(EasyCourse);
			// Adds up the prizes of the missions passed, for the expected money.
			int prizes = 0, passed = 0;
			foreach (int id in GameInterface.Instance.CurrentAchievements) {
				GameInterface.Achievement mission = GameInterface.Instance.achievementsList[id];
				if (mission.currentState == GameInterface.Achievement.state.passed) {
					prizes += mission.prize;
					passed++;
				}
			}
			game.Run("wait 14");
			Assert.True(game.Shows("h_goldbig"));
			// Easy gold: 50 + 2 x 50 coins, 22 + 2 x 2 XP, 5 more a passed mission, x 1.5 below level 2.
			Assert.Equal(10 + 150 + prizes, GameInterface.Instance.Money);
			// With one mission passed: (26 + 5) x 1.5 = 46.5, kept as 46 by the cast.
			Assert.Equal((int)((26 + 5 * passed) * 1.5f), GameInterface.Instance.Xp);
			Assert.Equal(2, GameInterface.Instance.barrelMedals[0]);
			Assert.Equal(1, PlayerPrefs.GetInt("Victories0"));
			Assert.True(game.Shows("\"150\""));
			game.Run("click 0.5 0.95", "wait 0.5");
			Assert.Equal(InterfaceController.MainPage, InterfaceController.Instance.State);
			Assert.NotNull(game.Button("Events"));
		}
	}

	/// <summary>
	/// Shows the reward page for a finished event as the stable shows it after the race.
	/// </summary>
	static void Reward(Session game, int type, int difficulty, float time, int moves)
	{
		// RewardParameters counts types and difficulties from 1, the tests from 0.
		RewardParameters.Instance.GameplayType = type + 1;
		RewardParameters.Instance.Difficulty = difficulty + 1;
		RewardParameters.Instance.GameplayTime = time;
		RewardParameters.Instance.DanceMoves = moves;
		// Setting the state shows the reward page directly; the wait lets it award.
		InterfaceController.Instance.State = InterfaceController.RewardPage;
		game.Run("wait 1");
	}

	[Theory]
	[InlineData(0, 0, 32f, 0, 2)]
	[InlineData(0, 0, 33.9f, 0, 1)]
	[InlineData(0, 0, 34f, 0, 0)]
	[InlineData(1, 0, 70f, 0, 1)]
	[InlineData(1, 0, 70.5f, 0, 0)]
	[InlineData(2, 0, 100f, 5, 2)]
	[InlineData(2, 1, 100f, 5, 1)]
	[InlineData(2, 1, 100f, 4, 0)]
	public void TheMedalGoesByTimeForRacesAndByMovesForTheShow(int type, int difficulty, float time, int moves, int medal)
	{
		using (Session game = new Session("TutorialStep", -1)) {
			Reward(game, type, difficulty, time, moves);
			// Indexed by type: barrel, calf, show.
			int[][] best = { GameInterface.Instance.barrelMedals, GameInterface.Instance.calfMedals, GameInterface.Instance.showMedals };
			Assert.Equal(medal, best[type][difficulty]);
			Assert.True(game.Shows(new string[] { "h_bronzebig", "h_silverbig", "h_goldbig" }[medal]));
			// Only gold counts as a victory, stored at type x 3 + difficulty: the medium show is
			// index 7.
			Assert.Equal(medal == 2 ? 1 : 0, GameInterface.Instance.GameplayVictories[type * 3 + difficulty]);
		}
	}

	[Theory]
	// mood, level, xp, passed mission (-1 none), money won, xp after, level after
	[InlineData(55f, 0, 0, -1, 150, 39, 0)]
	[InlineData(99f, 0, 0, -1, 200, 39, 0)]
	[InlineData(55f, 5, 0, 2, 250, 31, 5)]
	[InlineData(55f, 5, 90, -1, 150, 16, 6)]
	[InlineData(55f, 12, 90, -1, 150, 10, 13)]
	public void CoinsAndXpAddTheMedalTheMoodBonusAndThePassedMissions(float mood, int level, int xp, int passed, int won, int xpAfter, int levelAfter)
	{
		using (Session game = new Session("TutorialStep", -1, "MoodLevel", mood, "XpLevel", level, "Xp", xp, "LastTimePlayed", Now)) {
			// Missions 2 and 5 are made current, so passing id 2 counts toward the reward.
			GameInterface.Instance.CurrentAchievements = new int[] { 2, 5 };
			if (passed >= 0)
				GameInterface.Instance.achievementsList[passed].currentState = GameInterface.Achievement.state.passed;
			Reward(game, 0, 0, 30f, 0);
			Assert.Equal(won, GameInterface.Instance.Money);
			Assert.Equal(xpAfter, GameInterface.Instance.Xp);
			Assert.Equal(levelAfter, GameInterface.Instance.XpLevel);
			game.Run("wait 5");
			// The happy horse bonus shows only from a mood of 98.
			Assert.Equal(mood >= 98f, game.Shows("Happy horse"));
		}
	}

	[Fact]
	public void LevelTenAndGoldInEveryEasyEventGiveTheirTrophies()
	{
		// Gold is preset in the easy calf and show events (indexes 3 and 6); this barrel gold
		// completes index 0.
		using (Session game = new Session("TutorialStep", -1, "XpLevel", 9, "Xp", 90, "Victories3", 1, "Victories6", 1)) {
			Reward(game, 0, 0, 30f, 0);
			Assert.Equal(10, GameInterface.Instance.XpLevel);
			Assert.Equal(1, PlayerPrefs.GetInt("Trophies1"));
			Assert.Equal(1, PlayerPrefs.GetInt("Trophies6"));
			game.Run("wait 3");
			// The trophy images come in turn, with the level-up text between them.
			Assert.True(game.Shows("achievement_7"));
			Assert.True(game.Shows("\"up!\""));
			game.Run("wait 4");
			Assert.True(game.Shows("achievement_2"));
		}
	}

	[Theory]
	// a change of a current mission shows a row; others, or the same state again, show none
	[InlineData(0, 1, 0)]
	[InlineData(2, 2, 1)]
	public void OnlyAChangeOfACurrentMissionShowsARow(int id, int times, int rows)
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			game.Run("click 0.5 0.94", "wait 0.5");
			// Replaces the drawn missions after the race has started, so ids 0 and 2 are known.
			GameInterface.Instance.CurrentAchievements = new int[] { 2, 5 };
			for (int i = 0; i < times; i++)
				GameInterface.Instance.AchievementChange(id, GameInterface.Achievement.state.failed);
			game.Run("wait 0.1");
			Assert.Equal(rows, game.Screen().FindAll(l => l.Contains("award_lost")).Count);
		}
	}

	[Fact]
	public void TheFinishPassesTheOpenMissionsButFailsTheCountedOnes()
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			// Fails mission 0 before the course and finishes the level at once.
			GameInterface.Instance.AchievementChange(0, GameInterface.Achievement.state.failed);
			GameInterface.Instance.AchievementLevelCompleted();
			GameInterface.Achievement[] missions = GameInterface.Instance.achievementsList;
			Assert.Equal(GameInterface.Achievement.state.failed, missions[0].currentState);
			Assert.Equal(GameInterface.Achievement.state.passed, missions[1].currentState);
			// These missions end failed rather than passed at the finish.
			foreach (int id in new int[] { 5, 16, 17 })
				Assert.Equal(GameInterface.Achievement.state.failed, missions[id].currentState);
		}
	}

	[Fact]
	public void PausingDuringTheBriefingKeepsItAndPlayResumesWithoutStarting()
	{
		using (Session game = Rider()) {
			game.Run(ToEasyBarrel);
			game.Run(Pause);
			Assert.True(Clock.IsPaused);
			// A second press of pause restarts the clock, but the briefing stays up without the
			// play button or the HUD counter.
			game.Run(Pause, "wait 0.5");
			Assert.False(Clock.IsPaused);
			Assert.False(game.Shows("btn_play"));
			Assert.True(game.Shows("btn_pause"));
			Assert.True(game.Shows("Missions"));
			Assert.False(game.Shows("Game paused"));
			Assert.False(game.Shows("/ 6"));
		}
	}
}
