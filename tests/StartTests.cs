/*
 * Checks the pages the game reaches on start. A new save lands on the stable level at tutorial
 * step one with Dress enabled and Events and Care disabled. A save past the tutorial shows the
 * status bars, the saved name and money, and all three big buttons enabled.
 */
using Xunit;

/// <summary>
/// The program's start: the loading page, the stable loading by itself, the main page.
/// </summary>
public class StartTests
{
	[Fact]
	public void NewSaveReachesTheMainPageAtTutorialStepOne()
	{
		using (Session game = new Session()) {
			Assert.Equal("stable", UnityEngine.Application.loadedLevelName);
			Assert.True(game.Shows("Welcome to your stable!"));
			Assert.DoesNotContain("disabled", game.Button("Dress"));
			Assert.Contains("disabled", game.Button("Events"));
			Assert.Contains("disabled", game.Button("Care"));
			Assert.NotNull(game.Button("More games"));
			Assert.True(game.Shows("btn_rotate_left"));
			Assert.False(game.Shows("h_statbar"));
		}
	}

	[Fact]
	public void FinishedTutorialShowsTheStatusPanelAndEveryButton()
	{
		using (Session game = new Session("TutorialStep", -1, "Money", 120, "HorseName", "Blaze", "HorseNameChanged", 1)) {
			Assert.True(game.Shows("h_statbar"));
			Assert.True(game.Shows("h_happybar"));
			Assert.NotNull(game.Button("Blaze"));
			// The money is matched with its quotes, as the text appears quoted in the screen
			// listing.
			Assert.True(game.Shows("\"120\""));
			foreach (string caption in new string[] { "Events", "Dress", "Care" })
				Assert.DoesNotContain("disabled", game.Button(caption));
		}
	}
}
