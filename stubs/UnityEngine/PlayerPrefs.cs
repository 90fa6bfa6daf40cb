// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in a plain key/value text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {

	/// <summary>Persistent settings in the file named by the PLAYERPREFS_FILE environment variable (else playerprefs.txt
	/// in the working folder): one "key TAB type TAB value" line each. Loaded on first use, written by Save and on quit.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, object> values;

		static string FilePath {
			get {
				string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(path) ? "playerprefs.txt" : path;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s) {
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 == s.Length) {
					sb.Append(s[i]);
					continue;
				}
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}

		static Dictionary<string, object> Values {
			get {
				if (values != null)
					return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath)) {
						string[] parts = line.Split('\t');
						if (parts.Length != 3)
							continue;
						string key = Unescape(parts[0]);
						switch (parts[1]) {
						case "int": values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture); break;
						case "float": values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture); break;
						default: values[key] = Unescape(parts[2]); break;
						}
					}
				return values;
			}
		}

		/// <summary>Drops the loaded values without saving (StandInPlayer.Reset); the next use reads the file again.</summary>
		internal static void Forget() { values = null; }

		public static void Save() {
			if (values == null)
				return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values) {
				string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
				string text = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)
					: kv.Value is int ? ((int)kv.Value).ToString(CultureInfo.InvariantCulture) : Escape((string)kv.Value);
				sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(text).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}

		public static void DeleteAll() { Values.Clear(); }
		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		/// <summary>defaultValue when the key is missing or holds another type.</summary>
		public static int GetInt(string key, int defaultValue = 0) {
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f) {
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "") {
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
	}
}
