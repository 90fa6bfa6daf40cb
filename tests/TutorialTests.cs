/*
 * Walks the tutorial from a new save, and from saves set to a given TutorialStep, using host
 * commands. After each action Step checks the step number and the tooltip text taken from
 * SpilGames' string table. On the main page only, it also checks which big buttons are enabled.
 * Texts joins the quoted part of every text line so a tooltip can be searched in one string.
 */
using System.Linq;
using Xunit;

/// <summary>
/// The first play: tutorial steps 1 to 11 from a new save, and the steps' ways back.
/// </summary>
public class TutorialTests
{
	const string Dress = "click 0.858 0.425";
	const string Events = "click 0.858 0.3";
	const string Care = "click 0.858 0.55";
	const string Trophies = "click 0.1 0.88";
	const string Done = "click 0.5 0.95";

	/// <summary>The texts on screen, in order, joined by spaces.</summary>
	static string Texts(Session game)
	{
		// Each text line's content starts at its first quote; Substring keeps from there and Trim
		// drops the outer quotes.
		return string.Join(" ", game.Screen().Where(line => line.StartsWith("text")).Select(line => line.Substring(line.IndexOf('"')).Trim('"')));
	}

	/// <summary>Checks the step, its tooltip's text and which of the main page's big buttons are enabled.</summary>
	static void Step(Session game, int step, int tooltip, params string[] enabled)
	{
		Assert.Equal(step, GameInterface.Instance.TutorialStep);
		Assert.Contains(SpilGames.Instance.getString("first_play_loop_" + tooltip), Texts(game));
		// Other pages skip the button check: Button gives null for a caption not on screen, and
		// Contains on null would throw.
		if (InterfaceController.Instance.State == InterfaceController.MainPage) {
			foreach (string caption in new string[] { "Events", "Dress", "Care" })
				Assert.Equal(enabled.Contains(caption), !game.Button(caption).Contains("disabled"));
		}
	}

	[Fact]
	public void ANewSaveWalksTheTutorialToItsEnd()
	{
		using (Session game = new Session()) {
			Step(game, 1, 1, "Dress");
			game.Run(Dress, "wait 1");
			Step(game, 2, 2);
			game.Run("click 0.70 0.32", "wait 0.2", Done, "wait 1");
			Step(game, 3, 3);
			game.Run("click 0.12 0.045", "type Blaze", "key return", "wait 0.2");
			Step(game, 4, 4, "Events");
			game.Run(Events, "wait 1");
			Step(game, 5, 5);
			// This plays the first event through to its end; the reward page then shows at step 6
			// with no Continue button.
			game.Run("click 0.166 0.597", "wait 4", "click 0.5 0.94", "wait 0.5", "click 0.498 0.663", "wait 0.5",
				"key up 7.85", "key x", "key up 9.9", "key x", "key up 9.9", "key x", "key up 4", "wait 7");
			Assert.Equal(InterfaceController.RewardPage, InterfaceController.Instance.State);
			Assert.Equal(6, GameInterface.Instance.TutorialStep);
			Assert.Null(game.Button("Continue"));
			game.Run("wait 8");
			// After the 8 s wait the step is 7 while tooltip 6 is still the one shown.
			Step(game, 7, 6);
			game.Run(Done, "wait 1");
			Step(game, 7, 7, "Care");
			game.Run(Care, "wait 1");
			Step(game, 8, 8);
			game.Run("move 0.58 0.32", "down", "move 0.5 0.5", "wait 2", "up", "wait 0.5");
			Step(game, 9, 9);
			game.Run(Done, "wait 1");
			Step(game, 10, 10, "Events", "Dress", "Care");
			// Money is noted before the trophies visit so the 150 paid from step 10 to 11 can be
			// checked, both now and after Restart.
			int money = GameInterface.Instance.Money;
			game.Run(Trophies, "wait 0.5", Done, "wait 1");
			Step(game, 11, 11, "Events", "Dress", "Care");
			Assert.Equal(money + 150, GameInterface.Instance.Money);
			game.Run(Trophies, "wait 0.5");
			Assert.Equal(-1, GameInterface.Instance.TutorialStep);
			game.Restart();
			Assert.Equal(-1, GameInterface.Instance.TutorialStep);
			Assert.Equal(money + 150, GameInterface.Instance.Money);
		}
	}

	/// <summary>Leaving the dress, events or care page without doing the step's task.</summary>
	[Theory]
	[InlineData(1, Dress, 2, 1)]
	[InlineData(4, Events, 4, 4)]
	[InlineData(7, Care, 7, 7)]
	public void LeavingAPageUndoneKeepsOrUndoesTheStep(int step, string page, int after, int tooltip)
	{
		using (Session game = new Session("TutorialStep", step, "HorseNameChanged", 1)) {
			// Leaving the dress page undone still moves step 1 to 2 but keeps tooltip 1, while the
			// events and care pages keep their step.
			game.Run(page, "wait 1", Done, "wait 1");
			Step(game, after, tooltip, page == Dress ? "Dress" : page == Events ? "Events" : "Care");
		}
	}

	/// <summary>Quitting the game on the event or care page saves the step before it.</summary>
	[Theory]
	[InlineData(4, Events)]
	[InlineData(7, Care)]
	public void QuittingMidStepSavesTheStepBefore(int step, string page)
	{
		using (Session game = new Session("TutorialStep", step, "HorseNameChanged", 1)) {
			game.Run(page, "wait 1");
			Assert.Equal(step + 1, GameInterface.Instance.TutorialStep);
			game.Restart();
			Assert.Equal(step, GameInterface.Instance.TutorialStep);
		}
	}

	[Fact]
	public void QuittingTheEventGoesBackToTheEventsStep()
	{
		using (Session game = new Session("TutorialStep", 4, "HorseNameChanged", 1)) {
			// Opening the first event raises the step to 6; the prompt is then confirmed at the
			// same spot as the delete popup's yes, which returns to the main page at step 4.
			game.Run(Events, "wait 1", "click 0.166 0.597", "wait 4");
			Assert.Equal(6, GameInterface.Instance.TutorialStep);
			game.Run("click 0.251 0.973", "wait 0.5", "click 0.39 0.64", "wait 2");
			Assert.Equal(InterfaceController.MainPage, InterfaceController.Instance.State);
			Step(game, 4, 4, "Events");
		}
	}

	[Fact]
	public void AnUnchangedNameDoesNotMoveTheNamingStep()
	{
		using (Session game = new Session("TutorialStep", 3)) {
			game.Run("click 0.12 0.045", "key return", "wait 0.2");
			Step(game, 3, 3);
			Assert.NotNull(game.Button("Star"));
		}
	}

	[Fact]
	public void TheTrophyStepIsSkippedWhenEveryEventIsDone()
	{
		using (Session game = new Session("TutorialStep", 10, "EventsCompleted0", 1, "EventsCompleted1", 1, "EventsCompleted2", 1)) {
			// With all three events done, the save goes straight to step 11 and pays the same 150
			// as the full walk.
			Step(game, 11, 11, "Events", "Dress", "Care");
			Assert.Equal(150, GameInterface.Instance.Money);
		}
	}
}
