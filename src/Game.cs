/*
 * Sets up the scene for one gameplay mode. Awake reads the mode, difficulty and weather from
 * GameInterface, disables the object groups of the other modes, prepares obstacles, and sets the
 * interface page, music and reward parameters. The getters hand out these references to other
 * components, such as the calf in its Start. Number keys change the time multiplier and the
 * camera.
 */
using UnityEngine;
using DALTETEC.Core;

public class Game: MonoBehaviour{
	
	public Gameplay gameplay;
	public GameObject player;
	public GameObject calf;
	public ObstaclesManager obstaclesManager;
	public ArrowsManager arrowsManager;
	public ThirdPersonCameraNew thirdPersonCamera;
	
	/// <summary>
	/// Because easy is 0, the reward difficulty set below runs from 1 to 3.
	/// </summary>
	public enum Difficulties{easy = 0, medium, hard} ;
	public Difficulties difficulty;
	
	public enum GameplayTypes{barrel, calf, show};
	public GameplayTypes gameplayType;
		

	private TimeSource MasterSource;


	void Awake () 
	{    
		gameplay = transform.GetComponent<Gameplay>();
		player = GameObject.FindWithTag("Player");
		thirdPersonCamera = GameObject.FindWithTag("MainCamera").GetComponent<ThirdPersonCameraNew>();
		
		
		// A negative value matches no case in the switch below, so no groups are disabled and no
		// obstacles are set up, and the value is handled after the switch.
		gameplayType = (GameplayTypes)GameInterface.Instance.GameplayType;
		difficulty = (Difficulties)GameInterface.Instance.Difficulty;
		
		WeatherManager.Instance.Weather = GameInterface.Instance.WeatherType;
		
		if(GameInterface.Instance.WeatherType == WeatherManager.WeatherType.Rain && gameplayType >= 0)
		    WeatherManager.Instance.rainPlane.Visibility = true;
		
		
		print("GAME AWAKE" + gameplayType);
		switch(gameplayType){
			case GameplayTypes.barrel:
				// GameObject.Find returns only active objects, so each group must still be active
				// when Awake runs.
				GameObject.Find("CalfObjects").SetActiveRecursively(false);
				GameObject.Find("ShowObjects").SetActiveRecursively(false);
				obstaclesManager = GameObject.Find("Obstacles").GetComponent<ObstaclesManager>();
				obstaclesManager.SetupObstacles(difficulty);
				InterfaceController.Instance.State = InterfaceController.BarrelPage;
				
				
				
				
				HorseEventingSounds.Instance.ChangeMusic(1);
				RewardParameters.Instance.GameplayType = 1;
				break;
			case GameplayTypes.calf:
				GameObject.Find("BarrelObjects").SetActiveRecursively(false);
				GameObject.Find("ShowObjects").SetActiveRecursively(false);
				obstaclesManager = GameObject.Find("Obstacles").GetComponent<ObstaclesManager>();
				obstaclesManager.SetupObstacles(difficulty);
				
				calf = GameObject.Find("Calf");
			
				
				
				// Medium places the calf at a fixed spot facing +x. Easy and hard keep its scene
				// placement.
				switch(difficulty){
						case Difficulties.medium:
							
							calf.transform.position = new Vector3(-31,0,-22);
							calf.transform.rotation = Quaternion.Euler(0,90,0);
								break;
								
						case Difficulties.hard:
									break;
					
				
					}
					
				
				
				InterfaceController.Instance.State = InterfaceController.CalfPage;
				
				HorseEventingSounds.Instance.ChangeMusic(2);
				RewardParameters.Instance.GameplayType = 2;
				break;
			
			case GameplayTypes.show:
				GameObject.Find("BarrelObjects").SetActiveRecursively(false);
				GameObject.Find("CalfObjects").SetActiveRecursively(false);
				obstaclesManager = GameObject.Find("Obstacles").GetComponent<ObstaclesManager>();
				obstaclesManager.SetupObstacles(difficulty);
				arrowsManager = GameObject.Find("Obstacles").GetComponent<ArrowsManager>();
				
				InterfaceController.Instance.State = InterfaceController.ShowPage;
				
				HorseEventingSounds.Instance.ChangeMusic(3);
				RewardParameters.Instance.GameplayType = 3;
				break;
			
		}
		
		RewardParameters.Instance.Difficulty = (int)difficulty + 1;
		
		// With no gameplay mode, ExitCode 0 shows the main page and 1 shows the reward page, and
		// any other code leaves the state unchanged.
		if(gameplayType < 0) {
			switch(GameInterface.Instance.ExitCode) {
				case 0:
					InterfaceController.Instance.State = InterfaceController.MainPage;
					break;
				
				case 1:
					InterfaceController.Instance.State = InterfaceController.RewardPage;
					break;
			}
		}
	}
	
    // Start is called once after it has been created
    void Start() {
        MasterSource = TimeManager.Instance.MasterSource;
    }


	public GameplayTypes GetGameplayType () 
	{
		return gameplayType;
	}


	public Gameplay GetGameplay () 
	{
		return gameplay;
	}


	public GameObject GetPlayer () 
	{
		return player;
	}
	
	public GameObject GetCalf () 
	{
		return calf;
	}


	public ThirdPersonCameraNew GetCamera () 
	{
		return thirdPersonCamera;
	}

	public ObstaclesManager GetObstaclesManager () 
	{
		return obstaclesManager;
	}
	
	public ArrowsManager GetArrowsManager () 
	{
		return arrowsManager;
	}
	


	/// <summary>
	/// Keys 1 to 3 set the time multiplier to 0.1, 1 and 2.5. Key 4 does nothing, and keys 5 and 6
	/// drive the camera.
	/// </summary>
	public void HandleCheats () 
	{
		if(UnityEngine.Input.GetKeyDown("1"))
			MasterSource.TimeMultiplier = 0.1f;
		
		if(UnityEngine.Input.GetKeyDown("2"))
			MasterSource.TimeMultiplier = 1;
		
		if(UnityEngine.Input.GetKeyDown("3"))
			MasterSource.TimeMultiplier = 2.5f;
			
		if(UnityEngine.Input.GetKeyDown("4")){
		}
		
		if(UnityEngine.Input.GetKeyDown("5")){
			GetCamera().PlaceForBarrel();
		}
		
		if(UnityEngine.Input.GetKeyDown("6")){
			GetCamera().SwitchShowCam();
		}
    }
	
	 
	void Update () {
		// The stable's "Game" (type -1) has no event camera for keys 5 and 6.
		if(gameplayType >= 0)
			HandleCheats();
	}
}
