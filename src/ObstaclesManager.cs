/*
 * Tracks a rider's progress through a course of Obstacle children ordered by ID, keeps one cone
 * marker on the current obstacle and points the camera at it. SetupObstacles must run before Start
 * and Update. It deactivates the tracks for other difficulties, collects and sorts the obstacles,
 * finds the cone and creates two screen-edge arrows. Each frame Update scrolls the cone texture
 * and shows an arrow when the cone is outside the horizontal view. NotifyConeCollision advances
 * the current obstacle: in show mode it loops and steers the player, otherwise it updates the
 * counter, plays sounds and finishes the level after the last obstacle.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.UI;
using DALTETEC.Math;

public class ObstaclesManager : MonoBehaviour {
	
	// Represents the human readable id of the current obstacle
	public int currentObstacleId;
	
	// Stores the current obstacle
	public Obstacle currentObstacle;
	
	// Sound played when an obstacle is passed
	public AudioClip coneSound;
	
	/// <summary>
	/// The single marker that is moved onto each current obstacle; SetupObstacles assigns it from
	/// the "ObstacleCone" child.
	/// </summary>
	private Transform		ConeRef;
	
	/// <summary>
	/// Shared material, so the scrolled offset shows on every renderer that uses it, which is why
	/// OnDestroy resets it.
	/// </summary>
	private Material		ConeMat;
	
	// Store the camera following the character
	private ThirdPersonCameraNew thirdPersonCamera;
	
	/// <summary>
	/// Filled and sorted by Obstacle.ID in SetupObstacles, and indexed by currentObstacleId.
	/// </summary>
	private List<Obstacle> lObstacles = new List<Obstacle>();
	
	// Obstacle indices after which applause is played
	private int[]			applauseList;
	/// <summary>
	/// Position in applauseList of the next obstacle index that triggers applause.
	/// </summary>
	private int				applauseIdx;
	
	// Cone arrows representing the obstacle used in easy difficulty.
	protected DALTETEC.UI.Overlay	leftArrow;
	protected DALTETEC.UI.Overlay	rightArrow;
	
	// Arrow shown:
	//	0		No arrow
	//	1		Rigth
	// 	2		Left
	private int					coneHidden;
	

	private Game				gGame;
	
	protected AudioSource		audioSource;
	// Use this for initialization
	void Awake () 
	{		
		GameObject gObj = GameObject.Find("Game");
		
		gGame = gObj.GetComponent<Game>();
		
		// The clip is read from coneSound once here, so assigning coneSound later does not change
		// what is played.
		audioSource = this.gameObject.AddComponent<AudioSource>();
		audioSource.loop = false;
		audioSource.playOnAwake = false;
		audioSource.clip = coneSound;
	}
	
	/// <summary>
	/// Uses ConeRef and currentObstacle, which SetupObstacles sets, so that call has to come before
	/// Start.
	/// </summary>
	void Start () 
	{		
		// Setup transform of the current flag
		this.ConeRef.transform.position 	 	= currentObstacle.transform.position;
		
		this.thirdPersonCamera 					= GameObject.FindWithTag("MainCamera").GetComponent<ThirdPersonCameraNew>();
		
		print ("START OM");
		
		if(gGame.GetGameplayType() == Game.GameplayTypes.show)
		{
			this.ConeRef.renderer.enabled	= false;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{				
		float t = TimeManager.Instance.MasterSource.TotalTime;
		
		// Scrolls the cone texture one full width every 10 seconds of master time.
		this.ConeMat.mainTextureOffset = new UnityEngine.Vector2(t * 0.1f, 0.0f);
		
		// Do not show arrow during show
		if(gGame.gameplayType == Game.GameplayTypes.show)
		{
			return;
		}
		
		UnityEngine.Camera cam = UnityEngine.Camera.main;
		
		// Both vectors are flattened to y = 0 so only the horizontal bearing decides which arrow
		// is shown.
		DALTETECVector3 camToObstacle = this.ConeRef.transform.position - cam.transform.position;
		camToObstacle.y = 0;
		
		DALTETECVector3 forw = cam.transform.forward;
		forw.y = 0;
		
		float sign_dir;
		float coneAngle;
		
		// A positive cross-product y means the cone is to the right: forward (0,0,1) with a target
		// at (1,0,0) gives y = 1.
		sign_dir 	= DALTETECMath.Sign(DALTETECVector3.Cross(forw, camToObstacle).y);
		coneAngle 		= DALTETECVector3.Angle(camToObstacle, forw);
					
		// Converts the vertical fov to a horizontal half-angle: a fov of 60 at 16:9 gives atan(tan
		// 30° × 1.778) ≈ 45.7°.
		float halfFov = (DALTETECMath.Atan(DALTETECMath.Tan(0.5f * cam.fov * DALTETECMath.ToRadians) * ((float)Screen.width / Screen.height))) * DALTETECMath.ToDegrees;
		coneAngle *= sign_dir;
		
		this.coneHidden			= 0;
		const float collisionSens 	= 1.12f;  		// 12% more than fov is where we have collision
		
		// With a half-angle of 45.7°, the arrow appears beyond about 51.2°, and only while a race
		// is running.
		if(DALTETECMath.Abs(coneAngle) > halfFov * collisionSens && gGame.GetGameplay()._isInRace)
		{
			if(coneAngle > 0)
			{
				this.coneHidden		= 1;
			}else{
				this.coneHidden		= 2;
			}
		}
				
		// Case 1 (right) and case 2 (left) each show only the arrow on the side of the cone.
		switch(coneHidden)
		{
		case 0:
			leftArrow.Visibility = false;
			rightArrow.Visibility = false;
			break;
			
		case 2:
			leftArrow.Visibility = true;
			rightArrow.Visibility = false;
			break;
			
		case 1:
			leftArrow.Visibility = false;
			rightArrow.Visibility = true;
			break;
		}
			
	}
	
	void OnDestroy()
	{
		if(this.ConeMat != null)
		{
			this.ConeMat.mainTextureOffset = UnityEngine.Vector2.zero;
		}
		
		leftArrow.Destroy();
		leftArrow = null;
		
		rightArrow.Destroy();
		rightArrow = null;
	}
	
	public void SetupObstacles(Game.Difficulties difficulty)
	{
		int numChild = this.transform.GetChildCount();
		
		for(int i = 0; i < numChild; ++i){
			Transform currentTrack = this.transform.GetChild(i);
			
			// A child whose name matches none of the three track names stays active at every
			// difficulty.
			if((currentTrack.name == "easyTrack" && difficulty != Game.Difficulties.easy
				|| currentTrack.name	== "mediumTrack" && difficulty != Game.Difficulties.medium
				|| currentTrack.name == "hardTrack" && difficulty != Game.Difficulties.hard))
			{
				currentTrack.gameObject.SetActiveRecursively(false);
			}
		}
		
		
		this.ConeRef 			= this.transform.Find("ObstacleCone");
		this.ConeMat			= this.ConeRef.GetComponentInChildren<Renderer>().sharedMaterial;
		
		// Without includeInactive this skips the obstacles under the tracks deactivated above.
		Obstacle[] oArray 		= this.gameObject.GetComponentsInChildren<Obstacle>();
		
		foreach(Obstacle o in oArray)
		{
			lObstacles.Add(o);
		}
		
		// Sort uses Obstacle.CompareTo, so the list is in ascending ID order; the next line needs
		// at least one obstacle.
		this.lObstacles.Sort();

		this.currentObstacleId	= 0;
		this.currentObstacle	= this.lObstacles[0];
		
		// OVERLAY STUFF FOR CONE 
		UnityEngine.Rect oRect		= UIManager.Instance.GetOverlayRect("Ingame_atlas", "h_arrow_left");
		// The left arrow sits 5 pixels from the left edge at y = 130; the right one mirrors it 5
		// pixels from the right edge.
		leftArrow					= new Overlay(UIManager.Instance.GetBatch("Ingame_atlas"), 
																	DALTETECMatrix4x4.identity, 
																	new UnityEngine.Rect(
																		5, 
																		130, 
																		oRect.width, 
																		oRect.height), 
																	oRect,
																	UnityEngine.Color.white);
		
		leftArrow.Visibility		= false;
		
		oRect						= UIManager.Instance.GetOverlayRect("Ingame_atlas", "h_arrow_right");
		rightArrow					= new Overlay(UIManager.Instance.GetBatch("Ingame_atlas"),
																	DALTETECMatrix4x4.identity,
																	new UnityEngine.Rect(
																		UnityEngine.Screen.width - oRect.width - 5, 
																		130, 
																		oRect.width, 
																		oRect.height), 
																	oRect,
																	UnityEngine.Color.white);
		
		rightArrow.Visibility		= false;
		
		// Obstacle indices, counted from 0, after which applause plays in barrel mode.
		switch(difficulty)
		{
		case Game.Difficulties.easy:
			applauseList = new int[]{4};
			break;
		case Game.Difficulties.medium:
			applauseList = new int[]{5,10};
			break;
		case Game.Difficulties.hard:
			applauseList = new int[]{3,8,10,13};
			break;
		}
		
		applauseIdx = 0;
		
	}
	
	public int ObstaclesCount
	{
		get{ return this.lObstacles.Count; }
	}
		
	public Obstacle GetCurrentObstacle()
	{		return currentObstacle;		}
	
	public Obstacle getNextObstacle()
	{
		return lObstacles[this.currentObstacleId + 1];
	}

	public Obstacle getPrevObstacle()
	{
		// The first obstacle has no predecessor, so null is returned.
		if(this.currentObstacleId <= 0)
			return null;
		
		return lObstacles[this.currentObstacleId - 1];

	}
	
	
	
	public void NotifyConeCollision()
	{		
		
		this.currentObstacleId++;
		if(this.currentObstacleId >= this.lObstacles.Count)
		{
			if(gGame.GetGameplayType() == Game.GameplayTypes.show)
			{				
				this.currentObstacleId = 0;			
			}else{							
				// Past the last obstacle outside show mode, the cone is hidden and the level
				// completes instead of advancing.
				this.ConeRef.GetChild(0).renderer.enabled = false;
				print("FINISH");
				if(!gGame.GetPlayer().GetComponent<ThirdPersonController>().animationController.isJumping ())
				{
					GameInterface.Instance.AchievementChange(4,
														  GameInterface.Achievement.state.failed);
				}
				
				gGame.GetGameplay().LevelCompleted();
				// At this point currentObstacleId equals the obstacle count.
				InterfaceController.Instance.IngameStates.UpdateCounter(this.currentObstacleId);
				return;
		
			}
		}
			
			
		
		// The cone and the camera's fixed target both follow the new current obstacle.
		this.currentObstacle	= this.lObstacles[this.currentObstacleId];
		this.ConeRef.transform.position 	 	= currentObstacle.transform.position;
		this.thirdPersonCamera.fixedTarget = this.currentObstacle.transform;
		
		if(this.gGame.GetGameplayType() == Game.GameplayTypes.show)
		{
			// In show mode the player is steered along the normalized horizontal and vertical
			// direction to the next obstacle.
			DALTETECVector3 playerToObstacle 	= 	this.currentObstacle.transform.position - this.gGame.GetPlayer().transform.position;
			
			playerToObstacle.Normalize();
		
			this.gGame.GetPlayer().GetComponent<ThirdPersonController>().SetShowDirection(playerToObstacle);
		}else{
			InterfaceController.Instance.IngameStates.UpdateCounter(this.currentObstacleId);
			
			SoundsManager.Instance.PlaySource(audioSource);
			
			bool playApplause=false;
			
			// currentObstacleId has already been incremented, so minus 1 is the obstacle just
			// passed; on hard, passing index 3 plays applause and moves applauseIdx to 1.
			if(gGame.GetGameplayType() == Game.GameplayTypes.barrel)
			{
				// The applauses happen after the obstacle	
				playApplause = (this.currentObstacleId - 1) == this.applauseList[this.applauseIdx];
				if(!gGame.GetPlayer().GetComponent<ThirdPersonController>().animationController.isJumping ())
				{
					GameInterface.Instance.AchievementChange(4,
													  GameInterface.Achievement.state.failed);
				}
			}else{
				// Other modes applaud after every obstacle, while applauseIdx still cycles through
				// its list.
				playApplause = true;
			}
				

			if(playApplause)
			{
				this.applauseIdx++;
				HorseEventingSounds.Instance.PlayApplauseSound();

				// Wrapping to 0 lets the applause list start over.
				if(this.applauseIdx >= this.applauseList.Length)
				{
					this.applauseIdx = 0;
				}
			}
		}
			
	}
}
