namespace DALTETEC.Core
{
	/// <summary>
	/// Text formatting helpers.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>
		/// Formats a duration in seconds as "mm:ss", or "mm:ss.hh" with hundredths when
		/// showHundredths is set: the race clock, medal time tables and item lock countdowns.
		/// Parts of a second are cut, not rounded; negative values show as 00:00.
		/// </summary>
		public static string SecondsToTime(double value, bool showHundredths) {
			if (double.IsNaN(value) || value < 0) {
				value = 0;
			}
			// Whole hundredths; the tiny bias keeps values like 34 or 12.5 read from floats
			// from dropping a unit.
			long hundredths = (long)System.Math.Floor(value * 100.0 + 1e-6);
			long seconds = hundredths / 100;
			long minutes = seconds / 60;
			string text = minutes.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
				(seconds % 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
			if (showHundredths) {
				text += "." + (hundredths % 100).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
			}
			return text;
		}
	}
}
