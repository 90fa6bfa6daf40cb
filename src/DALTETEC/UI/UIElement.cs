using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.UI
{
	/// <summary>
	/// Something the overlays layer draws: an Overlay, a Composition or a BitmapFontText. It joins
	/// the layer when made and leaves it on Destroy. Depth orders the drawing (higher on top);
	/// equal depths draw in creation order.
	/// </summary>
	public abstract class UIElement
	{
		static long nextOrder;

		/// <summary>Creation order; breaks Depth ties, so later elements draw on top.</summary>
		internal long order;
		/// <summary>1 for a button caption, which shares its button's order and draws right after it.</summary>
		internal int subOrder;
		/// <summary>Pixel offset set by UICollection.SetPosition, added when drawing.</summary>
		internal Vector2 offset;
		internal ScissorGroup group;
		internal OverlaysLayer layer;

		bool visibility = true;
		int depth;
		bool destroyed;
		Color color = Color.white;
		DALTETECMatrix4x4 transform = DALTETECMatrix4x4.identity;

		// The transform as a 2D affine map of pixels, read off the matrix when it is set:
		// p' = origin + p.x * axisX + p.y * axisY; the drawn size is scaled by the axis lengths.
		bool transformed;
		Vector2 origin, axisX, axisY;
		float scaleX = 1f, scaleY = 1f;

		protected UIElement() {
			order = nextOrder++;
			layer = OverlaysLayer.Current;
			layer.Add(this);
		}

		/// <summary>
		/// Gives the elements orders after every element made so far, keeping their order among
		/// themselves, so they draw (and their buttons take the mouse) above the others of their depth.
		/// </summary>
		internal static void MoveToFront(List<UIElement> elements) {
			if (elements.Count == 0) {
				return;
			}
			long first = long.MaxValue, last = long.MinValue;
			foreach (UIElement element in elements) {
				first = System.Math.Min(first, element.order);
				last = System.Math.Max(last, element.order);
			}
			long shift = nextOrder - first;
			foreach (UIElement element in elements) {
				element.order += shift;
				element.layer.OrderChanged();
			}
			nextOrder = last + shift + 1;
		}

		/// <summary>The rect in pixels where the element is laid out (before transform and offsets).</summary>
		public abstract Rect ScreenRect { get; set; }

		public bool Visibility {
			get { return visibility; }
			set { visibility = value; }
		}

		/// <summary>Draw order: higher draws on top.</summary>
		public int Depth {
			get { return depth; }
			set {
				if (depth != value) {
					depth = value;
					layer.OrderChanged();
				}
			}
		}

		/// <summary>The tint the element is drawn with (alpha 0 draws nothing).</summary>
		public Color Color {
			get { return color; }
			set { color = value; }
		}

		/// <summary>
		/// A matrix applied to the element in screen pixels (see Overlay.RotateAroundPivot and
		/// ScaleAroundPivot). Translation and scale are exact; a rotation only moves the rect's
		/// centre, the rect itself stays upright.
		/// </summary>
		public DALTETECMatrix4x4 Transform {
			get { return transform; }
			set {
				transform = value;
				DALTETECVector3 o = value * new DALTETECVector3(0f, 0f, 0f);
				DALTETECVector3 ax = value * new DALTETECVector3(1f, 0f, 0f);
				DALTETECVector3 ay = value * new DALTETECVector3(0f, 1f, 0f);
				origin = new Vector2(o.x, o.y);
				axisX = new Vector2(ax.x - o.x, ax.y - o.y);
				axisY = new Vector2(ay.x - o.x, ay.y - o.y);
				scaleX = axisX.magnitude;
				scaleY = axisY.magnitude;
				transformed = !(origin.sqrMagnitude < 1e-8f && Near(axisX.x, 1f) && Near(axisX.y, 0f) && Near(axisY.x, 0f) && Near(axisY.y, 1f));
			}
		}

		/// <summary>
		/// Puts the element in the named scissor group: it is clipped to rect and moved with the
		/// group's offset. Setting the rect also resets the group's offset to zero.
		/// </summary>
		public void SetScissorRect(string group, UIRect rect) {
			this.group = layer.SetScissorRect(group, rect);
		}

		/// <summary>Takes the element off the screen for good.</summary>
		public virtual void Destroy() {
			if (destroyed) {
				return;
			}
			destroyed = true;
			layer.Remove(this);
		}

		internal bool IsDestroyed {
			get { return destroyed; }
		}

		/// <summary>Draws the element, moved by (dx, dy) pixels and clipped to clip when clipped.</summary>
		internal abstract void Draw(float dx, float dy, bool clipped, Rect clip);

		/// <summary>A laid-out rect after the element's transform, in pixels.</summary>
		protected Rect Place(Rect r) {
			if (!transformed) {
				return r;
			}
			float cx = r.x + r.width * 0.5f;
			float cy = r.y + r.height * 0.5f;
			float tx = origin.x + cx * axisX.x + cy * axisY.x;
			float ty = origin.y + cx * axisX.y + cy * axisY.y;
			float w = r.width * scaleX;
			float h = r.height * scaleY;
			return new Rect(tx - w * 0.5f, ty - h * 0.5f, w, h);
		}

		static bool Near(float a, float b) {
			return System.Math.Abs(a - b) < 1e-5f;
		}
	}
}
