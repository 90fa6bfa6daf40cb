// Stand-in for AutoFade, the third-party fade-and-load helper the game used. A small
// replacement written from its callers (OffgameStates starts a fade to the event level,
// ThirdPersonController blocks input while Fading), not the published helper.
using UnityEngine;

/// <summary>
/// Fades the screen to a colour, loads a level, and fades back. Lives on its own persistent
/// object (DontDestroyOnLoad) and draws the colour over the whole screen in OnGUI.
/// </summary>
public class AutoFade : MonoBehaviour {
	static AutoFade instance;
	static bool fading;

	/// <summary>True from LoadLevel until the fade back in has ended.</summary>
	public static bool Fading {
		get { return fading; }
	}

	string level;
	float fadeOutTime;
	float fadeInTime;
	Color color;
	bool fadingIn;
	float elapsed;
	float alpha;
	Texture2D texture;

	/// <summary>
	/// Fades to color over fadeOutTime seconds, then calls Application.LoadLevel(level), then
	/// fades back over fadeInTime seconds. Ignored while a fade is already running.
	/// </summary>
	public static void LoadLevel(string level, float fadeOutTime, float fadeInTime, Color color) {
		if (fading) {
			return;
		}
		if (instance == null) {
			GameObject holder = new GameObject("AutoFade");
			DontDestroyOnLoad(holder);
			instance = holder.AddComponent<AutoFade>();
		}
		instance.level = level;
		instance.fadeOutTime = fadeOutTime;
		instance.fadeInTime = fadeInTime;
		instance.color = color;
		instance.fadingIn = false;
		instance.elapsed = 0f;
		instance.alpha = 0f;
		fading = true;
	}

	void Update() {
		if (!fading) {
			return;
		}
		elapsed += Time.deltaTime;
		if (!fadingIn) {
			alpha = fadeOutTime > 0f ? Mathf.Clamp01(elapsed / fadeOutTime) : 1f;
			if (alpha >= 1f) {
				// The load happens at the end of this frame; the screen stays covered until the
				// fade in starts on the next one.
				fadingIn = true;
				elapsed = 0f;
				Application.LoadLevel(level);
			}
		} else {
			alpha = fadeInTime > 0f ? 1f - Mathf.Clamp01(elapsed / fadeInTime) : 0f;
			if (alpha <= 0f) {
				fading = false;
			}
		}
	}

	void OnGUI() {
		if (!fading || alpha <= 0f) {
			return;
		}
		if (texture == null) {
			texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
			texture.SetPixels(new Color[] { Color.white });
			texture.Apply(false);
		}
		Color previous = GUI.color;
		GUI.color = new Color(color.r, color.g, color.b, alpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture);
		GUI.color = previous;
	}

	void OnDestroy() {
		if (object.ReferenceEquals(instance, this)) {
			instance = null;
			fading = false;
		}
	}
}
