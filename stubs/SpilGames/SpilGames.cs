// Stand-in for the Spil Games portal SDK (localisation and listeners). A plain replacement
// written from the game's callers: English only, texts read from SpilGames/strings.txt next to
// the program.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The portal SDK: looks up localised texts by key and tells its listeners the language.
/// </summary>
public class SpilGames {
	static SpilGames instance;

	/// <summary>The SDK object, made on first use.</summary>
	public static SpilGames Instance {
		get {
			if (instance == null) {
				instance = new SpilGames();
			}
			return instance;
		}
	}

	/// <summary>Objects that get OnLanguageChanged(spill.localisation.Language) from initialize().</summary>
	public List<GameObject> listeners = new List<GameObject>();

	Dictionary<string, string> strings;

	/// <summary>
	/// Loads the texts if not done yet, forgets the listeners destroyed since, and sends
	/// OnLanguageChanged(English) to the others.
	/// </summary>
	public void initialize() {
		LoadStrings();
		listeners.RemoveAll(listener => listener == null);
		foreach (GameObject listener in listeners.ToArray()) {
			listener.SendMessage("OnLanguageChanged", spill.localisation.Language.English);
		}
	}

	/// <summary>The English text for key; a key the strings file lacks comes back as the key itself.</summary>
	public string getString(string key) {
		LoadStrings();
		string text;
		if (key != null && strings.TryGetValue(key, out text)) {
			return text;
		}
		return key;
	}

	/// <summary>
	/// Replaces every {key} token (letters, digits and underscores between braces) with
	/// getString(key), so an unknown key shows as the bare key. Other braces are left alone.
	/// </summary>
	public string replaceText(string text) {
		if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0) {
			return text;
		}
		System.Text.StringBuilder result = new System.Text.StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length) {
			int close = text[i] == '{' ? TokenEnd(text, i) : -1;
			if (close < 0) {
				result.Append(text[i]);
				i++;
				continue;
			}
			result.Append(getString(text.Substring(i + 1, close - i - 1)));
			i = close + 1;
		}
		return result.ToString();
	}

	/// <summary>The index of the '}' closing a key token opened at start, or -1.</summary>
	static int TokenEnd(string text, int start) {
		for (int j = start + 1; j < text.Length; j++) {
			char c = text[j];
			if (c == '}') {
				return j > start + 1 ? j : -1;
			}
			if (!(char.IsLetterOrDigit(c) || c == '_')) {
				return -1;
			}
		}
		return -1;
	}

	/// <summary>Reads SpilGames/strings.txt once: `key=value` lines, `\n` in a value is a line break.</summary>
	void LoadStrings() {
		if (strings != null) {
			return;
		}
		strings = new Dictionary<string, string>();
		string path = System.IO.Path.Combine(System.AppContext.BaseDirectory, "SpilGames", "strings.txt");
		if (!System.IO.File.Exists(path)) {
			Debug.Log("SpilGames: no strings file at " + path);
			return;
		}
		foreach (string line in System.IO.File.ReadAllLines(path, System.Text.Encoding.UTF8)) {
			if (line.Length == 0 || line[0] == '#') {
				continue;
			}
			int eq = line.IndexOf('=');
			if (eq <= 0) {
				continue;
			}
			strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
		}
	}
}

namespace spill.localisation {
	/// <summary>The portal's languages; the stand-in has only English.</summary>
	public enum Language {
		English
	}
}
