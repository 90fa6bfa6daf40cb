// Stand-in for iTween, the third-party tweening library the game used. This is a small
// replacement written from the game's only caller (OffgameStates reward panels), not the
// published library: ValueTo tweens a Vector3 and hands it to System.Action<object> callbacks.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One running tween, as a component on its target GameObject; destroying the object ends the
/// tween. Tweens advance by Time.deltaTime in Update.
/// </summary>
public class iTween : MonoBehaviour {
	static readonly List<iTween> running = new List<iTween>();

	Vector3 from;
	Vector3 to;
	float duration;
	float delay;
	bool backEase;
	System.Action<object> onStart;
	System.Action<object> onUpdate;
	System.Action<object> onComplete;
	float elapsed;
	bool begun;
	bool stopped;

	/// <summary>
	/// Builds the argument table from name, value pairs: Hash("from", a, "to", b, ...).
	/// </summary>
	public static Hashtable Hash(params object[] args) {
		if (args.Length % 2 != 0) {
			throw new System.ArgumentException("iTween.Hash needs name, value pairs");
		}
		Hashtable table = new Hashtable();
		for (int i = 0; i < args.Length; i += 2) {
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	/// <summary>
	/// Tweens a Vector3 from "from" to "to" over "time" seconds after "delay" seconds, eased by
	/// "easeType" ("linear" or "easeInOutBack"; "loopType" may only be "none"). "onstart" runs
	/// when the delay is over, "onupdate" each frame with the boxed current Vector3, "oncomplete"
	/// once with the final value. Key names are matched ignoring case.
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args) {
		if (target == null) {
			return;
		}
		string ease = (string)Arg(args, "easetype", "linear");
		if (ease != "linear" && ease != "easeInOutBack") {
			throw new System.ArgumentException("iTween stand-in: unsupported easeType " + ease);
		}
		string loop = (string)Arg(args, "looptype", "none");
		if (loop != "none") {
			throw new System.ArgumentException("iTween stand-in: unsupported loopType " + loop);
		}
		iTween tween = target.AddComponent<iTween>();
		tween.from = (Vector3)Arg(args, "from", Vector3.zero);
		tween.to = (Vector3)Arg(args, "to", Vector3.zero);
		tween.duration = System.Convert.ToSingle(Arg(args, "time", 1f));
		tween.delay = System.Convert.ToSingle(Arg(args, "delay", 0f));
		tween.backEase = ease == "easeInOutBack";
		tween.onStart = (System.Action<object>)Arg(args, "onstart", null);
		tween.onUpdate = (System.Action<object>)Arg(args, "onupdate", null);
		tween.onComplete = (System.Action<object>)Arg(args, "oncomplete", null);
		running.Add(tween);
	}

	/// <summary>Stops every running tween; no further callbacks run.</summary>
	public static void Stop() {
		foreach (iTween tween in running.ToArray()) {
			tween.stopped = true;
			if (tween != null) {
				Destroy(tween);
			}
		}
		running.Clear();
	}

	static object Arg(Hashtable args, string name, object fallback) {
		foreach (DictionaryEntry entry in args) {
			if (string.Equals(entry.Key as string, name, System.StringComparison.OrdinalIgnoreCase)) {
				return entry.Value;
			}
		}
		return fallback;
	}

	void Update() {
		if (stopped) {
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay) {
			return;
		}
		if (!begun) {
			begun = true;
			if (onStart != null) {
				onStart(from);
			}
			if (stopped) {
				return;
			}
		}
		float t = duration > 0f ? (elapsed - delay) / duration : 1f;
		if (t > 1f) {
			t = 1f;
		}
		float k = backEase ? EaseInOutBack(t) : t;
		Vector3 value = new Vector3(
			from.x + (to.x - from.x) * k,
			from.y + (to.y - from.y) * k,
			from.z + (to.z - from.z) * k);
		if (onUpdate != null) {
			onUpdate(value);
		}
		if (t >= 1f && !stopped) {
			stopped = true;
			running.Remove(this);
			if (onComplete != null) {
				onComplete(to);
			}
			Destroy(this);
		}
	}

	void OnDestroy() {
		stopped = true;
		running.Remove(this);
	}

	/// <summary>
	/// Ease in and out with a small overshoot at both ends: 0 at t = 0, 1 at t = 1, dipping below
	/// 0 early and passing above 1 late.
	/// </summary>
	static float EaseInOutBack(float t) {
		const float s = 1.70158f * 1.525f;
		t *= 2f;
		if (t < 1f) {
			return 0.5f * (t * t * ((s + 1f) * t - s));
		}
		t -= 2f;
		return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
	}
}
