// Stand-in for Unity's engine (UnityEngine): Input, KeyCode, Event and the immediate-mode GUI (GUI, GUIStyle, Font).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {

	/// <summary>Unity's key codes (the values Unity gives them).</summary>
	public enum KeyCode {
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	/// <summary>The input of the current frame, as StandInPlayer set it before the frame.</summary>
	public static class Input {
		internal static readonly HashSet<string> requestedKeys = new HashSet<string>();
		internal static readonly bool[] requestedMouse = new bool[3];
		internal static readonly StringBuilder typed = new StringBuilder();
		internal static readonly List<Event> guiEvents = new List<Event>();
		static readonly HashSet<string> held = new HashSet<string>();
		static readonly HashSet<string> pressed = new HashSet<string>();
		static readonly HashSet<string> released = new HashSet<string>();
		static readonly List<string> pressOrder = new List<string>();
		static readonly bool[] mouseHeld = new bool[3];
		static readonly bool[] mousePressed = new bool[3];
		static readonly bool[] mouseReleased = new bool[3];
		static Vector3 mouse;
		static readonly Dictionary<string, KeyCode> keyNames = new Dictionary<string, KeyCode>();

		static Input() {
			for (char c = 'a'; c <= 'z'; c++)
				keyNames[c.ToString()] = KeyCode.A + (c - 'a');
			for (char c = '0'; c <= '9'; c++)
				keyNames[c.ToString()] = KeyCode.Alpha0 + (c - '0');
			keyNames["backspace"] = KeyCode.Backspace;
			keyNames["tab"] = KeyCode.Tab;
			keyNames["return"] = KeyCode.Return;
			keyNames["escape"] = KeyCode.Escape;
			keyNames["space"] = KeyCode.Space;
			keyNames["delete"] = KeyCode.Delete;
			keyNames["enter"] = KeyCode.KeypadEnter;
			keyNames["up"] = KeyCode.UpArrow;
			keyNames["down"] = KeyCode.DownArrow;
			keyNames["right"] = KeyCode.RightArrow;
			keyNames["left"] = KeyCode.LeftArrow;
		}

		/// <summary>The key code of a Unity key name; unknown names throw, as in Unity.</summary>
		internal static KeyCode KeyCodeOf(string name) {
			KeyCode code;
			if (name == null || !keyNames.TryGetValue(name, out code))
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			return code;
		}

		/// <summary>Takes the host's input for this frame: edges, and the events of the OnGUI passes.</summary>
		internal static void BeginFrame() {
			pressed.Clear();
			released.Clear();
			pressOrder.Clear();
			foreach (string k in requestedKeys)
				if (!held.Contains(k)) {
					pressed.Add(k);
					pressOrder.Add(k);
				}
			foreach (string k in held)
				if (!requestedKeys.Contains(k))
					released.Add(k);
			held.Clear();
			held.UnionWith(requestedKeys);
			for (int i = 0; i < 3; i++) {
				mousePressed[i] = requestedMouse[i] && !mouseHeld[i];
				mouseReleased[i] = !requestedMouse[i] && mouseHeld[i];
				mouseHeld[i] = requestedMouse[i];
			}
			mouse = StandInPlayer.MousePosition;
			guiEvents.Clear();
			Vector2 guiMouse = new Vector2(mouse.x, Screen.height - mouse.y);
			if (mousePressed[0])
				guiEvents.Add(new Event(EventType.MouseDown) { mousePosition = guiMouse });
			foreach (string k in pressOrder)
				guiEvents.Add(new Event(EventType.KeyDown) { keyCode = keyNames[k], mousePosition = guiMouse });
			for (int i = 0; i < typed.Length; i++) {
				char c = typed[i];
				KeyCode code = c == '\n' || c == '\r' ? KeyCode.Return : (c == '\b' ? KeyCode.Backspace : KeyCode.None);
				guiEvents.Add(new Event(EventType.KeyDown) { keyCode = code, character = c, mousePosition = guiMouse });
			}
			typed.Clear();
			Event.repaint.mousePosition = guiMouse;
		}

		internal static void Reset() {
			requestedKeys.Clear();
			held.Clear();
			pressed.Clear();
			released.Clear();
			typed.Clear();
			guiEvents.Clear();
			Array.Clear(requestedMouse, 0, 3);
			Array.Clear(mouseHeld, 0, 3);
			Array.Clear(mousePressed, 0, 3);
			Array.Clear(mouseReleased, 0, 3);
			mouse = Vector3.zero;
		}

		/// <summary>Pixels from the bottom-left, z = 0.</summary>
		public static Vector3 mousePosition { get { return mouse; } }

		public static bool GetMouseButton(int button) { return mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return mousePressed[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseReleased[button]; }

		public static bool GetKey(string name) { KeyCodeOf(name); return held.Contains(name); }
		/// <summary>True only in the first frame of the press.</summary>
		public static bool GetKeyDown(string name) { KeyCodeOf(name); return pressed.Contains(name); }
		public static bool GetKeyUp(string name) { KeyCodeOf(name); return released.Contains(name); }

		/// <summary>Horizontal: left/right arrows and a/d; Vertical: up/down arrows and w/s; exactly -1, 0 or 1.</summary>
		public static float GetAxisRaw(string axisName) {
			switch (axisName) {
			case "Horizontal":
				return (held.Contains("right") || held.Contains("d") ? 1f : 0f) - (held.Contains("left") || held.Contains("a") ? 1f : 0f);
			case "Vertical":
				return (held.Contains("up") || held.Contains("w") ? 1f : 0f) - (held.Contains("down") || held.Contains("s") ? 1f : 0f);
			default:
				throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			}
		}


		static void CheckButton(string buttonName) {
			if (buttonName != "Jump")
				throw new ArgumentException("Input Button " + buttonName + " is not setup.");
		}

		/// <summary>The only button is Jump: space or x.</summary>
		public static bool GetButton(string buttonName) {
			CheckButton(buttonName);
			return held.Contains("space") || held.Contains("x");
		}
		public static bool GetButtonDown(string buttonName) {
			CheckButton(buttonName);
			return GetButton(buttonName) && !WasHeld("space") && !WasHeld("x");
		}

		static bool WasHeld(string key) { return (held.Contains(key) && !pressed.Contains(key)) || released.Contains(key); }
	}

	/// <summary>The kinds of GUI event (Unity's values).</summary>
	public enum EventType {
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8,
		Used = 12
	}

	/// <summary>The GUI event being processed; Event.current is set during OnGUI only.</summary>
	public class Event {
		internal static readonly Event repaint = new Event(EventType.Repaint);

		public Event() { }
		public Event(EventType type) { this.type = type; }

		public static Event current { get; set; }

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		/// <summary>GUI pixels from the top-left.</summary>
		public Vector2 mousePosition { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }

		/// <summary>Marks the event used, so later controls ignore it.</summary>
		public void Use() { type = EventType.Used; }
	}

	/// <summary>Immediate-mode GUI: draw calls are recorded into StandInPlayer.GuiCalls during Repaint;
	/// TextField edits the focused control with the pass's key events.</summary>
	public static class GUI {
		static int controlIndex;
		static int drawnLastPass;
		static readonly List<string> controlNames = new List<string>();
		static string nextControlName;
		static int focusedControl = -1;
		static string pendingFocus;

		/// <summary>Reset to white before each script's OnGUI.</summary>
		public static Color color { get; set; } = Color.white;

		internal static void BeginPass() {
			drawnLastPass = controlIndex;
			controlIndex = 0;
			nextControlName = null;
		}

		internal static void Reset() {
			controlIndex = 0;
			drawnLastPass = 0;
			controlNames.Clear();
			nextControlName = null;
			focusedControl = -1;
			pendingFocus = null;
			color = Color.white;
		}

		static bool Repainting { get { return Event.current != null && Event.current.type == EventType.Repaint; } }

		static void Record(string kind, Rect rect, Texture texture, Rect texCoords, string text) {
			StandInPlayer.GuiCalls.Add(new StandInPlayer.GuiCall { Kind = kind, Rect = rect, Texture = texture, TexCoords = texCoords, Text = text, Color = color });
		}

		public static void DrawTexture(Rect position, Texture image) {
			if (Repainting)
				Record("DrawTexture", position, image, new Rect(0f, 0f, 1f, 1f), null);
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) {
			if (Repainting)
				Record("DrawTextureWithTexCoords", position, image, texCoords, null);
		}

		public static void Label(Rect position, string text) {
			if (Repainting)
				Record("Label", position, null, new Rect(), text);
		}

		/// <summary>Names the next control (the next TextField); the name stays with that control in later passes.</summary>
		public static void SetNextControlName(string name) { nextControlName = name; }

		/// <summary>Focuses the control with that name ("" removes the focus).</summary>
		public static void FocusControl(string name) {
			pendingFocus = null;
			if (string.IsNullOrEmpty(name)) {
				focusedControl = -1;
				return;
			}
			int index = controlNames.IndexOf(name);
			if (index >= 0)
				focusedControl = index;
			else
				pendingFocus = name;
		}

		/// <summary>"" when nothing named has the focus, or the focused control was not drawn in this pass or the last.</summary>
		public static string GetNameOfFocusedControl() {
			return focusedControl >= 0 && focusedControl < System.Math.Max(controlIndex, drawnLastPass) ? controlNames[focusedControl] : "";
		}

		/// <summary>A single-line field: a click inside takes the focus, a click outside drops it;
		/// while focused it takes typed characters (up to maxLength) and Backspace.</summary>
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) {
			if (text == null)
				text = "";
			int id = controlIndex++;
			while (controlNames.Count <= id)
				controlNames.Add("");
			if (nextControlName != null)
				controlNames[id] = nextControlName;
			nextControlName = null;
			if (pendingFocus != null && controlNames[id] == pendingFocus) {
				focusedControl = id;
				pendingFocus = null;
			}
			Event e = Event.current;
			if (e == null)
				return text;
			switch (e.type) {
			case EventType.MouseDown:
				if (position.Contains(e.mousePosition)) {
					focusedControl = id;
					e.Use();
				} else if (focusedControl == id) {
					focusedControl = -1;
				}
				break;
			case EventType.KeyDown:
				if (focusedControl != id)
					break;
				if (e.keyCode == KeyCode.Backspace || e.character == '\b') {
					if (text.Length > 0)
						text = text.Substring(0, text.Length - 1);
					e.Use();
				} else if (e.character >= ' ' && e.character != (char)127) {
					if (text.Length < maxLength)
						text += e.character;
					e.Use();
				}
				break;
			case EventType.Repaint:
				Record("TextField", position, null, new Rect(), text);
				break;
			}
			return text;
		}
	}

	/// <summary>How text sits in its rect.</summary>
	public enum TextAnchor {
		UpperLeft, UpperCenter, UpperRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		LowerLeft, LowerCenter, LowerRight
	}

	/// <summary>A font asset; nothing is drawn with it.</summary>
	public class Font : Object {
	}

	/// <summary>The look of a GUI style in one state; plain state.</summary>
	public class GUIStyleState {
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
	}

	/// <summary>A GUI style; plain state. A string converts to a new style of that name (Unity's skin lookup).</summary>
	public class GUIStyle {
		public GUIStyle() {
			normal = new GUIStyleState();
			hover = new GUIStyleState();
			onHover = new GUIStyleState();
		}

		public GUIStyle(GUIStyle other) : this() {
			name = other.name;
			normal.background = other.normal.background;
			normal.textColor = other.normal.textColor;
			hover.background = other.hover.background;
			hover.textColor = other.hover.textColor;
			onHover.background = other.onHover.background;
			onHover.textColor = other.onHover.textColor;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			font = other.font;
		}

		public static implicit operator GUIStyle(string styleName) { return new GUIStyle { name = styleName }; }

		public string name { get; set; }
		public GUIStyleState normal { get; private set; }
		public GUIStyleState hover { get; private set; }
		public GUIStyleState onHover { get; private set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public Font font { get; set; }
	}
}
