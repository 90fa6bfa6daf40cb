/*
 * Times one race or show, counts barrel hits and arrow mistakes, and ends the level. Awake sets
 * defaults and takes the Game component from the same object. Start then picks the clock
 * direction: it counts up for every type except show, and counts down from maxTime for shows.
 * StartRaceTime sets startRaceTime and _isInRace, and together these let Update drive UpdateTime
 * each frame. The run ends in one of two ways: LevelCompleted is called from outside, or EndOfShow
 * runs when the show countdown hits zero. Both set _rewardTimer, and 5.5 seconds later Update
 * loads the "stable" scene.
 */
using System;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.UI;

public class Gameplay : MonoBehaviour
{
    /// <summary>
    /// Holds elapsed seconds when the clock counts up and remaining seconds when it counts down.
    /// </summary>
    public float gameplayTime; //!< The duration of the gameplay
	/// <summary>
	/// Holds the TotalTime at which the clock started; -1 means the clock has not started.
	/// </summary>
	public float startRaceTime; 
	
    public int barrelsHit; //!< The number of barrels hit
    public int arrowMistakes; //!< The number of mistakes on an arrow inputs
	
    protected Game gGame; //!< Game script
    /// <summary>
    /// Set to -1 in Awake and never read.
    /// </summary>
    protected float _offgameTimer; //!< Timer to know when the game is over
    /// <summary>
    /// Holds -1 while idle; set to TotalTime when the run ends, which starts the 5.5 second wait in
    /// Update.
    /// </summary>
    protected float _rewardTimer; //!< Timer to know when the rewards are done
    public bool _isInRace; //!< Boolean to know if the gameplay is in a race
    /// <summary>
    /// Starts at -1 so the first UpdateTime refreshes the HUD at once.
    /// </summary>
    protected float lastTimeUpdateTime; 
    protected float maxTime;
    protected bool timeGoesUp;
	public bool showEnded;
	
    private void Awake()
    {
		gameplayTime = 0;
        startRaceTime = -1;
	    barrelsHit = 0;
	    arrowMistakes = 0;
	    // Start and every later method dereference gGame, so the Game component must sit on the
	    // same GameObject.
	    gGame = transform.GetComponent<Game>();
	    _offgameTimer = -1.0f;
	    _rewardTimer = -1.0f;
	    _isInRace = false;
		maxTime = 105.0f;
		
		showEnded = false;
    }

    void Start()
    {
        // Start runs after Awake, so gGame is already set here.
        timeGoesUp = (gGame.gameplayType != Game.GameplayTypes.show);

        if (!timeGoesUp)
        {
            // A show displays the full 105 seconds before its clock starts.
            gameplayTime = maxTime;   
        }
        lastTimeUpdateTime = -1;
    }

    // Called at race start
    public void StartGameplay()
    {
        ThirdPersonController thirdController = gGame.GetPlayer().GetComponent<ThirdPersonController>();
        // Inputs are turned on only when the player has a ThirdPersonController.
        if (thirdController != null)
        {
            thirdController.ActivateInputs();
        }

        if (gGame.GetGameplayType() == Game.GameplayTypes.show)
        {
            gGame.GetGameplay().StartRaceTime();
            // In a show, the first arrow group is scheduled 3 seconds after the clock starts.
            gGame.GetArrowsManager().nextGroupTime = TimeManager.Instance.MasterSource.TotalTime + 3;
            AnimationController anim = gGame.GetPlayer().GetComponent<AnimationController>();
            anim.StartShowWalk();
        }
    }

    public void StartRaceTime()
    {
		print("PLAY QUI");
		startRaceTime = TimeManager.Instance.MasterSource.TotalTime;
        _isInRace = true;
        arrowMistakes = 0;
		// The opening applause plays only for non-show types.
		if (gGame.GetGameplayType() != Game.GameplayTypes.show)
        	HorseEventingSounds.Instance.PlayApplauseSound();
    }
	
    
    // Called at race end
    public void LevelCompleted()
    {
        ThirdPersonController inputController = gGame.GetPlayer().GetComponent<ThirdPersonController>();
        inputController.DeactivateInputs();

        gGame.GetCamera().FinishCamera();

        // Pushes the exact final time, because UpdateTime refreshes the HUD only once a second.
        InterfaceController.Instance.IngameStates.UpdateHudTime(gameplayTime);
        InterfaceController.Instance.IngameStates.ShowEndOverlay();

        GameInterface.Instance.AchievementLevelCompleted();

        // Clearing _isInRace stops UpdateTime, which freezes gameplayTime at its final value.
        _isInRace = false;
        _rewardTimer = TimeManager.Instance.MasterSource.TotalTime;

		HorseEventingSounds.Instance.PlayApplauseSound();
		HorseEventingSounds.Instance.PlayJingle();
		
        RewardParameters.Instance.GameplayTime = gameplayTime;
        // Races report barrel hits as their mistakes; shows report arrow mistakes in EndOfShow
        // instead.
        RewardParameters.Instance.Mistakes = barrelsHit;
    }

    void UpdateTime()
    {
        if (timeGoesUp)
        {
            // Example: a start at 12.0 with the time now 47.5 gives 35.5.
            gameplayTime = TimeManager.Instance.MasterSource.TotalTime - startRaceTime;
        }
        else
        {
            // Example: a start at 10 with the time now 60 gives 105 - 50 = 55 seconds left.
            gameplayTime = maxTime - (TimeManager.Instance.MasterSource.TotalTime - startRaceTime);
			
			
            // At zero the time is held at 0 until the player is out of a trick and no arrow move,
            // spawn or active arrow is pending. Only then does the show end.
            if (gameplayTime <= 0)
            {
                gameplayTime = 0.0f;
                if (!gGame.GetPlayer().GetComponent<AnimationController>().IsInTrick()
                    && gGame.GetArrowsManager().nextMovementTime <= 0
                    && gGame.GetArrowsManager().nextSpawnTime <= 0
                    && !gGame.GetArrowsManager().CheckActiveArrows())
                {
					// Setting -1 stops Update from calling UpdateTime, so EndOfShow runs only
					// once.
					startRaceTime = -1;
						EndOfShow();
                }
            }
        }

        // Refreshes the HUD text at most once per second.
        if (TimeManager.Instance.MasterSource.TotalTime - lastTimeUpdateTime >= 1.0f)
        {
            InterfaceController.Instance.IngameStates.UpdateHudTime(gameplayTime);
            lastTimeUpdateTime = TimeManager.Instance.MasterSource.TotalTime;
        }
    }

    void EndOfShow()
    {

		gGame.GetArrowsManager().StopAllArrows();
        // Stops the arrows, flags the end and starts the reward wait, then plays a closing trick.
        showEnded = true;
        _isInRace = false;

        _rewardTimer = TimeManager.Instance.MasterSource.TotalTime;
        InterfaceController.Instance.IngameStates.ShowEndOverlay();

		HorseEventingSounds.Instance.PlayApplauseSound();
		HorseEventingSounds.Instance.PlayJingle();
		
        RewardParameters.Instance.Mistakes = arrowMistakes;
        gGame.GetPlayer().GetComponent<AnimationController>().PlayTrick();
		
        GameInterface.Instance.AchievementLevelCompleted();

    }

    //Called by barrels
    public void BarrelHit()
    {
		
        // Each hit shows the overlay and updates the reported mistakes at once.
        barrelsHit++;

        InterfaceController.Instance.IngameStates.ShowBarrelHitOverlay();
		
        RewardParameters.Instance.Mistakes = barrelsHit;
		
		if(gGame.GetGameplayType() == Game.GameplayTypes.barrel)
        {
            // Hits beyond the third change no achievement. Barrel races use achievements 0-2 and other
            // types use 6-8.
            switch (barrelsHit)
            {
                case 1:
                    GameInterface.Instance.AchievementChange(0, GameInterface.Achievement.state.failed);
                    break;
                case 2:
                    GameInterface.Instance.AchievementChange(1, GameInterface.Achievement.state.failed);
                    break;
                case 3:
                    GameInterface.Instance.AchievementChange(2, GameInterface.Achievement.state.failed);
                    break;
            }
        }
		else
        {
            switch (barrelsHit)
            {
                case 1:
                    GameInterface.Instance.AchievementChange(6, GameInterface.Achievement.state.failed);
                    break;
                case 2:
                    GameInterface.Instance.AchievementChange(7, GameInterface.Achievement.state.failed);
                    break;
                case 3:
                    GameInterface.Instance.AchievementChange(8, GameInterface.Achievement.state.failed);
                    break;
            }
		}
	
	}

    // Called by arrow
    public void ArrowMistake()
    {
        // The first mistake fails 13, the second also fails 14, and the third and later ones also
        // fail 15. Example: on the third mistake, 13, 14 and 15 are all sent again.
        arrowMistakes++;
	
		GameInterface.Instance.AchievementChange(13, GameInterface.Achievement.state.failed);
		
		if (arrowMistakes > 1)
		{
			GameInterface.Instance.AchievementChange(14, GameInterface.Achievement.state.failed);
			if (arrowMistakes > 2)
			{
				GameInterface.Instance.AchievementChange(15, GameInterface.Achievement.state.failed);
			}
		}
    }

    void Update()
    {
        if (startRaceTime >= 0 && _isInRace)
        {
            UpdateTime();
        }

        // Example: a run ending at 100.0 loads the scene once TotalTime passes 105.5. _rewardTimer
        // is reset first so this fires once.
        if (_rewardTimer > 0 && TimeManager.Instance.MasterSource.TotalTime - _rewardTimer > 5.5f)
        {
            _rewardTimer = -1;

            // Tells GameInterface the gameplay type is -1 and the exit code is 1, then shows the
            // loading page before the async load.
            GameInterface.Instance.GameplayType = -1;
            GameInterface.Instance.ExitCode = 1;
            GameInterface.Instance.OnLoadNewLevel();

            InterfaceController.Instance.State = InterfaceController.LoadingPage;

            Application.LoadLevelAsync("stable");
        }
    }
}
