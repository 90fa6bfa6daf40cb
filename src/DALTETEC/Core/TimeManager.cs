using UnityEngine;
using DALTETEC.Core;

/// <summary>
/// Holds the game clock. MasterSource is advanced each Update by the real frame time times its
/// TimeMultiplier unless it is paused, and the engine's time scale follows it (0 while paused),
/// so that movement and animations keep the game clock's pace. Sits on the persistent object of
/// the first level.
/// </summary>
public class TimeManager : MonoBehaviour {
	static TimeManager instance;

	/// <summary>
	/// The live TimeManager, looked up when none is known yet or the known one was destroyed,
	/// so the order of Awake calls does not matter. Null when the scene has none.
	/// </summary>
	public static TimeManager Instance {
		get {
			if (instance == null) {
				instance = (TimeManager)FindObjectOfType(typeof(TimeManager));
			}
			return instance;
		}
	}

	readonly TimeSource masterSource = new TimeSource();
	float lastRealTime;

	/// <summary>The scaled, pausable game clock.</summary>
	public TimeSource MasterSource {
		get { return masterSource; }
	}

	void Update() {
		float now = Time.realtimeSinceStartup;
		masterSource.Update(now - lastRealTime);
		lastRealTime = now;
		Time.timeScale = masterSource.IsPaused ? 0f : masterSource.TimeMultiplier;
	}
}
