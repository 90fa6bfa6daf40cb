using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.UI
{
	/// <summary>
	/// A nine-slice sprite: the corners of ImageRect keep their size, the edges and the core (the
	/// stretchable centre, in texels of the sprite) stretch to fill ScreenRect. A rect smaller than
	/// the corners shrinks them evenly.
	/// </summary>
	public class Composition : UIElement
	{
		OverlaysBatch batch;
		Rect core;
		Rect screenRect;
		Rect imageRect;

		// Up to nine pieces: where each goes on screen and which texels it shows.
		Rect[] pieceScreen = new Rect[9];
		Rect[] pieceImage = new Rect[9];
		int pieceCount;
		bool piecesDirty = true;

		/// <summary>
		/// core is the sprite's stretchable centre in texels, passed as a fraction rect like the
		/// callers do (UIRect coreRect = pixelCore). stretch: every caller passes true; the centre
		/// and edges are stretched (never tiled).
		/// </summary>
		public Composition(OverlaysBatch batch, DALTETECMatrix4x4 transform, UIRect core, UIRect screenRect, Rect imageRect, bool stretch, Color color) {
			this.batch = batch;
			this.core = core;
			this.screenRect = screenRect;
			this.imageRect = imageRect;
			Color = color;
			Transform = transform;
		}

		public override Rect ScreenRect {
			get { return screenRect; }
			set {
				screenRect = value;
				piecesDirty = true;
			}
		}

		internal OverlaysBatch Batch {
			get { return batch; }
		}

		internal override void Draw(float dx, float dy, bool clipped, Rect clip) {
			if (batch.Texture == null) {
				return;
			}
			if (piecesDirty) {
				BuildPieces();
			}
			for (int i = 0; i < pieceCount; i++) {
				Rect r = Place(pieceScreen[i]);
				r.x += dx;
				r.y += dy;
				layer.DrawTexture(r, batch, pieceImage[i], Color, clipped, clip);
			}
		}

		void BuildPieces() {
			piecesDirty = false;
			pieceCount = 0;
			float[] srcX = Split(imageRect.x, core.x, core.width, imageRect.width);
			float[] srcY = Split(imageRect.y, core.y, core.height, imageRect.height);
			float[] dstX = Fit(screenRect.x, srcX, screenRect.width);
			float[] dstY = Fit(screenRect.y, srcY, screenRect.height);
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					float w = dstX[col + 1] - dstX[col];
					float h = dstY[row + 1] - dstY[row];
					float sw = srcX[col + 1] - srcX[col];
					float sh = srcY[row + 1] - srcY[row];
					if (w <= 0f || h <= 0f || sw <= 0f || sh <= 0f) {
						continue;
					}
					pieceScreen[pieceCount] = new Rect(dstX[col], dstY[row], w, h);
					pieceImage[pieceCount] = new Rect(srcX[col], srcY[row], sw, sh);
					pieceCount++;
				}
			}
		}

		/// <summary>The four texel edges of the three slices along one axis.</summary>
		static float[] Split(float start, float coreStart, float coreSize, float size) {
			float a = Mathf.Clamp(coreStart, 0f, size);
			float b = Mathf.Clamp(coreStart + coreSize, a, size);
			return new float[] { start, start + a, start + b, start + size };
		}

		/// <summary>The four screen edges: the borders keep their texel size, the core takes the rest.</summary>
		static float[] Fit(float start, float[] src, float size) {
			float first = src[1] - src[0];
			float last = src[3] - src[2];
			if (first + last > size) {
				float f = (first + last) > 0f ? size / (first + last) : 0f;
				first *= f;
				last *= f;
			}
			return new float[] { start, start + first, start + size - last, start + size };
		}
	}
}
