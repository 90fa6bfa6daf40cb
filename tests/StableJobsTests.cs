/*
 * Tests the stable page's own jobs after the tutorial. Each test starts a Session through Stable,
 * which puts TutorialStep -1 ahead of the test's prefs so the game opens past the tutorial. The
 * tests then drive the game with host command strings, some kept as named click spots. They check
 * the screen listing, GameInterface, InterfaceController, SoundsManager or scene objects. Saving
 * is proved by Restart, which quits so the game saves and then starts again on the same prefs
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The stable's own jobs once the tutorial is done: renaming the horse, the settings page, the
/// trophies page, turning the horse, showing the rider, the portal's links.
/// </summary>
public class StableJobsTests
{
	/// <summary>
	/// These click spots are shared by several tests; Done is the spot the tests use to leave the
	/// settings and trophies pages back to the main page.
	/// </summary>
	const string NamePlate = "click 0.12 0.045";
	const string Settings = "click 0.035 0.88";
	const string Trophies = "click 0.1 0.88";
	const string Done = "click 0.5 0.95";
	const string Rider = "click 0.83 0.92";

	static Session Stable(params object[] prefs)
	{
		// This makes room for two more slots: Stable("Money", 500) gives { "TutorialStep", -1,
		// "Money", 500 }, and Session saves the pairs in that order.
		object[] all = new object[prefs.Length + 2];
		all[0] = "TutorialStep";
		all[1] = -1;
		prefs.CopyTo(all, 2);
		return new Session(all);
	}

	/// <summary>PlayerBase's turn about y, in degrees from -180 to 180.</summary>
	static float Turn()
	{
		float y = GameObject.Find("PlayerBase").transform.localEulerAngles.y;
		// localEulerAngles.y comes back between 0 and 360, so values above 180 are folded down:
		// 321.6 becomes -38.4, the angle the drag test expects.
		return y > 180f ? y - 360f : y;
	}

	[Fact]
	public void TheNamePlateRenamesTheHorseForGood()
	{
		using (Session game = Stable()) {
			game.Run(NamePlate, "type Blaze", "key return");
			Assert.NotNull(game.Button("Blaze"));
			// Checking again after Restart proves the new name was saved, not only shown.
			game.Restart();
			Assert.NotNull(game.Button("Blaze"));
		}
	}

	[Theory]
	[InlineData("key return")]
	[InlineData("click 0.5 0.5")]
	public void AnEmptyNameFallsBackToTheDefaultName(string end)
	{
		// Five backspaces clear the five letters of Blaze; Star is the name the game falls back
		// to, and HorseNameChanged turns false with it, both still so after Restart.
		using (Session game = Stable("HorseName", "Blaze", "HorseNameChanged", 1)) {
			game.Run(NamePlate, "key backspace", "key backspace", "key backspace", "key backspace", "key backspace", end);
			Assert.NotNull(game.Button("Star"));
			game.Restart();
			Assert.Equal("Star", GameInterface.Instance.HorseName);
			Assert.False(GameInterface.Instance.HorseNameChanged);
		}
	}

	[Fact]
	public void TheSettingsNameFieldRenamesAndDoneReturns()
	{
		using (Session game = Stable()) {
			// The settings name field holds the four letters of Star on this save, hence four
			// backspaces before typing Max.
			game.Run(Settings, "wait 0.2", "key backspace", "key backspace", "key backspace", "key backspace", "type Max", Done, "wait 0.2");
			Assert.Equal(InterfaceController.MainPage, InterfaceController.Instance.State);
			Assert.NotNull(game.Button("Max"));
			game.Restart();
			Assert.NotNull(game.Button("Max"));
		}
	}

	[Theory]
	[InlineData("click 0.578 0.268", "btn_music")]
	[InlineData("click 0.422 0.268", "btn_sounds")]
	public void SettingsTogglesSwapTheirButtonsAndTheSoundFlags(string toggle, string sprite)
	{
		// Each toggle is paired with its button's sprite prefix: the first click must show
		// _off_set and clear that one flag, the second must bring back _on_set with both flags on.
		using (Session game = Stable()) {
			game.Run(Settings, "wait 0.2", toggle);
			Assert.True(game.Shows(sprite + "_off_set"));
			Assert.False(game.Shows(sprite + "_on_set"));
			Assert.False(sprite == "btn_music" ? SoundsManager.Instance.MusicActive : SoundsManager.Instance.SoundsActive);
			game.Run(toggle);
			Assert.True(game.Shows(sprite + "_on_set"));
			Assert.True(SoundsManager.Instance.MusicActive && SoundsManager.Instance.SoundsActive);
		}
	}

	[Fact]
	public void DeletingProgressResetsTheGameAndRebuildsTheHorse()
	{
		// Equipping skin 01 instead of 00 makes the game write skin_01 to horse_skin_assets at
		// start, which is the value the delete must turn back to skin_00.
		using (Session game = Stable("Money", 500, "XpLevel", 3, "horse_skin_00_equipped", "false", "horse_skin_01_equipped", "true")) {
			Assert.Equal("skin_01", PlayerPrefs.GetString("horse_skin_assets"));
			game.Run(Settings, "wait 0.2", "click 0.5 0.7", "wait 0.2");
			Assert.True(game.Shows("Are you sure?"));
			// Clicking yes on the popup resets TutorialStep to 1, so Done then lands on the
			// tutorial's welcome text.
			game.Run("click 0.39 0.64", "wait 0.2");
			Assert.False(game.Shows("Are you sure?"));
			Assert.Equal(0, GameInterface.Instance.Money);
			Assert.Equal(0, GameInterface.Instance.XpLevel);
			Assert.Equal(1, GameInterface.Instance.TutorialStep);
			Assert.True(GameInterface.Instance.GetDressesByName("horse_skin_00").equipped);
			Assert.Equal("skin_00", PlayerPrefs.GetString("horse_skin_assets"));
			game.Run(Done, "wait 0.2");
			Assert.True(game.Shows("Welcome to your stable!"));
		}
	}

	[Fact]
	public void NoClosesTheDeletePopupAndKeepsTheProgress()
	{
		using (Session game = Stable("Money", 500)) {
			game.Run(Settings, "wait 0.2", "click 0.5 0.7", "wait 0.2");
			// The popup draws over the Options panel, which was made after it.
			List<string> screen = game.Screen();
			// Screen lines are compared by index, so the popup text's line must come after the
			// h_bgrightcap sprite line.
			Assert.True(screen.FindIndex(l => l.Contains("Are you sure?")) > screen.FindIndex(l => l.EndsWith("h_bgrightcap")));
			game.Run("click 0.61 0.64", "wait 0.2");
			Assert.False(game.Shows("Are you sure?"));
			Assert.NotNull(game.Button("Delete progress"));
			Assert.Equal(500, GameInterface.Instance.Money);
			// TutorialStep stays at the -1 that Stable saved.
			Assert.Equal(-1, GameInterface.Instance.TutorialStep);
		}
	}

	[Fact]
	public void TheTrophiesPageShowsTheSavedTrophiesAndTheirConditions()
	{
		// Trophies0 and Trophies6 are saved as won; the page shows achievement_1 and achievement_7
		// for them and ghost sprites next to them, so each sprite number is the pref index plus
		// one.
		using (Session game = Stable("Trophies0", 1, "Trophies6", 1)) {
			game.Run(Trophies, "wait 0.2");
			Assert.True(game.Shows("Objects_atlas/achievement_1"));
			Assert.True(game.Shows("Objects_atlas/achievement_ghost_2"));
			Assert.True(game.Shows("Objects_atlas/achievement_7"));
			Assert.True(game.Shows("Objects_atlas/achievement_ghost_8"));
			game.Run("move 0.56 0.33", "wait 0.1");
			Assert.True(game.Shows("Make your horse perfectly happy"));
			Assert.True(game.Shows("achievement_glow"));
			game.Run(Done, "wait 0.2");
			Assert.Equal(InterfaceController.MainPage, InterfaceController.Instance.State);
		}
	}

	/// <summary>The 4x2 grid: rows are 0.138 tall from y 0.275, columns 0.114 wide from x 0.506.</summary>
	[Theory]
	[InlineData(0.56, 0.40, "Make your horse perfectly happy", null)]
	[InlineData(0.56, 0.42, "Own every item for your horse", null)]
	[InlineData(0.79, 0.50, "Reach level", "\"10\"")]
	[InlineData(0.90, 0.50, "Reach level", "\"20\"")]
	[InlineData(0.30, 0.50, null, null)]
	public void HoveringATrophyShowsItsCondition(double x, double y, string condition, string level)
	{
		// By the grid above, x 0.56 lies in column one (0.506 to 0.62), 0.79 in column three and
		// 0.90 in column four; y 0.40 is row one (0.275 to 0.413), while 0.42 and 0.50 are row
		// two; x 0.30 misses the grid.
		using (Session game = Stable()) {
			// FormattableString.Invariant keeps the decimal point a dot whatever the current
			// culture is.
			game.Run(Trophies, "wait 0.2", FormattableString.Invariant($"move {x} {y}"), "wait 0.1");
			// The glow and the h_star sprite must also be absent when the row has no condition or
			// level.
			Assert.Equal(condition != null, game.Shows("achievement_glow"));
			Assert.Equal(level != null, game.Shows("Offgame_atlas/h_star"));
			if (condition != null)
				Assert.True(game.Shows(condition));
			if (level != null)
				Assert.True(game.Shows(level));
		}
	}

	[Theory]
	[InlineData(0.29, 0.795, 1)]
	[InlineData(0.666, 0.795, -1)]
	public void HoldingARotateButtonTurnsTheHorseWhileHeld(double x, double y, int sign)
	{
		// Holding for 0.5 s must turn the horse about 60 degrees, positive for the left button;
		// after up, another 0.5 s must leave the angle in the same range.
		using (Session game = Stable()) {
			game.Run(FormattableString.Invariant($"move {x} {y}"), "down", "wait 0.5");
			Assert.InRange(Turn() * sign, 55f, 65f);
			game.Run("up", "wait 0.5");
			Assert.InRange(Turn() * sign, 55f, 65f);
		}
	}

	[Theory]
	[InlineData(0.35, -38.4f)]
	[InlineData(0.05, 0f)]
	public void DraggingInTheMiddleBandTurnsTheHorse(double from, float turn)
	{
		// The drag moves in three steps of 0.05: from 0.35 it ends at 0.50 with the horse near
		// -38.4 degrees, while a drag starting at 0.05 must leave it at 0.
		using (Session game = Stable()) {
			game.Run(FormattableString.Invariant($"move {from} 0.5"), "wait 0.1", "down");
			for (int i = 1; i <= 3; i++)
				game.Run(FormattableString.Invariant($"move {from + 0.05 * i} 0.5"), "wait 0.1");
			game.Run("up");
			Assert.InRange(Turn(), turn - 1f, turn + 1f);
		}
	}

	[Theory]
	[InlineData("click 0.5 0.6", true)]
	[InlineData("down,wait 0.3,up", false)]
	public void OnlyAShortTapPlaysTheHeadAnimation(string press, bool plays)
	{
		using (Session game = Stable()) {
			// The horse's Animation is fetched first; the press string is split on commas into
			// separate commands, so the second case holds for 0.3 s before up.
			Animation horse = GameObject.Find("PlayerBase").transform.Find("horse").animation;
			game.Run("move 0.5 0.6");
			game.Run(press.Split(','));
			game.Run("wait 0.1");
			Assert.Equal(plays, horse.IsPlaying("randomHead") || horse.IsPlaying("randomHorseGirl"));
		}
	}

	[Fact]
	public void TheRiderButtonHidesAndShowsTheRiderAndTheMainPageKeepsIt()
	{
		using (Session game = Stable()) {
			// The rider button moves the girl object to y -10 and back to 0 and swaps
			// horseJockey_off and horseJockey_on; a trip through settings and back must keep the
			// rider hidden.
			game.Run(Rider, "wait 0.1");
			Assert.True(game.Shows("horseJockey_off"));
			Assert.Equal(-10f, GameObject.Find("girl").transform.position.y);
			game.Run(Settings, "wait 0.2", Done, "wait 0.2");
			Assert.True(game.Shows("horseJockey_off"));
			Assert.Equal(-10f, GameObject.Find("girl").transform.position.y);
			game.Run(Rider, "wait 0.1");
			Assert.True(game.Shows("horseJockey_on"));
			Assert.Equal(0f, GameObject.Find("girl").transform.position.y);
		}
	}

	[Theory]
	[InlineData("click 0.85 0.67", "more-games")]
	[InlineData("click 0.5 0.97", "add-to-your-site")]
	public void ThePortalButtonsOpenTheirLinks(string button, string page)
	{
		// Output is captured only after the Session has started, so start-up prints are left out,
		// and the console is restored in finally even when the game or Dispose throws; exactly one
		// OpenURL line is expected.
		TextWriter stdout = Console.Out;
		StringWriter printed = new StringWriter();
		try {
			using (Session game = Stable()) {
				Console.SetOut(printed);
				game.Run(button);
			}
		} finally {
			Console.SetOut(stdout);
		}
		Assert.Equal("OpenURL " + FirstLevel.PortalUrl + page, printed.ToString().Trim());
	}
}
