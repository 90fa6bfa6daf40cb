using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.UI;

/// <summary>
/// The UI's hub, on the persistent object beside OverlaysLayer: atlases, fonts, buttons and popup
/// holders, the UI clock, and the page controller. Each Update it ticks the clock, routes the
/// mouse to the top-most active button under it, then updates the controller; each OnGUI pass
/// runs the page's guiExec (before the layer draws, when UIManager is added first).
/// </summary>
public class UIManager : MonoBehaviour {
	static UIManager instance;

	/// <summary>The UIManager of the scene, found when first needed (or after it was destroyed).</summary>
	public static UIManager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(UIManager)) as UIManager;
			}
			return instance;
		}
	}

	/// <summary>The page state machine (the game sets an InterfaceController).</summary>
	public UIController controller;

	TimeSource timeSource = new TimeSource();
	Dictionary<string, OverlaysBatch> batches = new Dictionary<string, OverlaysBatch>();
	Dictionary<string, BitmapFont> fonts;
	Dictionary<string, PopupsHolder> holders = new Dictionary<string, PopupsHolder>();
	List<Button> buttons = new List<Button>();
	OverlaysLayer layer;
	Button hovered;
	Button pressed;
	float lastRealTime;

	/// <summary>The UI clock: advanced by the real frame time every Update, never paused.</summary>
	public TimeSource TimeSource {
		get { return timeSource; }
	}

	/// <summary>The live buttons, in creation order.</summary>
	public IEnumerable<Button> Buttons {
		get { return buttons; }
	}

	/// <summary>Makes a batch of a texture under name (replacing one of the same name). The int (1 at every call) is not used.</summary>
	public OverlaysBatch RegisterBatch(string name, int layer, Texture texture) {
		OverlaysBatch batch = new OverlaysBatch(texture);
		batches[name] = batch;
		return batch;
	}

	/// <summary>
	/// The batch of that name; an atlas is loaded from Resources/UI/&lt;atlas&gt;.txt on first use,
	/// with a blank texture of the atlas's size named after it.
	/// </summary>
	public OverlaysBatch GetBatch(string atlas) {
		OverlaysBatch batch;
		if (!batches.TryGetValue(atlas, out batch)) {
			batch = LoadAtlas(atlas);
			batches[atlas] = batch;
		}
		return batch;
	}

	/// <summary>The texel rect of a sprite in an atlas; a sprite the atlas lacks is an error.</summary>
	public Rect GetOverlayRect(string atlas, string sprite) {
		OverlaysBatch batch = GetBatch(atlas);
		Rect rect;
		if (batch.sprites == null || !batch.sprites.TryGetValue(sprite, out rect)) {
			throw new KeyNotFoundException("Sprite '" + sprite + "' is not in atlas '" + atlas + "'");
		}
		return rect;
	}

	/// <summary>
	/// The sprite of a loaded atlas whose rect holds the centre of imageRect (texels), or null.
	/// A DrawTextureWithTexCoords uv rect gives texels as (u*W, (1-v-h)*H, w*W, h*H).
	/// </summary>
	public string GetSpriteName(string atlas, Rect imageRect) {
		OverlaysBatch batch;
		if (!batches.TryGetValue(atlas, out batch) || batch.sprites == null) {
			return null;
		}
		float cx = imageRect.x + imageRect.width * 0.5f;
		float cy = imageRect.y + imageRect.height * 0.5f;
		foreach (KeyValuePair<string, Rect> sprite in batch.sprites) {
			Rect r = sprite.Value;
			if (cx >= r.xMin && cx <= r.xMax && cy >= r.yMin && cy <= r.yMax) {
				return sprite.Key;
			}
		}
		return null;
	}

	/// <summary>A font by name, from Resources/UI/fonts.txt.</summary>
	public BitmapFont GetFont(string name) {
		if (fonts == null) {
			fonts = new Dictionary<string, BitmapFont>();
			foreach (string[] entry in UIData.Read("UI/fonts")) {
				fonts[entry[0]] = new BitmapFont(entry[0], UIData.Number(entry, 1, "UI/fonts"), UIData.Number(entry, 2, "UI/fonts"));
			}
		}
		BitmapFont font;
		if (!fonts.TryGetValue(name, out font)) {
			throw new KeyNotFoundException("No font '" + name + "' in Resources/UI/fonts.txt");
		}
		return font;
	}

	/// <summary>The OverlaysLayer on this object.</summary>
	public OverlaysLayer GetOverlaysLayer() {
		if (layer == null) {
			layer = GetComponent<OverlaysLayer>();
		}
		return layer;
	}

	/// <summary>A button of these looks (null ones fall back to normal), hit-tested from now on.</summary>
	public Button AddButton(UIElement normal, UIElement over, UIElement pressed, UIElement disabled) {
		Button button = new Button(normal, over, pressed, disabled);
		RegisterButton(button);
		return button;
	}

	internal void RegisterButton(Button button) {
		buttons.Add(button);
	}

	/// <summary>Destroys the button's looks and caption; a null or already destroyed button is fine.</summary>
	public void DestroyButton(Button button) {
		if (button == null) {
			return;
		}
		button.Destroy();
		buttons.Remove(button);
		if (hovered == button) {
			hovered = null;
		}
		if (pressed == button) {
			pressed = null;
		}
	}

	/// <summary>A stack of popups under name (the same one when asked again).</summary>
	public PopupsHolder RegisterPopupsHolder(string name) {
		PopupsHolder holder;
		if (!holders.TryGetValue(name, out holder)) {
			holder = new PopupsHolder(name);
			holders[name] = holder;
		}
		return holder;
	}

	/// <summary>Called after a level load: the mouse starts over, nothing hovered or pressed.</summary>
	public void OnNewLevelLoaded() {
		hovered = null;
		pressed = null;
	}

	void Update() {
		float now = Time.realtimeSinceStartup;
		timeSource.Update(now - lastRealTime);
		lastRealTime = now;
		RouteMouse();
		if (controller != null) {
			controller.Update(timeSource.TotalTime);
		}
	}

	void OnGUI() {
		if (controller != null) {
			controller.GUIUpdate(timeSource.TotalTime);
		}
	}

	/// <summary>
	/// Hover changes first (out, then over), then a press, then a release: onRelease over the
	/// pressed button, onReleaseOutside elsewhere. The state is set before each event, so a
	/// handler may change it.
	/// </summary>
	void RouteMouse() {
		Vector3 mouse = Input.mousePosition;
		Button target = ButtonAt(mouse.x, Screen.height - mouse.y);

		if (target != hovered) {
			Button left = hovered;
			hovered = target;
			if (left != null && left.IsValid) {
				if (left.State == Button.StateType.Over || left.State == Button.StateType.Pressed) {
					left.State = Button.StateType.Normal;
				}
				Fire(left.onMouseOut);
			}
			if (target != null && target.IsValid) {
				target.State = (target == pressed) ? Button.StateType.Pressed : Button.StateType.Over;
				Fire(target.onMouseOver);
			}
		}

		if (Input.GetMouseButtonDown(0) && target != null && target.IsValid && target.IsActive) {
			pressed = target;
			target.State = Button.StateType.Pressed;
			Fire(target.onPressed);
		}

		if (Input.GetMouseButtonUp(0) && pressed != null) {
			Button released = pressed;
			pressed = null;
			if (released.IsValid) {
				if (released == target && released.IsActive) {
					released.State = Button.StateType.Over;
					Fire(released.onRelease);
				} else {
					if (released.State != Button.StateType.Disabled) {
						released.State = Button.StateType.Normal;
					}
					Fire(released.onReleaseOutside);
				}
			}
		}
	}

	/// <summary>The active button with the highest Depth (then the latest made) whose HitRect holds the point (pixels from the top-left).</summary>
	Button ButtonAt(float x, float y) {
		Button best = null;
		for (int i = 0; i < buttons.Count; i++) {
			Button button = buttons[i];
			if (!button.IsActive) {
				continue;
			}
			Rect r = button.HitRect;
			if (x < r.xMin || x >= r.xMax || y < r.yMin || y >= r.yMax) {
				continue;
			}
			if (best == null || button.Depth > best.Depth || (button.Depth == best.Depth && button.Order > best.Order)) {
				best = button;
			}
		}
		return best;
	}

	static void Fire(Button.Event handler) {
		if (handler != null) {
			handler();
		}
	}

	OverlaysBatch LoadAtlas(string atlas) {
		string path = "UI/" + atlas;
		List<string[]> entries = UIData.Read(path);
		Dictionary<string, Rect> sprites = new Dictionary<string, Rect>();
		int width = 0, height = 0;
		foreach (string[] entry in entries) {
			if (entry[0] == "size") {
				width = (int)UIData.Number(entry, 1, path);
				height = (int)UIData.Number(entry, 2, path);
			} else {
				sprites[entry[0]] = UIData.RectAt(entry, 1, path);
			}
		}
		Texture2D texture = new Texture2D(width, height);
		texture.name = atlas;
		OverlaysBatch batch = new OverlaysBatch(texture);
		batch.sprites = sprites;
		return batch;
	}
}
