// Stand-in for Unity's engine (UnityEngine): Application, Time, Screen, Debug, Resources, RenderSettings.
using System;
using System.IO;

namespace UnityEngine {

	/// <summary>Levels load at the end of the frame (see StandInPlayer); OpenURL prints the URL.</summary>
	public static class Application {
		static string loadedName = "";

		public static string loadedLevelName { get { return loadedName; } internal set { loadedName = value; } }
		public static int loadedLevel { get; internal set; } = -1;
		/// <summary>True from a LoadLevel call until that level has loaded.</summary>
		public static bool isLoadingLevel { get { return Runtime.pendingLevel >= 0; } }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>True for the levels the host registered.</summary>
		public static bool CanStreamedLevelBeLoaded(string levelName) { return StandInPlayer.LevelIndex(levelName) >= 0; }

		public static void LoadLevel(string name) { Runtime.RequestLevel(name, null); }

		public static AsyncOperation LoadLevelAsync(string levelName) {
			AsyncOperation operation = new AsyncOperation();
			Runtime.RequestLevel(levelName, operation);
			return operation;
		}

		/// <summary>Prints "OpenURL url" to standard output.</summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL " + url); }
	}

	/// <summary>The progress of LoadLevelAsync.</summary>
	public class AsyncOperation {
		public bool isDone { get; internal set; }
	}

	/// <summary>
	/// Time, stepped by StandInPlayer.FrameTime each frame: real time by the step, game time (time,
	/// deltaTime) by the step times timeScale, as it stood when the frame began.
	/// </summary>
	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float step) {
			deltaTime = step * timeScale;
			time += deltaTime;
			realtimeSinceStartup += step;
			frameCount++;
		}

		internal static void Reset() {
			time = 0f;
			deltaTime = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	/// <summary>A 640 x 480 screen.</summary>
	public static class Screen {
		public static int width { get { return 640; } }
		public static int height { get { return 480; } }
		public static bool showCursor { get; set; } = true;
	}

	/// <summary>Logs to standard error.</summary>
	public static class Debug {
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Console.Error.WriteLine(Text(message)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }
	}

	/// <summary>Scene lighting; state only.</summary>
	public static class RenderSettings {
		public static Color ambientLight { get; set; }
	}

	/// <summary>Resources.Load reads &lt;app folder&gt;/Resources/&lt;path&gt;.txt as a TextAsset.</summary>
	public static class Resources {
		/// <summary>A TextAsset, or null when the file is missing.</summary>
		public static Object Load(string path) {
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(file))
				return null;
			TextAsset asset = new TextAsset(File.ReadAllBytes(file));
			asset.name = Path.GetFileName(path);
			return asset;
		}
	}
}
