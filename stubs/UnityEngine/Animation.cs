// Stand-in for Unity's engine (UnityEngine): the legacy Animation component, simulated as clip states with times and weights.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>What a clip does at its end. Default and Clamp behave as Once: the clip stops and rewinds.</summary>
	public enum WrapMode {
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	/// <summary>Which clips Play and CrossFade stop.</summary>
	public enum PlayMode {
		StopSameLayer = 0,
		StopAll = 4
	}

	/// <summary>When a queued clip starts.</summary>
	public enum QueueMode {
		CompleteOthers = 0,
		PlayNow = 2
	}

	/// <summary>How a state mixes with the others (no effect without rendering).</summary>
	public enum AnimationBlendMode {
		Blend = 0,
		Additive = 1
	}

	/// <summary>A clip; only its length matters here.</summary>
	public class AnimationClip : Object {
		public AnimationClip() { length = 1f; }
		/// <summary>Not Unity's: for the scene builder, a clip of that many seconds.</summary>
		public AnimationClip(float length) { this.length = length; }

		public float length { get; private set; }
	}

	/// <summary>One clip's playback on an Animation: time advances by deltaTime * speed, weight follows fades.</summary>
	public class AnimationState {
		readonly Animation animation;
		float weightValue;
		float targetWeight;
		float fadeSpeed;
		bool stopWhenFaded;

		internal AnimationState(Animation animation, string name, float length) {
			this.animation = animation;
			this.name = name;
			this.length = length;
			speed = 1f;
		}

		public string name { get; private set; }
		public float length { get; internal set; }
		public int layer { get; set; }
		public float speed { get; set; }
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		/// <summary>True while the clip plays.</summary>
		public bool enabled { get; set; }

		public float normalizedTime {
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		/// <summary>Setting it ends a running fade.</summary>
		public float weight {
			get { return weightValue; }
			set {
				weightValue = value;
				targetWeight = value;
				fadeSpeed = 0f;
				stopWhenFaded = false;
			}
		}

		/// <summary>Mixing transforms only change the pose, which is not simulated.</summary>
		public void AddMixingTransform(Transform mix) { }
		public void AddMixingTransform(Transform mix, bool recursive) { }

		internal void FadeTo(float target, float fadeLength, bool stop) {
			targetWeight = target;
			stopWhenFaded = stop;
			if (fadeLength <= 0f || weightValue == target) {
				weightValue = target;
				fadeSpeed = 0f;
				if (stop && target == 0f)
					Stop();
			} else {
				fadeSpeed = System.Math.Abs(target - weightValue) / fadeLength;
			}
		}

		internal void Stop() {
			enabled = false;
			time = 0f;
			weightValue = 0f;
			targetWeight = 0f;
			fadeSpeed = 0f;
			stopWhenFaded = false;
		}

		internal void Advance(float dt) {
			time += dt * speed;
			if (fadeSpeed > 0f) {
				float step = fadeSpeed * dt;
				if (System.Math.Abs(targetWeight - weightValue) <= step) {
					weightValue = targetWeight;
					fadeSpeed = 0f;
					if (stopWhenFaded && targetWeight == 0f) {
						Stop();
						return;
					}
				} else {
					weightValue += targetWeight > weightValue ? step : -step;
				}
			}
			WrapMode mode = wrapMode == WrapMode.Default ? animation.wrapMode : wrapMode;
			if (mode == WrapMode.Default || mode == WrapMode.Once)
				if ((speed > 0f && time >= length) || (speed < 0f && time <= 0f))
					Stop();
		}
	}

	/// <summary>The legacy animation player. A state is made on first use (indexer, Play...) with its clip's length,
	/// 1 s when no clip of that name was added.</summary>
	public class Animation : Behaviour {
		/// <summary>A clip waiting for PlayQueued/CrossFadeQueued.</summary>
		struct Queued {
			public AnimationState state;
			public float fadeLength;
			public PlayMode mode;
		}

		[NonSerialized] Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		[NonSerialized] Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		[NonSerialized] List<AnimationState> stateList = new List<AnimationState>();
		[NonSerialized] List<Queued> queue = new List<Queued>();

		/// <summary>The wrap mode of states left at Default.</summary>
		public WrapMode wrapMode { get; set; }

		/// <summary>Adds (or replaces) the clip played under that name.</summary>
		public void AddClip(AnimationClip clip, string newName) {
			clips[newName] = clip;
			AnimationState state;
			if (states.TryGetValue(newName, out state))
				state.length = clip.length;
		}

		public AnimationState this[string name] { get { return State(name); } }

		AnimationState State(string name) {
			AnimationState state;
			if (!states.TryGetValue(name, out state)) {
				AnimationClip clip;
				state = new AnimationState(this, name, clips.TryGetValue(name, out clip) ? clip.length : 1f);
				states[name] = state;
				stateList.Add(state);
			}
			return state;
		}

		public bool isPlaying {
			get {
				foreach (AnimationState s in stateList)
					if (s.enabled)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name) {
			AnimationState state;
			return states.TryGetValue(name, out state) && state.enabled;
		}

		bool OthersPlaying(AnimationState state) {
			foreach (AnimationState s in stateList)
				if (s != state && s.enabled && s.layer == state.layer)
					return true;
			return false;
		}

		/// <summary>Starts the clip at full weight (from the start unless it is playing) and stops the others of its layer, or all.</summary>
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer) {
			AnimationState state = State(animation);
			foreach (AnimationState s in stateList)
				if (s != state && s.enabled && (mode == PlayMode.StopAll || s.layer == state.layer))
					s.Stop();
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		/// <summary>Fades the clip in (a playing clip is not rewound) and the others of its layer, or all, out and then stops them.</summary>
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) {
			AnimationState state = State(animation);
			state.enabled = true;
			state.FadeTo(1f, fadeLength, false);
			foreach (AnimationState s in stateList)
				if (s != state && s.enabled && (mode == PlayMode.StopAll || s.layer == state.layer))
					s.FadeTo(0f, fadeLength, true);
		}

		/// <summary>Fades the clip's weight to targetWeight, starting it if it is stopped (blending a stopped clip to 0
		/// does nothing); other clips are untouched.</summary>
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) {
			AnimationState state = State(animation);
			if (!state.enabled && targetWeight <= 0f)
				return;
			state.enabled = true;
			state.FadeTo(targetWeight, fadeLength, false);
		}

		/// <summary>Plays the clip once the others of its layer have stopped.</summary>
		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) {
			return Enqueue(animation, 0f, queue, mode);
		}

		/// <summary>Cross-fades to the clip once the others of its layer have stopped.</summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) {
			return Enqueue(animation, fadeLength, queue, mode);
		}

		AnimationState Enqueue(string animation, float fadeLength, QueueMode queueMode, PlayMode mode) {
			AnimationState state = State(animation);
			if (queueMode == QueueMode.PlayNow || !OthersPlaying(state))
				Begin(new Queued { state = state, fadeLength = fadeLength, mode = mode });
			else
				queue.Add(new Queued { state = state, fadeLength = fadeLength, mode = mode });
			return state;
		}

		void Begin(Queued q) {
			if (q.fadeLength > 0f)
				CrossFade(q.state.name, q.fadeLength, q.mode);
			else
				Play(q.state.name, q.mode);
		}

		/// <summary>Stops and rewinds every clip.</summary>
		public void Stop() {
			foreach (AnimationState s in stateList)
				s.Stop();
			queue.Clear();
		}

		/// <summary>Stops and rewinds the clip.</summary>
		public void Stop(string name) {
			AnimationState state;
			if (states.TryGetValue(name, out state))
				state.Stop();
		}

		/// <summary>Only affects the pose, which is not simulated.</summary>
		public void SyncLayer(int layer) { }

		internal void Advance(float dt) {
			if (!enabled || !owner.activeInHierarchy)
				return;
			for (int i = 0; i < stateList.Count; i++)
				if (stateList[i].enabled)
					stateList[i].Advance(dt);
			for (int i = 0; i < queue.Count; i++) {
				Queued q = queue[i];
				if (OthersPlaying(q.state))
					continue;
				queue.RemoveAt(i);
				i--;
				Begin(q);
			}
		}

		internal override void CloneStateFrom(Component original, Dictionary<Object, Object> map) {
			foreach (KeyValuePair<string, AnimationClip> clip in ((Animation)original).clips)
				clips[clip.Key] = clip.Value;
		}
	}
}
