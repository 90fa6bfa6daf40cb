using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>
	/// A point in fractions of the screen, from the top-left. Converts implicitly to and from a
	/// Vector2 in pixels.
	/// </summary>
	public struct UIVector2
	{
		public float x;
		public float y;

		public UIVector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static implicit operator UIVector2(Vector2 v) {
			return new UIVector2(v.x / Screen.width, v.y / Screen.height);
		}

		public static implicit operator Vector2(UIVector2 v) {
			return new Vector2(UIRect.ToPixels(v.x * Screen.width), UIRect.ToPixels(v.y * Screen.height));
		}
	}
}
