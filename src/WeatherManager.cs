/*
 * Keeps one scene-wide weather state and applies it, with each weather value used as an index into
 * ambientColors, skyTextures and the scene's light list. Setting Weather swaps sounds, ambient
 * light and sky texture, shows or hides the rain overlay and enables the matching scene light.
 * Start builds the full-screen rain overlay, which Update scrolls every frame. OnLevelWasLoaded
 * finds the new scene's data and applies the current weather again.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.UI;

public class WeatherManager : MonoBehaviour
{
    public enum  WeatherType {
        Invalid = -1,
        Midday,
        Rain,
        Sunset,
        Count
    };

	// Singleton
    static protected WeatherManager instance = null;
	static public WeatherManager Instance
	{
		get
		{
			return instance;
		}
	}

    public Color[]    ambientColors;

    public Material   skyMaterial;
    public Texture[]  skyTextures;

    public Texture    rain;     // moving rain clouds texture
    public Vector2    rainSpeed;

    protected WeatherSceneData  sceneData;

    protected WeatherType     weatherType = WeatherType.Invalid;
    public    WeatherType     Weather
    {
        get
        {
            return weatherType;
        }
        set    // assumes the correct scene is currently loaded
        {
            Debug.Log ("SET WEATHER");
            // Taken before the assignment and used as the array index, e.g. Rain gives 1.
            int weatherIndex = (int)value;

            // leaving rain: restore the ambient sound
            if (weatherType == WeatherType.Rain)
            {
                HorseEventingSounds.Instance.PlayAmbientSound ();
            }

            weatherType = value;

            // Invalid casts to -1 and indexes no weather, so nothing more is applied.
            if (weatherType == WeatherType.Invalid)
            {
                return;
            }
            RenderSettings.ambientLight = ambientColors [weatherIndex];

            skyMaterial.mainTexture = skyTextures [weatherIndex];

            // Play rain sound if weather is right
            if (weatherType == WeatherType.Rain)
            {
                HorseEventingSounds.Instance.PlayRainSound ();
            }

            // Hide rain if back-ground picked is incompatible with rain effect
            GameInterface.Dresses  back = GameInterface.Instance.GetEquippedDressByType (GameInterface.Dresses.BACKGROUND, -1);

            // The overlay is null until Start runs, so weather set before then skips this step.
            if (rainPlane != null)
            {
                // no rain with this backdrop
                rainPlane.Visibility = (weatherType == WeatherType.Rain) && !((back.name == "bg_5"));  
            }
            
            if (null == sceneData)
            {
                return;
            }
            // Exactly one light is enabled, the one whose index matches the weather, so lights
            // needs at least Count (3) entries.
            for (int i = 0; i < (int)WeatherType.Count; ++i)
            {
                sceneData.lights [i].gameObject.active = (weatherIndex == i);
            }
        }
    }

    /// <summary>
    /// Captured in Awake and put back on the shared material in OnDestroy.
    /// </summary>
    protected Texture prevSkyTexture;

    public Overlay    rainPlane;

    void Awake()
    {
        // A second instance trips this assert.
        Asserts.Assert (null == instance);
        instance = this;
        sceneData = (null == FindObjectOfType (typeof(WeatherSceneData))) ? null : FindObjectOfType (typeof(WeatherSceneData)) as WeatherSceneData;
        prevSkyTexture = skyMaterial.mainTexture;
    }

    void Start()
    {
        OverlaysBatch batch = UIManager.Instance.RegisterBatch ("rain", 1, rain);
        rainPlane = new Overlay (batch, DALTETEC.Math.DALTETECMatrix4x4.identity, new Rect (0, 0, Screen.width, Screen.height), 
                                 new Rect (0, 0, rain.width, rain.height), Color.white);
        rainPlane.Visibility = false;
    }

    void Update()
    {
        float    frameTime = TimeManager.Instance.MasterSource.DeltaTime;
        Rect     frame = rainPlane.ImageRect;

        // Moves the texture window rather than the quad, e.g. rainSpeed.x 0.1 at 0.5 s delta moves
        // x by 0.05.
        rainPlane.ImageRect = new Rect (frame.x + rainSpeed.x * frameTime, frame.y + rainSpeed.y * frameTime, frame.width, frame.height);
    }

    void OnDestroy()
    {
        Asserts.Assert (this == instance);
        instance = null;
        skyMaterial.mainTexture = prevSkyTexture;
        rainPlane.Destroy ();
        rainPlane = null;
    }

    void OnLevelWasLoaded(int level)
    {
        sceneData = (null == FindObjectOfType (typeof(WeatherSceneData))) ? null : FindObjectOfType (typeof(WeatherSceneData)) as WeatherSceneData;
        WeatherType type = weatherType;
        // Resetting to Invalid first means the setter skips the leaving-rain sound step and
        // reapplies the full state to the new scene's lights.
        weatherType = WeatherType.Invalid;
        Weather = type;
    }
}
