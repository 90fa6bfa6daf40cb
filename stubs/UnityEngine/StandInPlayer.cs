// Stand-in for Unity's engine (UnityEngine): StandInPlayer is the stand-in's own driver API, not Unity's.
// The host and the tests use it to register levels, run frames and set input; Runtime is the frame loop behind it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	/// <summary>Not Unity's: drives the stand-in engine (levels, frames, input) for the host and the tests.</summary>
	public static class StandInPlayer {
		/// <summary>One GUI call of the last repaint pass.</summary>
		public class GuiCall {
			/// <summary>"DrawTexture", "DrawTextureWithTexCoords", "Label" or "TextField".</summary>
			public string Kind;
			public Rect Rect;
			public Texture Texture;
			public Rect TexCoords;
			public string Text;
			public Color Color;
		}

		/// <summary>Game time per frame.</summary>
		public static float FrameTime = 1f / 30f;
		/// <summary>Pixels from the bottom-left; Input.mousePosition from the next frame.</summary>
		public static Vector3 MousePosition;
		/// <summary>The GUI calls of the last repaint pass.</summary>
		public static List<GuiCall> GuiCalls = new List<GuiCall>();
		/// <summary>Exceptions thrown by messages (logged to stderr and otherwise ignored, as Unity does).</summary>
		public static int ExceptionCount;

		internal static readonly List<string> levelNames = new List<string>();
		static readonly List<Action> levelBuilders = new List<Action>();

		/// <summary>The level's index is the registration order.</summary>
		public static void RegisterLevel(string name, Action build) {
			levelNames.Add(name);
			levelBuilders.Add(build);
		}

		internal static int LevelIndex(string name) { return levelNames.IndexOf(name); }

		/// <summary>Loads level 0 now: its builder, then Awake; Start runs before the first Update.
		/// As in Unity, the first level gets no OnLevelWasLoaded.</summary>
		public static void LoadFirstLevel() { Runtime.LoadLevelNow(0, levelBuilders[0], false); }

		/// <summary>One frame: time, input, Start, Update, animations, LateUpdate, OnGUI passes, destroys, level load.</summary>
		public static void Frame() {
			Time.Advance(FrameTime);
			Input.BeginFrame();
			Runtime.RunFrame();
			int level = Runtime.pendingLevel;
			if (level >= 0)
				Runtime.LoadLevelNow(level, levelBuilders[level], true);
		}

		/// <summary>Runs frames until that much game time has passed.</summary>
		public static void Run(float seconds) {
			int frames = (int)System.Math.Ceiling(seconds / FrameTime - 1e-3);
			for (int i = 0; i < frames; i++)
				Frame();
		}

		public static void SetMouseButton(int button, bool down) { Input.requestedMouse[button] = down; }

		/// <summary>Holds or releases a key by its Unity name ("left", "x", "space", "return", "1"...), from the next frame.</summary>
		public static void SetKey(string unityKeyName, bool down) {
			Input.KeyCodeOf(unityKeyName);
			if (down)
				Input.requestedKeys.Add(unityKeyName);
			else
				Input.requestedKeys.Remove(unityKeyName);
		}

		/// <summary>Characters for the next frame's OnGUI, as KeyDown events ('\b' deletes, '\n' is Return).</summary>
		public static void Type(string text) { Input.typed.Append(text); }

		/// <summary>Takes the object (and its children) out of the scene, like a prefab asset: no messages, not found,
		/// kept across loads; Instantiate makes live copies of it.</summary>
		public static GameObject MakePrefab(GameObject go) {
			go.transform.SetParentKeepLocal(null);
			Runtime.MakePrefab(go.transform);
			Runtime.Compact();
			return go;
		}

		/// <summary>As the player quits: OnApplicationQuit, then OnDestroy reaches every object; PlayerPrefs are saved.</summary>
		public static void Quit() {
			Runtime.SendToAll(m => m.OnApplicationQuit, null);
			Runtime.DestroyAll();
			PlayerPrefs.Save();
		}

		/// <summary>For tests: destroys every object (OnDestroy runs), forgets levels, PlayerPrefs' cache and input; time 0.</summary>
		public static void Reset() {
			Runtime.DestroyAll();
			Runtime.pendingLevel = -1;
			Runtime.pendingOperation = null;
			levelNames.Clear();
			levelBuilders.Clear();
			Application.loadedLevel = -1;
			Application.loadedLevelName = "";
			Time.Reset();
			Input.Reset();
			MousePosition = Vector3.zero;
			GUI.Reset();
			GuiCalls.Clear();
			Event.current = null;
			Application.targetFrameRate = -1;
			Screen.showCursor = true;
			RenderSettings.ambientLight = new Color();
			PlayerPrefs.Forget();
			UnityEngine.Random.seed = 0;
			ExceptionCount = 0;
		}
	}

	/// <summary>The scene's live objects, the frame loop, message dispatch, destroys and clones.</summary>
	internal static class Runtime {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Camera> cameras = new List<Camera>();
		internal static readonly List<Animation> animations = new List<Animation>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		/// <summary>True while a level builder runs: Awake waits for its end.</summary>
		internal static bool building;
		internal static int pendingLevel = -1;
		internal static AsyncOperation pendingOperation;

		/// <summary>An object to destroy at the end of the first frame at or after time.</summary>
		struct PendingDestroy {
			public Object obj;
			public float time;
		}
		static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
		static MonoBehaviour[] snapshot = new MonoBehaviour[256];
		static int snapshotCount;

		/// <summary>The engine messages a script class declares (private ones too), found once per class.</summary>
		internal sealed class Messages {
			internal MethodInfo Awake, Start, Update, LateUpdate, OnGUI, OnDestroy, OnLevelWasLoaded, OnApplicationQuit;
			static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

			internal static Messages For(Type t) {
				Messages m;
				if (cache.TryGetValue(t, out m))
					return m;
				m = new Messages();
				m.Awake = Find(t, "Awake", Type.EmptyTypes);
				m.Start = Find(t, "Start", Type.EmptyTypes);
				m.Update = Find(t, "Update", Type.EmptyTypes);
				m.LateUpdate = Find(t, "LateUpdate", Type.EmptyTypes);
				m.OnGUI = Find(t, "OnGUI", Type.EmptyTypes);
				m.OnDestroy = Find(t, "OnDestroy", Type.EmptyTypes);
				m.OnLevelWasLoaded = Find(t, "OnLevelWasLoaded", new Type[] { typeof(int) });
				m.OnApplicationQuit = Find(t, "OnApplicationQuit", Type.EmptyTypes);
				cache[t] = m;
				return m;
			}

			static MethodInfo Find(Type t, string name, Type[] parameters) {
				const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					MethodInfo m = t.GetMethod(name, flags, null, parameters, null);
					if (m != null)
						return m;
				}
				return null;
			}
		}

		/// <summary>Invokes a message; an exception is logged with its stack and counted, and the loop goes on.</summary>
		internal static void Call(MethodInfo method, object target, object[] args) {
			try {
				method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			} catch (Exception e) {
				StandInPlayer.ExceptionCount++;
				Console.Error.WriteLine(e.ToString());
			}
		}

		internal static void Register(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				mb.messages = Messages.For(mb.GetType());
				behaviours.Add(mb);
			} else if (c is Collider) {
				colliders.Add((Collider)c);
			} else if (c is Camera) {
				cameras.Add((Camera)c);
			} else if (c is Animation) {
				animations.Add((Animation)c);
			}
		}

		internal static void MakePrefab(Transform t) {
			t.owner.isPrefab = true;
			objects.Remove(t.owner);
			foreach (Component c in t.owner.components) {
				behaviours.Remove(c as MonoBehaviour);
				pendingAwake.Remove(c as MonoBehaviour);
				colliders.Remove(c as Collider);
				cameras.Remove(c as Camera);
				animations.Remove(c as Animation);
			}
			foreach (Transform child in t.children)
				MakePrefab(child);
		}

		static void Awake(MonoBehaviour mb) {
			mb.awoken = true;
			if (mb.messages.Awake != null)
				Call(mb.messages.Awake, mb, null);
		}

		/// <summary>A new script: Awake now if its object is active, after the builder while a level is built.</summary>
		internal static void AwakeAdded(MonoBehaviour mb) {
			if (mb.owner.isPrefab)
				return;
			if (building)
				pendingAwake.Add(mb);
			else if (mb.owner.activeInHierarchy)
				Awake(mb);
		}

		/// <summary>Scripts of an object that became active get their delayed Awake.</summary>
		internal static void AwakeActivated(GameObject go) {
			if (building || go.isPrefab || !go.activeInHierarchy)
				return;
			List<MonoBehaviour> waiting = null;
			CollectUnawoken(go.transform, ref waiting);
			if (waiting != null)
				foreach (MonoBehaviour mb in waiting)
					if (!mb.awoken && !mb.destroyed && mb.owner.activeInHierarchy)
						Awake(mb);
		}

		static void CollectUnawoken(Transform t, ref List<MonoBehaviour> waiting) {
			if (!t.owner.activeSelf)
				return;
			foreach (Component c in t.owner.components) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.awoken) {
					if (waiting == null)
						waiting = new List<MonoBehaviour>();
					waiting.Add(mb);
				}
			}
			foreach (Transform child in t.children)
				CollectUnawoken(child, ref waiting);
		}

		static void TakeSnapshot() {
			if (snapshot.Length < behaviours.Count)
				snapshot = new MonoBehaviour[behaviours.Count * 2];
			behaviours.CopyTo(snapshot);
			snapshotCount = behaviours.Count;
		}

		static bool Runs(MonoBehaviour mb) {
			return !mb.destroyed && mb.started && mb.enabled && mb.owner.activeInHierarchy;
		}

		internal static void RunFrame() {
			TakeSnapshot();
			for (int i = 0; i < snapshotCount; i++) {
				MonoBehaviour mb = snapshot[i];
				if (mb.destroyed || mb.started || !mb.awoken || !mb.enabled || !mb.owner.activeInHierarchy)
					continue;
				mb.started = true;
				if (mb.messages.Start != null)
					Call(mb.messages.Start, mb, null);
			}
			for (int i = 0; i < snapshotCount; i++) {
				MonoBehaviour mb = snapshot[i];
				if (mb.messages.Update != null && Runs(mb))
					Call(mb.messages.Update, mb, null);
			}
			for (int i = 0; i < animations.Count; i++)
				animations[i].Advance(Time.deltaTime);
			for (int i = 0; i < snapshotCount; i++) {
				MonoBehaviour mb = snapshot[i];
				if (mb.messages.LateUpdate != null && Runs(mb))
					Call(mb.messages.LateUpdate, mb, null);
			}
			foreach (Event e in Input.guiEvents)
				GuiPass(e);
			StandInPlayer.GuiCalls.Clear();
			Event.repaint.type = EventType.Repaint;
			GuiPass(Event.repaint);
			Event.current = null;
			Array.Clear(snapshot, 0, snapshotCount);
			ProcessDestroys();
		}

		static void GuiPass(Event e) {
			Event.current = e;
			GUI.BeginPass();
			for (int i = 0; i < snapshotCount; i++) {
				MonoBehaviour mb = snapshot[i];
				if (mb.messages.OnGUI != null && Runs(mb)) {
					GUI.color = Color.white;
					Call(mb.messages.OnGUI, mb, null);
				}
			}
		}

		/// <summary>Sends a message to every script of every active object (disabled scripts too).</summary>
		internal static void SendToAll(Func<Messages, MethodInfo> message, object[] args) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				MethodInfo m = message(mb.messages);
				if (m != null && !mb.destroyed && mb.awoken && mb.owner.activeInHierarchy)
					Call(m, mb, args);
			}
		}

		/// <summary>A method that can receive a message, with its parameter type (null for none).</summary>
		struct Receiver {
			public MethodInfo method;
			public Type parameter;
		}
		static readonly Dictionary<(Type, string), Receiver[]> receivers = new Dictionary<(Type, string), Receiver[]>();

		static Receiver[] ReceiversOf(Type type, string name) {
			Receiver[] found;
			if (receivers.TryGetValue((type, name), out found))
				return found;
			List<Receiver> list = new List<Receiver>();
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(flags)) {
					if (m.Name != name)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length <= 1)
						list.Add(new Receiver { method = m, parameter = ps.Length == 1 ? ps[0].ParameterType : null });
				}
			found = list.ToArray();
			receivers[(type, name)] = found;
			return found;
		}

		/// <summary>The method that takes the value (or no argument), the derived class's first.</summary>
		static Receiver? Pick(Type type, string name, bool hasArg, object value) {
			Receiver[] all = ReceiversOf(type, name);
			if (hasArg)
				foreach (Receiver r in all)
					if (r.parameter != null && (value == null ? !r.parameter.IsValueType : r.parameter.IsInstanceOfType(value)))
						return r;
			foreach (Receiver r in all)
				if (r.parameter == null)
					return r;
			return null;
		}

		internal static void SendMessage(GameObject go, string name, bool hasArg, object value, SendMessageOptions options) {
			bool received = false;
			if (go.activeInHierarchy) {
				foreach (Component c in go.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed)
						continue;
					Receiver? r = Pick(mb.GetType(), name, hasArg, value);
					if (r == null)
						continue;
					received = true;
					Call(r.Value.method, mb, r.Value.parameter != null ? new object[] { value } : null);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		/// <summary>A component class by name: the engine's first, then the other loaded assemblies'.</summary>
		internal static Type ComponentType(string name) {
			Type found;
			if (componentTypes.TryGetValue(name, out found))
				return found;
			found = ComponentTypeIn(typeof(Object).Assembly, name);
			if (found == null)
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
					found = ComponentTypeIn(a, name);
					if (found != null)
						break;
				}
			if (found != null)
				componentTypes[name] = found;
			return found;
		}

		static Type ComponentTypeIn(Assembly a, string name) {
			Type[] types;
			try {
				types = a.GetTypes();
			} catch (ReflectionTypeLoadException e) {
				types = e.Types;
			}
			foreach (Type t in types)
				if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
					return t;
			return null;
		}

		internal static Object[] FindObjects(Type type, bool firstOnly) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects) {
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c))
						found.Add(c);
				if (firstOnly && found.Count > 0)
					break;
			}
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++)
				result.SetValue(found[i], i);
			return (Object[])result;
		}

		internal static void QueueDestroy(Object obj, float time) {
			destroyQueue.Add(new PendingDestroy { obj = obj, time = time });
		}

		internal static void ProcessDestroys() {
			bool any = false;
			for (int i = 0; i < destroyQueue.Count; i++) {
				if (destroyQueue[i].time > Time.time)
					continue;
				Object obj = destroyQueue[i].obj;
				destroyQueue.RemoveAt(i);
				i--;
				DestroyNow(obj);
				any = true;
			}
			if (any)
				Compact();
		}

		static void CollectTree(Transform t, List<GameObject> tree) {
			tree.Add(t.owner);
			foreach (Transform child in t.children)
				CollectTree(child, tree);
		}

		/// <summary>OnDestroy runs on the object's awake scripts (its children's too), then they are gone.</summary>
		internal static void DestroyNow(Object obj) {
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null) {
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go.transform, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.awoken && !mb.destroyed && mb.messages.OnDestroy != null)
							Call(mb.messages.OnDestroy, mb, null);
					}
				if (go.destroyed)
					return;
				go.transform.SetParentKeepLocal(null);
				foreach (GameObject g in tree) {
					foreach (Component c in g.components)
						c.destroyed = true;
					g.destroyed = true;
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null) {
				if (comp is Transform) {
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null && mb.awoken && mb.messages.OnDestroy != null)
					Call(mb.messages.OnDestroy, mb, null);
				comp.destroyed = true;
				comp.owner.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static readonly Predicate<GameObject> deadObject = o => o.destroyed;
		static readonly Predicate<MonoBehaviour> deadBehaviour = o => o.destroyed;
		static readonly Predicate<Collider> deadCollider = o => o.destroyed;
		static readonly Predicate<Camera> deadCamera = o => o.destroyed;
		static readonly Predicate<Animation> deadAnimation = o => o.destroyed;

		/// <summary>Drops destroyed objects from the live lists.</summary>
		internal static void Compact() {
			objects.RemoveAll(deadObject);
			behaviours.RemoveAll(deadBehaviour);
			pendingAwake.RemoveAll(deadBehaviour);
			colliders.RemoveAll(deadCollider);
			cameras.RemoveAll(deadCamera);
			animations.RemoveAll(deadAnimation);
		}

		/// <summary>Destroys every object of the scene, kept ones too.</summary>
		internal static void DestroyAll() {
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null)
					DestroyNow(go);
			foreach (GameObject go in objects.ToArray())
				DestroyNow(go);
			ProcessDestroys();
			destroyQueue.Clear();
			Compact();
		}

		internal static void RequestLevel(string name, AsyncOperation operation) {
			int index = StandInPlayer.LevelIndex(name);
			if (index < 0) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingLevel = index;
			pendingOperation = operation;
		}

		/// <summary>Unloads the roots not kept, builds the level, Awake in creation order, then OnLevelWasLoaded (unless it is the first level).</summary>
		internal static void LoadLevelNow(int index, Action builder, bool sendLoaded) {
			AsyncOperation operation = pendingOperation;
			pendingLevel = -1;
			pendingOperation = null;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
					DestroyNow(go);
			ProcessDestroys();
			Compact();
			Application.loadedLevel = index;
			Application.loadedLevelName = StandInPlayer.levelNames[index];
			building = true;
			try {
				builder();
			} finally {
				building = false;
			}
			MonoBehaviour[] waiting = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (MonoBehaviour mb in waiting)
				if (!mb.destroyed && !mb.awoken && mb.owner.activeInHierarchy)
					Awake(mb);
			if (sendLoaded)
				SendToAll(m => m.OnLevelWasLoaded, new object[] { index });
			if (operation != null)
				operation.isDone = true;
		}

		/// <summary>Clones a GameObject's hierarchy (or a component's, returning the clone's component) or an asset.</summary>
		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation) {
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			if (source == null && original is Component)
				source = ((Component)original).owner;
			if (source == null)
				return original.CloneAsset();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> cloned = new List<Component>();
			GameObject root = CloneTree(source, null, map, cloned);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = place ? position : source.transform.position;
			root.transform.localRotation = place ? rotation : source.transform.rotation;
			foreach (Component c in cloned)
				Cloning.CopyComponent(c, (Component)map[c], map);
			foreach (Component c in cloned) {
				MonoBehaviour mb = map[c] as MonoBehaviour;
				if (mb != null)
					AwakeAdded(mb);
			}
			return original is Component ? map[original] : root;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> cloned) {
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			if (!source.activeSelf)
				go.SetActive(false);
			Transform from = source.transform, to = go.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			to.SetParentKeepLocal(parent);
			map[source] = go;
			map[from] = to;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed)
					continue;
				map[c] = go.AddInternal(c.GetType());
				cloned.Add(c);
			}
			foreach (Transform child in from.children)
				if (!child.destroyed)
					CloneTree(child.owner, to, map, cloned);
			return go;
		}
	}

	/// <summary>Field copies for Instantiate: serialized fields of scripts, the state of engine components.</summary>
	internal static class Cloning {
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Behaviour)
				((Behaviour)to).enabled = ((Behaviour)from).enabled;
			foreach (FieldInfo f in FieldsOf(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			to.CloneStateFrom(from, map);
		}

		static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

		/// <summary>Unity serializes public fields of these types; anything else keeps the new object's own value.</summary>
		static bool Serializable(Type t) {
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Serializable(t.GetGenericArguments()[0]);
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		/// <summary>Engine components: every field not marked NonSerialized; scripts and serializable classes: public serializable ones.</summary>
		static FieldInfo[] FieldsOf(Type type) {
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields))
				return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(flags)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (IsEngine(t) || (f.IsPublic && Serializable(f.FieldType)))
						list.Add(f);
				}
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}

		/// <summary>Objects inside the clone map to their clones, others stay shared; arrays, lists and serializable classes are copied.</summary>
		static object CopyValue(object value, Dictionary<Object, Object> map, int depth) {
			if (value == null)
				return null;
			Object obj = value as Object;
			if (obj != null) {
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string)
				return value;
			Array array = value as Array;
			if (array != null && array.Rank == 1) {
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (object e in (System.Collections.IList)value)
					copy.Add(CopyValue(e, map, depth));
				return copy;
			}
			if (depth < 8 && !IsEngine(t) && Serializable(t)) {
				object copy;
				try {
					copy = Activator.CreateInstance(t, true);
				} catch (MissingMethodException) {
					copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				}
				foreach (FieldInfo f in FieldsOf(t))
					f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
	}
}
