using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// The three levels the game loads, built in code the way their scene files would hold them: only
/// the objects, names, tags, children, components and inspector values the scripts look up, with
/// placeholder clips and blank textures. Also the small helpers the level builders share.
/// </summary>
public static class Levels
{
	/// <summary>
	/// Registers the levels in build order: horse_eventing_3 (the first), stable, barrel.
	/// </summary>
	public static void Register()
	{
		StandInPlayer.RegisterLevel("horse_eventing_3", FirstLevel.Build);
		StandInPlayer.RegisterLevel("stable", StableLevel.Build);
		StandInPlayer.RegisterLevel("barrel", BarrelLevel.Build);
	}

	/// <summary>
	/// A new object under parent (a root when parent is null) at a local position.
	/// </summary>
	public static GameObject Node(string name, GameObject parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	public static GameObject Node(string name, GameObject parent)
	{
		return Node(name, parent, Vector3.zero);
	}

	/// <summary>
	/// A white placeholder texture.
	/// </summary>
	public static Texture2D Blank(string name, int width, int height)
	{
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
		texture.name = name;
		Color[] pixels = new Color[width * height];
		for (int i = 0; i < pixels.Length; i++)
			pixels[i] = Color.white;
		texture.SetPixels(pixels);
		texture.Apply();
		return texture;
	}

	/// <summary>
	/// A material showing a texture.
	/// </summary>
	public static Material Material(string name, Texture texture)
	{
		Material material = new Material();
		material.name = name;
		material.mainTexture = texture;
		return material;
	}

	/// <summary>
	/// A mesh renderer on the object, drawing a blank texture of the given size.
	/// </summary>
	public static Renderer Renderer(GameObject go, int width, int height)
	{
		Renderer renderer = go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = Material(go.name, Blank(go.name, width, height));
		return renderer;
	}

	public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>
	/// A silent placeholder sound.
	/// </summary>
	public static AudioClip Sound(string name)
	{
		return new AudioClip(name, 1f);
	}

	public static AudioClip[] Sounds(string name, int count)
	{
		AudioClip[] clips = new AudioClip[count];
		for (int i = 0; i < count; i++)
			clips[i] = Sound(name + "_" + i);
		return clips;
	}

	/// <summary>
	/// A placeholder animation clip with a length and wrap mode; the engine makes the other states
	/// on first use (1 s, default wrap).
	/// </summary>
	public static void Clip(Animation animation, string name, float length, WrapMode wrapMode)
	{
		AnimationClip clip = new AnimationClip(length);
		clip.name = name;
		animation.AddClip(clip, name);
		animation[name].wrapMode = wrapMode;
	}

	public static void Loops(Animation animation, params string[] names)
	{
		foreach (string name in names)
			Clip(animation, name, 1f, WrapMode.Loop);
	}

	/// <summary>
	/// A rig of named bones under a model, by slash paths from the model, and a skinned mesh on a
	/// child of the model that lists every bone with one bind pose each.
	/// </summary>
	public static SkinnedMeshRenderer Rig(GameObject model, string meshName, params string[] bonePaths)
	{
		List<Transform> bones = new List<Transform>();
		foreach (string path in bonePaths) {
			Transform parent = model.transform;
			foreach (string name in path.Split('/')) {
				Transform bone = parent.Find(name);
				if (bone == null) {
					bone = Node(name, parent.gameObject, new Vector3(0f, 0.1f, 0.1f)).transform;
					bones.Add(bone);
				}
				parent = bone;
			}
		}
		GameObject meshObject = Node(meshName, model);
		SkinnedMeshRenderer skin = meshObject.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMaterial = Material(meshName, Blank(meshName, 4, 4));
		Mesh mesh = new Mesh();
		mesh.name = meshName;
		Matrix4x4[] bindposes = new Matrix4x4[bones.Count];
		for (int i = 0; i < bones.Count; i++)
			bindposes[i] = bones[i].worldToLocalMatrix * meshObject.transform.localToWorldMatrix;
		mesh.bindposes = bindposes;
		skin.sharedMesh = mesh;
		skin.bones = bones.ToArray();
		return skin;
	}

	static readonly Dictionary<long, byte[]> pngCache = new Dictionary<long, byte[]>();

	/// <summary>
	/// A blank, fully transparent PNG of that size: placeholder art for an image the game cuts
	/// regions from (a colour the game lays under the art shows through). Made once per size.
	/// </summary>
	public static TextAsset BlankPng(string name, int width, int height)
	{
		byte[] png;
		long key = ((long)width << 32) | (uint)height;
		if (!pngCache.TryGetValue(key, out png)) {
			// Each row: filter byte 0, then white with alpha 0 for each pixel.
			byte[] rows = new byte[(2 * width + 1) * height];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = (i % (2 * width + 1) % 2 == 1) ? (byte)255 : (byte)0;
			MemoryStream packed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Fastest, true))
				zlib.Write(rows, 0, rows.Length);
			MemoryStream file = new MemoryStream();
			file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			MemoryStream header = new MemoryStream();
			BigEndian(header, width);
			BigEndian(header, height);
			header.Write(new byte[] { 8, 4, 0, 0, 0 }, 0, 5); // 8 bits, grey and alpha
			Chunk(file, "IHDR", header.ToArray());
			Chunk(file, "IDAT", packed.ToArray());
			Chunk(file, "IEND", new byte[0]);
			png = file.ToArray();
			pngCache.Add(key, png);
		}
		TextAsset asset = new TextAsset(png);
		asset.name = name;
		return asset;
	}

	static void BigEndian(Stream s, int value)
	{
		s.WriteByte((byte)(value >> 24));
		s.WriteByte((byte)(value >> 16));
		s.WriteByte((byte)(value >> 8));
		s.WriteByte((byte)value);
	}

	static void Chunk(Stream s, string type, byte[] data)
	{
		byte[] body = new byte[4 + data.Length];
		for (int i = 0; i < 4; i++)
			body[i] = (byte)type[i];
		data.CopyTo(body, 4);
		uint crc = 0xFFFFFFFF;
		foreach (byte b in body) {
			crc ^= b;
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		}
		BigEndian(s, data.Length);
		s.Write(body, 0, body.Length);
		BigEndian(s, (int)~crc);
	}
}
