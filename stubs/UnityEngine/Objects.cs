// Stand-in for Unity's engine (UnityEngine): the object model (Object, GameObject, Component, Transform, MonoBehaviour).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>Base of everything the engine owns. == is overloaded: a destroyed object equals null.</summary>
	public class Object {
		static int nextId;
		int id = ++nextId;
		string objectName = "";
		internal bool destroyed;

		public string name {
			get {
				Component c = this as Component;
				return c != null ? c.gameObject.objectName : objectName;
			}
			set {
				Component c = this as Component;
				if (c != null)
					c.gameObject.objectName = value;
				else
					objectName = value;
			}
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		/// <summary>Clones a GameObject with its hierarchy (or a component's GameObject, returning the clone's component), or an asset.</summary>
		public static Object Instantiate(Object original) { return Runtime.Instantiate(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Runtime.Instantiate(original, true, position, rotation); }

		/// <summary>Destroyed at the end of the frame (after t seconds of game time).</summary>
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (IsNull(obj))
				return;
			Runtime.QueueDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) {
			if (IsNull(obj))
				return;
			Runtime.DestroyNow(obj);
			Runtime.Compact();
		}

		/// <summary>The object's root survives level loads while it stays a root.</summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				go.keepOnLoad = true;
		}

		/// <summary>The first component (or GameObject) of that type on an active object, null when none.</summary>
		public static Object FindObjectOfType(Type type) {
			Object[] found = Runtime.FindObjects(type, true);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>Every component (or GameObject) of that type on active objects, in an array of that type.</summary>
		public static Object[] FindObjectsOfType(Type type) { return Runtime.FindObjects(type, false); }

		/// <summary>A copy of an asset; GameObjects and components are cloned by Runtime.</summary>
		internal virtual Object CloneAsset() {
			Object copy = (Object)MemberwiseClone();
			copy.id = ++nextId;
			copy.objectName = objectName + "(Clone)";
			return copy;
		}
	}

	/// <summary>What Object.SendMessage does when no method receives the message.</summary>
	public enum SendMessageOptions {
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	/// <summary>AddComponent of the marked class first adds the required component when it is missing.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	/// <summary>A coroutine yield instruction; no coroutines run in the stand-in.</summary>
	public sealed class WaitForEndOfFrame {
	}

	/// <summary>Something attached to a GameObject.</summary>
	public class Component : Object {
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public Animation animation { get { return owner.animation; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Collider collider { get { return owner.collider; } }
		public Camera camera { get { return owner.camera; } }
		public Light light { get { return owner.light; } }
		public AudioSource audio { get { return owner.audio; } }
		public ParticleSystem particleSystem { get { return owner.particleSystem; } }

		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

		/// <summary>Instantiate: copies what plain field copies miss (engine components override it).</summary>
		internal virtual void CloneStateFrom(Component original, Dictionary<Object, Object> map) { }
	}

	/// <summary>A component that can be enabled or disabled.</summary>
	public class Behaviour : Component {
		bool isEnabled = true;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
	}

	/// <summary>Base of the game's scripts. Messages (Awake, Start, Update...) are found by reflection, private ones too.</summary>
	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;
		internal Runtime.Messages messages;

		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>An object of the scene: a Transform and components.</summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		readonly Transform ownTransform;
		string tagValue = "Untagged";
		bool activeSelfValue = true;
		/// <summary>Marked by DontDestroyOnLoad.</summary>
		internal bool keepOnLoad;
		/// <summary>Made a prefab by StandInPlayer.MakePrefab: not part of the scene.</summary>
		internal bool isPrefab;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			this.name = name;
			Runtime.objects.Add(this);
			ownTransform = (Transform)AddInternal(typeof(Transform));
		}

		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return ownTransform; } }

		public string tag { get { return tagValue; } set { tagValue = value; } }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy {
			get {
				for (Transform t = ownTransform; t != null; t = t.parentTransform)
					if (!t.owner.activeSelfValue)
						return false;
				return true;
			}
		}

		/// <summary>Unity 3.5's active: reads activeInHierarchy, sets like SetActive.</summary>
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value) {
			activeSelfValue = value;
			if (value)
				Runtime.AwakeActivated(this);
		}

		public void SetActiveRecursively(bool state) {
			SetActiveTree(ownTransform, state);
			if (state)
				Runtime.AwakeActivated(this);
		}

		static void SetActiveTree(Transform t, bool state) {
			t.owner.activeSelfValue = state;
			foreach (Transform child in t.children)
				SetActiveTree(child, state);
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		/// <summary>Null when missing.</summary>
		public T GetComponent<T>() where T : Component {
			foreach (Component c in components)
				if (c is T && !c.destroyed)
					return (T)c;
			return null;
		}

		public Component GetComponent(Type type) {
			if (type == null)
				return null;
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}

		/// <summary>The type is found by its name across the loaded assemblies.</summary>
		public Component GetComponent(string type) { return GetComponent(Runtime.ComponentType(type)); }

		/// <summary>Itself first, then the active descendants, depth first.</summary>
		public T GetComponentInChildren<T>() where T : Component {
			if (!activeInHierarchy)
				return null;
			return FindInChildren<T>(ownTransform);
		}

		static T FindInChildren<T>(Transform t) where T : Component {
			T c = t.owner.GetComponent<T>();
			if (c != null)
				return c;
			foreach (Transform child in t.children) {
				if (!child.owner.activeSelfValue)
					continue;
				c = FindInChildren<T>(child);
				if (c != null)
					return c;
			}
			return null;
		}

		/// <summary>Itself and the active descendants, depth first.</summary>
		public T[] GetComponentsInChildren<T>() where T : Component {
			List<T> found = new List<T>();
			if (activeInHierarchy)
				CollectInChildren(ownTransform, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(Transform t, List<T> found) where T : Component {
			foreach (Component c in t.owner.components)
				if (c is T && !c.destroyed)
					found.Add((T)c);
			foreach (Transform child in t.children)
				if (child.owner.activeSelfValue)
					CollectInChildren(child, found);
		}

		/// <summary>Awake runs at once (after the level builder when one runs), Start before the next Update.</summary>
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className) {
			Type type = Runtime.ComponentType(className);
			if (type == null) {
				Debug.LogError("AddComponent: no component class named " + className);
				return null;
			}
			return AddComponent(type);
		}

		public Component AddComponent(Type componentType) {
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			Component c = AddInternal(componentType);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				Runtime.AwakeAdded(mb);
			return c;
		}

		/// <summary>Creates and attaches the component, without Awake.</summary>
		internal Component AddInternal(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			if (!isPrefab)
				Runtime.Register(c);
			return c;
		}

		public void SendMessage(string methodName) { Runtime.SendMessage(this, methodName, false, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Runtime.SendMessage(this, methodName, true, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Runtime.SendMessage(this, methodName, false, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Runtime.SendMessage(this, methodName, true, value, options); }

		/// <summary>An active object by name, or by a path "Root/Child" whose last names must match; null when none.</summary>
		public static GameObject Find(string name) {
			bool fromRoot = name.StartsWith("/");
			string[] path = name.Trim('/').Split('/');
			string last = path[path.Length - 1];
			foreach (GameObject go in Runtime.objects) {
				if (go.destroyed || go.name != last || !go.activeInHierarchy)
					continue;
				Transform t = go.ownTransform;
				bool match = true;
				for (int i = path.Length - 2; i >= 0 && match; i--) {
					t = t.parentTransform;
					match = t != null && t.name == path[i];
				}
				if (match && (!fromRoot || t.parentTransform == null))
					return go;
			}
			return null;
		}

		/// <summary>The first active object with that tag, null when none.</summary>
		public static GameObject FindWithTag(string tag) {
			foreach (GameObject go in Runtime.objects)
				if (!go.destroyed && go.tagValue == tag && go.activeInHierarchy)
					return go;
			return null;
		}
	}

	/// <summary>Position, rotation and scale in a hierarchy.</summary>
	public class Transform : Component {
		Vector3 localPositionValue;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
		public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
		public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

		public Vector3 localEulerAngles {
			get { return localRotationValue.eulerAngles; }
			set { localRotationValue = Quaternion.Euler(value); }
		}

		public Vector3 position {
			get { return parentTransform == null ? localPositionValue : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPositionValue); }
			set { localPositionValue = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
			set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>The world scale, ignoring the skew of rotated non-uniform parents.</summary>
		public Vector3 lossyScale {
			get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
		}

		/// <summary>+Z in world space; setting it turns the object to face the vector.</summary>
		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		/// <summary>Setting it keeps the world position, rotation and scale.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				if (value == parentTransform)
					return;
				for (Transform t = value; t != null; t = t.parentTransform)
					if (t == this)
						return;
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				SetParentKeepLocal(value);
				position = pos;
				rotation = rot;
				if (value != null) {
					Vector3 ps = value.lossyScale;
					localScaleValue = new Vector3(ps.x != 0f ? scale.x / ps.x : scale.x, ps.y != 0f ? scale.y / ps.y : scale.y, ps.z != 0f ? scale.z / ps.z : scale.z);
				} else {
					localScaleValue = scale;
				}
			}
		}

		internal void SetParentKeepLocal(Transform value) {
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null)
				value.children.Add(this);
		}

		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

		/// <summary>A child by name, or by a path "a/b/c" relative to this transform; inactive ones too; null when none.</summary>
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in t.children)
					if (!child.destroyed && child.owner.name == part) {
						next = child;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Transform GetChild(int index) { return children[index]; }
		/// <summary>All children, inactive ones included.</summary>
		public int GetChildCount() { return children.Count; }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1E-12f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		/// <summary>Rotates by Euler angles in degrees about the local axes.</summary>
		public void Rotate(Vector3 eulerAngles) { localRotationValue = localRotationValue * Quaternion.Euler(eulerAngles); }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 TransformPoint(Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4(position); }
		public Vector3 InverseTransformPoint(Vector3 position) { return worldToLocalMatrix.MultiplyPoint3x4(position); }
	}
}
