using System.Collections.Generic;
using UnityEngine;
using DALTETEC.UI;

/// <summary>
/// Draws the UI: every visible element by Depth (low first, equal depths in creation order),
/// through the GUI, in the Repaint pass of OnGUI. Elements may sit in named scissor groups that
/// clip them to a rect and move them by the group's offset. Lives beside UIManager on the
/// persistent object, so the UI outlives level loads.
/// </summary>
public class OverlaysLayer : MonoBehaviour {
	static OverlaysLayer current;

	List<UIElement> elements = new List<UIElement>();
	bool orderDirty;
	Dictionary<string, ScissorGroup> groups = new Dictionary<string, ScissorGroup>();

	/// <summary>The layer new elements join, found when first needed (or after it was destroyed).</summary>
	internal static OverlaysLayer Current {
		get {
			if (current == null) {
				current = FindObjectOfType(typeof(OverlaysLayer)) as OverlaysLayer;
				if (current == null) {
					throw new System.InvalidOperationException("No OverlaysLayer exists: add one beside UIManager before making UI elements.");
				}
			}
			return current;
		}
	}

	/// <summary>Called before a level loads. The UI persists, so only the draw list is tidied.</summary>
	public void OnLoadNewLevel() {
		orderDirty = true;
	}

	/// <summary>Moves every element of the group by offset (screen fractions) from where it was laid out.</summary>
	public void SetScissorRectOffset(string group, UIVector2 offset) {
		GetGroup(group).offset = offset;
	}

	internal void Add(UIElement element) {
		elements.Add(element);
		orderDirty = true;
	}

	/// <summary>The element is dropped from the list when the order is next rebuilt.</summary>
	internal void Remove(UIElement element) {
		orderDirty = true;
	}

	internal void OrderChanged() {
		orderDirty = true;
	}

	/// <summary>Sets the group's clip rect, resets its offset, and returns it.</summary>
	internal ScissorGroup SetScissorRect(string name, UIRect rect) {
		ScissorGroup group = GetGroup(name);
		group.clip = rect;
		group.offset = Vector2.zero;
		return group;
	}

	ScissorGroup GetGroup(string name) {
		ScissorGroup group;
		if (!groups.TryGetValue(name, out group)) {
			group = new ScissorGroup();
			group.clip = new Rect(0, 0, Screen.width, Screen.height);
			groups[name] = group;
		}
		return group;
	}

	void OnGUI() {
		if (Event.current != null && Event.current.type != EventType.Repaint) {
			return;
		}
		if (orderDirty) {
			elements.RemoveAll(isDestroyed);
			elements.Sort(CompareOrder);
			orderDirty = false;
		}
		Color saved = GUI.color;
		for (int i = 0; i < elements.Count; i++) {
			UIElement element = elements[i];
			if (!element.Visibility || element.IsDestroyed || element.Color.a <= 0f) {
				continue;
			}
			float dx = element.offset.x;
			float dy = element.offset.y;
			ScissorGroup group = element.group;
			if (group != null) {
				dx += group.offset.x;
				dy += group.offset.y;
				element.Draw(dx, dy, true, group.clip);
			} else {
				element.Draw(dx, dy, false, new Rect());
			}
		}
		GUI.color = saved;
	}

	/// <summary>Draws the texels of a batch into r, clipped; nothing when r is off the screen.</summary>
	internal void DrawTexture(Rect r, OverlaysBatch batch, Rect texels, Color color, bool clipped, Rect clip) {
		if (clipped) {
			float xMin = Mathf.Max(r.xMin, clip.xMin);
			float yMin = Mathf.Max(r.yMin, clip.yMin);
			float xMax = Mathf.Min(r.xMax, clip.xMax);
			float yMax = Mathf.Min(r.yMax, clip.yMax);
			if (xMax <= xMin || yMax <= yMin) {
				return;
			}
			if (xMin != r.xMin || yMin != r.yMin || xMax != r.xMax || yMax != r.yMax) {
				// Crop the texels in the same proportion as the screen rect.
				float sx = texels.width / r.width;
				float sy = texels.height / r.height;
				texels = new Rect(texels.x + (xMin - r.xMin) * sx, texels.y + (yMin - r.yMin) * sy, (xMax - xMin) * sx, (yMax - yMin) * sy);
				r = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
			}
		}
		if (!OnScreen(r)) {
			return;
		}
		GUI.color = color;
		GUI.DrawTextureWithTexCoords(r, batch.Texture, batch.TexCoords(texels));
	}

	/// <summary>Draws one line of text in r; a line wholly outside the clip rect or the screen is skipped.</summary>
	internal void DrawLabel(Rect r, string text, Color color, bool clipped, Rect clip) {
		if (clipped && (r.xMax <= clip.xMin || r.xMin >= clip.xMax || r.yMax <= clip.yMin || r.yMin >= clip.yMax)) {
			return;
		}
		if (!OnScreen(r)) {
			return;
		}
		GUI.color = color;
		GUI.Label(r, text);
	}

	static bool OnScreen(Rect r) {
		return r.width > 0f && r.height > 0f && r.xMax > 0f && r.yMax > 0f && r.xMin < Screen.width && r.yMin < Screen.height;
	}

	static readonly System.Predicate<UIElement> isDestroyed = delegate(UIElement element) { return element.IsDestroyed; };

	static int CompareOrder(UIElement a, UIElement b) {
		if (a.Depth != b.Depth) {
			return a.Depth < b.Depth ? -1 : 1;
		}
		if (a.order != b.order) {
			return a.order < b.order ? -1 : 1;
		}
		return a.subOrder.CompareTo(b.subOrder);
	}
}
