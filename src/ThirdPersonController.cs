/*
 * Moves the player horse with a CharacterController. Outside show mode, Update runs UpdateJumping
 * and then UpdateMovement; in show mode it runs UpdateShowMovement. inputsActive starts false and
 * is set by ActivateInputs or a level load; it gates jumping and show movement, and zeroes the
 * input inside UpdateMovement. Start aims moveDirection for the gameplay mode, then each frame
 * moveDirection turns by a bounded step and moveSpeed is smoothed toward targetSpeed.
 * OnTriggerEnter reacts to cones and barrels, and jumps are broadcast with SendMessage to the
 * other components on this object.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CharacterController))]

public class ThirdPersonController : MonoBehaviour {
		
	/// <summary>
	/// Current speed along moveDirection; GetSpeed returns it, and PlayerSounds reads it for
	/// breathing.
	/// </summary>
	private float moveSpeed = 0.0f;
	private float speedSmoothing;
	private float baseSpeedSmoothing = 0.26f;
	private float fastSpeedSmoothing = 4f;
	/// <summary>
	/// A negative value means no time has been recorded yet.
	/// </summary>
	private float lastJumpRequestTime = -1;
	private float lastCollisionTime = -1;
	private ObstaclesManager ObstaclesManagerScript;

	/// <summary>
	/// Rewritten each frame by UpdateMovement; in show mode it is set only through SetShowSpeed.
	/// </summary>
	public float targetSpeed = 0.0f;
	public float inclination = 0.0f;
	public float headInclination = 0.0f;
	public float maxInclination = 19.0f;
	public float headMaxInclination = 10.0f;
	
	public bool cameraSpace = true;
	public bool turningLeft;
	public bool turningRight;
	public float lastJumpTime = -1;
	public bool inputsActive = false;
	public AnimationController animationController;
	private CharacterController controller;
	private DALTETEC.Math.DALTETECVector3 targetDirection;
	private Game gGame;
	private float rotVel;
	public float c;
	public Transform shadow;
	public DALTETEC.Math.DALTETECVector3 moveDirection = DALTETEC.Math.DALTETECVector3.zero;
	private DALTETEC.Core.TimeSource MasterSource;
	/// <summary>
	/// Returns turnRate signed by the side of the turn, or 0 when no turn was needed in the last
	/// free-riding frame.
	/// </summary>
	public float AngularVelocity{
		get{return rotVel;}
	}

	private int totalJumps = 0;
	private bool hasMoved;
	
	void Awake () {
		animationController = (AnimationController) transform.GetComponent("AnimationController");
		MasterSource = TimeManager.Instance.MasterSource;
		inputsActive = false;
	}

	void Start () {
		gGame = (Game) GameObject.Find("Game").GetComponent("Game");

		controller = GetComponent<CharacterController>();
		ObstaclesManagerScript = gGame.GetObstaclesManager();
		totalJumps = 0;

		switch(gGame.GetGameplayType())
		{
			case Game.GameplayTypes.barrel:
				// In barrel mode the y part is dropped so the horse faces the barrel on the ground
				// plane.
				Transform tBarrel = ObstaclesManagerScript.GetCurrentObstacle().transform;

				moveDirection = tBarrel.position - transform.position;
				moveDirection.y = 0;
				moveDirection.Normalize();
				gGame.GetCamera().camDir = moveDirection;
				transform.LookAt(transform.position+moveDirection);
				print("MOVE DIRECTION"+moveDirection);
				break;
			case Game.GameplayTypes.calf:
				// Calf mode places the horse at a fixed point and aims it 10 units ahead of the
				// calf along the calf's forward.
				transform.position = new DALTETEC.Math.DALTETECVector3(-38,0,-25);
				moveDirection = gGame.GetCalf().transform.position + gGame.GetCalf().transform.forward*10 - transform.position;
				moveDirection.Normalize();
				transform.forward = moveDirection;
				
				gGame.GetCamera().camDir = moveDirection;
				print("THIRD"+moveDirection);
				break;
			case Game.GameplayTypes.show:
				// Here y is kept, and UpdateShowMovement flattens the direction before the first
				// move.
				tBarrel = ObstaclesManagerScript.GetCurrentObstacle().transform;

				moveDirection = tBarrel.position - transform.position;
				moveDirection.Normalize();
				
				gGame.GetCamera().camDir = moveDirection;
				
				targetDirection = moveDirection;
				
				SetShowSpeed(1.6f, 0.7f);
				transform.forward = moveDirection;
				gGame.GetCamera().PlaceForShow();
				break;
		}
		// Far in the past, so neither the 1.1 s jump cooldown nor the 0.28 to 0.69 s clearance
		// window applies when play begins.
		lastJumpTime = -10;
	}

	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if(hit.collider.name == "barrel")
		{
		}
	}


	void OnTriggerEnter(Collider other)
	{
		print("collision"+other.collider.name);
		float time = MasterSource.TotalTime;
		// Cone contacts are ignored in calf mode.
		if(other.collider.name == "ObstacleCone" && gGame.GetGameplayType() != Game.GameplayTypes.calf)
		{
			ObstaclesManagerScript.NotifyConeCollision();
		}
		else if(other.collider.name == "Barrel" || other.collider.name == "BarrelBlue")
		{
			print("TIME"+(time - lastJumpTime));
			// Contact counts as a hit unless the last jump was 0.28 to 0.69 s earlier: a jump at
			// 10.0 s and contact at 10.4 s (0.4 s) clears the barrel.
			if(time - lastJumpTime < 0.28 || time - lastJumpTime > 0.69f)
			{
				other.transform.collider.transform.GetComponent<Barrel>().OnHit(base.transform.position);
				// Speed drops to 30% only on the first hit or more than 1.5 s after the previous
				// one; each hit resets that clock, so hits that follow closely do not stack.
				if(time - lastCollisionTime > 1.5f || lastCollisionTime < 0)
				{
					moveSpeed = moveSpeed * 0.3f;
					print("SLOWING DOWN"+moveSpeed);
				}
				lastCollisionTime = time;
				// Reported for every hit that counts, including hits that did not slow the horse.
				gGame.GetGameplay().BarrelHit();
			}
		}
	}

	void Update() {
		if(gGame.GetGameplayType() != Game.GameplayTypes.show)
		{
			if(inputsActive)
			{
				UpdateJumping();
			}
			UpdateMovement();
		}
		else
		{
			if(inputsActive)
			{
				UpdateShowMovement();
			}
		}
	}
	
	public void ActivateInputs()
	{
		inputsActive = true;
	}
	
	public void DeactivateInputs()
	{
		inputsActive = false;
	}
	public void UpdateJumping()
	{
		float time = MasterSource.TotalTime;
		if (UnityEngine.Input.GetButtonDown ("Jump"))
		{
			lastJumpRequestTime = time;
		}
		
		// A press is held for 0.5 s: with a jump at 5.0 s and a press at 5.8 s, the cooldown ends
		// at 6.1 s, 0.3 s after the press, so the jump fires then. Resetting the request to -1
		// uses it only once.
		if (lastJumpRequestTime > 0
		    && time - lastJumpTime > 1.1f
		    && time - lastJumpRequestTime < 0.5f
		    && inputsActive){
			print("JUMPR E"+(time - lastJumpRequestTime));
			lastJumpRequestTime = -1;
			lastJumpTime = time;
			
			totalJumps++;
			// Achievement 5 passes on exactly the tenth jump, while 11 and 12 are marked failed on
			// every jump from the 16th and 20th on.
			if(totalJumps==10){
				GameInterface.Instance.AchievementChange(5, GameInterface.Achievement.state.passed);
			}

			if(totalJumps >= 16)
			{
				GameInterface.Instance.AchievementChange(11, GameInterface.Achievement.state.failed);
			}
			if(totalJumps >= 20)
			{
				GameInterface.Instance.AchievementChange(12, GameInterface.Achievement.state.failed);
			}
			
			// Calls JumpRequest on each component of this object that has one; PlayerSounds and
			// StableAnimationController both define it.
			SendMessage("JumpRequest");
		}
	}

	public float GetSpeed()
	{
		return moveSpeed;
	}

	public float GetTargetSpeed()
	{
		return targetSpeed;
	}

	public bool IsTurningLeft()
	{
		return turningLeft;
	}

	public bool IsTurningRight()
	{
		return turningRight;
	}
	void OnLevelWasLoaded(int level)
	{
		Debug.Log("*****************LEVEL LOADED");
		inputsActive = true;
	}

	void OnBecameVisible()
	{
		Debug.Log("************BECAME VISIBLE");
	}
	IEnumerator Example() {
		yield return new WaitForEndOfFrame();
	}


	void UpdateMovement () {

		if(AutoFade.Fading){return;} // no movement controll when fading
		
		float v = UnityEngine.Input.GetAxisRaw("Vertical");
		float h = UnityEngine.Input.GetAxisRaw("Horizontal");
		float deltaTime = MasterSource.DeltaTime;

		DALTETEC.Math.DALTETECVector3 forward;
		if (cameraSpace) {
			forward = gGame.GetCamera().transform.forward; // camera forward Y projected on plane
		} else {
			forward = transform.forward;
		}
		
		
		// Forward turned a quarter turn on the ground plane: forward (0,0,1) gives right (1,0,0).
		DALTETEC.Math.DALTETECVector3 right = new DALTETEC.Math.DALTETECVector3(forward.z, 0, -forward.x);
		DALTETEC.Math.DALTETECVector3 steerDirection = new DALTETEC.Math.DALTETECVector3(0,0,0);

		targetSpeed =0;
		speedSmoothing = baseSpeedSmoothing;
		// Pressing forward aims at 12 in camera space and 13 otherwise, or 8.5 in calf mode. Above
		// speed 8 the much faster smoothing of 4 replaces 0.26.
		if(v>0){
			if(cameraSpace)
			{
				targetSpeed=12.0f;
			}
			else
			{
				targetSpeed=13.0f;
			}
			if(gGame.GetGameplayType() == Game.GameplayTypes.calf)
			{
				targetSpeed=8.5f;
			}
			// The first forward input, or the first jump, starts the race timer.
			if(gGame.GetGameplay().startRaceTime < 0)
			{
				gGame.GetGameplay().StartRaceTime();
			}
			if(moveSpeed > 8)
			{
				speedSmoothing = fastSpeedSmoothing;
			}
		}else if(v==0){
			targetSpeed=0;
			speedSmoothing = 0.5f;
			// With no vertical input a reversing horse brakes with smoothing 5, and turning alone
			// keeps a target of 1.
			if(moveSpeed <0)
			{
				speedSmoothing = 5.0f;
			}
			if(h != 0)
			{
				targetSpeed=1;
			}
		}else{
			// Reversing aims at -3, and h is inverted so the steering follows the reversed motion.
			targetSpeed=-3.0f;
			h = h*-1;
			speedSmoothing = 1.0f;
		}
		// Easing off above speed 1 during a race fails achievement 3.
		if(v <=0 && moveSpeed > 1 && gGame.GetGameplay()._isInRace)
		{
			GameInterface.Instance.AchievementChange(3, GameInterface.Achievement.state.failed);
		}
		
		// During a jump the horse keeps at least speed 7 and counts as pushing forward.
		if(animationController.isJumping()){
			targetSpeed = Mathf.Max (targetSpeed, 7);
			v = 1;
			if(gGame.GetGameplay().startRaceTime < 0)
			{
				gGame.GetGameplay().StartRaceTime();
			}
		}
		// With inputs off all input is dropped and the horse coasts to a stop with smoothing 0.5.
		if(inputsActive == false)
		{
			v = 0;
			h = 0;
			targetSpeed = 0;
			speedSmoothing = 0.5f;
		}
		turningLeft = h < 0;
		turningRight = h > 0;
		
		// Turning without reversing keeps at least speed 1, so the horse can turn on the spot.
		if(turningLeft || turningRight){
			if(v >= 0){
				targetSpeed = Mathf.Max (targetSpeed, 1);
				v = 1;
			}
		}
		// Steering aims one unit sideways from the current direction, so it never asks for a turn
		// of more than 90 degrees.
		steerDirection = moveDirection + h * right  ;
		steerDirection.Normalize();
		
		float turnStep, turnRate;
		
		if(cameraSpace){
			// In camera space turning slows slightly with speed: at 12 the rate is 50 − 1.8 =
			// 48.2.
			turnRate =  (50-moveSpeed*0.15f);
			turnStep = turnRate * deltaTime;
		}else{	
			turnRate = 95 ;
			turnStep = turnRate  * deltaTime;
		}
		
		//perpendicular
		DALTETEC.Math.DALTETECVector3 perp = DALTETEC.Math.DALTETECVector3.Cross(moveDirection, steerDirection);
		
		// A near-zero cross product means no turn is needed; otherwise the turn axis is perp and
		// rotVel is ±turnRate.
		if(perp.sqrMagnitude > DALTETEC.Math.DALTETECMath.SqrEpsilon){
				rotVel = turnStep  * DALTETEC.Math.DALTETECMath.Sign(perp.y) / TimeManager.Instance.MasterSource.DeltaTime;
			DALTETEC.Math.DALTETECQuaternion rotation = DALTETEC.Math.DALTETECQuaternion.AngleAxis(
				DALTETEC.Math.DALTETECMath.Min( turnStep , 
				DALTETEC.Math.DALTETECVector3.Angle(moveDirection, steerDirection)), perp);
			moveDirection = rotation * moveDirection;
		}else{
			rotVel = 0;
		}
		
		float dSmooth = speedSmoothing * deltaTime;
		// Exponential approach: from 0 toward 12 with smoothing 0.26 and a 0.02 s frame, the
		// factor is 0.0052 and the speed reaches 0.0624.
		moveSpeed = Mathf.Lerp (moveSpeed, targetSpeed, dSmooth);
		
		// Snaps tiny speeds to 0 when there is no vertical input, which also stops the lean loss
		// below.
		if(v ==0 && Mathf.Abs(moveSpeed)<0.2f){
			moveSpeed = 0;
		}
		
		// Body lean grows by 7 per second of steering and reaches the ±19 limit after about 2.7 s.
		inclination = Mathf.Clamp(inclination + h*deltaTime*7.0f, -maxInclination, maxInclination);
		
		// calculate head inclination
		float headLeanSpeed = 9f;
		
		// soll die 0 ueberschreiten
		if(headInclination*h<0){
			headLeanSpeed = 11f;
		}		
		
			headInclination = Mathf.Clamp(headInclination + h*deltaTime*headLeanSpeed,-headMaxInclination,headMaxInclination);
		
		float leanSpeedLoss = 0.1f;
		if(speedSmoothing == fastSpeedSmoothing)
		{
			leanSpeedLoss = 1.05f;
		}
		
		// Flattened before moving so slopes or turn rounding add no vertical part.
		moveDirection.y = 0;
		moveDirection.Normalize();
		
		if(Mathf.Abs(moveSpeed)>0){
			// Leaning costs speed. At full lean of 19 with leanSpeedLoss = 0.1, the horse loses 1.9
			// units per second; on fast smoothing it loses about 20.
			moveSpeed = moveSpeed - deltaTime*Mathf.Abs(inclination)*leanSpeedLoss;
			if(Mathf.Abs(moveSpeed) > 1.2f)
			{
				hasMoved = true;
			}
		}
		// After speed has once exceeded 1.2, dropping below 0.6 during a race fails achievement
		// 10.
		if(hasMoved && moveSpeed < 0.6f&& gGame.GetGameplay()._isInRace)
		{
			GameInterface.Instance.AchievementChange(10, GameInterface.Achievement.state.failed);
		}
		
		// SimpleMove takes a velocity per second, ignores its y part and applies gravity itself.
		controller.SimpleMove(moveDirection*moveSpeed);
		
		// Lean eases back at 13.5 per second when not steering or below speed 2.6.
		if(h == 0 || moveSpeed < 2.6f){
			if(Mathf.Abs(inclination)>0.1){
				if(Mathf.Abs(inclination) > 0.06f){
					inclination = inclination +  Mathf.Sign(inclination)*-1*deltaTime*13.5f;
				}else{
					inclination=0;
				}
			}
		}
		
		if(h == 0){
			if(headInclination > 0.06f){
				// Head lean returns at 11 per second, and Min stops it at 0 instead of crossing.
				headInclination = headInclination -DALTETEC.Math.DALTETECMath.Min(headInclination, deltaTime*11f);
			}else if (headInclination < -0.06f){
				
				headInclination = headInclination + DALTETEC.Math.DALTETECMath.Min(-headInclination, deltaTime*11f);
			}else{
				headInclination = 0;
			}
		}
		
		float roll;
		if(cameraSpace){
			// In camera space only half the lean is shown as body roll.
			roll = inclination * 0.5f;
		}else{
			roll = inclination;
		}
		DALTETEC.Math.DALTETECQuaternion rollRotation = DALTETEC.Math.DALTETECQuaternion.AngleAxis(-roll, DALTETEC.Math.DALTETECVector3.forward);
		// Faces moveDirection, then rolls about the local forward axis by the lean.
		transform.rotation = DALTETEC.Math.DALTETECMatrix4x4.LookAt(DALTETEC.Math.DALTETECVector3.zero, moveDirection, DALTETEC.Math.DALTETECVector3.up).rotation * rollRotation;
		
		// The shadow gets the opposite roll so it stays level under the leaning body.
		shadow.localRotation = rollRotation.inverse;
	}
	
	public void SetShowDirection(DALTETEC.Math.DALTETECVector3 newDirection)
	{
		targetDirection = newDirection;
	}
	
	public void OnControllerColliderHit()
	{
	}
	
	/// <summary>
	/// Read by UpdateShowMovement every frame; Start calls it with 1.6 and 0.7 in show mode.
	/// </summary>
	public void SetShowSpeed(float kTargetSpeed, float kSmooth)
	{
		targetSpeed = kTargetSpeed;
		speedSmoothing = kSmooth;
	}
	private void UpdateShowMovement()
	{
		float dSmooth = speedSmoothing * TimeManager.Instance.MasterSource.DeltaTime;
		float deltaTime = MasterSource.DeltaTime;
		moveSpeed = Mathf.Lerp(moveSpeed, targetSpeed, dSmooth);
		// Speeds of 0.2 or less snap to 0 only when stopping is the target.
		if(targetSpeed == 0 && moveSpeed <= 0.2f)
		{
			moveSpeed = 0;
		}

		DALTETEC.Math.DALTETECVector3 perp = DALTETEC.Math.DALTETECVector3.Cross(moveDirection, targetDirection);
		// Show turns use a fixed rate of 13 per second, whatever the speed.
		float turnStep = 13 * deltaTime;
		
		if(perp.sqrMagnitude > DALTETEC.Math.DALTETECMath.Epsilon)
		{
			DALTETEC.Math.DALTETECQuaternion prot = DALTETEC.Math.DALTETECQuaternion.AngleAxis(
				DALTETEC.Math.DALTETECMath.Min( turnStep , DALTETEC.Math.DALTETECVector3.Angle(moveDirection, targetDirection)), perp);
			moveDirection = prot * moveDirection;
		}
		
		// Flattens the direction, which covers the y part Start kept in show mode.
		moveDirection.y = 0;
		moveDirection.Normalize();
		controller.SimpleMove(moveDirection*moveSpeed);
		
		transform.rotation = DALTETEC.Math.DALTETECMatrix4x4.LookAt(DALTETEC.Math.DALTETECVector3.zero, moveDirection, DALTETEC.Math.DALTETECVector3.up).rotation;
	}
}
