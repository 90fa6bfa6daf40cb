using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>
	/// One texture that overlays and compositions draw from: an atlas loaded by UIManager.GetBatch
	/// (with its sprites' texel rects) or a texture given to UIManager.RegisterBatch.
	/// </summary>
	public class OverlaysBatch
	{
		Texture texture;
		/// <summary>Sprite name to texel rect (from the top-left of the texture); null for a plain texture.</summary>
		internal Dictionary<string, Rect> sprites;

		internal OverlaysBatch(Texture texture) {
			this.texture = texture;
		}

		public Texture Texture {
			get { return texture; }
		}

		/// <summary>
		/// The normalised texture coordinates of a texel rect, as GUI.DrawTextureWithTexCoords takes
		/// them (origin bottom-left): (x/W, 1-(y+h)/H, w/W, h/H). Outside 0..1 the texture repeats.
		/// </summary>
		internal Rect TexCoords(Rect texels) {
			float w = System.Math.Max(1, texture.width);
			float h = System.Math.Max(1, texture.height);
			return new Rect(texels.x / w, 1f - (texels.y + texels.height) / h, texels.width / w, texels.height / h);
		}
	}
}
