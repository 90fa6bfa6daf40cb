using System.Collections.Generic;
using UnityEngine;
using DALTETEC.UI.spill;

namespace DALTETEC.UI
{
	/// <summary>
	/// A clickable element with one look per state (normal, over, pressed, disabled; a missing one
	/// shows the normal look) and an optional caption drawn over it. UIManager hit-tests HitRect
	/// and calls the events; invisible and disabled buttons get none.
	/// </summary>
	public class Button
	{
		public delegate void Event();

		public enum StateType {
			Normal,
			Over,
			Pressed,
			Disabled
		}

		public Event onRelease;
		public Event onPressed;
		public Event onReleaseOutside;
		public Event onMouseOver;
		public Event onMouseOut;

		/// <summary>The look of each state, indexed by StateType; null falls back to Normal.</summary>
		UIElement[] looks = new UIElement[4];
		SpilBitmapFontText caption;
		/// <summary>The caption's font (set by UIHelper from the button style); small font when unset.</summary>
		internal BitmapFont captionFont;
		string text = string.Empty;
		bool multiLine;
		Color textDisabledColor = new Color(0.6f, 0.6f, 0.6f, 0.6f);
		bool visibility = true;
		StateType state = StateType.Normal;
		bool valid = true;

		protected internal Button(UIElement normal, UIElement over, UIElement pressed, UIElement disabled) {
			looks[(int)StateType.Normal] = normal;
			looks[(int)StateType.Over] = over;
			looks[(int)StateType.Pressed] = pressed;
			looks[(int)StateType.Disabled] = disabled;
			Refresh();
		}

		public bool Visibility {
			get { return visibility; }
			set {
				visibility = value;
				Refresh();
			}
		}

		public StateType State {
			get { return state; }
			set {
				state = value;
				Refresh();
			}
		}

		/// <summary>The caption; {key} tokens are replaced when shown. Null or empty shows none.</summary>
		public string Text {
			get { return text; }
			set {
				text = value;
				if (string.IsNullOrEmpty(value)) {
					if (caption != null) {
						caption.Destroy();
						caption = null;
					}
					return;
				}
				if (caption == null && valid) {
					UIElement normal = looks[(int)StateType.Normal];
					caption = new SpilBitmapFontText();
					caption.Font = captionFont != null ? captionFont : UIManager.Instance.GetFont("yikes_small_font");
					caption.Align = BitmapFontText.TextAlign.MiddleCenter;
					caption.MultiLine = multiLine;
					caption.ScreenRect = normal.ScreenRect;
					// The caption draws right after the last made of its button's looks, at the same depth.
					long last = normal.order;
					foreach (UIElement look in looks) {
						if (look != null && look.order > last) {
							last = look.order;
						}
					}
					caption.order = last;
					caption.subOrder = 1;
					caption.Depth = normal.Depth;
					caption.layer.OrderChanged();
					Refresh();
				}
				if (caption != null) {
					caption.Text = value;
				}
			}
		}

		/// <summary>The caption as shown, with {key} tokens replaced (empty when there is none).</summary>
		public string ReplacedText {
			get { return caption != null ? caption.ReplacedText : string.Empty; }
		}

		public bool MultiLine {
			get { return multiLine; }
			set {
				multiLine = value;
				if (caption != null) {
					caption.MultiLine = value;
				}
			}
		}

		/// <summary>The caption colour while the button is disabled.</summary>
		public Color TextDisabledColor {
			get { return textDisabledColor; }
			set {
				textDisabledColor = value;
				Refresh();
			}
		}

		/// <summary>Draw order of the looks; the caption draws just above them.</summary>
		public int Depth {
			get { return looks[(int)StateType.Normal].Depth; }
			set {
				foreach (UIElement look in looks) {
					if (look != null) {
						look.Depth = value;
					}
				}
				if (caption != null) {
					caption.Depth = value;
				}
			}
		}

		/// <summary>The area (pixels) that takes the mouse: the normal look's rect.</summary>
		public Rect HitRect {
			get { return looks[(int)StateType.Normal].ScreenRect; }
		}

		/// <summary>False once the button has been destroyed.</summary>
		public bool IsValid {
			get { return valid; }
		}

		/// <summary>Creation order of the normal look; breaks Depth ties when hit-testing.</summary>
		internal long Order {
			get { return looks[(int)StateType.Normal].order; }
		}

		/// <summary>Adds the looks and the caption to elements, each once.</summary>
		internal void AddElementsTo(List<UIElement> elements) {
			foreach (UIElement look in looks) {
				if (look != null && !elements.Contains(look)) {
					elements.Add(look);
				}
			}
			if (caption != null) {
				elements.Add(caption);
			}
		}

		/// <summary>Takes the mouse: valid, visible and not disabled.</summary>
		internal bool IsActive {
			get { return valid && visibility && state != StateType.Disabled; }
		}

		/// <summary>Destroys the looks and the caption; later calls do nothing.</summary>
		internal void Destroy() {
			if (!valid) {
				return;
			}
			valid = false;
			foreach (UIElement look in looks) {
				if (look != null) {
					look.Destroy();
				}
			}
			if (caption != null) {
				caption.Destroy();
				caption = null;
			}
		}

		/// <summary>Shows the look of the current state (or the normal one) and colours the caption.</summary>
		void Refresh() {
			UIElement shown = looks[(int)state];
			if (shown == null) {
				shown = looks[(int)StateType.Normal];
			}
			foreach (UIElement look in looks) {
				if (look != null) {
					look.Visibility = false;
				}
			}
			if (shown != null) {
				shown.Visibility = visibility;
			}
			if (caption != null) {
				caption.Visibility = visibility;
				caption.Color = state == StateType.Disabled ? textDisabledColor : Color.white;
			}
		}
	}
}
