using UnityEngine;

/// <summary>
/// Obstacles sort by ID, so ID sets the order the course is run in; equal IDs leave the order
/// between them unspecified.
/// </summary>
public class Obstacle : MonoBehaviour, System.IComparable
{
	public int ID;	
	
	// Use this for initialization
	void Awake ()
	{
	
	}
	
	void Start()
	{
	}
	
    public int CompareTo(object obj)
    {
        // Throws if obj is not an Obstacle; a null obj fails at other.ID.
        Obstacle other = (Obstacle)obj;
        return ID.CompareTo(other.ID);        
    }
		
	// Update is called once per frame
	void Update ()
	{	
	}	

}
