using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>
	/// A rectangle in fractions of the screen, from the top-left: (0,0,1,1) is the whole screen.
	/// Converts implicitly to and from a Rect in pixels (multiplied or divided by the screen size).
	/// </summary>
	public struct UIRect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public UIRect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }

		public static implicit operator UIRect(Rect r) {
			float w = Screen.width;
			float h = Screen.height;
			return new UIRect(r.x / w, r.y / h, r.width / w, r.height / h);
		}

		public static implicit operator Rect(UIRect r) {
			float w = Screen.width;
			float h = Screen.height;
			return new Rect(ToPixels(r.x * w), ToPixels(r.y * h), ToPixels(r.width * w), ToPixels(r.height * h));
		}

		/// <summary>
		/// Snaps a converted value that is within float error of a whole pixel onto it, so pixel
		/// rects survive the trip through fractions (callers floor widths).
		/// </summary>
		internal static float ToPixels(float value) {
			float rounded = (float)System.Math.Round(value);
			return System.Math.Abs(value - rounded) < 0.001f ? rounded : value;
		}

		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, width, height);
		}
	}
}
