using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the game as the host starts it, on a prefs file of the test's own, driven by the
/// host's input commands. Every command fails the test if the game threw meanwhile.
/// </summary>
public sealed class Session : IDisposable
{
	readonly string prefsFile = Path.GetTempFileName();

	/// <summary>
	/// Saves the given prefs (pairs of key and int, float or string value), then starts the game and
	/// waits until the stable's first page shows.
	/// </summary>
	public Session(params object[] prefs)
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
		StandInPlayer.Reset();
		for (int i = 0; i < prefs.Length; i += 2) {
			string key = (string)prefs[i];
			if (prefs[i + 1] is int)
				PlayerPrefs.SetInt(key, (int)prefs[i + 1]);
			else if (prefs[i + 1] is float)
				PlayerPrefs.SetFloat(key, (float)prefs[i + 1]);
			else
				PlayerPrefs.SetString(key, (string)prefs[i + 1]);
		}
		PlayerPrefs.Save();
		Start();
	}

	void Start()
	{
		StandInPlayer.Reset();
		// The page controller is built once per process and never cleared (InterfaceController's
		// constructor asserts that): a new game in the same process needs it gone.
		typeof(InterfaceController).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Levels.Register();
		StandInPlayer.LoadFirstLevel();
		Run("wait 4");
	}

	/// <summary>
	/// Runs host commands ("click 0.5 0.5", "wait 2", "key up 3"...).
	/// </summary>
	public void Run(params string[] commands)
	{
		foreach (string command in commands) {
			Program.Command(command);
			Assert.True(StandInPlayer.ExceptionCount == 0, "the game threw during: " + command);
		}
	}

	/// <summary>
	/// What the host's screen command prints.
	/// </summary>
	public List<string> Screen()
	{
		return ScreenListing.Lines();
	}

	/// <summary>
	/// The screen line of the visible button with this caption, or null.
	/// </summary>
	public string Button(string caption)
	{
		return Screen().Find(line => line.StartsWith("button") && line.Contains("\"" + caption + "\""));
	}

	/// <summary>
	/// Whether some text, button caption or sprite on screen contains this.
	/// </summary>
	public bool Shows(string what)
	{
		return Screen().Exists(line => line.Contains(what));
	}

	/// <summary>
	/// Quits as the player does (the game saves) and starts again on the same prefs file.
	/// </summary>
	public void Restart()
	{
		StandInPlayer.Quit();
		Start();
	}

	public void Dispose()
	{
		StandInPlayer.Reset();
		File.Delete(prefsFile);
	}
}
