using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.UI;
using DALTETEC.UI.spill;

/// <summary>
/// Makes UI elements from the style data: button styles (Resources/UI/button_styles.txt) and
/// compositions (Resources/UI/compositions.txt). Captions and texts are SpilBitmapFontTexts, so
/// their {key} tokens are replaced.
/// </summary>
public class UIHelper {
	static UIHelper instance;

	public static UIHelper Instance {
		get {
			if (instance == null) {
				instance = new UIHelper();
			}
			return instance;
		}
	}

	/// <summary>A button style: its atlas, up and down sprites, caption font and, for nine-slice looks, the core.</summary>
	class ButtonStyle {
		public string atlas;
		public string up;
		public string down;
		public string font;
		public bool sliced;
		public Rect core;
	}

	/// <summary>A composition: the sprite and its stretchable core (texels of the sprite).</summary>
	class CompositionStyle {
		public string atlas;
		public string sprite;
		public Rect core;
	}

	const string ButtonStylesPath = "UI/button_styles";
	const string CompositionsPath = "UI/compositions";

	Dictionary<string, ButtonStyle> buttonStyles = new Dictionary<string, ButtonStyle>();
	Dictionary<string, CompositionStyle> compositions = new Dictionary<string, CompositionStyle>();

	UIHelper() {
		foreach (string[] entry in UIData.Read(ButtonStylesPath)) {
			ButtonStyle style = new ButtonStyle();
			style.atlas = entry[1];
			style.up = entry[2];
			style.down = entry[3];
			style.font = entry[4];
			style.sliced = entry.Length >= 9;
			if (style.sliced) {
				style.core = UIData.RectAt(entry, 5, ButtonStylesPath);
			}
			buttonStyles[entry[0]] = style;
		}
		foreach (string[] entry in UIData.Read(CompositionsPath)) {
			CompositionStyle composition = new CompositionStyle();
			composition.atlas = entry[1];
			composition.sprite = entry[2];
			composition.core = UIData.RectAt(entry, 3, CompositionsPath);
			compositions[entry[0]] = composition;
		}
	}

	/// <summary>A button of the style filling rect, with a caption (none when empty).</summary>
	public Button CreateButton(string style, UIRect rect, string caption) {
		return MakeButton(GetStyle(style), rect, rect, caption);
	}

	/// <summary>A button of the style at (x, y) screen fractions, at the native size of its up sprite.</summary>
	public Button CreateButton(string style, float x, float y, string caption) {
		ButtonStyle s = GetStyle(style);
		UIRect upRect = new UIRect(x, y, 0f, 0f);
		UIRect downRect = upRect;
		if (s.up != "-") {
			upRect = UIManager.Instance.GetOverlayRect(s.atlas, s.up);
			downRect = UIManager.Instance.GetOverlayRect(s.atlas, s.down);
			upRect.x = x;
			upRect.y = y;
			// The down sprite is centred on the up one, as InterfaceController.CreateButton does.
			downRect.x = x + (upRect.width - downRect.width) * 0.5f;
			downRect.y = y + (upRect.height - downRect.height) * 0.5f;
		}
		return MakeButton(s, upRect, downRect, caption);
	}

	/// <summary>A sprite at (x, y) screen fractions, at its native size.</summary>
	public Overlay CreateOverlay(string atlas, string sprite, float x, float y) {
		Rect imageRect = UIManager.Instance.GetOverlayRect(atlas, sprite);
		UIRect screenRect = imageRect;
		screenRect.x = x;
		screenRect.y = y;
		return new Overlay(UIManager.Instance.GetBatch(atlas), DALTETECMatrix4x4.identity, screenRect, imageRect, Color.white);
	}

	/// <summary>A sprite stretched to screenRect (pixels).</summary>
	public Overlay CreateOverlay(string atlas, string sprite, Rect screenRect) {
		Rect imageRect = UIManager.Instance.GetOverlayRect(atlas, sprite);
		return new Overlay(UIManager.Instance.GetBatch(atlas), DALTETECMatrix4x4.identity, screenRect, imageRect, Color.white);
	}

	public BitmapFontText CreateText(string font, BitmapFontText.TextAlign align, UIRect rect, string text) {
		return CreateText(font, align, rect, text, false);
	}

	/// <summary>A localised text in rect; multiLine wraps it to the rect's width.</summary>
	public BitmapFontText CreateText(string font, BitmapFontText.TextAlign align, UIRect rect, string text, bool multiLine) {
		SpilBitmapFontText result = new SpilBitmapFontText();
		result.Font = UIManager.Instance.GetFont(font);
		result.Align = align;
		result.ScreenRect = rect;
		result.MultiLine = multiLine;
		result.Text = text;
		return result;
	}

	/// <summary>A named nine-slice composition stretched to rect.</summary>
	public Composition CreateComposition(string name, UIRect rect) {
		CompositionStyle c;
		if (!compositions.TryGetValue(name, out c)) {
			throw new KeyNotFoundException("No composition '" + name + "' in Resources/" + CompositionsPath + ".txt");
		}
		Rect imageRect = UIManager.Instance.GetOverlayRect(c.atlas, c.sprite);
		return new Composition(UIManager.Instance.GetBatch(c.atlas), DALTETECMatrix4x4.identity, c.core, rect, imageRect, true, Color.white);
	}

	ButtonStyle GetStyle(string style) {
		ButtonStyle s;
		if (!buttonStyles.TryGetValue(style, out s)) {
			throw new KeyNotFoundException("No button style '" + style + "' in Resources/" + ButtonStylesPath + ".txt");
		}
		return s;
	}

	/// <summary>
	/// The up look is the normal state, the down look is shown hovered and pressed. An up sprite
	/// of "-" makes an invisible button (a hover catcher) of the given rect.
	/// </summary>
	Button MakeButton(ButtonStyle s, UIRect upRect, UIRect downRect, string caption) {
		OverlaysBatch batch = UIManager.Instance.GetBatch(s.atlas);
		UIElement up;
		UIElement down;
		if (s.up == "-") {
			up = new Overlay(batch, DALTETECMatrix4x4.identity, upRect, new Rect(), Color.clear);
			down = null;
		} else {
			up = MakeLook(batch, s, s.up, upRect);
			down = MakeLook(batch, s, s.down, downRect);
		}
		Button button = UIManager.Instance.AddButton(up, down, down, null);
		if (s.font != "-") {
			button.captionFont = UIManager.Instance.GetFont(s.font);
		}
		button.Text = caption;
		return button;
	}

	UIElement MakeLook(OverlaysBatch batch, ButtonStyle s, string sprite, UIRect rect) {
		Rect imageRect = UIManager.Instance.GetOverlayRect(s.atlas, sprite);
		if (s.sliced) {
			return new Composition(batch, DALTETECMatrix4x4.identity, s.core, rect, imageRect, true, Color.white);
		}
		return new Overlay(batch, DALTETECMatrix4x4.identity, rect, imageRect, Color.white);
	}
}
