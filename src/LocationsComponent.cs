/*
 * Holds scene locations and, given an index, snaps this object's position and rotation to that
 * location's transform; the index must lie within locationsList.
 */
using UnityEngine;

public class LocationsComponent : MonoBehaviour {
	
	[System.Serializable]
	public class Location
	{
		public Transform location;
	}

	public Location[] locationsList;

	// Use this for initialization
	void Start () {
	}

	public void SetStablePosition(int idx)
	{
		Debug.Log("SET STABLE POS" + idx + "pos" + locationsList[idx].location.position);
		this.transform.position = locationsList[idx].location.position;
		this.transform.rotation = locationsList[idx].location.rotation;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
