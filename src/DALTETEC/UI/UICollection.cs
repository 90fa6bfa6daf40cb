using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>
	/// Named elements handled together: moved, shown, clipped or destroyed as one.
	/// </summary>
	public class UICollection
	{
		List<UIElement> elements = new List<UIElement>();
		Dictionary<string, UIElement> byName = new Dictionary<string, UIElement>();
		Vector2 offset;

		public UICollection() {
		}

		public void AddElement(string name, UIElement element) {
			elements.Add(element);
			byName[name] = element;
			element.offset = offset;
		}

		/// <summary>The element added under name, or null.</summary>
		public UIElement GetElement(string name) {
			UIElement element;
			byName.TryGetValue(name, out element);
			return element;
		}

		public IEnumerable<UIElement> GetElements() {
			return elements;
		}

		/// <summary>Draws every element offset (x, y in screen fractions) from where it was laid out.</summary>
		public void SetPosition(Vector3 offset) {
			this.offset = new Vector2(offset.x * Screen.width, offset.y * Screen.height);
			foreach (UIElement element in elements) {
				element.offset = this.offset;
			}
		}

		public void SetVisibility(bool visible) {
			foreach (UIElement element in elements) {
				element.Visibility = visible;
			}
		}

		public void SetScissorRect(string group, UIRect rect) {
			foreach (UIElement element in elements) {
				element.SetScissorRect(group, rect);
			}
		}

		public void Destroy() {
			foreach (UIElement element in elements) {
				element.Destroy();
			}
			elements.Clear();
			byName.Clear();
		}
	}
}
