namespace DALTETEC.UI.spill
{
	/// <summary>
	/// A bitmap font text whose {key} tokens are replaced through the portal SDK
	/// (SpilGames.Instance.replaceText) when Text is set.
	/// </summary>
	public class SpilBitmapFontText : BitmapFontText
	{
		/// <summary>Text with its {key} tokens replaced: what is shown and what GetCharacterRect indexes.</summary>
		public string ReplacedText {
			get { return ShownText; }
		}

		protected override string Localise(string text) {
			return SpilGames.Instance.replaceText(text);
		}
	}
}
