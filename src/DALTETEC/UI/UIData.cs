/*
 * Loads a Resources text asset and turns each line into its whitespace-split fields. The other
 * helpers parse one field as a float, or four fields in a row as a Rect, and throw with the file
 * path and the whole entry when a field is missing or malformed.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>
	/// Reads the UI data files (Resources/UI/*.txt): one entry a line, fields split by spaces or
	/// tabs; blank lines and lines starting with # are skipped.
	/// </summary>
	internal static class UIData
	{
		internal static List<string[]> Read(string path) {
			TextAsset asset = Resources.Load(path) as TextAsset;
			if (asset == null) {
				throw new System.IO.FileNotFoundException("UI data file missing: Resources/" + path + ".txt");
			}
			List<string[]> entries = new List<string[]>();
			foreach (string raw in asset.text.Split('\n')) {
				// Trim also strips the '\r' that Windows line endings leave, so comment and blank
				// checks still work.
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') {
					continue;
				}
				entries.Add(line.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries));
			}
			return entries;
		}

		internal static float Number(string[] entry, int index, string path) {
			float value;
			// A missing field throws the same FormatException as a bad number. The invariant
			// culture keeps "0.5" valid in every locale.
			if (index >= entry.Length || !float.TryParse(entry[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
				throw new System.FormatException("Bad entry in Resources/" + path + ".txt: " + string.Join(" ", entry));
			}
			return value;
		}

		internal static Rect RectAt(string[] entry, int index, string path) {
			// The fields are read as x, y, width, height: entry "btn 1 2 3 4" at index 1 gives
			// Rect(1, 2, 3, 4).
			return new Rect(Number(entry, index, path), Number(entry, index + 1, path), Number(entry, index + 2, path), Number(entry, index + 3, path));
		}
	}
}
