using System.Collections.Generic;
using System.Globalization;
using DALTETEC.UI;
using UnityEngine;

/// <summary>
/// What the "screen" command prints: from the GUI calls of the last frame and the live buttons,
/// one line for each visible button, text, text field and overlay, in draw order, with its rect as
/// fractions of the screen (x y w h from the top-left) and its text or sprite name, e.g.
/// <c>button  0.713 0.360 0.290 0.130  "Dress"  disabled</c>.
/// A button's look and caption are shown by its button line; the pieces of a nine-slice
/// composition make one overlay line; fully transparent draws are left out.
/// </summary>
public static class ScreenListing
{
	/// <summary>
	/// One drawn element: a texture draw (merged over the pieces of a composition) or a text line.
	/// </summary>
	class Shown
	{
		public StandInPlayer.GuiCall call;
		public Rect rect;
		public Rect texels;
		public int pieces = 1;
		public bool used;
	}

	public static List<string> Lines()
	{
		List<Shown> shown = Merge(StandInPlayer.GuiCalls);
		List<Button> buttons = new List<Button>();
		foreach (Button button in UIManager.Instance.Buttons)
			if (button.IsValid && button.Visibility)
				buttons.Add(button);

		List<string> lines = new List<string>();
		for (int i = 0; i < shown.Count; i++) {
			Shown s = shown[i];
			if (s.used)
				continue;
			Button button = s.call.Kind == "Label" || s.call.Kind == "TextField" ? null : ButtonOf(buttons, s.rect);
			if (button != null) {
				buttons.Remove(button);
				lines.Add(ButtonLine(button) + "  " + SpriteName(s));
				// Its caption is drawn just after its look.
				for (int j = i + 1; j < shown.Count && shown[j].call.Kind == "Label" && button.ReplacedText.Contains(shown[j].call.Text); j++)
					shown[j].used = true;
				continue;
			}
			switch (s.call.Kind) {
				case "Label":
					lines.Add(Line("text", s.rect) + "  \"" + s.call.Text + "\"");
					break;
				case "TextField":
					lines.Add(Line("textfield", s.rect) + "  \"" + s.call.Text + "\"");
					break;
				default:
					lines.Add(Line("overlay", s.rect) + "  " + SpriteName(s));
					break;
			}
		}
		// Visible buttons whose look was not drawn where they take the mouse (moved by a scroll
		// offset, clipped, or transparent).
		foreach (Button button in buttons)
			lines.Add(ButtonLine(button));
		return lines;
	}

	static string ButtonLine(Button button)
	{
		string line = Line("button", button.HitRect) + "  \"" + button.ReplacedText + "\"";
		if (button.State == Button.StateType.Disabled)
			line += "  disabled";
		return line;
	}

	static string Line(string kind, Rect r)
	{
		return kind.PadRight(7) + " " + Fraction(r.x / Screen.width) + " " + Fraction(r.y / Screen.height) + " " +
			Fraction(r.width / Screen.width) + " " + Fraction(r.height / Screen.height);
	}

	static string Fraction(float value)
	{
		return value.ToString("0.000", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The atlas and sprite of a texture draw ("Offgame_atlas/h_happybar"), or the texture's name
	/// when it is not an atlas sprite.
	/// </summary>
	static string SpriteName(Shown s)
	{
		Texture texture = s.call.Texture;
		if (texture == null)
			return "(none)";
		string sprite = s.call.Kind == "DrawTextureWithTexCoords" ? UIManager.Instance.GetSpriteName(texture.name, s.texels) : null;
		if (sprite != null)
			return texture.name + "/" + sprite;
		return texture.name.Length > 0 ? texture.name : "(unnamed texture)";
	}

	/// <summary>
	/// The button whose look this draw is: its rect, or a look of another size (over, pressed)
	/// centred on it.
	/// </summary>
	static Button ButtonOf(List<Button> buttons, Rect r)
	{
		foreach (Button button in buttons) {
			Rect hit = button.HitRect;
			if (Near(hit.center.x, r.center.x) && Near(hit.center.y, r.center.y)
				&& Mathf.Abs(hit.width - r.width) <= 0.2f * hit.width && Mathf.Abs(hit.height - r.height) <= 0.2f * hit.height)
				return button;
		}
		return null;
	}

	/// <summary>
	/// The calls with something to see, a composition's pieces merged: texture draws that follow
	/// one another in rows of the same texture and colour, touching on the screen and in the
	/// texture, as Composition draws its nine slices.
	/// </summary>
	static List<Shown> Merge(List<StandInPlayer.GuiCall> calls)
	{
		List<Shown> shown = new List<Shown>();
		Shown last = null;
		Rect rowStart = new Rect(), rowStartTexels = new Rect(), previous = new Rect(), previousTexels = new Rect();
		foreach (StandInPlayer.GuiCall call in calls) {
			if (call.Color.a <= 0f)
				continue;
			Rect texels = new Rect();
			if (call.Kind == "DrawTextureWithTexCoords" && call.Texture != null) {
				Rect uv = call.TexCoords;
				float w = call.Texture.width, h = call.Texture.height;
				texels = new Rect(uv.x * w, (1f - uv.y - uv.height) * h, uv.width * w, uv.height * h);
				if (last != null && last.call.Kind == call.Kind && last.call.Texture == call.Texture && last.call.Color == call.Color && last.pieces < 9) {
					bool sameRow = Near(call.Rect.x, previous.xMax) && Near(call.Rect.y, previous.y) && Near(call.Rect.height, previous.height)
						&& Near(texels.x, previousTexels.xMax) && Near(texels.y, previousTexels.y);
					bool nextRow = Near(call.Rect.x, rowStart.x) && Near(call.Rect.y, rowStart.yMax)
						&& Near(texels.x, rowStartTexels.x) && Near(texels.y, rowStartTexels.yMax);
					if (sameRow || nextRow) {
						last.rect = Union(last.rect, call.Rect);
						last.texels = Union(last.texels, texels);
						last.pieces++;
						if (nextRow) {
							rowStart = call.Rect;
							rowStartTexels = texels;
						}
						previous = call.Rect;
						previousTexels = texels;
						continue;
					}
				}
			}
			last = new Shown();
			last.call = call;
			last.rect = call.Rect;
			last.texels = texels;
			shown.Add(last);
			rowStart = previous = call.Rect;
			rowStartTexels = previousTexels = texels;
		}
		return shown;
	}

	static Rect Union(Rect a, Rect b)
	{
		return Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin), Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
	}

	static bool Near(float a, float b)
	{
		return Mathf.Abs(a - b) < 1f;
	}
}
