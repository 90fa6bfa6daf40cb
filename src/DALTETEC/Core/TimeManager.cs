using UnityEngine;
using DALTETEC.Core;

/// <summary>
/// Holds the game clock. MasterSource is advanced each Update by Time.deltaTime times its
/// TimeMultiplier unless it is paused. Sits on the persistent object of the first level.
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

	/// <summary>The scaled, pausable game clock.</summary>
	public TimeSource MasterSource {
		get { return masterSource; }
	}

	void Update() {
		masterSource.Update(Time.deltaTime);
	}
}
