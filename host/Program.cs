using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The program: does the part of the Unity player and the scene files. Registers the levels,
/// loads the first, then reads commands from standard input, one a line, and runs frames of a
/// fixed 1/30 s of game time:
/// wait S, move X Y, down, up, click X Y, key NAME [S], type TEXT, screen, quit.
/// Mouse positions are fractions of the screen from the top-left. The end of the input quits too.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Levels.Register();
		StandInPlayer.LoadFirstLevel();
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (!Command(line.Trim()))
				break;
		}
		StandInPlayer.Quit();
		Console.Out.Flush();
		return 0;
	}

	/// <summary>
	/// Runs one command; false for quit.
	/// </summary>
	public static bool Command(string line)
	{
		if (line.Length == 0)
			return true;
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		float a = 0f, b = 0f;
		switch (words[0]) {
			case "quit":
				return false;
			case "wait":
				if (words.Length == 2 && Number(words[1], out a)) {
					StandInPlayer.Run(a);
					return true;
				}
				break;
			case "move":
			case "click":
				if (words.Length == 3 && Number(words[1], out a) && Number(words[2], out b)) {
					StandInPlayer.MousePosition = new Vector3(a * Screen.width, (1f - b) * Screen.height, 0f);
					if (words[0] == "click") {
						Button(true);
						Button(false);
					}
					return true;
				}
				break;
			case "down":
			case "up":
				if (words.Length == 1) {
					Button(words[0] == "down");
					return true;
				}
				break;
			case "key":
				bool timed = words.Length == 3 && Number(words[2], out a);
				if (words.Length == 2 || timed) {
					try {
						StandInPlayer.SetKey(words[1], true);
					} catch (ArgumentException) {
						Console.Error.WriteLine("unknown key: " + words[1]);
						return true;
					}
					if (timed)
						StandInPlayer.Run(a);
					else
						StandInPlayer.Frame();
					StandInPlayer.SetKey(words[1], false);
					StandInPlayer.Frame();
					return true;
				}
				break;
			case "type":
				if (line.Length > 5) {
					StandInPlayer.Type(line.Substring(5));
					StandInPlayer.Frame();
					return true;
				}
				break;
			case "screen":
				if (words.Length == 1) {
					foreach (string shown in ScreenListing.Lines())
						Console.Out.WriteLine(shown);
					Console.Out.Flush();
					return true;
				}
				break;
		}
		Console.Error.WriteLine("unknown command: " + line);
		return true;
	}

	/// <summary>
	/// Mouse button 0 goes down or up, and one frame runs.
	/// </summary>
	static void Button(bool down)
	{
		StandInPlayer.SetMouseButton(0, down);
		StandInPlayer.Frame();
	}

	static bool Number(string word, out float value)
	{
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}
}
