namespace DALTETEC.Core
{
	/// <summary>
	/// A clock that its owner advances once a frame. TotalTime is the sum of the scaled frame
	/// deltas; while paused the clock stands still and DeltaTime reads 0.
	/// TimeManager.MasterSource is the game clock, UIManager.TimeSource the UI clock.
	/// </summary>
	public class TimeSource
	{
		float totalTime;
		float deltaTime;
		float timeMultiplier = 1f;
		bool isPaused;

		/// <summary>Seconds of scaled, unpaused time since the clock was made.</summary>
		public float TotalTime {
			get { return totalTime; }
		}

		/// <summary>The scaled length of the last update; 0 while paused.</summary>
		public float DeltaTime {
			get { return isPaused ? 0f : deltaTime; }
		}

		/// <summary>Scale applied to every frame delta (1 is real speed).</summary>
		public float TimeMultiplier {
			get { return timeMultiplier; }
			set { timeMultiplier = value; }
		}

		public bool IsPaused {
			get { return isPaused; }
		}

		/// <summary>Stops the clock. A flag, not a count: pausing twice needs one Resume.</summary>
		public void Pause() {
			isPaused = true;
			deltaTime = 0f;
		}

		/// <summary>Lets the clock run again; harmless when it is not paused.</summary>
		public void Resume() {
			isPaused = false;
		}

		/// <summary>
		/// Advances the clock by one frame of frameDelta seconds (unscaled), unless paused.
		/// </summary>
		public void Update(float frameDelta) {
			if (isPaused) {
				deltaTime = 0f;
				return;
			}
			deltaTime = frameDelta * timeMultiplier;
			totalTime += deltaTime;
		}
	}
}
