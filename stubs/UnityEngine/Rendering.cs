// Stand-in for Unity's engine (UnityEngine): textures with real pixels, materials, renderers, meshes, cameras,
// lights, particle systems, audio sources and text assets (state only: nothing is drawn or heard).
using System;
using System.Collections.Generic;
using System.Text;
using StbImageSharp;

namespace UnityEngine {

	/// <summary>Pixel formats (Unity's values).</summary>
	public enum TextureFormat {
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	/// <summary>What texture coordinates outside 0..1 read.</summary>
	public enum TextureWrapMode {
		Repeat = 0,
		Clamp = 1
	}

	/// <summary>Base of the textures.</summary>
	public class Texture : Object {
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	/// <summary>A texture with real pixels, row 0 at the bottom, stored as Colors.</summary>
	public class Texture2D : Texture {
		int w, h;
		Color[] pixels;
		TextureFormat textureFormat;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			w = width;
			h = height;
			textureFormat = format;
			pixels = new Color[width * height];
		}

		public override int width { get { return w; } }
		public override int height { get { return h; } }
		public TextureFormat format { get { return textureFormat; } }

		void CheckBlock(int x, int y, int blockWidth, int blockHeight) {
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + "," + blockWidth + "," + blockHeight + ") in " + w + "x" + h);
		}

		/// <summary>All pixels, bottom row first.</summary>
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }

		/// <summary>A block, y counted from the bottom, its bottom row first.</summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(pixels, (y + row) * w + x, block, row * blockWidth, blockWidth);
			return block;
		}

		/// <summary>colors must hold width * height pixels.</summary>
		public void SetPixels(Color[] colors) {
			if (colors.Length != pixels.Length)
				throw new ArgumentException("SetPixels: " + colors.Length + " colors for " + w + "x" + h + " pixels");
			Array.Copy(colors, pixels, pixels.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("SetPixels: " + colors.Length + " colors for a " + blockWidth + "x" + blockHeight + " block");
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(colors, row * blockWidth, pixels, (y + row) * w + x, blockWidth);
		}

		/// <summary>Coordinates outside the texture wrap or clamp by wrapMode.</summary>
		public Color GetPixel(int x, int y) {
			if (w == 0 || h == 0)
				return new Color();
			if (wrapMode == TextureWrapMode.Repeat) {
				x = ((x % w) + w) % w;
				y = ((y % h) + h) % h;
			} else {
				x = Mathf.Clamp(x, 0, w - 1);
				y = Mathf.Clamp(y, 0, h - 1);
			}
			return pixels[y * w + x];
		}

		/// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
		public void Apply(bool updateMipmaps = true) { }

		/// <summary>New size, pixels cleared.</summary>
		public bool Resize(int width, int height) {
			w = width;
			h = height;
			pixels = new Color[width * height];
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) {
			textureFormat = format;
			return Resize(width, height);
		}

		/// <summary>Decodes a PNG or JPG; the texture takes the image's size, row 0 the image's bottom.</summary>
		public bool LoadImage(byte[] data) {
			ImageResult image;
			try {
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			} catch (Exception) {
				return false;
			}
			if (image == null)
				return false;
			Resize(image.Width, image.Height);
			textureFormat = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			byte[] bytes = image.Data;
			const float scale = 1f / 255f;
			for (int y = 0; y < h; y++) {
				int src = (h - 1 - y) * w * 4, dst = y * w;
				for (int x = 0; x < w; x++, src += 4)
					pixels[dst + x] = new Color(bytes[src] * scale, bytes[src + 1] * scale, bytes[src + 2] * scale, bytes[src + 3] * scale);
			}
			return true;
		}

		internal override Object CloneAsset() {
			Texture2D copy = (Texture2D)base.CloneAsset();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}
	}

	/// <summary>A material; plain state.</summary>
	public class Material : Object {
		/// <summary>Not Unity's: an empty material for the scene builder.</summary>
		public Material() {
			color = Color.white;
		}

		public Material(Material source) {
			name = source.name;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			color = source.color;
		}

		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Color color { get; set; }
	}

	/// <summary>A mesh; only bindposes are kept.</summary>
	public class Mesh : Object {
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
	}

	/// <summary>Base of the renderers: material is a copy made for this renderer on first use, then the same object.</summary>
	public class Renderer : Component {
		bool enabledValue = true;
		Material current;
		[NonSerialized] bool instanced;

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }

		public Material sharedMaterial {
			get { return current; }
			set {
				current = value;
				instanced = false;
			}
		}

		public Material material {
			get {
				if (!instanced) {
					current = current != null ? new Material(current) { name = current.name + " (Instance)" } : new Material();
					instanced = true;
				}
				return current;
			}
			set {
				current = value;
				instanced = true;
			}
		}
	}

	/// <summary>A renderer of a plain mesh.</summary>
	public class MeshRenderer : Renderer {
	}

	/// <summary>A renderer of a skinned mesh; the scene builder sets bones and sharedMesh.</summary>
	public class SkinnedMeshRenderer : Renderer {
		public Transform[] bones { get; set; } = new Transform[0];
		public Mesh sharedMesh { get; set; }
	}

	/// <summary>A perspective camera at its transform, looking down its +Z.</summary>
	public class Camera : Behaviour {
		public float fieldOfView { get; set; } = 60f;
		/// <summary>Unity 3.5's name of fieldOfView.</summary>
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>The first enabled camera of an active object tagged "MainCamera", null when none.</summary>
		public static Camera main {
			get {
				foreach (Camera c in Runtime.cameras)
					if (!c.destroyed && c.enabled && c.owner.tag == "MainCamera" && c.owner.activeInHierarchy)
						return c;
				return null;
			}
		}

		/// <summary>The direction in camera space through a screen pixel, scaled to z = 1.</summary>
		Vector3 ViewDirection(Vector3 screen) {
			float tan = (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
			return new Vector3((2f * screen.x / Screen.width - 1f) * tan * aspect, (2f * screen.y / Screen.height - 1f) * tan, 1f);
		}

		/// <summary>The ray from the near plane through a pixel (from the bottom-left).</summary>
		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 local = ViewDirection(position);
			Quaternion rot = transform.rotation;
			return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
		}

		/// <summary>The world point at a pixel (x, y) and z units in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return transform.position + transform.rotation * (ViewDirection(position) * position.z);
		}
	}

	/// <summary>A light; state only.</summary>
	public class Light : Behaviour {
		public Color color { get; set; } = Color.white;
	}

	/// <summary>A particle system; state only.</summary>
	public class ParticleSystem : Component {
		[NonSerialized] bool playing;

		public bool isPlaying { get { return playing; } }
		public float time { get; set; }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		public void Clear() { }
	}

	/// <summary>A sound clip; only its name and length matter.</summary>
	public class AudioClip : Object {
		/// <summary>Not Unity's: a clip for the scene builder.</summary>
		public AudioClip(string name, float length) {
			this.name = name;
			this.length = length;
		}

		public float length { get; private set; }
	}

	/// <summary>A sound source; state only. It plays only when Play is called (playOnAwake is not acted on);
	/// a clip that does not loop stops playing after its length.</summary>
	public class AudioSource : Behaviour {
		[NonSerialized] bool playing;
		[NonSerialized] float startTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;
		public bool mute { get; set; }

		public bool isPlaying {
			get { return playing && (loop || clip == null || Time.time - startTime < clip.length); }
		}

		public void Play() {
			playing = true;
			startTime = Time.time;
		}
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
	}

	/// <summary>A text or binary file asset.</summary>
	public class TextAsset : Object {
		readonly byte[] data;

		/// <summary>Not Unity's: an asset holding these bytes.</summary>
		public TextAsset(byte[] bytes) { data = bytes; }

		public byte[] bytes { get { return data; } }

		/// <summary>The bytes as UTF-8, without a byte order mark.</summary>
		public string text {
			get {
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}

		public override string ToString() { return text; }
	}
}
