using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the game's audio sources and applies the music and sound switches. It remembers the
/// sources it started, so switching music or sounds off or on mutes or unmutes at once the
/// sources that already play (the looping hoof sounds are started once and only change volume).
/// </summary>
public class SoundsManager : MonoBehaviour {
	static SoundsManager instance;

	/// <summary>
	/// The live SoundsManager, looked up when none is known yet or the known one was destroyed.
	/// Null when the scene has none.
	/// </summary>
	public static SoundsManager Instance {
		get {
			if (instance == null) {
				instance = (SoundsManager)FindObjectOfType(typeof(SoundsManager));
			}
			return instance;
		}
	}

	/// <summary>The current music track (set by the game when it changes music).</summary>
	public AudioClip musicClip;

	bool musicActive = true;
	bool soundsActive = true;
	readonly List<AudioSource> soundSources = new List<AudioSource>();
	readonly List<AudioSource> musicSources = new List<AudioSource>();

	/// <summary>Music on or off; applies to the music sources already started.</summary>
	public bool MusicActive {
		get { return musicActive; }
		set {
			musicActive = value;
			ApplyMute(musicSources, !musicActive);
		}
	}

	/// <summary>Sound effects on or off; applies to the effect sources already started.</summary>
	public bool SoundsActive {
		get { return soundsActive; }
		set {
			soundsActive = value;
			ApplyMute(soundSources, !soundsActive);
		}
	}

	/// <summary>Plays an effect source, muted while sounds are off. A null source or clip is ignored.</summary>
	public void PlaySource(AudioSource source) {
		Play(source, soundSources, !soundsActive);
	}

	/// <summary>Plays a music source, muted while music is off. A null source or clip is ignored.</summary>
	public void PlayMusicSource(AudioSource source) {
		Play(source, musicSources, !musicActive);
	}

	static void Play(AudioSource source, List<AudioSource> started, bool muted) {
		if (source == null || source.clip == null) {
			return;
		}
		Forget(started);
		if (!started.Contains(source)) {
			started.Add(source);
		}
		source.mute = muted;
		source.Play();
	}

	static void ApplyMute(List<AudioSource> started, bool muted) {
		Forget(started);
		foreach (AudioSource source in started) {
			source.mute = muted;
		}
	}

	/// <summary>Drops the sources destroyed since (a level load takes its sources with it).</summary>
	static void Forget(List<AudioSource> started) {
		started.RemoveAll(s => s == null);
	}
}
