/*
 * Holds a single public time value as a plain data container.
 */
using UnityEngine;

public class OffgameData
{
	public float time;
}
