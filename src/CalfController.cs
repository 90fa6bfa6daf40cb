/*
 * Moves a calf with a CharacterController. Push sets a target direction and speed that lead away
 * from the player and bend toward the current obstacle. UpdateMovement runs each frame: it eases
 * the speed toward that target, moves the calf along the target direction and turns its facing at
 * a capped rate. The push state lives in lastPushTime and isPlayerPush, and once a push outlasts
 * its duration the target speed drops to zero. player and ObstaclesManagerScript stay null until
 * Start has looked them up through the Game object.
 */
using System;
using UnityEngine;
using DALTETEC.Math;

[RequireComponent (typeof(CharacterController))]
public class CalfController : MonoBehaviour{
    
	private float moveSpeed;
	private float speedSmoothing;
	private GameObject player;
	private ObstaclesManager ObstaclesManagerScript;
	private CharacterController controller;
	private Game gGame;
	
	private float rotVel;
	
	/// <summary>
	/// A value of -1 means no push is active. UpdateMovement tests for greater than -1 and writes
	/// -1 back once a push expires.
	/// </summary>
	private float lastPushTime = -1;
	
	public float maxInclination = 19.0f;
	public float headMaxInclination = 10.0f;
	
	public bool cameraSpace = true;
	
	private bool isPlayerPush;
	
	private DALTETECVector3  targetDirection;
	
	public float targetSpeed;
	public float inclination;
	public float headInclination;
	
	public float c;
	
	public Transform shadow;
	
	public DALTETECVector3  moveDirection;
	
	public float AngularVelocity {
		get {return rotVel;}
	}



	void Awake () {
		controller = GetComponent<CharacterController>();
	}


	void Start () {
	    GameObject gameGameObject = GameObject.Find("Game");
		gGame = gameGameObject.GetComponent<Game>();
		
		player = gGame.GetPlayer();
		
		ObstaclesManagerScript = gGame.GetObstaclesManager();
		
		moveDirection = transform.forward;
		targetDirection = transform.forward;
	}


	/// <summary>
	/// Names are matched exactly. A barrel hit cuts only the current speed, for example 3.35 down
	/// to about 1.84, and leaves targetSpeed alone so the Lerp in UpdateMovement builds speed back
	/// up. Any name containing "Player" marks achievement 9 as failed.
	/// </summary>
	void OnTriggerEnter (Collider other) {
        print ("collision" + other.collider.name);
		if(other.collider.name == "ObstacleCone"){
            ObstaclesManagerScript.NotifyConeCollision();
		}else if(other.collider.name == "Barrel" || other.collider.name == "BarrelBlue"){
            other.collider.transform.GetComponent<Barrel>().OnHit(transform.position);
			moveSpeed *= 0.55f;
			gGame.GetGameplay().BarrelHit();
		}
		if(other.collider.name.Contains("Player"))
            GameInterface.Instance.AchievementChange(9, GameInterface.Achievement.state.failed);
    }


	void Update () {
        UpdateMovement();
    }


	public float GetSpeed () {
		return moveSpeed;
	}


	public float GetTargetSpeed () {
		return targetSpeed;
	}


	public bool IsTurningLeft () {
		return false;
	}


	public bool IsTurningRight () {
		return false;
	}



	/// <summary>
	/// isPlayerPush is stored before the distance check, so it changes even when the push is
	/// ignored because the calf is more than 8 units away.
	/// </summary>
	public void Push (bool isPlayerPushed) {
	    DALTETECVector3 playerPosition = player.transform.position;
		DALTETECVector3 finalDirection = transform.position - playerPosition;
		var dist = finalDirection.magnitude;
		isPlayerPush = isPlayerPushed;
		
		print("PUSH CALF" + dist);
		
		if(dist > 8.0f) 
			return;
			
		finalDirection.Normalize();
		
		if(UnityEngine.Random.Range(0,2) == 0)
			HorseEventingSounds.Instance.PlayCalfSound();
		
		
		DALTETECVector3  obstaclePosition = ObstaclesManagerScript.GetCurrentObstacle().transform.position;
		DALTETECVector3  dirToObstacle = obstaclePosition - (DALTETECVector3)transform.position;
		float obstacleDistance = dirToObstacle.magnitude;
		dirToObstacle.Normalize();
		
		float angle = DALTETECVector3.Angle(dirToObstacle, finalDirection);
		print("ANGLE" + angle + "DIST" + obstacleDistance);
		// If the obstacle lies within 35 degrees of the flee direction and is nearer than 7.5
		// units, the calf heads straight at it. Otherwise the flee direction is rotated toward the
		// obstacle by a fraction of the angle between them: 60 degrees turns 21 degrees for a
		// player push and 9 degrees for any other push.
		if(angle < 35 && obstacleDistance < 7.5f) {
			print("GOES DIRECT");
			finalDirection = dirToObstacle;
			
		}else{
		
			DALTETECVector3  turnAxis = DALTETECVector3.Cross(finalDirection, dirToObstacle);
			
			float turnFraction = 0.35f;
			
			if(!isPlayerPush)
				turnFraction = 0.15f;
			
			// The cross product is near zero when the two directions are parallel or opposite,
			// which leaves no rotation axis, so the turn is skipped.
			if(turnAxis.sqrMagnitude > DALTETECMath.SqrEpsilon) {
				DALTETECQuaternion turnRotation = DALTETECQuaternion.AngleAxis(angle * turnFraction, turnAxis);

				finalDirection = turnRotation * finalDirection;
			}
			
			finalDirection.Normalize();
		}
		
			
		lastPushTime = TimeManager.Instance.MasterSource.TotalTime;
		
		targetSpeed = 3.35f;
		
		print("FINAL ANGLE" + DALTETECVector3.Angle(moveDirection, finalDirection));
		// A turn sharper than 36 degrees halves the current speed, and a gentler one keeps 90% of
		// it. targetSpeed 3.35 with smoothing 1.05 then pulls the speed back up.
		if(DALTETECVector3.Angle(moveDirection, finalDirection) > 36.0)
			moveSpeed *= 0.5f;
		else
			moveSpeed *= 0.9f;
		
		speedSmoothing = 1.05f;
		
		targetDirection = finalDirection;
	}


	public void Stop () {
    }


	void UpdateMovement () {
	 DALTETECVector3 playerPosition = player.transform.position;
	    DALTETECVector3 dir = transform.position - playerPosition;
		float dist = dir.magnitude;
		
		
		// On hard, a player closer than 1.8 units triggers an automatic push at most once every
		// 0.9 seconds. It is passed as a non-player push, so the 15% turn and the 1.5 second
		// duration apply.
		if(gGame.difficulty == Game.Difficulties.hard && dist < 1.8f && TimeManager.Instance.MasterSource.TotalTime - lastPushTime > 0.9f)
			Push(false);
		
		
		float pushDuration = 3.8f;
		if(!isPlayerPush)
			pushDuration = 1.5f;
		
		if(lastPushTime > -1 && TimeManager.Instance.MasterSource.TotalTime - lastPushTime > pushDuration){
			targetSpeed = 0.0f;
			speedSmoothing = 0.6f;
			lastPushTime = -1;
		}
		
		
		
		// Lerp clamps its factor to 0..1. At a DeltaTime of 0.02 and smoothing 1.05, each frame
		// closes about 2.1% of the gap.
		float currSmooth = speedSmoothing * TimeManager.Instance.MasterSource.DeltaTime;
		moveSpeed = Mathf.Lerp (moveSpeed, targetSpeed, currSmooth);
		
		// Lerp only approaches its target, so the speed is snapped to zero once it is slow and
		// stopping.
		if(targetSpeed <= 0 && moveSpeed <= 0.25f)
			moveSpeed = 0.0f;
		
		// Movement follows targetDirection at once, while the rotation below catches moveDirection
		// up gradually. SimpleMove ignores the y component and applies gravity.
		controller.SimpleMove(targetDirection * moveSpeed);
		
		
		
		
		DALTETECVector3 turnAxis = DALTETECVector3.Cross(moveDirection, targetDirection);
		
		// The turn is capped at 110 degrees per second and at the angle that remains, so it never
		// overshoots.
		float turnStep = 110.0f * TimeManager.Instance.MasterSource.DeltaTime;
		
		if(turnAxis.sqrMagnitude > DALTETECMath.Epsilon) {
			DALTETECQuaternion turnRotation = DALTETECQuaternion.AngleAxis(DALTETECMath.Min(turnStep,DALTETECVector3.Angle(moveDirection,targetDirection)), turnAxis);
			moveDirection = turnRotation * moveDirection;
			
		}else 
			rotVel = 0;
		
		// Flattening y keeps the calf's facing horizontal.
		moveDirection.y = 0;
		moveDirection.Normalize();
		
		transform.rotation = DALTETECMatrix4x4.LookAt(DALTETECVector3.zero,moveDirection, DALTETECVector3.up).rotation;
	}

}
