using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>
	/// A text in a bitmap font, laid out inside ScreenRect by Align and, when MultiLine, word-wrapped
	/// to its width. This base class shows Text as it is; SpilBitmapFontText replaces {key} tokens.
	/// </summary>
	public class BitmapFontText : UIElement
	{
		public enum TextAlign {
			UpperLeft, UpperCenter, UpperRight,
			MiddleLeft, MiddleCenter, MiddleRight,
			LowerLeft, LowerCenter, LowerRight
		}

		/// <summary>One laid-out line: a run of the shown text and where it starts on screen.</summary>
		struct Line {
			public int start;
			public int length;
			public string text;
			public float x;
			public float y;
		}

		BitmapFont font;
		TextAlign align = TextAlign.UpperLeft;
		string text = string.Empty;
		string shownText = string.Empty;
		Rect screenRect;
		bool multiLine;

		List<Line> lines = new List<Line>();
		bool layoutDirty = true;

		public BitmapFontText() {
		}

		public BitmapFont Font {
			get { return font; }
			set {
				font = value;
				layoutDirty = true;
			}
		}

		public TextAlign Align {
			get { return align; }
			set {
				align = value;
				layoutDirty = true;
			}
		}

		/// <summary>The text as given; setting it lays the text out again inside ScreenRect.</summary>
		public string Text {
			get { return text; }
			set {
				text = value == null ? string.Empty : value;
				shownText = Localise(text);
				if (shownText == null) {
					shownText = string.Empty;
				}
				layoutDirty = true;
			}
		}

		/// <summary>The box (pixels) the text is aligned in.</summary>
		public override Rect ScreenRect {
			get { return screenRect; }
			set {
				screenRect = value;
				layoutDirty = true;
			}
		}

		/// <summary>Wraps words at the width of ScreenRect (a box of width 0 does not wrap).</summary>
		public bool MultiLine {
			get { return multiLine; }
			set {
				multiLine = value;
				layoutDirty = true;
			}
		}

		/// <summary>
		/// The top-left (pixels) of the laid-out text. Setting it moves the box so the text
		/// starts there; a later Text keeps the box, so with other aligns than UpperLeft the
		/// text may move again.
		/// </summary>
		public Vector2 Position {
			get {
				Layout();
				return TopLeft();
			}
			set {
				Layout();
				Vector2 now = TopLeft();
				screenRect.x += value.x - now.x;
				screenRect.y += value.y - now.y;
				layoutDirty = true;
			}
		}

		/// <summary>
		/// The screen rect (fractions) of the character at index of the shown text. A space that
		/// was wrapped away sits just after the end of its line; an index past the end sits
		/// after the last character.
		/// </summary>
		public UIRect GetCharacterRect(int index) {
			Layout();
			float advance = font != null ? font.Advance : 0f;
			float lineHeight = font != null ? font.LineHeight : 0f;
			if (lines.Count == 0) {
				Vector2 p = TopLeft();
				return new Rect(p.x, p.y, advance, lineHeight);
			}
			Line found = lines[0];
			for (int i = 1; i < lines.Count && lines[i].start <= index; i++) {
				found = lines[i];
			}
			int column = System.Math.Max(0, System.Math.Min(index - found.start, found.length));
			return new Rect(found.x + column * advance, found.y, advance, lineHeight);
		}

		/// <summary>The text this element shows: Text itself here, with {keys} replaced in SpilBitmapFontText.</summary>
		internal string ShownText {
			get { return shownText; }
		}

		/// <summary>How a subclass turns Text into what is shown.</summary>
		protected virtual string Localise(string text) {
			return text;
		}

		internal override void Draw(float dx, float dy, bool clipped, Rect clip) {
			Layout();
			if (font == null) {
				return;
			}
			for (int i = 0; i < lines.Count; i++) {
				Line line = lines[i];
				if (line.length == 0) {
					continue;
				}
				Rect r = Place(new Rect(line.x, line.y, line.length * font.Advance, font.LineHeight));
				r.x += dx;
				r.y += dy;
				layer.DrawLabel(r, line.text, Color, clipped, clip);
			}
		}

		Vector2 TopLeft() {
			if (lines.Count == 0) {
				return new Vector2(AlignX(0f), AlignY(0f));
			}
			float x = lines[0].x;
			for (int i = 1; i < lines.Count; i++) {
				x = Mathf.Min(x, lines[i].x);
			}
			return new Vector2(x, lines[0].y);
		}

		void Layout() {
			if (!layoutDirty) {
				return;
			}
			layoutDirty = false;
			lines.Clear();
			if (font == null || shownText.Length == 0) {
				return;
			}
			int maxChars = int.MaxValue;
			if (multiLine && font.Advance > 0f && screenRect.width >= font.Advance) {
				maxChars = (int)(screenRect.width / font.Advance + 0.001f);
			}
			// Break at newlines, then wrap each paragraph at the last space that fits.
			int paragraphStart = 0;
			while (paragraphStart <= shownText.Length) {
				int end = shownText.IndexOf('\n', paragraphStart);
				if (end < 0) {
					end = shownText.Length;
				}
				int start = paragraphStart;
				while (end - start > maxChars) {
					int space = shownText.LastIndexOf(' ', start + maxChars, maxChars + 1);
					if (space > start) {
						AddLine(start, space - start);
						start = space + 1;
					} else {
						AddLine(start, maxChars);
						start += maxChars;
					}
				}
				AddLine(start, end - start);
				paragraphStart = end + 1;
			}
			float blockTop = AlignY(lines.Count * font.LineHeight);
			for (int i = 0; i < lines.Count; i++) {
				Line line = lines[i];
				line.x = AlignX(line.length * font.Advance);
				line.y = blockTop + i * font.LineHeight;
				lines[i] = line;
			}
		}

		void AddLine(int start, int length) {
			Line line = new Line();
			line.start = start;
			line.length = length;
			line.text = shownText.Substring(start, length);
			lines.Add(line);
		}

		float AlignX(float width) {
			switch (align) {
			case TextAlign.UpperCenter:
			case TextAlign.MiddleCenter:
			case TextAlign.LowerCenter:
				return screenRect.x + (screenRect.width - width) * 0.5f;
			case TextAlign.UpperRight:
			case TextAlign.MiddleRight:
			case TextAlign.LowerRight:
				return screenRect.xMax - width;
			default:
				return screenRect.x;
			}
		}

		float AlignY(float height) {
			switch (align) {
			case TextAlign.MiddleLeft:
			case TextAlign.MiddleCenter:
			case TextAlign.MiddleRight:
				return screenRect.y + (screenRect.height - height) * 0.5f;
			case TextAlign.LowerLeft:
			case TextAlign.LowerCenter:
			case TextAlign.LowerRight:
				return screenRect.yMax - height;
			default:
				return screenRect.y;
			}
		}
	}
}
