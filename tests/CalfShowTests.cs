using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// Calf cutting, showmanship and the cheat keys as a player runs them, then the rules they rest on:
/// the push range, the goal zone, and mistakes ending a group of arrows.
/// </summary>
public class CalfShowTests
{
	/// <summary>A finished tutorial with every event's help seen, and the given prefs.</summary>
	static Session Rider(params object[] prefs)
	{
		List<object> all = new List<object> { "TutorialStep", -1, "GameplayPlayed1", 1, "GameplayPlayed2", 1 };
		all.AddRange(prefs);
		return new Session(all.ToArray());
	}

	/// <summary>From the main page through an event's briefing (column x, row y of the grid).</summary>
	static void Start(Session game, float x, float y)
	{
		game.Run("click 0.858 0.30", "wait 1", "click " + x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture), "wait 4", "click 0.5 0.94", "wait 0.5");
	}

	/// <summary>The calf script of the README: push, then ride half a second, push, wait half a second.</summary>
	static void Herd(Session game, int times)
	{
		game.Run("key x");
		for (int i = 0; i < times; i++)
			game.Run("key up 0.5", "key x", "wait 0.5");
	}

	static Game EventGame { get { return GameObject.Find("Game").GetComponent<Game>(); } }

	[Theory]
	[InlineData(0, 4, 20)]
	[InlineData(1, 6, 17)]
	public void HerdingTheCalfThroughEveryConeEndsTheEventWithTheRewardPage(int difficulty, int cones, int pushes)
	{
		using (Session game = Rider("XpLevel", 3)) {
			Start(game, 0.502f, 0.597f + 0.1f * difficulty);
			Herd(game, pushes);
			Assert.Equal(cones, EventGame.GetObstaclesManager().currentObstacleId);
			Assert.True(game.Shows("/ " + cones));
			Assert.Equal(0, EventGame.GetGameplay().barrelsHit);
			game.Run("wait 7");
			Assert.Equal(InterfaceController.RewardPage, InterfaceController.Instance.State);
			Assert.True(game.Shows("Calf -"));
			Assert.Equal(2, GameInterface.Instance.calfMedals[difficulty]);
		}
	}

	/// <summary>
	/// Answers the arrows as a player watching the goal: once for each arrow whose left edge
	/// enters 0.40-0.43 (the goal zone starts at 0.385), with the key answer gives for its
	/// direction (none for null); at most answers arrows.
	/// </summary>
	static void Dance(Session game, float seconds, Func<string, string> answer, int answers = int.MaxValue)
	{
		Dictionary<string, float> answered = new Dictionary<string, float>();
		for (float end = Time.time + seconds; Time.time < end && answered.Count < answers; ) {
			string key = null;
			foreach (string line in game.Screen()) {
				int at = line.IndexOf("h_dance_arr_");
				string row = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2];
				float x = at < 0 ? -1f : X(line), last;
				if (x < 0.40f || x > 0.43f || answered.TryGetValue(row, out last) && Time.time - last < 0.6f)
					continue;
				answered[row] = Time.time;
				key = answer(line.Substring(at + 12));
			}
			game.Run(key == null ? "wait 0.03" : "key " + key);
		}
	}

	/// <summary>The left edge of a screen line's rect.</summary>
	static float X(string line)
	{
		return float.Parse(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture);
	}

	[Fact]
	public void TheShowWalksByItselfCountsTheMovesAndTheirMedal()
	{
		using (Session game = Rider()) {
			Start(game, 0.835f, 0.597f);
			Vector3 start = EventGame.GetPlayer().transform.position;
			Dance(game, 106f, arrow => arrow);
			Assert.NotEqual(start, EventGame.GetPlayer().transform.position);
			int moves = RewardParameters.Instance.DanceMoves;
			Assert.True(moves >= 5);
			Assert.Equal(0, EventGame.GetGameplay().arrowMistakes);
			Assert.True(EventGame.GetGameplay().showEnded);
			game.Run("wait 9");
			Assert.Equal(InterfaceController.RewardPage, InterfaceController.Instance.State);
			Assert.Equal(2, GameInterface.Instance.showMedals[0]);
			Assert.True(game.Shows("\"" + moves + "\""));
		}
	}

	[Theory]
	// every key while the first arrow is short of the goal zone, then each arrow right; the first
	// arrow wrong; missed
	[InlineData("early", 0, 1, 0)]
	[InlineData("other", 1, 0, 1)]
	[InlineData("none", 0, 0, 1)]
	public void AWrongKeyOrAMissedArrowEndsTheGroupAndKeysOutsideTheZoneAreIgnored(string first, int atOnce, int moves, int mistakes)
	{
		using (Session game = Rider()) {
			Start(game, 0.835f, 0.597f);
			if (first == "early") {
				while (!game.Screen().Exists(line => line.Contains("h_dance_arr_") && X(line) > 0.2f))
					game.Run("wait 0.03");
				game.Run("key left", "key right", "key up", "key down");
			}
			string[] other = { "left", "right", "up", "down" };
			Dance(game, 8f, arrow => first == "early" ? arrow : first == "other" ? other[(Array.IndexOf(other, arrow) + 1) % 4] : null, 1);
			Assert.Equal(atOnce, EventGame.GetGameplay().arrowMistakes);
			// Past the first arrow, till the first group's last one is answered.
			game.Run("wait 0.5");
			Dance(game, 4f, arrow => arrow);
			Assert.Equal(moves, RewardParameters.Instance.DanceMoves);
			Assert.Equal(mistakes, EventGame.GetGameplay().arrowMistakes);
			Assert.Equal(mistakes == 1 ? GameInterface.Achievement.state.failed : GameInterface.Achievement.state.none,
				GameInterface.Instance.achievementsList[13].currentState);
		}
	}

	[Theory]
	[InlineData(7f, true)]
	[InlineData(9f, false)]
	public void APushMovesTheCalfOnlyWithinEightUnits(float distance, bool moves)
	{
		using (Session game = Rider()) {
			Start(game, 0.502f, 0.597f);
			Transform calf = EventGame.GetCalf().transform;
			calf.position = new Vector3(-38f + distance, 0f, -25f);
			game.Run("key x", "wait 1");
			Assert.Equal(moves, calf.position.x > -38f + distance + 0.5f);
		}
	}

	[Fact]
	public void ABarrelTheCalfHitsIsAMistakeOfTheCalfMissions()
	{
		using (Session game = Rider()) {
			Start(game, 0.502f, 0.597f);
			GameObject.Find("barrel_0").transform.position = new Vector3(-29f, 0f, -25f);
			game.Run("key x", "wait 1.5");
			Assert.Equal(1, EventGame.GetGameplay().barrelsHit);
			Assert.True(game.Shows("Barrel hit!"));
			Assert.Equal(GameInterface.Achievement.state.failed, GameInterface.Instance.achievementsList[6].currentState);
			Assert.Equal(GameInterface.Achievement.state.none, GameInterface.Instance.achievementsList[0].currentState);
		}
	}

	[Theory]
	[InlineData("1", 0.1f)]
	[InlineData("3", 2.5f)]
	public void CheatKeysSetTheGameClocksSpeedInAnEvent(string key, float speed)
	{
		using (Session game = Rider()) {
			Start(game, 0.166f, 0.597f);
			game.Run("key " + key);
			Assert.Equal(speed, TimeManager.Instance.MasterSource.TimeMultiplier);
			game.Run("key 2");
			Assert.Equal(1f, TimeManager.Instance.MasterSource.TimeMultiplier);
		}
	}

	[Fact]
	public void CheatKeysFiveAndSixMoveTheShowCameraAndDoNothingInTheStable()
	{
		using (Session game = Rider()) {
			game.Run("key 5", "key 6", "key 1");
			Assert.Equal(1f, TimeManager.Instance.MasterSource.TimeMultiplier);
			Start(game, 0.835f, 0.597f);
			Transform camera = Camera.main.transform, rider = EventGame.GetPlayer().transform;
			// The show camera looks from the rider's front left (z 4), 5 puts it behind, 6 swings it to z 2.2.
			Assert.InRange(rider.InverseTransformPoint(camera.position).z, 3.5f, 4.5f);
			game.Run("key 5");
			Assert.True(rider.InverseTransformPoint(camera.position).z < 0f);
			game.Run("key 6", "wait 4.5");
			Assert.InRange(rider.InverseTransformPoint(camera.position).z, 1.7f, 2.7f);
		}
	}
}
