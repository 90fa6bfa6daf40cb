/*
 * Drives the in-game HUD for the barrel, calf and show pages through their enter, exec and exit
 * callbacks. Enter builds the count text, the common HUD and the page icon. It then hides them for
 * the briefing and opens the start popup; ShowHudAfterBriefing later reveals them with a header
 * bar. Exec calls CommonUpdate each tick to hide timed flyer messages and remove achievement
 * popups. Exit destroys everything and nulls the fields. Between enter and exit, Gameplay pushes
 * the time, the end overlay and the barrel-hit overlay here. Only UpdateHudTime checks for a
 * missing element.
 */
using UnityEngine;
using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.Math;

public class IngameStates
{
    protected BitmapFontText coneCounter = null;
	protected BitmapFontText coneMax = null;

    protected BitmapFontText bigFlyier = null;   
    protected BitmapFontText midFlyier = null;      
    protected Overlay coneImg = null;
    protected Overlay clockImg = null;
    protected Overlay rope = null;
    protected BitmapFontText timer = null;
    /// <summary>
    /// Each holds -1 while its flyer is hidden, otherwise the TotalTime it was shown; CommonUpdate
    /// compares against these.
    /// </summary>
    protected float midFlyierStartTime = -1;
    protected float bigFlyierStartTime = -1;
    
	public void UpdateCounter(int value)
	{	
		coneCounter.Text = value.ToString();
	}
	
    void SetupCommonHud()
    {
        rope = InterfaceController.Instance.CreateOverlay("Ingame_atlas", "h_timebg", 0.833f, -0.001f);
		
		coneCounter = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.765f,0.074f,0.1f,0.1f), "0");
		
        clockImg = InterfaceController.Instance.CreateOverlay("Ingame_atlas", "h_time", 0.93f, 0.012f);

        // The timer is built by hand at a fixed pixel position with 0.95 scale and starts at zero
        // seconds.
        timer = new BitmapFontText();
        timer.Font = UIManager.Instance.GetFont("yikes_big_font");
        timer.Position = new Vector2(532, 6);
        timer.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(0.95f, 0.95f, 1));
        timer.Text = StringUtils.SecondsToTime(0, false);

        // Shows place the message near the top of the screen and races lower down.
        if(GameInterface.Instance.GameplayType == (int)Game.GameplayTypes.show)
		{
            midFlyier = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.25f, 0.03f, 0.5f, 0.2f), "{msg_event_completed}");
		}
		else
		{
			midFlyier = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.25f, 0.57f, 0.5f, 0.2f), "{msg_event_completed}");
		}
		// Both flyers start hidden; the overlay methods show them and CommonUpdate hides them
		// again.
		midFlyier.Visibility = false;
				
        bigFlyier = UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.25f, 0.14f, 0.5f, 0.2f), "{msg_event_completed}");
        bigFlyier.Visibility = false;
    }

    void DestroyCommonHud()
    {
		// Every field is nulled after destroy, so UpdateHudTime ignores calls once the page has
		// exited.
		coneCounter.Destroy();
        coneCounter = null;

        clockImg.Destroy();
        clockImg = null;

        timer.Destroy();
        timer = null;
		
		rope.Destroy();
        rope = null;
		
        bigFlyier.Destroy();
        bigFlyier = null;

        midFlyier.Destroy();
        midFlyier = null;

        // Also removes achievement popup 0; CommonUpdate handles popups 1 and 2.
        InterfaceController.Instance.DestroyAchievementPopup(0);
    }

    public void UpdateHudTime(float newTime)
    {
        // Calls that arrive before setup or after exit are ignored.
        if (timer != null)
        {
            string text = StringUtils.SecondsToTime(newTime, false);
            timer.Text = text;
        }
    }

	public void SetMaxCones(int maxCones)
	{
		// Example: 7 becomes "/ 7".
		coneMax.Text = "/ " + maxCones ;
	}

    public void CommonUpdate()
    {
        float time = TimeManager.Instance.MasterSource.TotalTime;

        // Example: a flyer shown at 20.0 hides on the first tick after 21.8, and the -1 reset
        // makes this run once. The big flyer waits 2.3 seconds.
        if (midFlyierStartTime > -1 && time - midFlyierStartTime > 1.8f)
        {
            midFlyierStartTime = -1;
            midFlyier.Visibility = false;
        }

        if (bigFlyierStartTime > -1 && time - bigFlyierStartTime > 2.3f)
        {
            bigFlyierStartTime = -1;
            bigFlyier.Visibility = false;
        }

        // Each popup is removed 2.65 seconds after its show time, and only while that time is
        // above 0.
        if (InterfaceController.Instance.achievementShowTime1 > 0 && time - InterfaceController.Instance.achievementShowTime1 > 2.65f)
        {
            InterfaceController.Instance.DestroyAchievementPopup(1);
        }
		
		if (InterfaceController.Instance.achievementShowTime2 > 0 && time - InterfaceController.Instance.achievementShowTime2 > 2.65f)
        {
            InterfaceController.Instance.DestroyAchievementPopup(2);        
        }
    }
	
	public void ShowEndOverlay()
    {
        // The big flyer keeps the text it was given when created.
        bigFlyier.Visibility = true;
        bigFlyierStartTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    public void ShowBarrelHitOverlay()
    {
        midFlyier.Visibility = true;
		// Replaces any move message; restarting the timer gives the full 1.8 seconds again.
		midFlyier.Text = "{msg_barrel_hit}";
        midFlyierStartTime = TimeManager.Instance.MasterSource.TotalTime;

    }

    // Barrel

    public void OnBarrelPageEnter(DALTETEC.UI.UIController self, float time)
    {
        Debug.Log("OnBarrelPageEnter");
        
		InterfaceController.Instance.CreateNavBar(false, "{btn_done}", true);
		
		// Shows the obstacle total as "/ N". It needs a GameObject named "Obstacles" with an
		// ObstaclesManager.
		coneMax = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.837f,0.074f,0.1f,0.1f), "/ " + UnityEngine.GameObject.Find("Obstacles").GetComponent<ObstaclesManager>().ObstaclesCount);
		
        SetupCommonHud();

		coneImg = InterfaceController.Instance.CreateOverlay("Ingame_atlas", "h_cones", 0.933f, 0.08f);
		
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 454;
		
		// Runs last, because it needs coneMax, coneImg and the common HUD to exist.
		HideHudDuringBriefing();
		
		InterfaceController.Instance.ShowPopup("popup_start", false);
	}

    public void OnBarrelPageExec(DALTETEC.UI.UIController self, float time)
    {
        CommonUpdate();
    }

    public void OnBarrelPageExit(DALTETEC.UI.UIController self, float time)
    {
        InterfaceController.Instance.DestroyNavBar();
        InterfaceController.Instance.DestroyHeaderBar();
		
		DestroyCommonHud();

		// coneImg and coneMax are destroyed here because DestroyCommonHud does not handle them.
		coneImg.Destroy();
		coneImg = null;
		
		coneMax.Destroy();
	    coneMax = null;
		
		DaltavikUIManager.Instance.showLangLogo = false;
    }

	public void HideHudDuringBriefing()
	{
		coneMax.Visibility = false;
		coneImg.Visibility = false;
		coneCounter.Visibility = false;
		
        timer.Visibility = false;
        clockImg.Visibility = false;
        rope.Visibility = false;
    }
	
	public void ShowHudAfterBriefing()
	{
		coneMax.Visibility = true;
		coneImg.Visibility = true;
		coneCounter.Visibility = true;
		
        timer.Visibility = true;
        clockImg.Visibility = true;
        rope.Visibility = true;
		
		// The header bar is created when the HUD appears; each page exit destroys it.
		InterfaceController.Instance.CreateHeaderBar();
		
	}
	
	// Calf
	public void OnCalfPageEnter(DALTETEC.UI.UIController self, float time)
    {
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 454;
        Debug.Log("OnCalfPageEnter");
		
		InterfaceController.Instance.CreateNavBar(false, "{btn_done}", true);
		
		// Same build as the barrel page, with the language logo set first.
		coneMax = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.83f,0.074f,0.1f,0.1f), "/ " + UnityEngine.GameObject.Find("Obstacles").GetComponent<ObstaclesManager>().ObstaclesCount);
		
        SetupCommonHud();

		coneImg = InterfaceController.Instance.CreateOverlay("Ingame_atlas", "h_cones", 0.933f, 0.08f);
		
		HideHudDuringBriefing();
		
		InterfaceController.Instance.ShowPopup("popup_start", false);
    }

    public void OnCalfPageExec(DALTETEC.UI.UIController self, float time)
    {
        CommonUpdate();
    }

    public void OnCalfPageExit(DALTETEC.UI.UIController self, float time)
    {
        InterfaceController.Instance.DestroyNavBar();
		InterfaceController.Instance.DestroyHeaderBar();
		
		DestroyCommonHud();

		coneImg.Destroy();
		coneImg = null;
		
		coneMax.Destroy();
	    coneMax = null;
		
		DaltavikUIManager.Instance.showLangLogo = false;
    }
    

    public void ShowMoveOverlay(bool good)
    {
        // Picks the text from good; each call restarts the 1.8 second display.
        if (good)
            midFlyier.Text = "{msg_correct_movement}";
        else
            midFlyier.Text = "{msg_wrong_movement}";

        midFlyier.Visibility = true;
        Debug.Log("midFlyier" + midFlyier.Position);
        midFlyierStartTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    // Show

    public void OnShowPageEnter(DALTETEC.UI.UIController self, float time)
    {
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 454;
        Debug.Log("OnShowPageEnter");

		InterfaceController.Instance.CreateNavBar(false, "{btn_done}", true);
		
        SetupCommonHud();

		// Shows use a star icon in place of the cones.
		coneImg = InterfaceController.Instance.CreateOverlay("Ingame_atlas", "h_dance_star", 0.932f, 0.085f);

		// The total is 5, or 7 on medium and hard difficulty. It is read from the GameObject named
		// "Game".
		int maxCones = 5;
		switch(UnityEngine.GameObject.Find("Game").GetComponent<Game>().difficulty)
		{
			case (Game.Difficulties.medium):
				maxCones = 7;
				break;
				case (Game.Difficulties.hard):
				maxCones = 7;
				break;
				
		}
		
		coneMax = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.83f,0.074f,0.1f,0.1f), "/ " + maxCones );

		// The show page creates coneMax after the common HUD, but still before hiding it.
		HideHudDuringBriefing();
		
		InterfaceController.Instance.ShowPopup("popup_start", false);
    }

    public void OnShowPageExec(DALTETEC.UI.UIController self, float time)
    {
        CommonUpdate();
    }

    public void OnShowPageExit(DALTETEC.UI.UIController self, float time)
    {
		DaltavikUIManager.Instance.showLangLogo = false;
        InterfaceController.Instance.DestroyNavBar();
        InterfaceController.Instance.DestroyHeaderBar();

		DestroyCommonHud();

		
		coneImg.Destroy();
		coneImg = null;
		
		coneMax.Destroy();
        coneMax = null;
    }




}
