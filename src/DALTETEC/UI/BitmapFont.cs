namespace DALTETEC.UI
{
	/// <summary>
	/// A fixed-width bitmap font's metrics, in pixels (UIManager.GetFont, from Resources/UI/fonts.txt).
	/// </summary>
	public class BitmapFont
	{
		string name;
		float lineHeight;
		float advance;

		internal BitmapFont(string name, float lineHeight, float advance) {
			this.name = name;
			this.lineHeight = lineHeight;
			this.advance = advance;
		}

		public string Name {
			get { return name; }
		}

		/// <summary>Height of one line of text.</summary>
		public float LineHeight {
			get { return lineHeight; }
		}

		/// <summary>Width of every character.</summary>
		public float Advance {
			get { return advance; }
		}
	}
}
