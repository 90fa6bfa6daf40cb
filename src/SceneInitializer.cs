/*
 * Component whose Start method does nothing when the scene begins.
 */
using UnityEngine;

public class SceneInitializer : MonoBehaviour {

	void Start ()
	{
	
	}
}
