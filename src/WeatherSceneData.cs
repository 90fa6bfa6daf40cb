/*
 * Scene-side lights, one per weather type, indexed by weather value.
 */
using UnityEngine;

public class WeatherSceneData : MonoBehaviour
{
    public Light[]    lights;
}
