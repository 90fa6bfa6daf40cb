using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>A named group of elements (OverlaysLayer): its clip rect and its offset, in pixels.</summary>
	internal class ScissorGroup
	{
		public Rect clip;
		public Vector2 offset;
	}
}
