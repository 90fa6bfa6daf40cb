using System.Collections.Generic;

namespace DALTETEC.UI
{
	/// <summary>
	/// A named set of overlays, texts and buttons made by PopupsHolder.CreatePopup. They show only
	/// while the popup is in its holder's stack, above the elements of their depth made before they
	/// were shown; otherwise they are hidden and the buttons inactive.
	/// </summary>
	public class Popup
	{
		/// <summary>What Push applies to a named item: its visibility and, for a text, its text.</summary>
		public class ItemDesc
		{
			public bool visible;
			public string text;

			public ItemDesc(bool visible, string text) {
				this.visible = visible;
				this.text = text;
			}
		}

		string name;
		bool shown;
		List<UIElement> elements = new List<UIElement>();
		Dictionary<string, UIElement> named = new Dictionary<string, UIElement>();
		List<Button> buttons = new List<Button>();

		internal Popup(string name) {
			this.name = name;
		}

		public string Name {
			get { return name; }
		}

		public void AddOverlay(Overlay overlay) {
			AddElement(null, overlay);
		}

		public void AddOverlay(string name, Overlay overlay) {
			AddElement(name, overlay);
		}

		public void AddText(BitmapFontText text) {
			AddElement(null, text);
		}

		public void AddText(string name, BitmapFontText text) {
			AddElement(name, text);
		}

		public void AddButton(Button button) {
			buttons.Add(button);
			button.Visibility = shown;
		}

		void AddElement(string name, UIElement element) {
			elements.Add(element);
			if (name != null) {
				named[name] = element;
			}
			element.Visibility = shown;
		}

		/// <summary>
		/// Brings everything to the front of its depth and shows it, then applies the items
		/// (unknown names are skipped).
		/// </summary>
		internal void Show(Dictionary<string, ItemDesc> items) {
			List<UIElement> all = new List<UIElement>(elements);
			foreach (Button button in buttons) {
				button.AddElementsTo(all);
			}
			UIElement.MoveToFront(all);
			shown = true;
			foreach (UIElement element in elements) {
				element.Visibility = true;
			}
			foreach (Button button in buttons) {
				button.Visibility = true;
			}
			if (items == null) {
				return;
			}
			foreach (KeyValuePair<string, ItemDesc> item in items) {
				UIElement element;
				if (!named.TryGetValue(item.Key, out element)) {
					continue;
				}
				BitmapFontText text = element as BitmapFontText;
				if (text != null) {
					text.Text = item.Value.text;
				}
				element.Visibility = item.Value.visible;
			}
		}

		internal void Hide() {
			shown = false;
			foreach (UIElement element in elements) {
				element.Visibility = false;
			}
			foreach (Button button in buttons) {
				button.Visibility = false;
			}
		}
	}
}
