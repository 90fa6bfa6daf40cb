/*
 * Each frame, places this object at the target plus the chosen entry's sourceOffset, turned into
 * the target's local frame. It then aims at the target plus its turned targetOffset, keeping world
 * up.
 */
using UnityEngine;

public class StableCamera : MonoBehaviour 
{
	public Transform target;
	public int currentCamera;
	public CameraOffset[] offsetList;

	// Use this for initialization
	void Awake ()
	{
		currentCamera=0;	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// currentCamera must index offsetList, so an empty list or an out-of-range value throws
		// here.
		CameraOffset cameraOffset=offsetList[currentCamera];

		Vector3 offset = target.TransformDirection(cameraOffset.sourceOffset);
		Vector3 position = target.position + offset;
		transform.position = position;
		transform.LookAt(target.position + target.TransformDirection(cameraOffset.targetOffset), Vector3.up);
	}

	public int CurrentCamera 	{ get { return currentCamera; } set 
	{ 
		Debug. Log("SET CAM"+value);
		currentCamera=value;
	}  }

	[System.Serializable]
	public class CameraOffset
	{
		public Vector3 sourceOffset;
		public Vector3 targetOffset;
	}
}
