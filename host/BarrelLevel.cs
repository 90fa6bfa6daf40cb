using UnityEngine;

/// <summary>
/// The "barrel" level, which holds all three events; Game.Awake turns off the object groups of the
/// two events not played and the tracks of the two difficulties not chosen.
/// </summary>
/// <remarks>
/// The rider starts at the origin. Barrel race: the cones lie ahead along +z and the barrels to
/// jump stand on the same line between them; holding forward passes every cone. Calf cutting: the
/// rider is put at (-38, 0, -25) facing the calf, which stands at (-31, 0, -25) facing +x (on
/// medium Game.Awake moves it to (-31, 0, -22)), with the cones along its line ahead of it and
/// barrels beside it. Showmanship: the horse walks by itself round a ring of twelve cones that
/// passes through the origin.
/// </remarks>
public static class BarrelLevel
{
	public static void Build()
	{
		// First, so that its Awake (mode, difficulty, page, music) runs before every other one.
		GameObject game = Levels.Node("Game", null);
		game.AddComponent<Game>();
		game.AddComponent<Gameplay>();

		// The camera before the rider: its Start sets the target that ThirdPersonController.Start
		// places it by in the show.
		GameObject cameraObject = Levels.Node("MainCamera", null, new Vector3(0f, 3f, -5.5f));
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>().fov = 60f;
		cameraObject.AddComponent<ThirdPersonCameraNew>();

		Rider();

		BarrelObjects();
		CalfObjects();
		ShowObjects();
		StableLevel.Lights();
	}

	static void Rider()
	{
		GameObject rider = Levels.Node("PlayerRider", null);
		rider.tag = "Player";
		rider.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
		// The calf touching the rider enters this trigger (CalfController: mission 9 fails).
		SphereCollider touch = rider.AddComponent<SphereCollider>();
		touch.center = new Vector3(0f, 1f, 0f);
		touch.radius = 1f;
		touch.isTrigger = true;
		SkinnedMeshRenderer girlBody, horseBody;
		Riders.Build(rider, out girlBody, out horseBody);
		GameObject shadow = Levels.Node("shadow", rider);
		Levels.Renderer(shadow, 4, 4);
		Levels.Node("dust", rider).AddComponent<ParticleSystem>();

		rider.AddComponent<ThirdPersonController>().shadow = shadow.transform;
		rider.AddComponent<AnimationController>().isInStable = false;

		PlayerSounds sounds = rider.AddComponent<PlayerSounds>();
		sounds.walkClip = Levels.Sound("walk");
		sounds.trotClip = Levels.Sound("trot");
		sounds.gallopClip = Levels.Sound("gallop");
		sounds.jumpClip = Levels.Sound("jump");
		sounds.landingClip = Levels.Sound("landing");
		sounds.pushClip = Levels.Sound("push");
		sounds.whinnyClips = Levels.Sounds("whinny", 2);
		sounds.snortClips = Levels.Sounds("snort", 2);
		sounds.breathClips = Levels.Sounds("breath", 2);
		sounds.voiceClips = Levels.Sounds("voice", 2);
	}

	/// <summary>
	/// Barrel race: easy 6 cones, medium 11, hard 14 (the applause lists of ObstaclesManager need at
	/// least 5, 11 and 14), about 31, 38 and 50 s of riding.
	/// </summary>
	static void BarrelObjects()
	{
		GameObject obstacles = Obstacles("BarrelObjects", new Vector3(8f, 4f, 2f));
		Straight(obstacles, "easyTrack", 6, 60f, new float[] { 70f, 190f, 310f });
		Straight(obstacles, "mediumTrack", 11, 38.4f, new float[] { 59f, 136f, 213f, 290f, 367f });
		Straight(obstacles, "hardTrack", 14, 40.6f, new float[] { 60f, 141f, 222f, 303f, 385f, 466f, 547f });
	}

	/// <summary>
	/// Cones every spacing units along +z from 40, and barrels on the same line at the given z.
	/// </summary>
	static void Straight(GameObject obstacles, string name, int cones, float spacing, float[] barrels)
	{
		GameObject track = Levels.Node(name, obstacles);
		for (int i = 0; i < cones; i++)
			Cone(track, i, new Vector3(0f, 0f, 40f + i * spacing));
		for (int i = 0; i < barrels.Length; i++)
			Barrel(track, i, new Vector3(0f, 0f, barrels[i]));
	}

	/// <summary>
	/// Calf cutting: easy 4 cones, medium 6, hard 8 along the calf's line, and barrels beside it
	/// that a calf pushed off the line knocks over. Easy and hard: every 12 units along +x. Medium
	/// (the calf at (-31, 0, -22), the rider facing (17, 0, 3)): every 6 units the way the rider
	/// faces, so a push from behind within 7.5 units of the next cone sends the calf straight to it.
	/// </summary>
	static void CalfObjects()
	{
		GameObject obstacles = Obstacles("CalfObjects", new Vector3(2f, 4f, 10f));
		string[] tracks = { "easyTrack", "mediumTrack", "hardTrack" };
		for (int t = 0; t < tracks.Length; t++) {
			GameObject track = Levels.Node(tracks[t], obstacles);
			bool medium = t == 1;
			Vector3 start = new Vector3(-31f, 0f, medium ? -22f : -25f);
			Vector3 along = medium ? new Vector3(17f, 0f, 3f).normalized : Vector3.right;
			Vector3 side = new Vector3(-along.z, 0f, along.x);
			float step = medium ? 6f : 12f, beside = medium ? 4f : 7f;
			int cones = 4 + 2 * t;
			for (int i = 0; i < cones; i++)
				Cone(track, i, start + along * (step * (i + 1)));
			for (int i = 0; i < cones - 1; i++)
				Barrel(track, i, start + along * (step * (i + 1.5f)) + side * (i % 2 == 0 ? -beside : beside));
		}

		GameObject calf = Levels.Node("Calf", obstacles.transform.parent.gameObject, new Vector3(-31f, 0f, -25f));
		calf.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		CharacterController body = calf.AddComponent<CharacterController>();
		body.center = new Vector3(0f, 0.6f, 0f);
		body.height = 1.2f;
		body.radius = 0.4f;
		GameObject model = Levels.Node("calf", calf);
		Levels.Rig(model, "calf_body",
			"calf_:ROOT/calf_:tail_j_1",
			"calf_:ROOT/calf_:spine_j_2/calf_:spine_j_3/calf_:spine_j_4/calf_:head_j_1");
		Levels.Loops(model.AddComponent<Animation>(), "idle", "walk", "trot");
		calf.AddComponent<CalfController>();
		calf.AddComponent<CalfAnimationController>();
	}

	/// <summary>
	/// Showmanship: a ring of 12 cones of radius 15 through the origin, the same for every
	/// difficulty; the horse walks round it until the show's time is up.
	/// </summary>
	static void ShowObjects()
	{
		GameObject obstacles = Obstacles("ShowObjects", new Vector3(4f, 4f, 4f));
		string[] tracks = { "easyTrack", "mediumTrack", "hardTrack" };
		foreach (string name in tracks) {
			GameObject track = Levels.Node(name, obstacles);
			for (int i = 0; i < 12; i++) {
				float angle = (i + 1) * 30f * Mathf.Deg2Rad;
				Cone(track, i, new Vector3(15f - 15f * Mathf.Cos(angle), 0f, 15f * Mathf.Sin(angle)));
			}
		}

		ArrowsManager arrows = obstacles.AddComponent<ArrowsManager>();
		arrows.arrowOkClip = Levels.Sound("arrow_ok");
		arrows.arrowBadClip = Levels.Sound("arrow_bad");
		arrows.arrowCompletedClip = Levels.Sound("arrow_completed");
		GameObject burst = Levels.Node("ArrowParticles", null);
		burst.AddComponent<ParticleSystem>();
		arrows._particlesPrefab = StandInPlayer.MakePrefab(burst);
	}

	/// <summary>
	/// An event's group with its child "Obstacles" (ObstaclesManager) and the cone ObstaclesManager
	/// moves from obstacle to obstacle: a trigger of the given size, named ObstacleCone, with a
	/// renderer and a flag child whose material scrolls.
	/// </summary>
	static GameObject Obstacles(string group, Vector3 coneSize)
	{
		GameObject obstacles = Levels.Node("Obstacles", Levels.Node(group, null));
		obstacles.AddComponent<ObstaclesManager>().coneSound = Levels.Sound("cone");
		GameObject cone = Levels.Node("ObstacleCone", obstacles);
		Levels.Box(cone, new Vector3(0f, 1f, 0f), coneSize, true);
		Levels.Renderer(cone, 4, 4);
		Levels.Renderer(Levels.Node("flag", cone, new Vector3(0f, 1.5f, 0f)), 4, 4);
		return obstacles;
	}

	static void Cone(GameObject track, int id, Vector3 position)
	{
		Levels.Node("obstacle_" + id, track, position).AddComponent<Obstacle>().ID = id;
	}

	/// <summary>
	/// A barrel: the trigger named Barrel with the Barrel component and its fall clip, under a
	/// parent that the fall turns away from the rider.
	/// </summary>
	static void Barrel(GameObject track, int index, Vector3 position)
	{
		GameObject barrel = Levels.Node("Barrel", Levels.Node("barrel_" + index, track, position));
		Levels.Box(barrel, new Vector3(0f, 1f, 0f), new Vector3(1.2f, 4f, 1.2f), true);
		Levels.Renderer(barrel, 4, 4);
		Levels.Clip(barrel.AddComponent<Animation>(), "fall", 1f, WrapMode.ClampForever);
		barrel.AddComponent<Barrel>();
	}
}
