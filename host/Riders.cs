using UnityEngine;

/// <summary>
/// The rider and horse models as AnimationController finds them under its object: "girl" and
/// "horse", each with an Animation, the bones it limits the head and tail clips to, and a skinned
/// mesh over the bones. Also the placeholder clips whose length or looping the play depends on.
/// </summary>
public static class Riders
{
	public static void Build(GameObject parent, out SkinnedMeshRenderer girlBody, out SkinnedMeshRenderer horseBody)
	{
		GameObject girl = Levels.Node("girl", parent);
		girlBody = Levels.Rig(girl, "girl_body", "girl_:ROOT/girl_:head_j_1");
		girl.transform.Find("girl_:ROOT").localPosition = new Vector3(0f, 1.8f, 0.2f);

		GameObject horse = Levels.Node("horse", parent);
		horseBody = Levels.Rig(horse, "horse_body",
			"horse_:ROOT/horse_:tail_j_1",
			"horse_:ROOT/horse_:spine_j_2/horse_:spine_j_3/horse_:spine_j_4/horse_:head_j_1");
		horse.transform.Find("horse_:ROOT").localPosition = new Vector3(0f, 1.2f, 0f);

		Clips(girl.AddComponent<Animation>());
		Clips(horse.AddComponent<Animation>());
	}

	/// <summary>
	/// Gaits, idles and reward poses loop; the jump (its length sets the time a horse counts as
	/// jumping), the bucket start (feeding waits for its end) and the mane care play once.
	/// </summary>
	static void Clips(Animation animation)
	{
		Levels.Loops(animation, "idle", "walk", "trot", "gallop", "backwalk", "stableIdle", "idleSad",
			"rewardHappyLoop", "rewardSadLoop", "loopGirlStanding", "stableBucketLoop",
			"showWalk", "showReverseLoop", "showStopLoop");
		Levels.Clip(animation, "jump", 1.2f, WrapMode.Once);
		Levels.Clip(animation, "stableBucketStart", 1.5f, WrapMode.Once);
		Levels.Clip(animation, "stableBucketEnd", 1f, WrapMode.Once);
		Levels.Clip(animation, "stableMane", 1.5f, WrapMode.Once);
		Levels.Clip(animation, "idleHappy", 2f, WrapMode.Once);
	}
}
