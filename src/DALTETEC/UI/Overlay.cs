using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.UI
{
	/// <summary>
	/// A sprite: the texel rect ImageRect of a batch's texture drawn into ScreenRect.
	/// </summary>
	public class Overlay : UIElement
	{
		OverlaysBatch batch;
		Rect screenRect;
		Rect imageRect;

		public Overlay(OverlaysBatch batch, DALTETECMatrix4x4 transform, UIRect screenRect, Rect imageRect, Color color) {
			this.batch = batch;
			this.screenRect = screenRect;
			this.imageRect = imageRect;
			Color = color;
			Transform = transform;
		}

		public override Rect ScreenRect {
			get { return screenRect; }
			set { screenRect = value; }
		}

		/// <summary>The source rect in texels of the batch texture; it may run past the texture, which repeats.</summary>
		public Rect ImageRect {
			get { return imageRect; }
			set { imageRect = value; }
		}

		internal OverlaysBatch Batch {
			get { return batch; }
		}

		/// <summary>A rotation by degrees around pivot (screen fractions), for Transform.</summary>
		public static DALTETECMatrix4x4 RotateAroundPivot(float degrees, UIVector2 pivot) {
			Vector2 p = pivot;
			return DALTETECMatrix4x4.TRS(new DALTETECVector3(p.x, p.y, 0f), DALTETECQuaternion.AngleAxis(degrees, new DALTETECVector3(0f, 0f, 1f)), new DALTETECVector3(1f, 1f, 1f)) *
			       DALTETECMatrix4x4.TRS(new DALTETECVector3(-p.x, -p.y, 0f), DALTETECQuaternion.identity, new DALTETECVector3(1f, 1f, 1f));
		}

		/// <summary>A scaling by scale around pivot (screen fractions), for Transform.</summary>
		public static DALTETECMatrix4x4 ScaleAroundPivot(Vector2 scale, UIVector2 pivot) {
			Vector2 p = pivot;
			return DALTETECMatrix4x4.TRS(new DALTETECVector3(p.x, p.y, 0f), DALTETECQuaternion.identity, new DALTETECVector3(scale.x, scale.y, 1f)) *
			       DALTETECMatrix4x4.TRS(new DALTETECVector3(-p.x, -p.y, 0f), DALTETECQuaternion.identity, new DALTETECVector3(1f, 1f, 1f));
		}

		internal override void Draw(float dx, float dy, bool clipped, Rect clip) {
			if (batch.Texture == null) {
				return;
			}
			Rect r = Place(screenRect);
			r.x += dx;
			r.y += dy;
			layer.DrawTexture(r, batch, imageRect, Color, clipped, clip);
		}
	}
}
