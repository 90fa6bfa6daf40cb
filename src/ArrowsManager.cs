/*
 * Runs an arrow-timing mini-game. Arrows spawn in groups at the left edge on one of three rows and
 * slide right, and the player must press the matching arrow key while an arrow is inside the goal
 * zone. A pool of nine reusable Arrow objects is driven by Update, which spawns on a timer, moves
 * each arrow, judges key presses and calls ErrorAction on a wrong key or a missed arrow. A
 * finished group counts a move and plays a trick; mistakes shrink and slow the next group, and
 * clean groups grow and speed it up. No group starts until nextGroupTime is set, by ErrorAction or
 * by an outside NotifyEndMovement call.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.UI;
using DALTETEC.Math;

public class ArrowsManager : MonoBehaviour {

	/// <summary>
	/// Pooled arrow sprite. Its status goes from free to used (SetupOverlay), then to good or bad
	/// (ChangeStatus), and back to free once it has faded out.
	/// </summary>
	public class Arrow {
		public enum ArrowTypes {
			left,
			right,
			up,
			down,
		}
		
		/// <summary>
		/// free means the arrow is available to spawn. used means it is moving and can be judged.
		/// good and bad mean it has been judged and is animating out.
		/// </summary>
		public enum Status {
			free,
			used,
			bad,
			good,
		}
		
		public Status status;
		public Overlay overlayRef;
		public float baseSpeed;
		public ArrowTypes arrowType;
		
		/// <summary>
		/// Last whole-pixel position pushed to the overlay, so the overlay is only rewritten when
		/// the rounded position moves by at least one pixel.
		/// </summary>
		private int oldX;
		private int oldY;
		
		private Rect screenRect;
		
		/// <summary>
		/// Time of the last ChangeStatus. Update compares against it to delay the drop (0.25 s) and
		/// the fade (0.35 s). It is -1 while the arrow is used.
		/// </summary>
		private float statusTime = -1;
		/// <summary>
		/// Pixels per second that a bad arrow falls.
		/// </summary>
		private float ySpeed = 40;
		
		public bool inGoal;
		
		public Arrow() {	
		}
		
		/// <summary>
		/// Every pool arrow starts hidden and free, showing the left-arrow image until SetupOverlay
		/// picks its real image.
		/// </summary>
		public void Init(ArrowsManager arrowsManager) {
			arrowType = ArrowTypes.left;
			overlayRef = arrowsManager.CreateOverlay("Ingame_atlas", "h_dance_arr_left", 0.42f, 0.15f);
			overlayRef.Visibility = false;
			status = Status.free;
		}
		
		/// <summary>
		/// Rearms a free arrow: sets its image, its row position and full opacity, and marks it
		/// used.
		/// </summary>
		public void SetupOverlay(ArrowTypes type, float rowY, float rowSpeed) {
			baseSpeed = rowSpeed;
			
			arrowType = type;
			status = Status.used;
			statusTime = -1;
			
			Rect imageRect = overlayRef.ImageRect;
			Rect newScreenRect = overlayRef.ScreenRect;
			
			switch (type) {
				case ArrowTypes.left:
				imageRect = UIManager.Instance.GetOverlayRect("Ingame_atlas", "h_dance_arr_left");
				rowY += 2;
				break;
				
				case ArrowTypes.right:
				imageRect = UIManager.Instance.GetOverlayRect("Ingame_atlas", "h_dance_arr_right");
				rowY += 2;
				break;
				
				
				case ArrowTypes.down:
				imageRect = UIManager.Instance.GetOverlayRect("Ingame_atlas", "h_dance_arr_down");
				break;
				
				case ArrowTypes.up:
				imageRect = UIManager.Instance.GetOverlayRect("Ingame_atlas", "h_dance_arr_up");
				break;
			}
			
			//start
			newScreenRect.x = -10 - newScreenRect.width*0.5f;
			// Left and right arrows have 2 pixels added to rowY in the switch above, so they sit
			// lower than up and down arrows on the same row.
			newScreenRect.y = rowY;
			// Size is replaced only after x is computed, so the start x uses the previous image's
			// width. For example, a width of 40 gives x = -30, just off-screen.
			newScreenRect.width = imageRect.width;
			newScreenRect.height = imageRect.height;
			
			overlayRef.Visibility = true;
			overlayRef.ScreenRect = newScreenRect;
			overlayRef.ImageRect = imageRect;
			
			// The start x is rounded and stored as oldX so that the first Update compares against
			// the same whole pixel the overlay shows.
			oldX = Mathf.RoundToInt(newScreenRect.x);
			newScreenRect.x = oldX;
			this.screenRect = newScreenRect;
			
			// Opacity is restored because a previous use of this pooled arrow may have faded it to
			// 0.
			Color col = Color.white;
				col.a = 1;
			overlayRef.Color = col;
		}
		
		/// <summary>
		/// The time recorded here is what Update measures the drop and fade delays from.
		/// </summary>
		public void ChangeStatus(Status newStatus, float lTime) {
			status = newStatus;
			statusTime = lTime;
		}
		
		/// <summary>
		/// Moves the arrow right at baseSpeed times speedMult pixels per second; good arrows move
		/// at double speed. For example, baseSpeed 58 and speedMult 1.5 give 87 px/s, or 174 px/s
		/// once good.
		/// </summary>
		public void Update(float lTime, float lDt, float speedMult) {
			float speed = baseSpeed;
			
			if (status == Status.good) {
				speed = baseSpeed*2;
			}
			
			speed *= speedMult;
			
			// Bad arrows stop moving horizontally and only fall.
			if (status != Status.bad) {
				screenRect.x += speed * lDt;
				int newX = Mathf.RoundToInt(screenRect.x);
				
				if (Mathf.Abs(oldX - newX) >= 1) {
					overlayRef.ScreenRect = new Rect(newX, screenRect.y, screenRect.width, screenRect.height);
					oldX = newX;
				}
			}
			
			// After 0.25 s a bad arrow starts to drop at ySpeed. Its x stays the unrounded
			// screenRect.x.
			if (status == Status.bad && lTime-statusTime > 0.25f) {
				screenRect.y += ySpeed * lDt;
				int newY = Mathf.RoundToInt(screenRect.y);
				
				if (Mathf.Abs(oldY - newY) >= 1) {
					overlayRef.ScreenRect = new Rect(screenRect.x, newY, screenRect.width, screenRect.height);
					oldY = newY;
				}
			}
			
			// Any judged arrow starts fading 0.35 s after judging, losing 0.65 alpha per second,
			// so it takes about 1.5 s from full opacity. At alpha 0 it returns to the pool. The
			// tint is reset to white here.
			if (status != Status.used && lTime-statusTime > 0.35f) {
				Color col = Color.white;
				col.a = overlayRef.Color.a - lDt*0.65f;
				overlayRef.Color = col;
				
				if (col.a <= 0) {
					status = Status.free;
				}
			}
			
			// Good arrows grow by 35 px/s in each dimension, capped at 1.2 times the image size. A
			// 40-pixel image stops at 48 pixels after about 0.23 s. x and y stay fixed, so the
			// arrow grows from its corner.
			if (status == Status.good) {
				screenRect.width += 35*lDt;
				screenRect.height += 35*lDt;
				screenRect.width = DALTETECMath.Min(screenRect.width, overlayRef.ImageRect.width*1.2f);
				screenRect.height = DALTETECMath.Min(screenRect.height, overlayRef.ImageRect.height*1.2f);
				overlayRef.ScreenRect = new Rect(screenRect.x, screenRect.y, screenRect.width, screenRect.height);
			}
		}
	}
	
	// members:
	
	// Game ref.
	Game gGame;
	
	/// <summary>
	/// Goal marker. Its center fixes the hit zone and its y fixes the rows. Its alpha is 1 while a
	/// group runs and 0.5 after a move.
	/// </summary>
	Overlay arrowGoal;
	
	// Arrows.
	Arrow[] arrows = new Arrow[9];
	
	/// <summary>
	/// Screen y of each row, set in Awake at 10, 50 and 90 pixels below the goal's top.
	/// </summary>
	float[] rowsY = new float[3];
	/// <summary>
	/// Base horizontal speed in pixels per second for each row, indexed like rowsY.
	/// </summary>
	float[] rowsSpeed = {
		52,
		58,
		64
	};
	
	/// <summary>
	/// speedMultiplier moves by 0.15 per group within these bounds. It scales both arrow speed and
	/// spawn rate, while diffSpeedMult scales arrow speed only.
	/// </summary>
	float minSpeedMultiplier = 1.0f;
	float maxSpeedMultiplier = 1.75f;
	float speedMultiplier;
	float diffSpeedMult = 1.0f;
	
	/// <summary>
	/// Seconds between spawns at multiplier 1. Start overrides it per difficulty.
	/// </summary>
	float baseDelay = 2.0f;
	int totalMoves;
	
	/// <summary>
	/// Set by ErrorAction and cleared when a trick plays; StartNewGroup reads it to shrink or grow
	/// the next group.
	/// </summary>
	bool madeMistake;
	/// <summary>
	/// Clean groups in a row; every second one makes the group one arrow bigger.
	/// </summary>
	int consecutiveMoves;
	
	/// <summary>
	/// Makes the first StartNewGroup skip the difficulty adjustment.
	/// </summary>
	bool firstGroup;
	/// <summary>
	/// Arrows spawned so far in the current group.
	/// </summary>
	int currentGroupCount;
	
	int minGroupSize = 3;
	int maxGroupSize;
	int currentGroupSize;
	
	/// <summary>
	/// A value of -1 means not scheduled; the group timer only counts when it is above 0.
	/// </summary>
	public float nextGroupTime = -1;
	public float nextSpawnTime = -1;
	public float nextMovementTime = -1;
	
	TimeSource MasterSource;
	
	bool gameplayStarted;
	
	/// <summary>
	/// The hit zone runs from 56 pixels left of the goal center to 25 pixels right of it, tested
	/// against an arrow's x.
	/// </summary>
	float minGoal;
	float maxGoal;
	
	/// <summary>
	/// Correct hits in the current group, reset by StartNewGroup.
	/// </summary>
	int goodArrows;
	
	//arrow audio
	protected AudioSource arrowSource;	
	
	public AudioClip arrowOkClip;
	public AudioClip arrowBadClip;
	public AudioClip arrowCompletedClip;
	
	
	/// <summary>
	/// Instantiated three times in Awake, one particle system per row.
	/// </summary>
	public GameObject _particlesPrefab;
	
	private ParticleSystem _particleTop;
	private ParticleSystem _particleMiddle;
	private ParticleSystem _particleBottom;
	
	/// <summary>
	/// Hit streak that carries across groups and resets on any error. Achievements fire at 10 and
	/// 20.
	/// </summary>
	private int arrowsInRow;
	
	/// <summary>
	/// The goal overlay is created first because the hit zone and the row positions are derived
	/// from it.
	/// </summary>
	void Awake() {
		// Get references.
		gGame = GameObject.Find("Game").GetComponent<Game>();
		
		// Create overlays.
		arrowGoal = CreateOverlay("Ingame_atlas", "h_dance_goal", 0.426f, 0.165f);

		print("arrowGoal" + arrowGoal.ScreenRect.center);
		gameplayStarted = false;
		
		// Hit zone bounds, measured from the goal's center.
		minGoal = arrowGoal.ScreenRect.center.x-56;
		maxGoal = arrowGoal.ScreenRect.center.x+25;
		
		// Setup rows.
		rowsY[0] = arrowGoal.ScreenRect.y + 10;
		rowsY[1] = arrowGoal.ScreenRect.y + 50;
		rowsY[2] = arrowGoal.ScreenRect.y + 90;
				
		// Fills the fixed pool once; arrows are reused, never reallocated.
		for(int i = 0; i < arrows.Length; ++i) {
			arrows[i] = new Arrow();
			arrows[i].Init(this);
		}
		
		MasterSource = TimeManager.Instance.MasterSource;
		
		speedMultiplier = 1;
		
		firstGroup = true;
		
		// A single runtime AudioSource whose clip is swapped before each play (ok, completed or
		// bad).
		arrowSource = this.gameObject.AddComponent<AudioSource>();
		arrowSource.playOnAwake = false;
		arrowSource.clip = arrowOkClip;
		
		_particleTop = (Instantiate(_particlesPrefab) as GameObject).GetComponent<ParticleSystem>();
		_particleMiddle = (Instantiate(_particlesPrefab) as GameObject).GetComponent<ParticleSystem>();
		_particleBottom = (Instantiate(_particlesPrefab) as GameObject).GetComponent<ParticleSystem>();

		// No group is scheduled yet; one starts only after NotifyEndMovement or ErrorAction sets
		// this.
		nextGroupTime = -1f;
	}
	
	/// <summary>
	/// Difficulty sets arrow speed, the group size range and the spawn delay; the first group uses
	/// the minimum size.
	/// </summary>
	void Start() {
		switch (gGame.difficulty) {
		case Game.Difficulties.easy:
			diffSpeedMult = 1.3f;
			minGroupSize = 3;
			maxGroupSize = 5;
			baseDelay = 1.7f;
			break;
		case Game.Difficulties.medium:
			diffSpeedMult = 1.5f;
			minGroupSize = 4;
			maxGroupSize = 7;
			baseDelay = 1.3f;
			break;
		case Game.Difficulties.hard:
			diffSpeedMult = 2.2f;
			minGroupSize = 5;
			maxGroupSize = 9;
			baseDelay = 0.85f;
			break;
		}
		currentGroupSize = minGroupSize;
		totalMoves = 0;
	}
	
	/// <summary>
	/// Public, so it can be called after camera movement. It converts fixed screen fractions (46%
	/// across, 78/70/63% up, 2.4 units past the near plane) to world positions each call, so the
	/// three particle systems stay beside the rows.
	/// </summary>
	public void LateUpdateParticles()
	{
		Camera cam = Camera.main;
		
		_particleTop.transform.position = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.46f, Screen.height * 0.78f, cam.nearClipPlane+2.4f));
		_particleMiddle.transform.position = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.46f, Screen.height * 0.7f, cam.nearClipPlane+2.4f));
		_particleBottom.transform.position = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.46f, Screen.height * 0.63f,  cam.nearClipPlane+2.4f));
		
	}
	
	/// <summary>
	/// Chooses a system by the arrow's overlay y: below 100 uses the top one, below 160 the middle
	/// one, otherwise the bottom one. Clear, Stop and a reset time restart the burst even while it
	/// is still playing.
	/// </summary>
	private void StartParticle(float arrowY)
	{
		print ("START" + arrowY);
		if (arrowY < 100) {
			_particleTop.Clear();
			_particleTop.Stop();
			_particleTop.time = 0;
			_particleTop.Play();
		}
		else if (arrowY < 160) {
			_particleMiddle.Clear();
			_particleMiddle.Stop();
			_particleMiddle.time = 0;
			_particleMiddle.Play();
		}
		else {
			_particleBottom.Clear();
			_particleBottom.Stop();
			_particleBottom.time = 0;
			_particleBottom.Play();
		}
	}
	
	/// <summary>
	/// Each frame runs, in order: group start, spawning, reading input, moving and judging arrows,
	/// error handling, then the delayed trick. Nothing runs outside a race.
	/// </summary>
	void Update() {
		if (!gGame.GetGameplay()._isInRace) {
			return;
		}

		float lTime = MasterSource.TotalTime;
		float lDt = MasterSource.DeltaTime;
		
		// A due group starts only once gameplay has run over 1 s. Setting nextSpawnTime to now
		// spawns its first arrow this same frame.
		if (nextGroupTime > 0 && lTime > nextGroupTime && gGame.GetGameplay().gameplayTime > 1) {
			StartNewGroup();
			nextSpawnTime = lTime;
		}
		
		// Once currentGroupCount reaches the group size, spawning stops until a new group. A size
		// of 4 gives four spawns.
		if (nextSpawnTime > -1 && lTime >= nextSpawnTime) {
			if (currentGroupCount >= currentGroupSize) {
				nextSpawnTime = -1;
				print("FINITO" + currentGroupCount + "size" +  currentGroupSize);
			}
			else {
				SpawnArrow(lTime);
			}
		}

		// Check input.
		Arrow.ArrowTypes checkType = Arrow.ArrowTypes.left;
		bool hit = false;
		
		// Only one key is read per frame; left wins over right, up and down.
		if (Input.GetKeyDown("left")) {
			hit = true;
			checkType = Arrow.ArrowTypes.left;
		} else if (Input.GetKeyDown("right")) {
			hit = true;
			checkType = Arrow.ArrowTypes.right;
		} else if (Input.GetKeyDown("up")) {
			hit = true;
			checkType = Arrow.ArrowTypes.up;
		} else if (Input.GetKeyDown("down")) {
			hit = true;
			checkType = Arrow.ArrowTypes.down;
		}
		
		// Update arrows.
		bool errorImpact = false;
			
			
		
		// Arrows are checked in pool order. A matching arrow in the zone consumes the key press
		// (hit becomes false) and clears errorImpact. So a press counts as an error only when
		// arrows are in the zone and none of them match, and it is ignored when none are in the
		// zone.
		foreach(Arrow arrow in arrows) {
			if (arrow.status != Arrow.Status.free) {
				
				// The arrow is moved before the zone test, so the test uses this frame's rounded
				// overlay position.
				arrow.Update(lTime, lDt, speedMultiplier*diffSpeedMult);
				
				if (arrow.status == Arrow.Status.used) {
					
					// The zone for left and right arrows starts 6 pixels earlier than for up and
					// down.
					float zoneStart = minGoal - 6;
					if (arrow.arrowType != Arrow.ArrowTypes.right && arrow.arrowType != Arrow.ArrowTypes.left ) {
						zoneStart = minGoal;
					}
				
					if (arrow.overlayRef.ScreenRect.x >= zoneStart && arrow.overlayRef.ScreenRect.x <= maxGoal
						) {
						
						Color col = new Color(1,1,1,1f);
						arrow.overlayRef.Color = col;
						
						if (hit) {
							print("chreck"+ checkType +"arr"+ arrow.arrowType);
							if(arrow.arrowType == checkType) {
								arrow.ChangeStatus(Arrow.Status.good, lTime);
								StartParticle(arrow.overlayRef.ScreenRect.y);
								goodArrows++;
								hit = false;
								errorImpact = false;
								arrowsInRow ++;
								if (arrowsInRow == 10) {
									GameInterface.Instance.AchievementChange(16, GameInterface.Achievement.state.passed);
								}
								if (arrowsInRow == 20) {
									GameInterface.Instance.AchievementChange(17, GameInterface.Achievement.state.passed);
								}
								// The group is complete when good hits reach the group size. The
								// trick is delayed 0.4 s, and the clip chosen here is played
								// below.
								if (goodArrows >= currentGroupSize) {
									
									arrowSource.clip = arrowCompletedClip;
									totalMoves++;
									
									InterfaceController.Instance.IngameStates.UpdateCounter(totalMoves);
									
									nextMovementTime = lTime + 0.4f;
									
									InterfaceController.Instance.IngameStates.ShowMoveOverlay(true);
									HorseEventingSounds.Instance.PlayApplauseSound();
									
									RewardParameters.Instance.DanceMoves = totalMoves;
								}
								else {
									arrowSource.clip = arrowOkClip;
								}
								SoundsManager.Instance.PlaySource(arrowSource);
							}
							else {
								errorImpact = true;
							}
						}
					}
					
					// An unjudged arrow passing the right edge of the zone is a miss. ErrorAction
					// turns every used arrow bad, so later arrows in this loop skip this check.
					if (arrow.overlayRef.ScreenRect.x > maxGoal) {
						ErrorAction(lTime);
					}
				}
			}
		}
		
		if (errorImpact) {
			ErrorAction(lTime);
		}
		
		// Update movement.
		if (nextMovementTime > 0 && lTime > nextMovementTime) {
			gGame.GetPlayer().GetComponent<AnimationController>().PlayTrick();
			nextMovementTime = -1;
			currentGroupCount = 0;
			
			Color col = Color.white;
			col.a = 0.5f;
			arrowGoal.Color = col;
			
			madeMistake = false;
		}
	}
	
	/// <summary>
	/// True while any arrow is still moving and not yet judged.
	/// </summary>
	public bool CheckActiveArrows() {
		foreach (Arrow arrow in arrows) {
			if (arrow.status == Arrow.Status.used) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only hides the overlays. Statuses are left as they are, and a later SetupOverlay makes an
	/// arrow visible again.
	/// </summary>
	public void StopAllArrows()
	{
		for( int i=0; i<arrows.Length; ++i )
		{
			arrows[i].overlayRef.Visibility = false;
		}
		arrowGoal.Visibility = false;
	}

	/// <summary>
	/// Releases every overlay this component created, including the goal.
	/// </summary>
	void OnDestroy() {
		for(int i = 0; i < arrows.Length; ++i) {
			arrows[i].overlayRef.Destroy();
			arrows[i].overlayRef = null;
		}
		
		arrowGoal.Destroy();
		arrowGoal = null;
	}
			
	/// <summary>
	/// Returns the first free arrow in pool order, or null when all nine are in use.
	/// </summary>
	private Arrow GetFreeArrow() {
		for(int i = 0; i < arrows.Length; ++i) {
			if (arrows[i].status == Arrow.Status.free) {
				return arrows[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so the row is 0–2 and the type is
	/// 0–3.
	/// </summary>
	private void SpawnArrow(float lTime) {
		Arrow arrow = GetFreeArrow();
		
		int row = Random.Range(0, 3);
		int type = Random.Range(0, 4);
		Arrow.ArrowTypes arrowType = Arrow.ArrowTypes.up;
		switch(type) {
			case 0:
				arrowType = Arrow.ArrowTypes.left;
				break;
				
			case 1:
				arrowType = Arrow.ArrowTypes.right;
				break;
				
			case 2:
				arrowType = Arrow.ArrowTypes.up;
				break;
				
			case 3:
				arrowType = Arrow.ArrowTypes.down;
				break;
		}
		
		float rowSpeed = rowsSpeed[row];
		float rowY = rowsY[row];
		
		arrow.SetupOverlay(arrowType, rowY, rowSpeed);
		
		// A faster multiplier shortens the gap between spawns. For example, baseDelay 1.3 with
		// multiplier 1.3 gives 1.0 s.
		nextSpawnTime = lTime + baseDelay*(1/speedMultiplier);
		currentGroupCount++;
	}
	
	/// <summary>
	/// Brightens the goal and resets the hit count. The first group only plays applause and keeps
	/// its starting size and speed.
	/// </summary>
	private void StartNewGroup() {
		Color col = Color.white;
		col.a = 1f;
		arrowGoal.Color = col;
		goodArrows = 0;
		
		nextGroupTime = -1;
		
		if (firstGroup) {
			firstGroup = false;
			HorseEventingSounds.Instance.PlayApplauseSound();
			return;
		}
		
		// After a mistake the group loses one arrow and speed drops 0.15. Clean groups add 0.15
		// speed and add one arrow every second time. On medium, two clean groups take the size
		// from 4 to 5 and the multiplier from 1 to 1.3.
		if (madeMistake) {
			currentGroupSize--;
			consecutiveMoves = 0;
			speedMultiplier-= 0.15f;
		}
		else {
			consecutiveMoves++;
			if (consecutiveMoves >= 2) {
				consecutiveMoves = 0;
				currentGroupSize ++;
			}
			speedMultiplier+= 0.15f;
		}
		
		// Keeps speed within 1–1.75 and the group size within the difficulty's range.
		speedMultiplier = Mathf.Clamp(speedMultiplier, minSpeedMultiplier, maxSpeedMultiplier);
		currentGroupSize = Mathf.Clamp(currentGroupSize, minGroupSize, maxGroupSize);
	}
	
	/// <summary>
	/// Fails the current group. All moving arrows go bad (they stop, drop and fade), spawning
	/// stops, and the next group is scheduled 1.3 s later. The streak is also reset and gameplay is
	/// notified.
	/// </summary>
	private void ErrorAction(float lTime) {
		foreach (Arrow arrow in arrows) {
			if (arrow.status == Arrow.Status.used) {
				arrow.ChangeStatus(Arrow.Status.bad, lTime);
			}
		}
		
		arrowSource.clip = arrowBadClip;
		SoundsManager.Instance.PlaySource(arrowSource);
		
		InterfaceController.Instance.IngameStates.ShowMoveOverlay(false);
		HorseEventingSounds.Instance.PlayBadApplauseSound();
		
		nextSpawnTime = -1;
		nextGroupTime = lTime + 1.3f;
		currentGroupCount = 0;
		
		madeMistake = true;
		
		arrowsInRow = 0;
		gGame.GetGameplay().ArrowMistake();
		
	}
		
	/// <summary>
	/// Called from outside when the trick has ended; the next group starts 0.25 s later.
	/// </summary>
	public void NotifyEndMovement(float lTime) {
		nextGroupTime = lTime + 0.25f;
	}
	
	/// <summary>
	/// The overlay's screen rect takes the image's size, with only x and y replaced by the
	/// arguments.
	/// </summary>
	public Overlay CreateOverlay(string batchName, string name, float x, float y) {
		OverlaysBatch batch = UIManager.Instance.GetBatch( batchName );
		Rect imageRect = UIManager.Instance.GetOverlayRect( batchName, name );
		UIRect screenRect = imageRect;
		screenRect.x = x;
		screenRect.y = y;
		return new Overlay(batch, DALTETECMatrix4x4.identity, screenRect, imageRect, Color.white);
	}
}
