using UnityEngine;

/// <summary>
/// The "stable" level: the horse and rider on one of six stable spots, their texture items,
/// bone-mounted accessories and hidable pieces, the colliders of the care zones, the stable camera,
/// the particles the care and reward pages move, the weather lights, and an object "Game" with only
/// the Game component, whose Awake picks the page to show after the load.
/// </summary>
/// <remarks>
/// Player's local frame, as StableStates reads the care zones: y up, the horse facing +z, its rear
/// at z -0.7 and its muzzle at z 1.3. The camera looks at its left side, so the head is on the left
/// of the screen: in the middle of the view on the main page, a little left of the middle on the
/// other pages (its body still under the screen's centre, its head clear of their tables), and at
/// the left edge on the reward page (beside its panels).
/// </remarks>
public static class StableLevel
{
	/// <summary>
	/// Camera placements in Player's frame (position, point looked at): 0 main page, 1 the other
	/// pages, 2 reward.
	/// </summary>
	static readonly Vector3[] cameraPlaces = {
		new Vector3(-4.6f, 1.5f, 0.3f), new Vector3(0f, 1.2f, 0.3f),
		new Vector3(-4f, 1.5f, -0.4f), new Vector3(0f, 1.2f, -0.4f),
		new Vector3(-4f, 1.5f, -1.73f), new Vector3(0f, 1.2f, -1.73f),
	};

	public static void Build()
	{
		// First, so that its Awake picks the page (main or reward) before AnimationController.Awake
		// reads it.
		Levels.Node("Game", null).AddComponent<Game>();

		GameObject world = Levels.Node("World", null);
		world.AddComponent<LevelRoot>();

		GameObject player = Levels.Node("Player", world);
		GameObject playerBase = Levels.Node("PlayerBase", player);

		SkinnedMeshRenderer girlBody, horseBody;
		Riders.Build(playerBase, out girlBody, out horseBody);
		GameObject girl = girlBody.transform.parent.gameObject;
		GameObject horse = horseBody.transform.parent.gameObject;
		GameObject jeansPiece = Levels.Node("add_pla_1", girl);
		Levels.Renderer(jeansPiece, 4, 4);
		Renderer mane = Levels.Renderer(Levels.Node("horse_mane", horse), 4, 4);
		Renderer dirt = Levels.Renderer(Levels.Node("horse_dirt", horse), 4, 4);
		Renderer saddle1 = Levels.Renderer(Levels.Node("saddle_01", horse), 4, 4);
		Renderer saddle2 = Levels.Renderer(Levels.Node("saddle_02", horse), 4, 4);
		Renderer socks = Levels.Renderer(Levels.Node("socks_01", horse), 4, 4);
		Renderer ribbon = Levels.Renderer(Levels.Node("add_01", horse), 4, 4);
		Renderer stripe = Levels.Renderer(Levels.Node("add_02", horse), 4, 4);
		GameObject addOn17 = Levels.Node("add_17", horse);
		Levels.Renderer(addOn17, 4, 4);

		Levels.Renderer(Levels.Node("shadow_player", playerBase), 4, 4);
		GameObject bucket = Levels.Node("bucket", playerBase, new Vector3(0f, 0f, 1.6f));
		Renderer bucketBody = Levels.Renderer(bucket, 4, 4);

		// The care zones: ground below 0.55, legs below 1 (front z 0..1.1, rear z -0.7..0), body
		// 1..1.5, muzzle y 1.1..2 and z 0.65..1.3 (StableStates.OnMoveOnPlayer).
		Levels.Box(Levels.Node("horse_ground", playerBase), new Vector3(0f, -0.05f, 0.3f), new Vector3(12f, 0.1f, 12f), false);
		Levels.Box(Levels.Node("horse_legs", playerBase), new Vector3(0f, 0.5f, 0.2f), new Vector3(0.5f, 1f, 1.8f), false);
		Levels.Box(Levels.Node("horse_body", playerBase), new Vector3(0f, 1.25f, 0.2f), new Vector3(0.6f, 0.5f, 1.8f), false);
		Levels.Box(Levels.Node("horse_muzzle", playerBase), new Vector3(0f, 1.55f, 0.975f), new Vector3(0.4f, 0.9f, 0.65f), false);

		playerBase.AddComponent<AnimationController>().isInStable = true;

		AssetComponent assets = player.AddComponent<AssetComponent>();
		// Sizes: the source must hold every rect AssetComponent cuts from it, the mapped texture
		// every rect it writes to.
		assets.listItems = new AssetComponent.Item[] {
			Item("girl", girlBody, 2176, 384, 512, 256),
			Item("horse", horseBody, 2048, 2816, 512, 512),
			Item("ribbon", ribbon, 256, 128, 128, 128),
			Item("stripe", stripe, 128, 2352, 192, 144),
			Item("saddle_01", saddle1, 128, 256, 128, 256),
			Item("saddle_02", saddle2, 256, 212, 256, 212),
			Item("socks", socks, 256, 256, 256, 256),
			Item("horsehair", mane, 256, 256, 256, 256),
			Item("bucket", bucketBody, 2048, 2560, 256, 256),
		};

		// Accessory templates, hidden; placed copies go under the bones.
		GameObject templates = Levels.Node("attachables", player);
		assets.listAttachables = new AssetComponent.Attachable[] {
			Attachable("head", girl.transform.Find("girl_:ROOT/girl_:head_j_1"), templates,
				"hair1", "hair2", "hair3", "hair4", "hair5", "hair6", "hair7", "hair8",
				"hat1", "hat2", "hat3", "hat4", "hat5", "hat6", "hat9", "hat10", "hat11", "hat12", "hat13", "hat14", "hat16"),
			Attachable("head_horse", horse.transform.Find("horse_:ROOT/horse_:spine_j_2/horse_:spine_j_3/horse_:spine_j_4/horse_:head_j_1"), templates,
				"add_1", "add_2", "add_3", "add_4", "add_5", "add_6", "add_7", "add_8",
				"add_9", "add_10", "add_11", "add_12", "add_13", "add_14", "add_15"),
			Attachable("head_care", horse.transform.Find("horse_:ROOT/horse_:spine_j_2"), templates,
				"horse_deck", "back_band", "front_band"),
		};
		templates.SetActive(false);

		assets.listHidables = new AssetComponent.Hidable[] {
			Hidable("saddle_01", "saddle", saddle1.transform),
			Hidable("saddle_02", "saddle", saddle2.transform),
			Hidable("socks_01", "socks", socks.transform),
			Hidable("add_01", "add", ribbon.transform),
			Hidable("add_02", "add", stripe.transform),
			Hidable("add_17", "add", addOn17.transform),
			Hidable("add_pla_1", "add_pla", jeansPiece.transform),
		};

		// Dirt levels 1-3, then 1-3 for the dark coats.
		assets.dirtList = new Texture[6];
		for (int i = 0; i < 6; i++)
			assets.dirtList[i] = Levels.Blank("dirt_" + i, 4, 4);
		assets.horseRenderer = dirt;

		// The stable spots bg_0..bg_5.
		LocationsComponent locations = player.AddComponent<LocationsComponent>();
		locations.locationsList = new LocationsComponent.Location[6];
		for (int i = 0; i < 6; i++) {
			locations.locationsList[i] = new LocationsComponent.Location();
			locations.locationsList[i].location = Levels.Node("bg_" + i, world, new Vector3(i * 30f, 0f, 0f)).transform;
		}

		GameObject cameraObject = Levels.Node("MainCamera", null, cameraPlaces[0]);
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>().fov = 60f;
		StableCamera stableCamera = cameraObject.AddComponent<StableCamera>();
		stableCamera.target = player.transform;
		stableCamera.offsetList = new StableCamera.CameraOffset[3];
		for (int i = 0; i < 3; i++) {
			stableCamera.offsetList[i] = new StableCamera.CameraOffset();
			stableCamera.offsetList[i].sourceOffset = cameraPlaces[i * 2];
			stableCamera.offsetList[i].targetOffset = cameraPlaces[i * 2 + 1];
		}
		cameraObject.transform.LookAt(cameraPlaces[1]);

		GameObject mouseParticle = Levels.Node("MouseParticle", null);
		mouseParticle.AddComponent<ParticleSystem>();
		Levels.Renderer(mouseParticle, 4, 4);
		ParticlesMaterialSelector selector = mouseParticle.AddComponent<ParticlesMaterialSelector>();
		string[] particles = { "bubbles", "hearts", "stars" };
		selector.particleItemList = new ParticlesMaterialSelector.ParticleItem[particles.Length];
		for (int i = 0; i < particles.Length; i++) {
			selector.particleItemList[i] = new ParticlesMaterialSelector.ParticleItem();
			selector.particleItemList[i].name = particles[i];
			selector.particleItemList[i].particleMaterial = Levels.Material(particles[i], Levels.Blank(particles[i], 4, 4));
		}
		Levels.Node("StaticParticle", null).AddComponent<ParticleSystem>();
		Levels.Node("RewardParticle", null).AddComponent<ParticleSystem>();

		Lights();
	}

	/// <summary>
	/// The scene lights WeatherManager switches, indexed like WeatherType.
	/// </summary>
	public static void Lights()
	{
		GameObject data = Levels.Node("WeatherSceneData", null);
		string[] names = { "Midday", "Rain", "Sunset" };
		Light[] lights = new Light[names.Length];
		for (int i = 0; i < names.Length; i++)
			lights[i] = Levels.Node(names[i], data).AddComponent<Light>();
		data.AddComponent<WeatherSceneData>().lights = lights;
	}

	static AssetComponent.Item Item(string name, Renderer body, int sourceWidth, int sourceHeight, int mappedWidth, int mappedHeight)
	{
		AssetComponent.Item item = new AssetComponent.Item();
		item.name = name;
		item.body = body;
		item.mappedTexture = Levels.Blank(name + "_mapped", mappedWidth, mappedHeight);
		item.sourceImageBytes = Levels.BlankPng(name + "_source", sourceWidth, sourceHeight);
		return item;
	}

	static AssetComponent.Attachable Attachable(string name, Transform bone, GameObject templates, params string[] pieces)
	{
		AssetComponent.Attachable attachable = new AssetComponent.Attachable();
		attachable.name = name;
		attachable.bone = bone;
		attachable.attachableObjects = Levels.Node(name, templates);
		foreach (string piece in pieces) {
			Renderer renderer = Levels.Renderer(Levels.Node(piece, attachable.attachableObjects, new Vector3(0f, 0.1f, 0f)), 8, 8);
			// Transparent blank art, as the source images: the colour laid under a piece (rider hair) shows.
			Texture2D art = (Texture2D)renderer.sharedMaterial.mainTexture;
			Color[] pixels = art.GetPixels();
			for (int i = 0; i < pixels.Length; i++)
				pixels[i].a = 0f;
			art.SetPixels(pixels);
			art.Apply();
		}
		return attachable;
	}

	static AssetComponent.Hidable Hidable(string name, string group, Transform hidable)
	{
		AssetComponent.Hidable entry = new AssetComponent.Hidable();
		entry.name = name;
		entry.group = group;
		entry.hidable = hidable;
		return entry;
	}
}
