using UnityEngine;

/// <summary>
/// Marks the root object of a level. GameInterface finds it with FindObjectOfType and re-parents
/// itself under its transform after a load.
/// </summary>
public class LevelRoot : MonoBehaviour {
}
