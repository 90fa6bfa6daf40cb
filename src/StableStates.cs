/*
 * Runs the stable screens of a horse game: a main menu page, a dress page where horse, girl,
 * weather and background items are bought, equipped and recoloured, and a care page where care and
 * feed items are bought and dragged onto the 3D horse. Each page has Enter, Exec, GUIExec and Exit
 * handlers with the same (UIController, float) signature. Enter builds buttons and tables, Exec
 * runs per-frame rotation, scrolling, countdown and drag logic, and Exit tears the page down. The
 * dress and care tables share one set of scroll arrows, scroll cursor and drag anchor, so only one
 * table should be built at a time. Item and dress data live in the GameInterface singleton. This
 * code changes that data and then rebuilds the icon grid so it shows the change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DALTETEC.UI;
using DALTETEC.UI.spill;
using DALTETEC.Core;


public class StableStates
{
    public static Color btnTextColor = new Color(255f / 255f, 255f / 255f, 255f / 255f);

    //MAIN NAV PAGE
    protected Overlay logoBig;
    protected Button btnDress;
    protected Button btnCare;
    protected Button btnFeed;

    //MAIN MORE GAMES PAGE
    protected Button btnMoreGames;

    protected Button btnAddToYourSite;
    protected Button btnShop;
    protected Button btnEvents;
    protected Button btnRotateLeft;
    protected Button btnRotateRight;
    protected Button btnAchievements;


    /// <summary>
    /// The selected dress tab, counted from 1: 1 is horse, 2 girl, 3 weather and 4 background,
    /// matching the tabType list in CreateDressTableIcons. Any value outside 1..4 makes that list
    /// lookup throw.
    /// </summary>
    protected int dressTableTab = 1;
    /// <summary>
    /// The selected mini tab inside the horse tab (1..5) or the girl tab (1..6), counted from 1.
    /// Every tab switch resets it to 1, so the girl index 6 is never used against the five-entry
    /// horse list.
    /// </summary>
    protected int dressTableMiniTab = 1;
    /// <summary>
    /// The dress table's UI pieces are kept in lists so that the Destroy methods can free each
    /// piece and clear the list before the table is rebuilt.
    /// </summary>
    protected List<Overlay> dressTableOverlays = new List<Overlay>();
    protected List<Button> dressTableBtns = new List<Button>();
    protected List<Overlay> dressTableMinitabsOverlays = new List<Overlay>();
    protected List<Button> dressTableMinitabsBtns = new List<Button>();
    /// <summary>
    /// The buttons and overlays of the visible dress cells, including price buttons and tooltip
    /// buttons. DestroyDressTableIcons empties both lists on each page step or rebuild.
    /// </summary>
    protected List<Button> dressTableItemsBtns = new List<Button>();
    protected List<UIElement> dressTableItemsOverlays = new List<UIElement>();
    /// <summary>
    /// The scroll position of the dress grid, counted from 1. Each step moves the window by one row
    /// of three items, so page p starts at item (p - 1) * 3.
    /// </summary>
    protected int dressTableScrollItemsPage = 1;

    protected Overlay dressTableBg;
    /// <summary>
    /// The dresses of the current tab and mini tab, refilled by CreateDressTableIcons. The fill,
    /// scroll and update methods all index into this list.
    /// </summary>
    protected List<GameInterface.Dresses> dressTableItems;
    /// <summary>
    /// The scroll arrows, scroll track and scroll cursor, shared by the dress grid and the care
    /// grid. Whichever table is built owns them, and its Destroy...Icons method frees them and sets
    /// them to null.
    /// </summary>
    protected Button btnIconsUp;
    protected Button btnIconsDn;
    protected Composition scrollIconsOverlayBg;
    protected Composition scrollIconsOverlay;
    protected Button scrollIconsButton;
    /// <summary>
    /// The pointer y at which a scroll-cursor drag last stepped the grid, or -1 when no drag is
    /// running. The update methods test for a value above zero.
    /// </summary>
    protected float scrollIconsY = -1f;
    /// <summary>
    /// Countdown labels for locked care items, keyed by item name. Dictionary.Add throws on a
    /// repeated key, so DestroyItemWithTimer must empty this dictionary before a grid is filled
    /// again.
    /// </summary>
    protected Dictionary<string, BitmapFontText> itemWithTimerList = new Dictionary<string, BitmapFontText>();
    /// <summary>
    /// The time value from the last run of UpdateItemWithTimer. A run only happens when the
    /// incoming time is greater than this value.
    /// </summary>
    protected float updateItemWithTimerTimer = 0f;


    protected List<Overlay> careTableOverlays = new List<Overlay>();
    protected List<Button> careTableBtns = new List<Button>();
    protected List<Button> careTableItemsBtns = new List<Button>();
    protected List<UIElement> careTableItemsOverlays = new List<UIElement>();
    /// <summary>
    /// The selected care tab, counted from 1: 1 shows CARE items and 2 shows FEED items, through
    /// the tabType list in CreateCareTableIcons.
    /// </summary>
    protected int careTableTab = 1;
    /// <summary>
    /// The scroll position of the care grid, counted from 1, with the same one-row-per-step rule as
    /// dressTableScrollItemsPage.
    /// </summary>
    protected int careTableScrollItemsPage = 1;

    protected Overlay careTableBg;
    protected List<GameInterface.Item> careTableItems;



    protected List<Button> feedItemsBtns = new List<Button>();
    protected List<Overlay> feedItemsOverlays = new List<Overlay>();
    protected int feedTableItemsPage = 1;
    protected Overlay feedTableBg;
    protected List<GameInterface.Item> feedTableItems;



    /// <summary>
    /// The colour swatch buttons and the selector overlay of the colour picker. DestroyColorPicker
    /// frees them before every rebuild.
    /// </summary>
    protected List<Button> colorPickerBtns = new List<Button>();
    protected List<Overlay> colorPickerOverlays = new List<Overlay>();



    /// <summary>
    /// The particle system that follows a dragged item on the horse. AttachMouseOverlay finds it,
    /// and OnDropOnPlayer, OnMoveOnPlayer and UpdateMouseOverlay start and stop it.
    /// </summary>
    protected ParticleSystem mouseParticle;
    protected ParticleSystem staticParticle;
    public ParticleSystem rewardParticle;
    /// <summary>
    /// The time the heart particles were started, or -1 when none are pending. The Exec handlers
    /// stop mouseParticle once 2.5 s have passed.
    /// </summary>
    protected float lastHeartTime = -1f;

    bool _statBarShown = false;

    /// <summary>
    /// The player's AssetComponent, set when the dress page or care page is entered and set to null
    /// on exit. OnItemClick does nothing while it is null.
    /// </summary>
    AssetComponent _assetComponent;

    /// <summary>
    /// The time the current press over the horse began, or -1 between presses. HorseRotationUpdate
    /// treats a press shorter than 0.1 s as a click.
    /// </summary>
    private float _clickTime = -1f;

    protected BitmapFontText dragText;
    protected DaltavikBitmapFontText txtMoreGames;


    //*** ENTER	
    public void OnMainPageEnter(UIController self, float time)
    {

        // The language selector and logo are shown on the main page. OnMainPageExit turns both
        // flags off, and the dress and care pages move the logo to 450, 450.
        DaltavikUIManager.Instance.showLangSelector = true;
        DaltavikUIManager.Instance.showLangLogo = true;
        DaltavikUIManager.Instance.logoPosX = 5;
        DaltavikUIManager.Instance.logoPosY = 433+19;

        Debug.Log("ON MAIN PAGE" + GameInterface.Instance.TutorialStep);
        // These are the tutorial steps that show a guide tooltip on this page. Step 2 passes 1 to
        // ShowTutorialTooltip, and every other listed step passes -1.
        switch(GameInterface.Instance.TutorialStep){
            case 1: //EVENTTOOLTIP
            case 2: //DRESSTOOLTIP
            case 3: //EATTOOLTIP
            case 4: //DRINKTOOLTIP
            case 7: //CARETOOLTIP
            case 10://REACHTROPHIES
			case 11://FORGIVE
                if (GameInterface.Instance.TutorialStep == 2) {
                    InterfaceController.Instance.ShowTutorialTooltip(1);
                } else {
                    InterfaceController.Instance.ShowTutorialTooltip(-1);
                }
                break;
        }
        // At step 10, if the first three entries of _eventsCompleted all equal 1, the tutorial
        // advances on entry. The tooltip is then hidden and shown again with -1 for the new step.
        if (GameInterface.Instance.TutorialStep == 10) {
            if (GameInterface.Instance._eventsCompleted[0] == 1 &&
                GameInterface.Instance._eventsCompleted[1] == 1 &&
                GameInterface.Instance._eventsCompleted[2] == 1){

				GameInterface.Instance.NextTutorialStep();
                InterfaceController.Instance.HideTooltip();
                InterfaceController.Instance.ShowTutorialTooltip(-1);
            }
        }

        InterfaceController.Instance.CreateNavBar(true, null);


        // The four large menu buttons share a width of 0.290 and a height of 0.13 and sit 0.125
        // apart. They run from y 0.235 for events down to 0.610 for more games. Each one spawns
        // sparkles while hovered and stops them on mouse out.
        btnEvents = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.713f, 0.235f, 0.290f, 0.13f), "{btn_sp_events}");
        btnEvents.onMouseOver = delegate (){
            InterfaceController.Instance.SpawnSparklesOnButton(btnEvents);
        };
        btnEvents.onMouseOut = delegate () {
            InterfaceController.Instance.StopSparklesOnButton(btnEvents);
        };

        btnEvents.onRelease = onEventsRelease;


        btnDress = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.713f, 0.360f, 0.290f, 0.13f), "{btn_sp_dress}");
        btnDress.onMouseOver = delegate () {
            InterfaceController.Instance.SpawnSparklesOnButton(btnDress);
        };
        btnDress.onMouseOut = delegate () {
            InterfaceController.Instance.StopSparklesOnButton(btnDress);
        };
        btnDress.onRelease = onDressRelease;

        btnCare = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.713f, 0.485f, 0.290f, 0.13f), "{btn_sp_care}");
        btnCare.onMouseOver = delegate () {
            InterfaceController.Instance.SpawnSparklesOnButton(btnCare);
        };
        btnCare.onMouseOut = delegate () {
            InterfaceController.Instance.StopSparklesOnButton(btnCare);
        };
        btnCare.onRelease = onCareRelease;




        btnMoreGames = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.713f, 0.610f, 0.290f, 0.13f), "{branding_more_games_sentence_short}");
        btnMoreGames.onMouseOver = delegate () {
            InterfaceController.Instance.SpawnSparklesOnButton(btnMoreGames);
        };
        btnMoreGames.onMouseOut = delegate () {
            InterfaceController.Instance.StopSparklesOnButton(btnMoreGames);
        };
        btnMoreGames.onRelease = onMoreGamesRelease;


        // The small button at the bottom of the screen allows its label to wrap over several
        // lines.
        btnAddToYourSite = UIHelper.Instance.CreateButton("btn_addtoyoursite", new UIRect(0.3f, 0.95f, 0.4f, 0.048f), "{btn_sp_addgame}");
        btnAddToYourSite.onRelease = onAddToYourSiteRelease;
        btnAddToYourSite.MultiLine = true;

        // Clears any rotation left over from a held rotate button, so the horse does not start
        // spinning when the page opens.
        buttonRotate = 0;


        // The rotate buttons set buttonRotate while pressed. Both release and release-outside
        // reset it to 0, so dragging off the button before letting go still stops the spin.
        btnRotateLeft = UIHelper.Instance.CreateButton("btn_rotate_left", new UIRect(0.255f, 0.76f, 0.072f, 0.069f), string.Empty);
        btnRotateLeft.onPressed = onRotateLeft;
        btnRotateLeft.onRelease = btnRotateLeft.onReleaseOutside = onReleaseLeftRight;

        btnRotateRight = UIHelper.Instance.CreateButton("btn_rotate_right", new UIRect(0.63f, 0.76f, 0.072f, 0.069f), string.Empty);
        btnRotateRight.onPressed = onRotateRight;
        btnRotateRight.onRelease = btnRotateRight.onReleaseOutside = onReleaseLeftRight;

        // The main page uses camera view 0, and OnMainPageExit switches to view 1.
        if(null != GameObject.FindWithTag("MainCamera").GetComponent<StableCamera>())
            GameObject.FindWithTag("MainCamera").GetComponent<StableCamera>().CurrentCamera = 0;
        
        // The girl is shown or hidden according to InterfaceController.isGirlShown, and the feed
        // bucket left visible by the care page is hidden.
        GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("girl",InterfaceController.Instance.isGirlShown);

        // ResetHorseRotation also caches the PlayerBase transform. On the call that first finds
        // it, it only caches and returns without resetting.
        ResetHorseRotation();
        GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("bucket", false);

        // No status panel is created at tutorial steps 1 and 2. OnMainPageExit tests the same
        // steps, so it only destroys a panel that was made.
        if(GameInterface.Instance.TutorialStep != 1 && GameInterface.Instance.TutorialStep != 2)
            InterfaceController.Instance.CreateHorseStatusPanel(0.57f,0.06f, "stats_bg");

        // Disables the menu buttons the current step does not lead to. Steps 1 and 2 leave dress
        // enabled, step 3 disables events, dress and care, step 4 leaves events enabled, and step
        // 7 leaves care enabled. More games is never disabled here.
        switch (GameInterface.Instance.TutorialStep) {
            case 1: //EVENTTOOLTIP
            case 2: //DRESSTOOLTIP
                btnEvents.State = Button.StateType.Disabled;
                btnCare.State = Button.StateType.Disabled;
                break;
            case 3: //EATTOOLTIP
                btnEvents.State = Button.StateType.Disabled;
                btnDress.State = Button.StateType.Disabled;
                btnCare.State = Button.StateType.Disabled;
                break;
            case 4: //DRINKTOOLTIP
                btnDress.State = Button.StateType.Disabled;
                btnCare.State = Button.StateType.Disabled;
                break;
        case 7: //CARETOOLTIP
                btnEvents.State = Button.StateType.Disabled;
                btnDress.State = Button.StateType.Disabled;
                break;
        }

    }


    /// <summary>
    /// Re-enables the events button after OnMainPageEnter has disabled it for a tutorial step.
    /// btnEvents is set only while the main page is built, and this method uses it without a null
    /// check.
    /// </summary>
    public void EnableEventsButton()
    {
        btnEvents.State = Button.StateType.Normal;
    }



    /// <summary>
    /// The main page's per-frame work: sparkles, horse drag or button rotation, and stopping the
    /// heart particles 2.5 s after lastHeartTime.
    /// </summary>
    public void OnMainPageExec(UIController self, float time)
    {
        InterfaceController.Instance.UpdateSparkles();
        HorseRotationUpdate();

       // A lastHeartTime above zero marks pending hearts. For example, hearts started at 10.0 stop
       // on the first frame after 12.5, and the reset to -1 keeps them from being stopped again.
       if (lastHeartTime > 0 && TimeManager.Instance.MasterSource.TotalTime > (lastHeartTime + 2.5f))
        {
            mouseParticle.Stop();
            lastHeartTime = -1;
        }

    }

    public void OnMainPageGUIExec(UIController self, float time)
    {
        // The status bars are drawn in the GUI pass at every tutorial step except step 1.
        if (GameInterface.Instance.TutorialStep != 1)
        {
            InterfaceController.Instance.UpdateHorseStatusBarOnGUI();
        }
        

    }


    public void OnMainPageExit(UIController self, float time)
    {
        // Tears down what OnMainPageEnter built: sparkles, horse rotation, the language flags, the
        // menu and rotate buttons, the tooltip, the nav bar and the status panel.
        InterfaceController.Instance.ClearSparkles();

        ResetHorseRotation();

        DaltavikUIManager.Instance.showLangSelector = false;
        DaltavikUIManager.Instance.showLangLogo = false;

        // Each button is destroyed through UIManager, and the menu button references are then set
        // to null.
        UIManager.Instance.DestroyButton(btnEvents);
        UIManager.Instance.DestroyButton(btnCare);
        UIManager.Instance.DestroyButton(btnDress);
        
        UIManager.Instance.DestroyButton(btnRotateLeft);
        UIManager.Instance.DestroyButton(btnRotateRight);
        
        
        UIManager.Instance.DestroyButton(btnMoreGames);
        btnMoreGames = null;
        
        UIManager.Instance.DestroyButton(btnAddToYourSite);
        btnAddToYourSite = null;


        btnEvents = null;
        btnShop = null;
        btnFeed = null;
        btnCare = null;
        btnDress = null;
        logoBig = null;


        InterfaceController.Instance.HideTooltip();

        InterfaceController.Instance.DestroyNavBar();
        // Uses the same step test as OnMainPageEnter. It runs before the tutorial advance below,
        // so creation and destruction see the same step.
        if (GameInterface.Instance.TutorialStep != 1 && GameInterface.Instance.TutorialStep != 2)
        {
            InterfaceController.Instance.DestroyHorseStatusPanel();
        }
		// Leaving the main page at tutorial step 10 or 11 advances the tutorial.
		if (GameInterface.Instance.TutorialStep == 10 || GameInterface.Instance.TutorialStep == 11) {
			GameInterface.Instance.NextTutorialStep ();
		}
        // Switches the main camera to view 1 for the other pages.
        GameObject.FindWithTag("MainCamera").GetComponent<StableCamera>().CurrentCamera = 1;

    }








    //*** ENTER	
    public void OnDressPageEnter(UIController self, float time)
    {
        // The dress and care pages show the logo at 450, 450. OnDressPageExit hides it again.
        DaltavikUIManager.Instance.showLangLogo = true;
        DaltavikUIManager.Instance.logoPosX = 450;
        DaltavikUIManager.Instance.logoPosY = 450;

        // Resets the tutorial's horse-skin selection flag. UpdateDressTableIcons and OnItemClick
        // read it while the tutorial is at step 2.
        tutStepHorseSelected = false;

        // Opening this page at tutorial step 1 advances the tutorial. The step tests below read
        // the step after that advance.
        if (GameInterface.Instance.TutorialStep == 1) {
           GameInterface.Instance.NextTutorialStep(); 
        }


        // No status panel is made at step 2. OnDressPageExit skips destroying one at steps 2 and
        // 3.
        if (GameInterface.Instance.TutorialStep != 2)
            InterfaceController.Instance.CreateHorseStatusPanel();


        if (GameInterface.Instance.TutorialStep == 2) {
            InterfaceController.Instance.ShowTutorialTooltip(-1);
        }

        InterfaceController.Instance.CreateNavBar(false, "{btn_done}");
        CreateDressTable();

        // Cached for OnItemClick and onColorPickerRelease, which place, remove and colour models
        // on the player through it.
        _assetComponent = GameObject.Find("Player").GetComponent<AssetComponent>();
        ResetHorseRotation();


        buttonRotate = 0;


        // On this page the rotate buttons are smaller and sit further left, under the horse, which
        // stands on the left beside the dress table.
        btnRotateLeft = UIHelper.Instance.CreateButton("btn_rotate_left", new UIRect(0.125f, 0.825f, 0.067f, 0.06f), string.Empty);
        btnRotateLeft.onPressed = onRotateLeft;
        btnRotateLeft.onRelease = btnRotateLeft.onReleaseOutside = onReleaseLeftRight;


        btnRotateRight = UIHelper.Instance.CreateButton("btn_rotate_right", new UIRect(0.43f, 0.825f, 0.067f, 0.06f), string.Empty);
        btnRotateRight.onPressed = onRotateRight;
        btnRotateRight.onRelease = btnRotateRight.onReleaseOutside = onReleaseLeftRight;

    }
    /// <summary>
    /// The dress page's per-frame work: horse rotation, scroll-cursor dragging, tooltips, sparkles
    /// and closing the achievement popup.
    /// </summary>
    public void OnDressPageExec(UIController self, float time)
    {
        HorseRotationUpdate();

        UpdateDressScrollBar();

        // Tooltips are not updated during tutorial step 2.
        if (GameInterface.Instance.TutorialStep != 2)
        {
            InterfaceController.Instance.UpdateTooltip();
        }
        InterfaceController.Instance.UpdateSparkles();

        // achievements
        if (InterfaceController.Instance._offgameStates.achievementPopupTime > 0f)
        {
            // The achievement popup is closed 2.5 s after achievementPopupTime. The outer test
            // treats a value above zero as meaning a popup is open.
            if ((TimeManager.Instance.MasterSource.TotalTime - InterfaceController.Instance._offgameStates.achievementPopupTime) > 2.5f)
            {
                InterfaceController.Instance._offgameStates.DestroyAchievementPopup();
            }
        }

    }

    public void OnDressPageGUIExec(UIController self, float time)
    {

        if (GameInterface.Instance.TutorialStep != 2)
        {
            InterfaceController.Instance.UpdateHorseStatusBarOnGUI();
        }

    }
    public void OnDressPageExit(UIController self, float time)
    {
        InterfaceController.Instance.HideTooltip();

        // Steps 2 and 3 are skipped. At step 2, OnDressPageEnter created no panel.
        if (GameInterface.Instance.TutorialStep != 2 && GameInterface.Instance.TutorialStep != 3)
        {
            InterfaceController.Instance.DestroyHorseStatusPanel();
        }

        DaltavikUIManager.Instance.showLangLogo = false;

        ResetHorseRotation();
        // Set to null so that OnItemClick, which checks for null, has no effect once the page is
        // gone.
        _assetComponent = null;

        InterfaceController.Instance.DestroyNavBar();


        UIManager.Instance.DestroyButton(btnRotateLeft);
        UIManager.Instance.DestroyButton(btnRotateRight);

        // DestroyDressTable uses dressTableBg directly, so it relies on CreateDressTable having
        // run on entry.
        DestroyDressTable();

        InterfaceController.Instance._offgameStates.DestroyAchievementPopup();
    }




    public void OnCarePageEnter(UIController self, float time)
    {
        DaltavikUIManager.Instance.showLangLogo = true;
        DaltavikUIManager.Instance.logoPosX = 450;
        DaltavikUIManager.Instance.logoPosY = 450;

        // Entering at tutorial step 7 advances the tutorial. If the step is then 8, the guide
        // tooltip is shown.
        if (GameInterface.Instance.TutorialStep == 7) {
            GameInterface.Instance.NextTutorialStep();
        }
        if (GameInterface.Instance.TutorialStep == 8) {
            InterfaceController.Instance.ShowTutorialTooltip(-1);
        }
        

		InterfaceController.Instance.CreateNavBar(false, "{btn_done}");
		CreateCareTable();

        // The care page places its status panel lower on screen, at y 0.66 instead of 0.06 as on
        // the main page.
        InterfaceController.Instance.CreateHorseStatusPanel(0.573f,0.66f, "stats_bg");

        _assetComponent = GameObject.Find("Player").GetComponent<AssetComponent>();


        // The girl model is hidden while caring. OnCarePageExit shows it again only if isGirlShown
        // is set.
        GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("girl",false);

        staticParticle = GameObject.Find("StaticParticle").GetComponent<ParticleSystem>();

        
    }
    public void OnCarePageExec(UIController self, float time)
    {
        // The fly-to-stats animation runs before the drag update. UpdateMouseOverlay does nothing
        // while moveToStatTimer is set, so a dropped item finishes its flight before a new drag is
        // tracked.
        MoveToStatMouseOverlay();
        UpdateMouseOverlay();
        HorseRotationUpdate();

        UpdateCareScrollBar();

        InterfaceController.Instance.UpdateHorseStatusBars();

        // achievements
        if (InterfaceController.Instance._offgameStates.achievementPopupTime > 0f)
        {
            if ((TimeManager.Instance.MasterSource.TotalTime - InterfaceController.Instance._offgameStates.achievementPopupTime) > 2.5f)
            {
                InterfaceController.Instance._offgameStates.DestroyAchievementPopup();
            }
        }

        // Counts down locked items and rebuilds the grid when one unlocks.
        UpdateItemWithTimer(time);

        if (lastHeartTime > 0 && TimeManager.Instance.MasterSource.TotalTime > (lastHeartTime + 2.5f))
        {
            mouseParticle.Stop();
            lastHeartTime = -1;
        }
        // Tooltip updates pause at tutorial steps 8 and 9.
        if (GameInterface.Instance.TutorialStep != 8 && GameInterface.Instance.TutorialStep != 9){
            InterfaceController.Instance.UpdateTooltip();
        }
        InterfaceController.Instance.UpdateSparkles();
    }

    public void OnCarePageGUIExec(UIController self, float time)
    {
        InterfaceController.Instance.UpdateHorseStatusBarOnGUI();

    }
    public void OnCarePageExit(UIController self, float time)
    {
        DaltavikUIManager.Instance.showLangLogo = false;



        if (InterfaceController.Instance.isGirlShown)
        {
            GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("girl", true);
        }
        _assetComponent = null;

        InterfaceController.Instance.DestroyNavBar();

        // Frees any item still attached to the pointer and its glow, and cancels any running
        // fly-to-stats animation.
        DestroyMouseOverlays();

        InterfaceController.Instance._offgameStates.DestroyAchievementPopup();
        DestroyCareTable();
        InterfaceController.Instance.DestroyHorseStatusPanel();
        InterfaceController.Instance.HideTooltip();
        // _playerBase is cached by HorseRotationUpdate, which OnCarePageExec calls every frame.
        _playerBase.GetComponent<AnimationController>().ForceStopEatAnimation();

    }
    public void onMoreGamesRelease(){
        DaltavikUIManager.Instance.onMoreGamesRelease();

    }
    public void onAddToYourSiteRelease(){
        DaltavikUIManager.Instance.onAddToYourSiteRelease();
    }


    /// <summary>
    /// Buys an item by name from a price button on either table. Money is reduced by the price, a
    /// bought dress is passed on to OnItemClick to be equipped, and a bought consumable rebuilds
    /// the care grid. Buying a dress can also award one collection trophy, which is saved and
    /// announced.
    /// </summary>
    public void OnShopItem(string itemName)
    {
        Debug.Log("OnShopItem " + itemName);

        HorseEventingSounds.Instance.PlayBuySound();
		bool itemBoughtIsDress = false;
        int price = 0;
        GameInterface.Dresses itemBought = null;
        GameInterface.Item consumable = null;
        // Consumables are looked up first, and a null result marks the name as a dress. The dress
        // branch uses the GetDressesByName result without a null check, so the name must match one
        // of the two lists.
        consumable = GameInterface.Instance.GetItemByName(itemName);
        if(consumable == null){
            itemBoughtIsDress = true;
            itemBought = GameInterface.Instance.GetDressesByName(itemName);
        }

        if (itemBoughtIsDress) {
            itemBought.owned = true;
            price = itemBought.GetPrice();
            
        }
        else{
            // A consumable is only sold when none are left. Buying sets count to bundleSize rather
            // than adding to it.
            Asserts.Assert(consumable.count == 0);
            consumable.count = consumable.bundleSize;
            consumable.owned = true;
            price = consumable.GetPrice();
        }
        bool trophyGained = false;
        int trophyAlertId = -1;
        if (itemBoughtIsDress) {
            // Trophies 5 and 6 reward owning every horse dress and every girl dress. The loop breaks
            // after the first trophy, so a purchase awards at most one.
            int[] trophyIds = {5, 6};
            int[] itemTypes = {GameInterface.Dresses.HORSE, GameInterface.Dresses.GIRL};
            for (int i = 0; i < 2; i++){
                int trophyId = trophyIds[i];
                // GameplayTrophies is indexed from 0 while trophy ids start at 1, so trophy 5 is
                // stored at index 4. A value below 1 means the trophy is not yet earned.
                if (GameInterface.Instance.GameplayTrophies[trophyId-1] < 1) {
                    // Check if trophy's type is complete
                    int itemType = itemTypes[i];
                    bool typeComplete = true;
                    // A subtype of -1 asks for every dress of the type, so completion covers all
                    // horse or all girl subtypes together.
                    List<GameInterface.Dresses> typeList = GameInterface.Instance.GetDressesByType(itemType, -1);
                    foreach(GameInterface.Dresses d in typeList){
                        if (d.owned == false) {
                            typeComplete = false;
                            break;
                        }
                    }
                    if (typeComplete) {
                        trophyAlertId = trophyId;
                        Debug.Log("NEW TROPHY" + trophyAlertId);
                        GameInterface.Instance.GameplayTrophies[trophyAlertId-1] = 1;
                        GameInterface.Instance.SavePlayerPrefs();
                        trophyGained = true;
                        break;
                    }
                }
            }
        }
        // Money is reduced only after ownership and trophies are set. The status bars are then
        // refreshed so the new balance shows.
        GameInterface.Instance.Money -= price;
        InterfaceController.Instance.UpdateHorseStatusBars();

        if(itemBoughtIsDress)
        {
            // Equips the new dress at once. OnItemClick returns early unless the dress page is the
            // current state.
            OnItemClick(itemName);
        }
        else{
            // Rebuilding the grid replaces the price button with an owned cell and its count
            // badge.
            DestroyCareTableIcons();
            CreateCareTableIcons();
        }
        if (trophyGained) {
            InterfaceController.Instance._offgameStates.NotifyNewAchievement(trophyAlertId);
        }
        // Saves again; when a trophy was gained, this is the second save of the purchase.
        GameInterface.Instance.SavePlayerPrefs();
    }





    /// <summary>
    /// True from a press over the horse until the button is released. HorseRotationUpdate uses it
    /// for drag rotation and click detection.
    /// </summary>
    bool _move = false;
    Vector3 _mPrevPos = new Vector3();
    Vector3 _mPos = new Vector3();

    /// <summary>
    /// -1 while the left rotate button is held, 1 for the right one, and 0 otherwise.
    /// </summary>
    int buttonRotate;
    /// <summary>
    /// Set once the player picks a horse skin during tutorial step 2.
    /// </summary>
    public bool tutStepHorseSelected = false;

    /// <summary>
    /// Turns the horse around its vertical axis, either from a horizontal mouse drag or from a held
    /// rotate button, and plays a click animation on a quick tap. The PlayerBase transform is found
    /// lazily. The call that first finds it only caches it and returns, so rotation starts on the
    /// following frame.
    /// </summary>
    public void HorseRotationUpdate()
    {
        if (null == _playerBase)
        {
            if (null != GameObject.Find("PlayerBase"))
                _playerBase = GameObject.Find("PlayerBase").transform;
            return;
        }

        _mPos = Input.mousePosition;

        bool mouseOverGame = (Input.mousePosition.x > 0 && Input.mousePosition.x < Screen.width && Input.mousePosition.y > 0 && Input.mousePosition.y < Screen.height);
        // The horse's hit area is a band of screen x in pixels: 200..400 on the main page, and
        // 10..300 on the other pages. Only x is tested, so any height inside the window counts.
        bool mouseOverPlayer = (_mPos.x > 200 && _mPos.x < 400);

        if (InterfaceController.Instance.State != InterfaceController.MainPage){
            mouseOverPlayer = (_mPos.x > 10 && _mPos.x < 300);
        }

        // _clickTime is stamped only on the first pressed frame, so it marks the start of the
        // press.
        if (mouseOverPlayer && mouseOverGame && Input.GetMouseButton(0))
        {
            if (_clickTime < 0) {
                _clickTime = TimeManager.Instance.MasterSource.TotalTime;
            }
            _move = true;
        }

        if (_move && !Input.GetMouseButton(0))
        {
            // A press released within 0.1 s counts as a click on the horse. Pressed at 5.00 and
            // released at 5.08, MouseClickAnimation plays; released at 5.20, it does not.
            if ((TimeManager.Instance.MasterSource.TotalTime - _clickTime) < 0.1)
            {
                _playerBase.GetComponent<AnimationController>().MouseClickAnimation();
            }

            _clickTime = -1;
            _move = false;
        }

        // Drag rotation is skipped while an item is attached to the pointer, so dragging a care
        // item does not spin the horse. A held rotate button works either way.
        if ((_move && Input.GetMouseButton(0) && _mouseOverlay == null) || buttonRotate != 0)
        {
            float xDist = 20;

            // Button rotation uses a fixed xDist of 20 times buttonRotate, with a multiplier of 6.
            // That gives 20 * 6 = 120 degrees per second, and buttonRotate -1 (xDist -20) gives a
            // positive angle.
            if (buttonRotate != 0)
            {
                xDist *= buttonRotate;
            }
            else
            {

                // Drag rotation uses the horizontal pixel change since the last frame, times 12.
                // Moving 10 px in a 0.016 s frame rotates by -10 * 0.016 * 12 = -1.92 degrees.
                Vector3 mouseDelta = (_mPos - _mPrevPos);
                mouseDelta.Scale(Vector3.right);
                xDist = mouseDelta.x;
            }

            // A frame whose xDist is 300 or more is skipped, so large positive jumps of the
            // pointer cause no rotation.
            if (xDist < 300)
            {
                float rotMult = 12;

                if (buttonRotate != 0)
                {
                    rotMult = 6;
                }

                _playerBase.Rotate(new Vector3(0, -xDist * TimeManager.Instance.MasterSource.DeltaTime * rotMult, 0));
            }
        }

        // Stored every frame, even without a drag, so the first drag frame measures from the
        // previous frame's pointer position.
        _mPrevPos = _mPos;
    }
    Transform _playerBase;

    /// <summary>
    /// Sets the horse back to zero local rotation. Like HorseRotationUpdate, it only caches
    /// PlayerBase on the call that first finds it and returns before resetting.
    /// </summary>
    public void ResetHorseRotation()
    {
        if (null == _playerBase)
        {
            if (null != GameObject.Find("PlayerBase"))
                _playerBase = GameObject.Find("PlayerBase").transform;
            return;
        }

        _playerBase.localRotation = Quaternion.Euler(Vector3.zero);
    }
    /// <summary>
    /// The image of the item being dragged from the care grid, or null when nothing is attached.
    /// After a correct drop it stays alive while it flies to the stats.
    /// </summary>
    Overlay _mouseOverlay;
    /// <summary>
    /// A glow shown behind the dragged item while it is over a zone the item accepts. It is created
    /// once and reused.
    /// </summary>
    Overlay _mouseOverlayGlow;
    /// <summary>
    /// _imgRect is the item's cut in the atlas. _scrRect is that rect scaled and centred on the
    /// pointer, and later frames reuse its size.
    /// </summary>
    Rect _imgRect;
    Rect _scrRect;
    /// <summary>
    /// The last pointer position of the drag. DettachMouseOverlay copies it to lastMousePoint as
    /// the start of the flight.
    /// </summary>
    Vector3 _mousePosition;
    protected Vector3 lastMousePoint;
    /// <summary>
    /// The time the fly-to-stats animation started, or -1 when none runs. It blocks pointer
    /// tracking and the glow while it is set.
    /// </summary>
    protected float moveToStatTimer = -1f;

    /// <summary>
    /// Frees the dragged item and its glow and cancels any fly animation. Overlays that are already
    /// null are left alone.
    /// </summary>
    public void DestroyMouseOverlays()
    {
        if (_mouseOverlay != null)
        {
            _mouseOverlay.Destroy();
            _mouseOverlay = null;
        }
        if (_mouseOverlayGlow != null)
        {
            _mouseOverlayGlow.Destroy();
            _mouseOverlayGlow = null;
        }
        moveToStatTimer = -1f;
    }




    /*
		CARE
	*/

    public void CreateCareTable()
    {

        // Builds the tabs, background and icons for the current careTableTab. The scroll position
        // is reset, so a tab switch always starts at the first row.
        CreateCareTableTabs();
        careTableBg = InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_smallbg", 0.513f, 0.231f);
        careTableScrollItemsPage = 1;
        CreateCareTableIcons();
    }
    public void CreateCareTableTabs()
    {
        // The active tab is a plain overlay and the other tab is a button, so only the inactive
        // tab can be clicked. Care is tab 1 and feed is tab 2.
        if (careTableTab == 1)
        {
            Debug.Log("*** careTableTab 1");
            careTableOverlays.Add(InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_start_up", 0.513f, 0.123f));
            careTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_end_dn", "tab_end_dn", 0.614f, 0.123f, onCareTab2Release));

        }
        else if (careTableTab == 2)
        {
            Debug.Log("*** careTableTab 2");
            careTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_start_dn", "tab_start_dn", 0.513f, 0.123f, onCareTab1Release));
            careTableOverlays.Add(InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_end_up", 0.614f, 0.123f));
        }



        // Both tab icons are drawn whichever tab is active.
        careTableOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", "tabicon_care", 0.53f, 0.127f));
        careTableOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", "tabicon_feed", 0.633f, 0.127f));

    }
    public void DestroyCareTableTabs()
    {
        foreach (Button b in careTableBtns)
        {
            UIManager.Instance.DestroyButton(b);
        }
        careTableBtns.Clear();
        foreach (Overlay o in careTableOverlays)
        {
            o.Destroy();
        }
        careTableOverlays.Clear();
    }

    /// <summary>
    /// Maps careTableTab 1 to CARE and 2 to FEED; any other value makes the list index throw. The
    /// fetched list is kept in careTableItems for the fill, scroll and timer code.
    /// </summary>
    public void CreateCareTableIcons()
    {
        List<int> tabType = new List<int> { GameInterface.Item.CARE, GameInterface.Item.FEED };
        int type = tabType[careTableTab - 1];
        careTableItems = GameInterface.Instance.GetItemsByType(type);

        FillCareTableIcons();
    }
    /// <summary>
    /// Draws the scroll arrows and scroll cursor when the list is longer than one screen, then the
    /// visible icons. The grid shows three rows of three and scrolls one row per step.
    /// </summary>
    public void FillCareTableIcons()
    {
        Debug.Log("** FillCareTableIcons ** " + careTableItems.Count);

        bool showbtnup = false;
        bool showbtndn = false;

        if(careTableScrollItemsPage > 1)
        {
            showbtnup = true;
        }
        // The down arrow appears while items remain past the nine shown. With 14 items, page 1
        // tests 9 < 14 and page 2 tests 12 < 14, both true; page 3 tests 15 < 14 and hides it.
        if(((careTableScrollItemsPage - 1) * 3 + 9) < careTableItems.Count)
        {
            showbtndn = true;
        }
        
        if(showbtnup)
        {
            btnIconsUp = InterfaceController.Instance.CreateButton("Offgame_atlas", "arrow_scroll_up", "arrow_scroll_up", 0.874f, 0.256f, onPrevCareIconsPage);
        }

        if(showbtndn)
        {
            btnIconsDn = InterfaceController.Instance.CreateButton("Offgame_atlas", "arrow_scroll_down", "arrow_scroll_down", 0.874f, 0.629f, onNextCareIconsPage);
        }

        if(showbtnup || showbtndn)
        {
            // The scroll track is a fixed pixel rect at (564, 150) that is 11 wide and 145 tall,
            // drawn only when an arrow is shown.
            scrollIconsOverlayBg = new Composition(UIManager.Instance.GetBatch("Offgame_atlas"), DALTETEC.Math.DALTETECMatrix4x4.identity, new Rect(4f,5f,2f,2f),new Rect(564f, 150f, 11f, 145f), UIManager.Instance.GetOverlayRect("Offgame_atlas", "scroll_bg"), true, Color.white);

            // The cursor height is the share of rows visible. With 15 items there are 5 rows, 3 /
            // 5 = 0.6, so the cursor is 145 * 0.6 = 87 tall. Its offset splits the free track
            // length over numScrolls - 3 steps: on page 2 that is (145 - 87) * 1 / 2 = 29.
            int numScrolls = (int)System.Math.Ceiling(careTableItems.Count / 3d);
            float deltaScroll = 3f / numScrolls;

            float scrollbarHeight = 145f * deltaScroll;

            float deltashift = (145f - scrollbarHeight) *  (careTableScrollItemsPage - 1) / (numScrolls-3);

            // The press and release handlers passed here are the dress ones. They set the same
            // scrollIconsY field as the care handlers, and UpdateCareScrollBar reads that field.
            scrollIconsButton = InterfaceController.Instance.CreateCompositionButton("Offgame_atlas", "scroll_bar_cursor", "scroll_bar_cursor", 564f/ UnityEngine.Screen.width, (150f+deltashift)/ UnityEngine.Screen.height, 11f/ UnityEngine.Screen.width, scrollbarHeight/ UnityEngine.Screen.height, new Rect(4f,5f,2f,2f), onReleaseDressScrollBar, onPressDressScrollBar);
        }
        UpdateCareTableIcons();
        
    }

    /// <summary>
    /// Mirrors onReleaseDressScrollBar: releasing the cursor clears the drag anchor to -1.
    /// </summary>
    public void onReleaseCareScrollBar()
    {
        scrollIconsY = -1f;
    }

    public void onPressCareScrollBar()
    {
        scrollIconsY = Input.mousePosition.y;
    }

    /// <summary>
    /// Turns a vertical drag of the scroll cursor into row steps. Each time the pointer moves more
    /// than 35% of the cursor height from the anchor, the grid moves one row and the anchor moves
    /// to the pointer. With 15 items the cursor is 87 tall, so every 30.45 px of drag steps one
    /// row.
    /// </summary>
    public void UpdateCareScrollBar()
    {
        if (scrollIconsY > 0)
        {

            bool showbtnup = false;
            bool showbtndn = false;

            if (careTableScrollItemsPage > 1)
            {
                showbtnup = true;
            }
            if (((careTableScrollItemsPage - 1) * 3 + 9) < careTableItems.Count)
            {
                showbtndn = true;
            }

            int numScrolls = (int)System.Math.Ceiling(careTableItems.Count / 3d);
            float deltaScroll = 3f / numScrolls;
            
            float scrollbarHeight = 145f * deltaScroll;

            // Mouse y grows upward, so a rising pointer moves back a row and a falling pointer
            // moves forward. Each direction applies only if the matching arrow would be shown.
            if (Mathf.Abs(Input.mousePosition.y - scrollIconsY) > (scrollbarHeight*0.35f))
            {
                if (Input.mousePosition.y > scrollIconsY && showbtnup)
                {
                    onPrevCareIconsPage();
                    scrollIconsY = Input.mousePosition.y;
                }
                if (Input.mousePosition.y < scrollIconsY && showbtndn)
                {
                    onNextCareIconsPage();
                    scrollIconsY = Input.mousePosition.y;
                }
                
            }


            // The drag ends as soon as the button is up, even if the cursor's release callback
            // never fired.
            if (!Input.GetMouseButton(0))
            {
                scrollIconsY = -1f;
            }
        }
    }

    /// <summary>
    /// Page steps rebuild the whole grid. Icons are destroyed before the page changes and filled
    /// after it, which also recreates the arrows and cursor for the new position.
    /// </summary>
    public void onNextCareIconsPage()
    {
        DestroyCareTableIcons();
        careTableScrollItemsPage++;
        FillCareTableIcons();       
    }

    public void onPrevCareIconsPage()
    {
        DestroyCareTableIcons();
        careTableScrollItemsPage--;
        FillCareTableIcons();
    }

    /// <summary>
    /// Switching care tabs destroys and rebuilds the whole care table, which also resets the scroll
    /// page to 1.
    /// </summary>
    public void onCareTab1Release()
    {
        DestroyCareTable();
        careTableTab = 1;
        CreateCareTable();
        HorseEventingSounds.Instance.PlayClickSound();

        InterfaceController.Instance.HideUnpausePopup();
    }
    public void onCareTab2Release()
    {
        DestroyCareTable();
        careTableTab = 2;
        CreateCareTable();
        HorseEventingSounds.Instance.PlayClickSound();

        InterfaceController.Instance.HideUnpausePopup();
    }


    /// <summary>
    /// careTableBg is used without a null test, so this must follow CreateCareTable.
    /// </summary>
    public void DestroyCareTable()
    {
        careTableBg.Destroy();
        careTableBg = null;
        DestroyCareTableTabs();
        DestroyCareTableIcons();
    }

    public void DestroyCareTableIcons()
    {
        foreach (Button b in careTableItemsBtns)
        {
            UIManager.Instance.DestroyButton(b);
        }
        careTableItemsBtns.Clear();
        foreach (UIElement o in careTableItemsOverlays)
        {
            o.Destroy();
        }
        careTableItemsOverlays.Clear();

        if(btnIconsUp != null)
        {
            UIManager.Instance.DestroyButton(btnIconsUp);
            btnIconsUp = null;
        }
        if(btnIconsDn != null)
        {
            UIManager.Instance.DestroyButton(btnIconsDn);
            btnIconsDn = null;
        }

        // The track and cursor are created together, so the cursor reference stands for both.
        if (scrollIconsButton != null)
        {
            scrollIconsOverlayBg.Destroy();
            scrollIconsOverlayBg = null;
            UIManager.Instance.DestroyButton(scrollIconsButton);
            scrollIconsButton = null;
        }

        // Also frees the countdown labels, which are not in careTableItemsOverlays, and empties
        // itemWithTimerList for the next fill.
        DestroyItemWithTimer();

    }
    /// <summary>
    /// Creates one cell for each visible care item. An owned item gets a slot button, an unowned
    /// one a price button, and every cell gets the item icon scaled to fit. An item still inside
    /// its lock time gets a grey cover and a countdown label, and no handlers.
    /// </summary>
    public void UpdateCareTableIcons()
    {
        // Fixed normalized positions of the nine cells, three per row. Cell i of the current page
        // uses itemPosition[i - 1].
        Vector2[] itemPosition = {new Vector2(0.523f, 0.25f), new Vector2(0.642f, 0.25f),
                                  new Vector2(0.762f, 0.25f), new Vector2(0.523f, 0.396f),
                                  new Vector2(0.645f, 0.396f),new Vector2(0.762f, 0.396f),
                                  new Vector2(0.523f, 0.542f),new Vector2(0.645f, 0.542f), new Vector2(0.762f, 0.542f)};


        float xDisplacement = 0f;

        int numScrolls = (int)System.Math.Ceiling(careTableItems.Count / 3d);

        // With three rows or fewer there is usually no scroll bar, and the grid shifts 0.02 to the
        // right.
        if (numScrolls <= 3)
        {
            xDisplacement = 0.02f;
        }

        // Page p starts at item (p - 1) * 3. With 14 items on page 3 the start is 6, and max is
        // min(9, 14 - 6) = 8 cells.
        int itemIndex = (careTableScrollItemsPage - 1) * 3;

        int max = System.Math.Min(9, careTableItems.Count - (careTableScrollItemsPage - 1) * 3);
        for (int i = 1; i <= max; i++)
        {
            GameInterface.Item item = careTableItems[itemIndex + i - 1];

            string iconId = item.name;


            //check timestamp
            bool locked = (GameInterface.DateTimeToTimestamp(System.DateTime.UtcNow) - item.timeStamp) < item.lockDuration;

            // An item is locked while the time since its timeStamp is below lockDuration. Locked
            // items keep both handlers null, so they can be neither clicked nor dragged.
            Button.Event onReleaseBtn = null;
            Button.Event onMouseOverBtn = null;
            if (!locked)
            {
                onReleaseBtn = delegate () { OnItemClick(iconId); };
                // This handler goes in the second handler slot of CreateCompositionButton, the
                // slot the scroll cursor uses for its press handler, and it calls
                // AttachMouseOverlay. CARE items other than the three curehorse ones are rubbed on
                // the horse (isToMove true). Those three and FEED items are dropped instead.
                onMouseOverBtn = delegate () { AttachMouseOverlay("Objects_atlas", iconId, GameInterface.Item.CARE == item.type && !(iconId.Equals("curehorse_00") || iconId.Equals("curehorse_01") || iconId.Equals("curehorse_02"))); };
            }



            float size_x = 0.115f;
            float size_y = 0.145f;
            Button btn = null;
            if (item.owned)
            {

                btn = InterfaceController.Instance.CreateCompositionButton("Offgame_atlas", "item_small_up", "item_small_up", itemPosition[i - 1][0] + xDisplacement, itemPosition[i - 1][1], size_x, size_y, new Rect(12f, 12f, 4f, 4f), onReleaseBtn, onMouseOverBtn);
                // Buyable owned items show a count badge from the h_itemnumber cut that matches
                // their current count.
                if (item.buyable)
                {
                    careTableItemsOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_itemnumber" + item.count, itemPosition[i - 1][0] + xDisplacement + 0.080f, itemPosition[i - 1][1] - 0.02f));
                }

            }
            else
            {
                // An unowned cell is a plain slot composition with the price button on top, raised
                // 2 in depth.
                careTableItemsOverlays.Add(UIHelper.Instance.CreateComposition("item_small_up", new UIRect(itemPosition[i - 1][0] + xDisplacement, itemPosition[i - 1][1], size_x, size_y)));
                Button btnPrice = UIHelper.Instance.CreateButton("btn_price", itemPosition[i - 1][0] + xDisplacement + 0.0025f,
                    itemPosition[i - 1][1] + 0.095f,item.price.ToString());
                btnPrice.TextDisabledColor = new Color(0.6f,0.6f,0.6f,0.6f);
                btnPrice.Depth += 2;
                // The price button only buys when the item is affordable and the XP level is
                // reached. Otherwise it is disabled, and a transparent button over its hit rect
                // shows the reason as a tooltip, with the level check taking precedence.
                if (item.price <= GameInterface.Instance.Money && GameInterface.Instance.XpLevel >= item.minXpLevel)
                {
                    btnPrice.onRelease = delegate () { OnShopItem(iconId); };
                }
                else {
                    btnPrice.State = Button.StateType.Disabled;
                    Button tooltipButton = UIHelper.Instance.CreateButton("btn_transparent", btnPrice.HitRect,string.Empty);
                    // At tutorial steps 8 and 9 the tooltip button gets no handlers, so no tooltip
                    // appears.
                    if (GameInterface.Instance.TutorialStep != 8 && GameInterface.Instance.TutorialStep != 9) {
                        Debug.Log("QUIQUI" + GameInterface.Instance.TutorialStep);
                        if (GameInterface.Instance.XpLevel < item.minXpLevel) {
                            tooltipButton.onMouseOver = delegate () {InterfaceController.Instance.ShowXpLevelItemTooltip(item.minXpLevel); };
                        } else {
                            tooltipButton.onMouseOver = delegate () {InterfaceController.Instance.ShowNotEnoughMoneyTooltip(); };
                        }
                        tooltipButton.onMouseOut = delegate () {InterfaceController.Instance.HideTooltip(); };
                    }
                    // Tooltip buttons go into careTableItemsBtns so that DestroyCareTableIcons
                    // frees them with the rest.
                    careTableItemsBtns.Add(tooltipButton);
                }
                btn = btnPrice;
            }

            careTableItemsBtns.Add(btn);



            // Fits the icon to the cell, less a 9 px margin on each side, with uniform scaling. On
            // an 800x600 screen the box is 0.115*800 - 18 = 74 by 0.145*600 - 18 = 69, and a
            // 100x50 icon gets min(0.74, 1.38) = 0.74, or 74x37. The leftover width and height are
            // split evenly to centre it.
            Rect ir = UIManager.Instance.GetOverlayRect("Objects_atlas", iconId);

            float margin = 9;
            float paddedWidth = size_x * UnityEngine.Screen.width - 2 * margin;
            float paddedHeight = size_y * UnityEngine.Screen.height - 2 * margin;

            float scaleX = paddedWidth / ir.width;
            float scaleY = paddedHeight / ir.height;

            float scale = System.Math.Min(scaleX, scaleY);

            float width = scale * ir.width / UnityEngine.Screen.width;
            float height = scale * ir.height / UnityEngine.Screen.height;

            float margin_x = (size_x - width) / 2.0f;
            float margin_y = (size_y - height) / 2.0f;

            Overlay ov = InterfaceController.Instance.CreateOverlay("Objects_atlas", iconId, itemPosition[i - 1][0] + xDisplacement + margin_x, itemPosition[i - 1][1] + margin_y, width, height);
            careTableItemsOverlays.Add(ov);

            if (locked)
            {
                Button btnG = InterfaceController.Instance.CreateCompositionButton("Objects_atlas", "item_small_gh", "item_small_gh",
                    itemPosition[i - 1][0] + xDisplacement, itemPosition[i - 1][1], size_x, size_y, new Rect(12f, 12f, 4f, 4f), null, null);

                careTableItemsBtns.Add(btnG);

                // The countdown label is centred on the cell, shifted by 23 and 12 pixels and
                // rounded to whole pixels. It starts at 00:00, and UpdateItemWithTimer writes the
                // remaining time.
                BitmapFontText text = new BitmapFontText();
                text.Font = UIManager.Instance.GetFont("yikes_small_font");

                float xPos = (itemPosition[i - 1][0] + xDisplacement + (size_x * 0.5f)) * UnityEngine.Screen.width-23f;
                float yPos = (itemPosition[i - 1][1] + (size_y * 0.5f)) * UnityEngine.Screen.height -12f;
                text.Text = "00:00";
                text.Position = new Vector2(Mathf.Round(xPos), Mathf.Round(yPos));

                // Keyed by item name, so a name may appear only once between clears.
                itemWithTimerList.Add(iconId, text);
            }



        }

    }


    /*
		DRESS
    */

    public void CreateDressTable()
    {

        // Builds the tabs, mini tabs, background and icon grid for the current tab and mini tab,
        // starting at scroll page 1.
        CreateDressTableTabs();
        CreateDressTableMiniTabs();
        dressTableBg = InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_bg", 0.513f, 0.231f);
        dressTableScrollItemsPage = 1;
        CreateDressTableIcons();
    }


    /// <summary>
    /// Turns the tab and mini tab into a dress type and subtype, fills the grid from
    /// GetDressesByType, and then shows a colour picker. The picker appears only when the subtype
    /// has a palette and the equipped dress has a colour or pattern.
    /// </summary>
    public void CreateDressTableIcons()
    {
        Debug.Log("CreateDressTableIcons  dressTableTab:" + dressTableTab + " dressTableMiniTab:" + dressTableMiniTab);
        List<int> tabType = new List<int> { GameInterface.Dresses.HORSE, GameInterface.Dresses.GIRL, GameInterface.Dresses.WEATHER, GameInterface.Dresses.BACKGROUND };
        int type = tabType[dressTableTab - 1];
        List<int> miniTabSubType = new List<int>();
        // Weather and background have no mini tabs. subType stays -1 for them, and
        // GetDressesByType returns the whole type.
        int subType = -1;
        if (type == GameInterface.Dresses.HORSE)
        {
            miniTabSubType = new List<int> { GameInterface.Dresses.HORSESKIN,
                                              GameInterface.Dresses.HORSECRINE,
                                              GameInterface.Dresses.HORSESOCKS,
                                              GameInterface.Dresses.HORSESADDLE,
                                              GameInterface.Dresses.HORSEADDON};
            // The mini tab order must match the icons in CreateDressTableMiniTabs: skin, crine,
            // socks, saddle, add-on.
            subType = miniTabSubType[dressTableMiniTab - 1];
        }
        else if (type == GameInterface.Dresses.GIRL)
        {
            miniTabSubType = new List<int> { GameInterface.Dresses.HEAD,
                                              GameInterface.Dresses.HAIR,
                                              GameInterface.Dresses.JACKET,
                                              GameInterface.Dresses.JEANS,
                                              GameInterface.Dresses.BOOTS,
                                              GameInterface.Dresses.HATS};
            // The girl mini tab order is head, hair, jacket, jeans, boots, hats, again matching
            // CreateDressTableMiniTabs.
            subType = miniTabSubType[dressTableMiniTab - 1];
        }
        if (subType != -1)
        {
            dressTableItems = GameInterface.Instance.GetDressesByType(type, subType);
        }
        else
        {
            dressTableItems = GameInterface.Instance.GetDressesByType(type, -1);
        }

        FillDressTableIcons();

        //Hair color
        //Jacket/jeans/saddle color
        List<string> colors = new List<string>();
        if (type == GameInterface.Dresses.GIRL)
        {
            //human
            if (subType == GameInterface.Dresses.HAIR)
            {
                // Hair palette. The horse crine palette below is the same list.
                colors = new List<string> { "haircolor_020020090",
                                        "haircolor_096057019",
                                        "haircolor_150124099",
                                        "haircolor_158000093",
                                        "haircolor_158011015",
                                        "haircolor_166124082",
                                        "haircolor_191086148",
                                        "haircolor_191093096",
                                        "haircolor_242101034",
                                        "haircolor_246153109",
                                        "haircolor_250180143",
                                        "haircolor_250200100",
                                        "haircolor_255215000",
                                        "haircolor_255250187",
                                        "haircolor_000000000" };
            }
            else if (subType == GameInterface.Dresses.JACKET || subType == GameInterface.Dresses.JEANS)
            {
                // Jacket and jeans get the 15 plain colours plus 15 patterns. Horse socks and
                // saddle use the same list.
                colors = new List<string> { "dresscolor_000192255",
                                        "dresscolor_000198144",
                                        "dresscolor_003000133",
                                        "dresscolor_007133000",
                                        "dresscolor_020020020",
                                        "dresscolor_041101189",
                                        "dresscolor_116000133",
                                        "dresscolor_133042000",
                                        "dresscolor_220220210",
                                        "dresscolor_225010051",
                                        "dresscolor_236080029",
                                        "dresscolor_244230035",
                                        "dresscolor_246174001",
                                        "dresscolor_253174226",
                                        "dresscolor_255067192",
                                        "pattern_1",
                                        "pattern_2","pattern_3","pattern_4","pattern_5",
                                        "pattern_6","pattern_7","pattern_8","pattern_9",
                                        "pattern_10","pattern_11","pattern_12","pattern_13",
                                        "pattern_14","pattern_15" };
            }
            else if (subType == GameInterface.Dresses.BOOTS)
            {
                // Boots get only the 15 plain colours and no patterns.
                colors = new List<string> { "dresscolor_000192255",
                                        "dresscolor_000198144",
                                        "dresscolor_003000133",
                                        "dresscolor_007133000",
                                        "dresscolor_020020020",
                                        "dresscolor_041101189",
                                        "dresscolor_116000133",
                                        "dresscolor_133042000",
                                        "dresscolor_220220210",
                                        "dresscolor_225010051",
                                        "dresscolor_236080029",
                                        "dresscolor_244230035",
                                        "dresscolor_246174001",
                                        "dresscolor_253174226",
                                        "dresscolor_255067192"};
            }
        }
        else if (type == GameInterface.Dresses.HORSE)
        {
            //horse
            if (subType == GameInterface.Dresses.HORSECRINE)
            {
                colors = new List<string> { "haircolor_020020090",
                                        "haircolor_096057019",
                                        "haircolor_150124099",
                                        "haircolor_158000093",
                                        "haircolor_158011015",
                                        "haircolor_166124082",
                                        "haircolor_191086148",
                                        "haircolor_191093096",
                                        "haircolor_242101034",
                                        "haircolor_246153109",
                                        "haircolor_250180143",
                                        "haircolor_250200100",
                                        "haircolor_255215000",
                                        "haircolor_255250187",
                                        "haircolor_000000000" };
            }
            else if (subType == GameInterface.Dresses.HORSESOCKS || subType == GameInterface.Dresses.HORSESADDLE)
            {
                colors = new List<string> { "dresscolor_000192255",
                                        "dresscolor_000198144",
                                        "dresscolor_003000133",
                                        "dresscolor_007133000",
                                        "dresscolor_020020020",
                                        "dresscolor_041101189",
                                        "dresscolor_116000133",
                                        "dresscolor_133042000",
                                        "dresscolor_220220210",
                                        "dresscolor_225010051",
                                        "dresscolor_236080029",
                                        "dresscolor_244230035",
                                        "dresscolor_246174001",
                                        "dresscolor_253174226",
                                        "dresscolor_255067192",
                                        "pattern_1",
                                        "pattern_2","pattern_3","pattern_4","pattern_5",
                                        "pattern_6","pattern_7","pattern_8","pattern_9",
                                        "pattern_10","pattern_11","pattern_12","pattern_13",
                                        "pattern_14","pattern_15" };
            }
        }
        

        // The equipped dress of the current type and subtype decides whether a picker is shown and
        // which swatch is marked as selected.
        GameInterface.Dresses equippedDress = GameInterface.Instance.GetEquippedDressByType(type, subType);

        if (colors.Count > 0)
        {

            // The selected swatch name is built from the dress: pattern_ plus the pattern number,
            // or a ComputeColorString colour with haircolor_ for girl hair and horse crine and
            // dresscolor_ for the rest. It must equal a palette name for the selector to show.
            if (equippedDress.hasPattern || equippedDress.hasColor)
            {
                string selectedColor = string.Empty;
                if (equippedDress.hasPattern)
                {
                    selectedColor = "pattern_" + equippedDress.pattern;
                }
                else if (equippedDress.hasColor)
                {
                    selectedColor = GameInterface.Dresses.ComputeColorString(equippedDress.color);
                    if (equippedDress.type == GameInterface.Dresses.GIRL)
                    {
                        if (equippedDress.subType == GameInterface.Dresses.HAIR)
                        {
                            selectedColor = "haircolor_" + selectedColor;
                        }
                        else
                        {
                            selectedColor = "dresscolor_" + selectedColor;
                        }
                    }
                    else
                    {
                        if (equippedDress.subType == GameInterface.Dresses.HORSECRINE)
                        {
                            selectedColor = "haircolor_" + selectedColor;
                        }
                        else
                        {
                            selectedColor = "dresscolor_" + selectedColor;
                        }
                    }
                }
                // The picker's first swatch is at pixel 339, 344.
                CreateColorPicker(colors, 339, 344, selectedColor, equippedDress);
            }
        }
    }

    /// <summary>
    /// Uses the same layout, arrow and scroll-cursor rules as FillCareTableIcons, applied to
    /// dressTableItems and the dress page handlers.
    /// </summary>
    public void FillDressTableIcons()
    {

        bool showbtnup = false;
        bool showbtndn = false;

        if (dressTableScrollItemsPage > 1)
        {
            showbtnup = true;
        }
        if (((dressTableScrollItemsPage - 1) * 3 + 9) < dressTableItems.Count)
        {
            showbtndn = true;
        }

        if (showbtnup)
        {
            btnIconsUp = InterfaceController.Instance.CreateButton("Offgame_atlas", "arrow_scroll_up", "arrow_scroll_up", 0.874f, 0.256f, onPrevIconsPage);
        }

        if (showbtndn)
        {
            btnIconsDn = InterfaceController.Instance.CreateButton("Offgame_atlas", "arrow_scroll_down", "arrow_scroll_down", 0.874f, 0.629f, onNextIconsPage);
        }

        if (showbtnup || showbtndn)
        {
            scrollIconsOverlayBg = new Composition(UIManager.Instance.GetBatch("Offgame_atlas"), DALTETEC.Math.DALTETECMatrix4x4.identity, new Rect(4f, 5f, 2f, 2f), new Rect(564f, 150f, 11f, 145f), UIManager.Instance.GetOverlayRect("Offgame_atlas", "scroll_bg"), true, Color.white);

            int numScrolls = (int)System.Math.Ceiling(dressTableItems.Count / 3d);
            float deltaScroll = 3f / numScrolls;

            float scrollbarHeight = 145f * deltaScroll;

            float deltashift = (145f - scrollbarHeight) * (dressTableScrollItemsPage - 1) / (numScrolls - 3);

            scrollIconsButton = InterfaceController.Instance.CreateCompositionButton("Offgame_atlas", "scroll_bar_cursor", "scroll_bar_cursor", 564f / UnityEngine.Screen.width, (150f + deltashift) / UnityEngine.Screen.height, 11f / UnityEngine.Screen.width, scrollbarHeight / UnityEngine.Screen.height, new Rect(4f, 5f, 2f, 2f), onReleaseDressScrollBar, onPressDressScrollBar);
        }
        UpdateDressTableIcons();

    }

    public void onReleaseDressScrollBar()
    {
        scrollIconsY = -1f;
    }

    public void onPressDressScrollBar()
    {
        scrollIconsY = Input.mousePosition.y;
        Debug.Log("-- onPressDressScrollBar ");
    }

    /// <summary>
    /// Uses the same drag-to-scroll logic as UpdateCareScrollBar, stepping the dress grid one row
    /// per 35% of the cursor height.
    /// </summary>
    public void UpdateDressScrollBar()
    {
        if (scrollIconsY > 0)
        {

            bool showbtnup = false;
            bool showbtndn = false;

            if (dressTableScrollItemsPage > 1)
            {
                showbtnup = true;
            }
            if (((dressTableScrollItemsPage - 1) * 3 + 9) < dressTableItems.Count)
            {
                showbtndn = true;
            }

            int numScrolls = (int)System.Math.Ceiling(dressTableItems.Count / 3d);
            float deltaScroll = 3f / numScrolls;

            float scrollbarHeight = 145f * deltaScroll;

            if (Mathf.Abs(Input.mousePosition.y - scrollIconsY) > (scrollbarHeight * 0.35f))
            {
                if (Input.mousePosition.y > scrollIconsY && showbtnup)
                {
                    onPrevIconsPage();
                    scrollIconsY = Input.mousePosition.y;
                }
                if (Input.mousePosition.y < scrollIconsY && showbtndn)
                {
                    onNextIconsPage();
                    scrollIconsY = Input.mousePosition.y;
                }

            }


            if (!Input.GetMouseButton(0))
            {
                scrollIconsY = -1f;
            }
        }
    }

    /// <summary>
    /// Page steps destroy the icons before the page changes and refill them after it, recreating
    /// the arrows and cursor.
    /// </summary>
    public void onNextIconsPage()
    {
        DestroyDressTableIcons();
        dressTableScrollItemsPage++;
        FillDressTableIcons();
    }

    public void onPrevIconsPage()
    {
        DestroyDressTableIcons();
        dressTableScrollItemsPage--;
        FillDressTableIcons();
    }

    /// <summary>
    /// Creates the visible dress cells. Owned dresses are slot buttons that look pressed when
    /// equipped, and unowned ones show a price button; every cell gets its icon scaled to fit.
    /// </summary>
    public void UpdateDressTableIcons()
    {
        Vector2[] itemPosition = {new Vector2(0.523f, 0.25f), new Vector2(0.642f, 0.25f),
                                  new Vector2(0.762f, 0.25f), new Vector2(0.523f, 0.396f),
                                  new Vector2(0.645f, 0.396f),new Vector2(0.762f, 0.396f),
                                  new Vector2(0.523f, 0.542f),new Vector2(0.645f, 0.542f), new Vector2(0.762f, 0.542f)};

        int itemIndex = (dressTableScrollItemsPage - 1) * 3;

        int max = System.Math.Min(9, dressTableItems.Count - (dressTableScrollItemsPage - 1) * 3);

        float xDisplacement = 0f;

        int numScrolls = (int)System.Math.Ceiling(dressTableItems.Count / 3d);

        if (numScrolls <= 3)
        {
            // Without a scroll bar the dress grid shifts 0.01 to the right, half the care grid's
            // shift.
            xDisplacement = 0.01f;
        }

        for (int i = 1; i <= max; i++)
        {
            string IconId = dressTableItems[itemIndex + i - 1].name;

            Button.Event onReleaseBtn = delegate () { OnItemClick(IconId); };

            float size_x = 0.115f;
            float size_y = 0.145f;

            string btnImg = "item_small_up";

            GameInterface.Dresses g = GameInterface.Instance.GetDressesByName(IconId);

            if (g.equipped){
                Debug.Log("tutStepHorseSelected: "+ tutStepHorseSelected + ", step: " + GameInterface.Instance.TutorialStep);
                // During tutorial step 2, until a horse skin is picked, the equipped horse skin is
                // drawn with the normal slot art instead of the pressed one.
                bool skipDown = (tutStepHorseSelected == false && GameInterface.Instance.TutorialStep == 2 && g.type == GameInterface.Dresses.HORSE && g.subType == GameInterface.Dresses.HORSESKIN);
                if (!skipDown) {
                    btnImg = "item_small_dn";
                }
            }

            Button btn = null;
            if (g.owned)
            {
                btn = InterfaceController.Instance.CreateCompositionButton("Offgame_atlas", btnImg, btnImg, itemPosition[i - 1][0] + xDisplacement, itemPosition[i - 1][1], size_x, size_y, new Rect(12f, 12f, 4f, 4f), onReleaseBtn, null);
            }
            else
            {

                dressTableItemsOverlays.Add(UIHelper.Instance.CreateComposition("item_small_up", new UIRect(itemPosition[i - 1][0] + xDisplacement, itemPosition[i - 1][1], size_x, size_y)));
                Button btnPrice = UIHelper.Instance.CreateButton("btn_price", itemPosition[i - 1][0] + xDisplacement + 0.0025f,
                    itemPosition[i - 1][1] + 0.095f, g.price.ToString());
                btnPrice.TextDisabledColor = new Color(0.6f, 0.6f, 0.6f, 0.6f);
                btnPrice.Depth += 2;
                if (g.price <= GameInterface.Instance.Money && GameInterface.Instance.XpLevel >= g.minXpLevel)
                {
                    btnPrice.onRelease = delegate () { OnShopItem(IconId); };
                }
                else {
                    btnPrice.State = Button.StateType.Disabled;
                    Button tooltipButton = UIHelper.Instance.CreateButton("btn_transparent", btnPrice.HitRect, string.Empty);
                    // At tutorial step 2 the tooltip button gets no handlers.
                    if (GameInterface.Instance.TutorialStep != 2) {
                        if (GameInterface.Instance.XpLevel < g.minXpLevel) {
                            tooltipButton.onMouseOver = delegate () { InterfaceController.Instance.ShowXpLevelItemTooltip(g.minXpLevel); };
                        } else {
                            tooltipButton.onMouseOver = delegate () { InterfaceController.Instance.ShowNotEnoughMoneyTooltip(); };
                        }
                        
                        tooltipButton.onMouseOut = delegate () { InterfaceController.Instance.HideTooltip(); };
                    }
                    dressTableItemsBtns.Add(tooltipButton);
                }
                btn = btnPrice;

            }
            dressTableItemsBtns.Add(btn);



            // A name whose first underscore token is the word empty uses the shared empty icon
            // cut.
            string[] s = IconId.Split('_');

            string iconName = IconId;

            if (s[0].Equals("empty"))
            {
                iconName = "empty";
            }
            


            // Uses the same fit-to-cell scaling as the care grid: a 9 px margin, uniform scaling
            // and centring.
            Rect ir = UIManager.Instance.GetOverlayRect("Objects_atlas", iconName);

            float margin = 9;
            float paddedWidth = size_x * UnityEngine.Screen.width - 2 * margin;
            float paddedHeight = size_y * UnityEngine.Screen.height - 2 * margin;

            float scaleX = paddedWidth / ir.width;
            float scaleY = paddedHeight / ir.height;

            float scale = System.Math.Min(scaleX, scaleY);

            float width = scale * ir.width / UnityEngine.Screen.width;
            float height = scale * ir.height / UnityEngine.Screen.height;

            float margin_x = (size_x - width) / 2.0f;
            float margin_y = (size_y - height) / 2.0f;

            Overlay ov = InterfaceController.Instance.CreateOverlay("Objects_atlas", iconName, itemPosition[i - 1][0] + xDisplacement + margin_x, itemPosition[i - 1][1] + margin_y, width, height);
            dressTableItemsOverlays.Add(ov);
        }
    }



    /// <summary>
    /// Drops the first token of an underscore-separated name and keeps at most the next two.
    /// girl_jeans_03 gives jeans_03, horse_saddle_01 gives saddle_01, and bg_1 gives 1. A name with
    /// no underscore has no token 1, and the indexing throws.
    /// </summary>
    public static string GetIdFromItemName(string itemName)
    {
        string[] tokens = itemName.Split('_');
        if (tokens.Length > 2)
            return tokens[1] + "_" + tokens[2];
        return tokens[1];
    }

    /// <summary>
    /// Equips a dress on the player model. It returns unless the dress page is current and
    /// _assetComponent is set. Replace dresses swap a whole model on a bone, addon dresses hide a
    /// group and show one asset, and the rest recolour an existing part. The dress is then marked
    /// equipped, weather and background apply their scene change, and the icons and picker are
    /// rebuilt.
    /// </summary>
    public void OnItemClick(string itemId)
    {
        if (InterfaceController.Instance.State != InterfaceController.DressPage)
        {
            return;
        }

        Debug.Log("OnItemClick " + itemId + " " + _assetComponent);

        if (null != _assetComponent)
        {
            GameInterface.Dresses d = GameInterface.Instance.GetDressesByName(itemId);

            bool markSelection = false;
            // The first horse skin clicked during tutorial step 2 reveals the horse and marks the
            // selection, even when it is the skin already equipped.
            if (GameInterface.Instance.TutorialStep == 2 && tutStepHorseSelected == false && d.type == GameInterface.Dresses.HORSE && d.subType == GameInterface.Dresses.HORSESKIN) {
                tutStepHorseSelected = true;
                markSelection = true;
                GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().ShowHorse();
            }

            // Clicking the equipped dress leaves the model unchanged. The grid is rebuilt only
            // when the tutorial mark was just set, so the skin redraws pressed.
            if (d.equipped)
            {
                if (markSelection) {
                    DestroyColorPicker();
                    DestroyDressTableIcons();
                    CreateDressTableIcons();
                }
                return;
            }
            string partBone = string.Empty;
            // partModel is the name without its first token, so horse_socks_02 gives socks_02.
            // partBone names the asset group: girl, horse, saddle or horsehair, and it stays empty
            // for weather and background.
            string partModel = GetIdFromItemName(d.name);

            switch (d.type)
            {
                case GameInterface.Dresses.GIRL:
                    partBone = "girl";
                    break;
                case GameInterface.Dresses.HORSE:

                    partBone = "horse";

                    if (d.subType == GameInterface.Dresses.HORSESADDLE)
                    {

                        partBone = "saddle";

                    }
                    else if (d.subType == GameInterface.Dresses.HORSECRINE)
                    {
                        partBone = "horsehair";
                    }

                    break;
            }
            // HORSEADDON overrides both flags: an add-on with an empty bone is handled as an
            // addon, and one with a bone as a replace.
            bool replace = d.subType == GameInterface.Dresses.HAIR || d.subType == GameInterface.Dresses.HATS;

            bool addon = (d.subType == GameInterface.Dresses.HORSESOCKS || d.subType == GameInterface.Dresses.HORSESADDLE);
            if (d.subType == GameInterface.Dresses.HORSEADDON)
            {
                if (d.bone.Equals(string.Empty))
                {
                    replace = false; addon = true;
                }
                else
                {
                    replace = true; addon = false;
                }

            }

            if (replace)
            {

                GameInterface.Dresses equippedDress = GameInterface.Instance.GetEquippedDressByType(d.type, d.subType);
                {
                    // Selecting a different dress in a replace slot removes the old model and
                    // places the new one.
                    if (equippedDress != d)
                    {
                        if (d.type == GameInterface.Dresses.GIRL)
                        {
                            // For girl models the old one is removed unless it is the none entry
                            // or has no model. The new one is placed only if it has a model, and
                            // it is then tinted with its stored colour.
                            if (!equippedDress.name.Equals("none") && !equippedDress.model.Equals(string.Empty))
                                _assetComponent.RemoveAsset(equippedDress.bone, equippedDress.model);

                            if (!d.model.Equals(string.Empty))
                            {
                                _assetComponent.PlaceAsset(d.bone, d.model, false);

                                _assetComponent.ColorAsset(d.bone, d.model, d.color);
                            }
                        }
                        else
                        {
                            // For horse add-ons, an equipped add-on without a bone is hidden
                            // through the add group, and one with a bone is removed from its bone.
                            if (equippedDress.bone.Equals(string.Empty))
                            {
                                _assetComponent.HideAssetGroup("add");
                            }
                            else
                            {
                                Debug.Log("remove: " + equippedDress.bone + ", " + equippedDress.model);
                                _assetComponent.RemoveAsset(equippedDress.bone, equippedDress.model);
                            }

                            _assetComponent.PlaceAsset(d.bone, d.model);
                        }
                    }
                }
            }
            else if (addon)
            {
                Debug.Log("id: " + partModel);
                // A partModel with two or more tokens names a variant in a group: socks_02 hides
                // the socks group and then shows socks_02. A single token clears the slot instead.
                string[] tokens = partModel.Split('_');
                if (tokens.Length > 1)
                {
                    if (d.subType == GameInterface.Dresses.HORSEADDON)
                    {
                        GameInterface.Dresses equippedDress = GameInterface.Instance.GetEquippedDressByType(d.type, d.subType);
                        if (!equippedDress.bone.Equals(string.Empty))
                        {
                            _assetComponent.RemoveAsset(equippedDress.bone, equippedDress.model);
                        }
                        else
                        {
                            _assetComponent.HideAssetGroup(tokens[0]);
                        }
                    }
                    else
                    {
                        _assetComponent.HideAssetGroup(tokens[0]);
                    }
                    // add_01, add_02 and add_17 are drawn as sets: add_01 or add_17 together with
                    // add_02, plus ribbon and stripe variants. add_17 sets only a stripe.
                    if (partModel.Equals("add_01") || partModel.Equals("add_02") || partModel.Equals("add_17")) {
                        if (partModel.Equals("add_17")) {
                            _assetComponent.ShowAsset("add_17");
                        } else {
                            _assetComponent.ShowAsset("add_01");
                        }
                        _assetComponent.ShowAsset("add_02");
                        if (partModel.Equals("add_01")) {
                            _assetComponent.SetAsset("ribbon", "ribbon_01", Color.white);
                            _assetComponent.SetAsset("stripe", "stripe_01", Color.white);
                        } else if (partModel.Equals("add_02")) {
                            _assetComponent.SetAsset("ribbon", "ribbon_02", Color.white);
                            _assetComponent.SetAsset("stripe", "stripe_03", Color.white);
                        } else {
                            _assetComponent.SetAsset("stripe", "stripe_02", Color.white);
                        }
                    } else {
                        _assetComponent.ShowAsset(partModel);

                        // A saddle is two assets, saddle_01 and saddle_02, and each gets the dress
                        // colour and then its pattern. Other addons set colour and then pattern on
                        // partBone and partModel.
                        if (partBone.Equals("saddle"))
                        {
                            _assetComponent.SetAsset("saddle_01", "saddle_01", d.color);
                            _assetComponent.SetAsset("saddle_01", "saddle_01", d.pattern);

                            _assetComponent.SetAsset("saddle_02", "saddle_02", d.color);
                            _assetComponent.SetAsset("saddle_02", "saddle_02", d.pattern);
                        }
                        else {
                            _assetComponent.SetAsset(partBone, partModel, d.color);
                            _assetComponent.SetAsset(partBone, partModel, d.pattern);
                        }
                    }
                }
                else
                {

                    // A single-token addon removes the equipped model or hides the group named by
                    // partModel, and shows nothing new.
                    GameInterface.Dresses equippedDress = GameInterface.Instance.GetEquippedDressByType(d.type, d.subType);
                    if (!equippedDress.bone.Equals(string.Empty))
                    {
                        _assetComponent.RemoveAsset(equippedDress.bone, equippedDress.model);
                    }
                    else
                    {
                        _assetComponent.HideAssetGroup(partModel);
                    }
                }
            }
            else
            {
                // Parts already on the model are only retinted: with the pattern if the dress has
                // one, otherwise with its colour.
                if (d.hasPattern)
                {

                    _assetComponent.SetAsset(partBone, partModel, d.pattern);
                }
                else
                {

                    _assetComponent.SetAsset(partBone, partModel, d.color);
                }

                string[] tokens = partModel.Split('_');
                // jeans_03 shows the add_pla_1 extra, and any other jeans hide the add_pla group.
                if (tokens[0].Equals("jeans"))
                {
                    if (partModel.Equals("jeans_03"))
                    {
                        _assetComponent.ShowAsset("add_pla_1");
                    }
                    else
                    {
                        _assetComponent.HideAssetGroup("add_pla");
                    }

                }
            }

            // The equip state is stored only after the model changes, which read the previously
            // equipped dress through GetEquippedDressByType.
            GameInterface.Instance.EquippDress(d);

            //WEATHER
            if (d.type == GameInterface.Dresses.WEATHER)
            {
                // Weather items are matched by exact name. Any other weather name keeps the
                // current weather, which is still copied into GameInterface.
                if(itemId == "weather_sunny")
                {
                    WeatherManager.Instance.Weather = WeatherManager.WeatherType.Midday;
                }
                else if(itemId == "weather_raining")
                {
                    WeatherManager.Instance.Weather = WeatherManager.WeatherType.Rain;
                }
                else if(itemId == "weather_dusk")
                {
                    WeatherManager.Instance.Weather = WeatherManager.WeatherType.Sunset;
                }
                GameInterface.Instance.WeatherType = WeatherManager.Instance.Weather;
                Debug.Log("SETTATO METEO");
               
            }

            //BACKGROUND
            if (d.type == GameInterface.Dresses.BACKGROUND)
            {
                int backgroundIndex = 0;
                // Background names bg_0 to bg_5 map to stable positions 0 to 5, and an unknown
                // name falls back to 0.
                if (itemId == "bg_0") {
                    backgroundIndex = 0;
                } else if (itemId == "bg_1") {
                    backgroundIndex = 1;
                } else if (itemId == "bg_2") {
                    backgroundIndex = 2;
                } else if (itemId == "bg_3") {
                    backgroundIndex = 3;
                } else if (itemId == "bg_4") {
                    backgroundIndex = 4;
                } else if (itemId == "bg_5") {
                    backgroundIndex = 5;
                }

                GameObject.Find("Player").GetComponent<LocationsComponent>().SetStablePosition(backgroundIndex);

                // Re-assigns the current weather value after the stable position changes.
                WeatherManager.Instance.Weather = WeatherManager.Instance.Weather;
                Debug.Log("SETTATO BACKGROUND");
            }


            // The picker and icons are rebuilt because equipping changes which cell looks pressed
            // and which swatch is selected.
            DestroyColorPicker();

            DestroyDressTableIcons();
            CreateDressTableIcons();

            // Only a change of horse skin updates the horse stats.
            if (d.subType == GameInterface.Dresses.HORSESKIN){
                GameInterface.Instance.UpdateHorseStats();
            }
        }
        
        InterfaceController.Instance.HideUnpausePopup();
    }





    /// <summary>
    /// Draws the vertical column of mini tabs on the right: five for the horse tab and six for the
    /// girl tab. Weather and background get none, because their icon array stays empty.
    /// </summary>
    public void CreateDressTableMiniTabs()
    {
        float[] itemPosition = {0.233f,
                               0.319f,
                               0.404f,
                               0.49f,
                               0.575f,
                               0.66f};
        string[] miniTabIcons = new string[0];

        if (dressTableTab == 1)
        {
            miniTabIcons = new string[]{"horse_skin_00",
                                       "horse_crine",
                                       "horse_socks_01",
                                       "horse_saddle_01",
                                       "horse_add_03"};
        }
        else if (dressTableTab == 2)
        {
            miniTabIcons = new string[]{"girl_head_00",
                                       "girl_hair_01",
                                       "girl_jacket_01",
                                       "girl_jeans_00",
                                       "girl_boots_00",
                                       "girl_hats_00"};
        }


        for (int i = 1; i <= miniTabIcons.Length; i++)
        {
            float xPos = 0.888f + 0.010f;
            // The selected mini tab is an overlay that cannot be clicked, drawn 0.0105 further
            // right than the buttons at 0.898.
            if (i == dressTableMiniTab)
            {
                xPos = 0.898f + 0.0105f;
                Overlay ov = InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "minitab", xPos, itemPosition[i - 1]);
                dressTableMinitabsOverlays.Add(ov);
            }
            else
            {
                int miniTab = i;
                // miniTab is copied per iteration so each mini tab handler receives its own index.
                Button.Event onReleaseBtn = delegate () { onMinitabRelease(miniTab); };
                Button btn = InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "minitab", "minitab",
                    xPos, itemPosition[i - 1], onReleaseBtn);
                dressTableMinitabsBtns.Add(btn);
            }

            Overlay iconoverlay = InterfaceController.Instance.CreateOverlay("Objects_atlas", miniTabIcons[i - 1], xPos + 0.022f, itemPosition[i - 1] + 0.0075f);
            dressTableMinitabsOverlays.Add(iconoverlay);



            //resize
            float paddedWidth = 55f;
            float paddedHeight = 30f;

            // Icons are scaled uniformly to fit a 55 by 30 box in ScreenRect units. A 110 by 40
            // icon gets min(0.5, 0.75) = 0.5, becomes 55 by 20, and keeps its top-left corner.
            float scaleX = paddedWidth / iconoverlay.ScreenRect.width;
            float scaleY = paddedHeight / iconoverlay.ScreenRect.height;

            float scale = System.Math.Min(scaleX, scaleY);

            iconoverlay.ScreenRect = new Rect(iconoverlay.ScreenRect.xMin, iconoverlay.ScreenRect.yMin, iconoverlay.ScreenRect.width * scale, iconoverlay.ScreenRect.height * scale);

        }
    }

    /// <summary>
    /// Unlike the care version, this leaves itemWithTimerList alone, since dress cells have no
    /// countdowns.
    /// </summary>
    public void DestroyDressTableIcons()
    {
        foreach (Button b in dressTableItemsBtns)
        {
            UIManager.Instance.DestroyButton(b);
        }
        dressTableItemsBtns.Clear();
        foreach (UIElement o in dressTableItemsOverlays)
        {
            o.Destroy();
        }
        dressTableItemsOverlays.Clear();
        if(btnIconsUp != null)
        {
            UIManager.Instance.DestroyButton(btnIconsUp);
            btnIconsUp = null;
        }
        if(btnIconsDn != null)
        {
            UIManager.Instance.DestroyButton(btnIconsDn);
            btnIconsDn = null;
        }

        if (scrollIconsButton != null)
        {
            scrollIconsOverlayBg.Destroy();
            scrollIconsOverlayBg = null;
            UIManager.Instance.DestroyButton(scrollIconsButton);
            scrollIconsButton = null;
        }
    }
    public void DestroyDressTableMiniTabs()
    {
        foreach (Button b in dressTableMinitabsBtns)
        {
            UIManager.Instance.DestroyButton(b);
        }
        dressTableMinitabsBtns.Clear();
        foreach (Overlay o in dressTableMinitabsOverlays)
        {
            o.Destroy();
        }
        dressTableMinitabsOverlays.Clear();
    }


    /// <summary>
    /// Rebuilds the whole dress table for the new mini tab and keeps dressTableTab.
    /// </summary>
    public void onMinitabRelease(int miniTabValue)
    {
        Debug.Log("onMinitabRelease " + miniTabValue);
        DestroyDressTable();
        dressTableMiniTab = miniTabValue;
        CreateDressTable();
        HorseEventingSounds.Instance.PlayClickSound();

        InterfaceController.Instance.HideUnpausePopup();
    }



    /// <summary>
    /// The active tab is an overlay and the other three are buttons. Position 1 uses start art,
    /// position 4 uses end art, and each layout wires a handler to every other tab.
    /// </summary>
    public void CreateDressTableTabs()
    {

        if (dressTableTab == 1)
        {
            Debug.Log("*** dressTableTab 1");
            dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_start_up", 0.513f, 0.123f));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_dn", "tab_dn", 0.614f, 0.123f, onTab2Release));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_dn", "tab_dn", 0.713f, 0.123f, onTab3Release));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_end_dn", "tab_end_dn", 0.811f, 0.123f, onTab4Release));
        }
        else if (dressTableTab == 2)
        {
            Debug.Log("*** dressTableTab 2");
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_start_dn", "tab_start_dn", 0.513f, 0.123f, onTab1Release));
            dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_up", 0.614f, 0.123f));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_dn", "tab_dn", 0.713f, 0.123f, onTab3Release));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_end_dn", "tab_end_dn", 0.811f, 0.123f, onTab4Release));

        }
        else if (dressTableTab == 3)
        {
            Debug.Log("*** dressTableTab 3");
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_start_dn", "tab_start_dn", 0.513f, 0.123f, onTab1Release));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_dn", "tab_dn", 0.614f, 0.123f, onTab2Release));
            dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_up", 0.713f, 0.123f));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_end_dn", "tab_end_dn", 0.811f, 0.123f, onTab4Release));
        }
        else if (dressTableTab == 4)
        {
            Debug.Log("*** dressTableTab 4");
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_start_dn", "tab_start_dn", 0.513f, 0.123f, onTab1Release));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_dn", "tab_dn", 0.614f, 0.123f, onTab2Release));
            dressTableBtns.Add(InterfaceController.Instance.CreateButton("OffgameAdd_atlas", "tab_dn", "tab_dn", 0.713f, 0.123f, onTab3Release));
            dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("OffgameAdd_atlas", "tab_end_up", 0.811f, 0.123f));

        }


        dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", "tabicon_horse", 0.53f, 0.127f));
        dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", "tabicon_girl", 0.633f, 0.127f));
        dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", "tabicon_weather", 0.722f, 0.127f));
        dressTableOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", "tabicon_background", 0.828f, 0.127f));
    }
    public void DestroyDressTableTabs()
    {
        foreach (Button b in dressTableBtns)
        {
            UIManager.Instance.DestroyButton(b);
        }
        dressTableBtns.Clear();
        foreach (Overlay o in dressTableOverlays)
        {
            o.Destroy();
        }
        dressTableOverlays.Clear();
    }

    /// <summary>
    /// Tab switches reset the mini tab to 1, since the horse tab has five mini tabs and the girl
    /// tab six.
    /// </summary>
    public void onTab1Release()
    {
        DestroyDressTable();
        dressTableTab = 1;
        dressTableMiniTab = 1;
        CreateDressTable();
        HorseEventingSounds.Instance.PlayClickSound();

        InterfaceController.Instance.HideUnpausePopup();
    }
    public void onTab2Release()
    {
        DestroyDressTable();
        dressTableTab = 2;
        dressTableMiniTab = 1;
        CreateDressTable();
        HorseEventingSounds.Instance.PlayClickSound();

        InterfaceController.Instance.HideUnpausePopup();
    }
    public void onTab3Release()
    {
        DestroyDressTable();
        dressTableTab = 3;
        dressTableMiniTab = 1;
        CreateDressTable();
        InterfaceController.Instance.HideUnpausePopup();
        HorseEventingSounds.Instance.PlayClickSound();
    }
    public void onTab4Release()
    {
        DestroyDressTable();
        dressTableTab = 4;
        dressTableMiniTab = 1;
        CreateDressTable();
        HorseEventingSounds.Instance.PlayClickSound();

        InterfaceController.Instance.HideUnpausePopup();
    }

    /// <summary>
    /// Like DestroyCareTable, this uses dressTableBg directly, so CreateDressTable must have run.
    /// It also frees the colour picker.
    /// </summary>
    public void DestroyDressTable()
    {		
        dressTableBg.Destroy();
        dressTableBg = null;
        DestroyDressTableTabs();
        DestroyDressTableMiniTabs();
        DestroyDressTableIcons();
        DestroyColorPicker();
    }


    /// <summary>
    /// Lays out one button per palette entry, ten per row, 24 px apart across and 22 px apart down
    /// from (startx, starty), then divides by the screen size. Entry 13 is at column 2, row 1: x =
    /// 339 + 48 = 387 and y = 344 + 22 = 366. The entry named selectedColor gets a selector overlay
    /// 2 px to its left.
    /// </summary>
    public void CreateColorPicker(List<string> colors, float startx, float starty, string selectedColor, GameInterface.Dresses dresses)
    {
        Debug.Log("CreateColorPicker " + selectedColor);
        for (int i = 1; i <= colors.Count; i++)
        {
            float xPos = (startx + ((i - 1) % 10) * 24) / Screen.width;
            float yPos = (starty + ((i - 1) / 10) * 22) / Screen.height;
            string partColor = colors[i - 1];
            // Each swatch handler captures its own copy of partColor together with the dress, and
            // passes both to onColorPickerRelease.
            Button.Event onReleaseBtn = delegate () { onColorPickerRelease(partColor, dresses); };
            Button btn = InterfaceController.Instance.CreateButton("Offgame_atlas", colors[i - 1], colors[i - 1], xPos, yPos, onReleaseBtn);
            colorPickerBtns.Add(btn);
            if (colors[i - 1] == selectedColor)
            {
                colorPickerOverlays.Add(InterfaceController.Instance.CreateOverlay("Offgame_atlas", "haircolor_SELECTOR", xPos-(2/(float)Screen.width), yPos));
            }
        }
    }
    /// <summary>
    /// Applies a swatch to the dress. For a colour name, ColorStringToColor parses the second token
    /// and ColorDress stores it. For a pattern name, int.Parse reads the number and PatternDress
    /// stores it. The model is then updated, the grid and picker are rebuilt, and the player prefs
    /// are saved.
    /// </summary>
    public void onColorPickerRelease(string colorId, GameInterface.Dresses dresses)
    {
        string[] tokens = colorId.Split('_');
        if (!tokens[0].Equals("pattern"))
        {

            GameInterface.Instance.ColorDress(dresses, GameInterface.Dresses.ColorStringToColor(tokens[1]));

            // Hair and hats are whole models, so the colour goes straight to their bone and model.
            bool replace = dresses.subType == GameInterface.Dresses.HAIR || dresses.subType == GameInterface.Dresses.HATS;

            if (replace)
            {
                _assetComponent.ColorAsset(dresses.bone, dresses.model, dresses.color);
            }
            else
            {
                string partBone = string.Empty;
                string partModel = GetIdFromItemName(dresses.name);
                switch (dresses.type)
                {
                    case GameInterface.Dresses.GIRL:
                        partBone = "girl";
                        break;
                    case GameInterface.Dresses.HORSE:
                        partBone = "horse";
                        if (dresses.subType == GameInterface.Dresses.HORSESADDLE)
                        {

                            // The saddle bone comes from the name: horse_saddle_01 gives
                            // saddle_01, so the name needs at least three tokens.
                            string[] nameTokens = dresses.name.Split('_');

                            partBone = nameTokens[1] + "_" + nameTokens[2];
                        }
                        else if (dresses.subType == GameInterface.Dresses.HORSESOCKS)
                        {
                            partBone = "socks";
                        }
                        else if (dresses.subType == GameInterface.Dresses.HORSECRINE)
                        {
                            // A crine colour targets the crine model on the horsehair bone, not
                            // the id from the name.
                            partBone = "horsehair";
                            partModel = "crine";
                        }
                        break;
                }


                _assetComponent.SetAsset(partBone, partModel, dresses.color);
            }
        }
        else
        {
            // int.Parse throws if the token after pattern_ is not a number. The palettes list
            // pattern_1 to pattern_15.
            int pattern = int.Parse(tokens[1]);

            GameInterface.Instance.PatternDress(dresses, pattern);

            string partBone = string.Empty;
            string partModel = GetIdFromItemName(dresses.name);

            switch (dresses.type)
            {
                case GameInterface.Dresses.GIRL:
                    partBone = "girl";
                    break;
                case GameInterface.Dresses.HORSE:
                    partBone = "horse";

                    if (dresses.subType == GameInterface.Dresses.HORSESADDLE)
                    {

                        string[] nameTokens = dresses.name.Split('_');

                        partBone = nameTokens[1] + "_" + nameTokens[2];
                    }
                    else if (dresses.subType == GameInterface.Dresses.HORSESOCKS)
                    {
                        partBone = "socks";
                    }
                    else if (dresses.subType == GameInterface.Dresses.HORSECRINE)
                    {
                        partBone = "horsehair";
                        partModel = "crine";
                    }
                    break;
            }
            _assetComponent.SetAsset(partBone, partModel, pattern);

        }
        DestroyColorPicker();
        DestroyDressTableIcons();
        CreateDressTableIcons();
        HorseEventingSounds.Instance.PlayClickSound();

        GameInterface.Instance.SavePlayerPrefs();
    }
    public void DestroyColorPicker()
    {
        foreach (Button b in colorPickerBtns)
        {
            UIManager.Instance.DestroyButton(b);
        }
        colorPickerBtns.Clear();
        foreach (Overlay o in colorPickerOverlays)
        {
            o.Destroy();
        }
        colorPickerOverlays.Clear();
    }





    /// <summary>
    /// Runs whenever time is greater than the value stored at the last run. For each countdown
    /// label it reads the item's time since timeStamp: items past lockDuration are collected, and
    /// the rest get their remaining time as text. If any item expired, the care grid is rebuilt so
    /// that item becomes usable.
    /// </summary>
    protected void UpdateItemWithTimer(float time)
    {
        if (time > updateItemWithTimerTimer)
        {
            // Expired keys are collected first, because a Dictionary cannot be changed while it is
            // being enumerated.
            List<string> removeItemsList = new List<string>();
            foreach (KeyValuePair<string, BitmapFontText> kvp in itemWithTimerList)
            {


                GameInterface.Item itemInstance = GameInterface.Instance.GetItemByName(kvp.Key);

                int timePassed = (int)(GameInterface.DateTimeToTimestamp(System.DateTime.UtcNow) - itemInstance.timeStamp);

                if (timePassed >= itemInstance.lockDuration)
                {
                    removeItemsList.Add(kvp.Key);
                }
                else
                {

                    Vector2 position = kvp.Value.Position;
                    // The position is read before the text change and written back after it, so
                    // the label stays at its cell.
                    kvp.Value.Text = StringUtils.SecondsToTime(
                        itemInstance.lockDuration - timePassed, false);
                    kvp.Value.Position = position;
                }

            }

            // The rebuild depends on the first expired item's type. FEED and CARE both refill the
            // current care page.
            if (removeItemsList.Count > 0)
            {
                int itemType = GameInterface.Instance.GetItemByName(removeItemsList[0]).type;

                if (itemType == GameInterface.Item.FEED)
                {
                    DestroyCareTableIcons();
                    FillCareTableIcons();
                }
                else if (itemType == GameInterface.Item.CARE)
                {
                    DestroyCareTableIcons();
                    FillCareTableIcons();
                }
            }

            // The rebuild empties itemWithTimerList and refills it, so some of these keys may
            // already be gone. Remove returns false for a missing key without throwing.
            foreach (string s in removeItemsList)
            {
                itemWithTimerList.Remove(s);
            }

            updateItemWithTimerTimer = time;
        }
    }

    /// <summary>
    /// Frees every countdown label and empties the dictionary, so the next fill can Add the same
    /// names again.
    /// </summary>
    protected void DestroyItemWithTimer()
    {
        foreach (KeyValuePair<string, BitmapFontText> kvp in itemWithTimerList)
        {
            kvp.Value.Destroy();
        }
        itemWithTimerList.Clear();
    }



    //***	EVENTS
    protected void onDressRelease()
    {
        // The menu handlers switch InterfaceController.State to the chosen page and play a click
        // sound.
        Debug.Log("onDressRelease");
        InterfaceController.Instance.State = InterfaceController.DressPage;
        HorseEventingSounds.Instance.PlayClickSound();
    }
    protected void onCareRelease()
    {
        Debug.Log("onCareRelease");
        InterfaceController.Instance.State = InterfaceController.CarePage;
        HorseEventingSounds.Instance.PlayClickSound();
    }
    protected void onFeedRelease()
    {
        Debug.Log("onFeedRelease");
        InterfaceController.Instance.State = InterfaceController.FeedPage;
        HorseEventingSounds.Instance.PlayClickSound();
    }




    /// <summary>
    /// The rotate handlers only set buttonRotate. HorseRotationUpdate applies it each frame until
    /// onReleaseLeftRight clears it.
    /// </summary>
    protected void onRotateLeft()
    {
        HorseEventingSounds.Instance.PlayClickSound();
        buttonRotate = -1;
    }

    protected void onRotateRight()
    {
        HorseEventingSounds.Instance.PlayClickSound();
        buttonRotate = 1;
    }

    protected void onReleaseLeftRight()
    {
        buttonRotate = 0;
    }

    protected void onShopRelease()
    {
        Debug.Log("onShopRelease");
        InterfaceController.Instance.State = InterfaceController.ShopPage;
        HorseEventingSounds.Instance.PlayClickSound();
    }
    protected void onEventsRelease()
    {
        Debug.Log("onEventsRelease");
        // At tutorial step 4, the tutorial advances before the page switches to events.
        if (GameInterface.Instance.TutorialStep == 4) {
            GameInterface.Instance.NextTutorialStep();
        }
        InterfaceController.Instance.State = InterfaceController.EventPage;
        HorseEventingSounds.Instance.PlayClickSound();
    }
    public void onAchievementsRelease()
    {
        Debug.Log("onAchievementsRelease");
        InterfaceController.Instance.State = InterfaceController.AchievementsPage;
        HorseEventingSounds.Instance.PlayClickSound();
    }
    public void onSettingsRelease()
    {
        Debug.Log("onSettingsRelease");
        InterfaceController.Instance.State = InterfaceController.SettingsPage;
        HorseEventingSounds.Instance.PlayClickSound();
    }



    /// <summary>
    /// Attaches an item image to the pointer; the care grid cells call it. It replaces any existing
    /// drag image, hides the system cursor, resets the drag state, and for CARE items shows guide
    /// arrows and a drag hint placed by item name. DettachMouseOverlay brings the cursor back and
    /// removes the arrows.
    /// </summary>
    protected void AttachMouseOverlay(string batchName, string cutName, bool isToMove = false)
    {
        //get rect from image
        _mousePosition = Input.mousePosition;
        // Converts the pointer to normalized coordinates with y measured from the top, since
        // Input.mousePosition measures y from the bottom. At a height of 600 px, y 450 becomes
        // (600 - 450) / 600 = 0.25.
        float screenX = _mousePosition.x / Screen.width;
        float screenY = (Screen.height - _mousePosition.y) / Screen.height;

        _imgRect = UIManager.Instance.GetOverlayRect(batchName, cutName);
        float cutRes = 1;

        // Drag images are drawn at half their atlas size, except curehorse_00 and grass, which are
        // drawn at full size.
        if (cutName != "curehorse_00" && cutName != "grass") {
            cutRes = 0.5f;
        }

        

        _scrRect = _imgRect;
        // The rect is centred on the pointer at the cutRes scale. Later frames keep its size and
        // only move it.
        _scrRect.x = screenX - _scrRect.width * cutRes * 0.5f;
        _scrRect.y = screenY - _scrRect.height * cutRes * 0.5f;
        _scrRect = new Rect(_scrRect.xMin, _scrRect.yMin, _scrRect.width * cutRes, _scrRect.height * cutRes);


        OverlaysBatch itemContainerBatch = UIManager.Instance.GetBatch(batchName);
        if (_mouseOverlay != null)
        {
            _mouseOverlay.Destroy();
            DestroyArrowsOverlays();
            Debug.Log("_mouseOverlay DELETED");
        }

        _mouseOverlay = new Overlay(itemContainerBatch, DALTETEC.Math.DALTETECMatrix4x4.identity, _scrRect, _imgRect, Color.white);
        // The glow is created once and reused across drags. It starts hidden, and OnMoveOnPlayer
        // shows it over a valid zone.
        if (_mouseOverlayGlow == null)
        {
            _mouseOverlayGlow = UIHelper.Instance.CreateOverlay("Offgame_atlas", "itemglow", 0.513f, 0.871f);
            Color c = Color.white;
            c.a = 0.7f;
            _mouseOverlayGlow.Color = c;
        }
        _mouseOverlayGlow.Visibility = false;

        Debug.Log("********** HIDE CURSOR");

        Screen.showCursor = false;

        moveToStatTimer = -1f;
        _isToMove = isToMove;
        _prevHitPoint = Vector3.zero;
        _timeMoving = 0;
        // The cut name doubles as the item name. The CARE test below dereferences the result, so
        // only names GetItemByName knows may be attached.
        _currentItem = GameInterface.Instance.GetItemByName(cutName);

        _fxStarted = false;
        _player = GameObject.Find("Player").transform;

        mouseParticle = GameObject.Find("MouseParticle").GetComponent<ParticleSystem>();

        Debug.Log("_currentItem.type" + _currentItem.type + " _currentItem.name " + _currentItem.name);

        // CARE items reset the horse rotation so the guide arrows, which sit at fixed pixel
        // positions, line up with the horse.
        if (_currentItem.type == GameInterface.Item.CARE)
        {

            DestroyArrowsOverlays();
            string[] elements = new string[0];
            Vector2[] position = new Vector2[0];
            Vector2 textPos = Vector2.zero;

            ResetHorseRotation();
            if (_currentItem.name == "toothbrush")
            {
                elements = new string[] { "care_arrows_3"};
                position = new Vector2[] { new Vector2(25f, 255f) };
                textPos = new Vector2(16f, 300f);
            }
            else if (_currentItem.name == "curehorse_01")
            {
                elements = new string[] { "care_arrows_4"};
                position = new Vector2[] {new Vector2(185f, 365f)};
                textPos = new Vector2(150f, 400f);
            }
            else if (_currentItem.name == "curehorse_02")
            {
                elements = new string[] { "care_arrows_4"};
                position = new Vector2[] {new Vector2(85f, 365f) };
                textPos = new Vector2(50f, 400f);
            }
            else if (_currentItem.name == "clamp")
            {
                elements = new string[] { "care_arrows_8", "care_arrows_8"};
                position = new Vector2[] {new Vector2(75f, 390f), new Vector2(188f, 372f) };
                textPos = new Vector2(160f, 400f);
            }
            else if (_currentItem.name == "broom")
            {
                elements = new string[] { "care_arrows_5", "care_arrows_5"};
                position = new Vector2[] {new Vector2(75f, 380f), new Vector2(188f, 362f) };
                textPos = new Vector2(160f, 340f);
            }
            else if (_currentItem.name == "brush")
            {
                elements = new string[] { "care_arrows_6"};
                position = new Vector2[] {new Vector2(115f, 135f) };
                textPos = new Vector2(150f, 150f);
            }

            // Items without a listed hint leave textPos at zero and get no drag text.
            if(Vector2.zero != textPos){
                dragText = new DaltavikBitmapFontText();
                dragText.Font = UIManager.Instance.GetFont("yikes_medium_font");

                dragText.Position = textPos;
                dragText.Text = "{care_drag_text}";
            }


            _arrowsOverlays = new List<Overlay>();
            // Arrow positions are given in pixels and converted to normalized units by dividing by
            // the screen size.
            for (int i = 0; i < elements.Length; i++)
            {
                if (elements[i].Equals("drag_popup"))
                {
                    Overlay ov = InterfaceController.Instance.CreateOverlay("Objects_atlas", elements[i], position[i][0] / Screen.width, position[i][1] / Screen.height);
                    Color c = ov.Color;
                    c.a = 0.5f;
                    ov.Color = c;
                    _arrowsOverlays.Add(ov);
                }
                else
                {
                    _arrowsOverlays.Add(InterfaceController.Instance.CreateOverlay("Objects_atlas", elements[i], position[i][0] / Screen.width, position[i][1] / Screen.height));
                }
            }

        }
        InterfaceController.Instance.HideUnpausePopup();
    }
    List<Overlay> _arrowsOverlays = new List<Overlay>();
    /// <summary>
    /// Frees the guide arrows and the drag hint text. It is called when a drag image is replaced or
    /// detached.
    /// </summary>
    public void DestroyArrowsOverlays()
    {

        Debug.Log("DESTROY ARROWS OVERLAY");
        foreach (Overlay o in _arrowsOverlays)
        {
            o.Destroy();
        }

        _arrowsOverlays.Clear();
        if (dragText != null) {
            dragText.Destroy();
            dragText = null;
        }



    }

    


    /// <summary>
    /// The Player transform. Hit points are converted into its local space to pick a horse zone.
    /// </summary>
    Transform _player;
    Vector3 _prevHitPoint;
    /// <summary>
    /// Accumulated rubbing time, which OnMoveOnPlayer increases by twice the frame time. A CARE rub
    /// item is used up once it exceeds 3.5.
    /// </summary>
    float _timeMoving = 0;
    /// <summary>
    /// True for rub items, which must be moved over the horse while held, and false for items that
    /// are simply dropped.
    /// </summary>
    bool _isToMove;

    /// <summary>
    /// True while the rub effects (particles, care sound, animation) are running. Every stop path
    /// clears it, so the effects start again on the next valid contact.
    /// </summary>
    bool _fxStarted = false;

    /// <summary>
    /// The item being dragged, looked up in AttachMouseOverlay. The drop, move and update methods
    /// all read its type, name and zoneMask.
    /// </summary>
    GameInterface.Item _currentItem;

    /// <summary>
    /// Handles a release over any collider the raycast hits. A FEED item is used at once and shown
    /// in the bucket with the eating animation. A CARE item stops its rub effects, and only the
    /// three curehorse items are applied, when the release point is in their zone. Both types then
    /// rebuild the care grid.
    /// </summary>
    protected void OnDropOnPlayer(RaycastHit hitInfo)
    {
        if (_currentItem.type == GameInterface.Item.FEED)
        {
            _currentItem.UseItem();

            HorseEventingSounds.Instance.PlayEatSound(_currentItem.name);

            GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlayEatAnimation();

            GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("bucket", true);
            // The bucket content is chosen by name: bucket_ followed by the item name.
            GameObject.Find("Player").GetComponent<AssetComponent>().SetAsset("bucket","bucket_"+_currentItem.name, Color.white);

            DestroyCareTableIcons();
            FillCareTableIcons();
        }
        else if (_currentItem.type == GameInterface.Item.CARE)
        {
            if (_fxStarted)
            {
                _fxStarted = false;

                HorseEventingSounds.Instance.StopCareSound();
                mouseParticle.Stop();
            }

            // updateTime false checks the zone without adding rubbing time.
            if (OnMoveOnPlayer(hitInfo, false))
            {

                if (_currentItem.name.Equals("curehorse_00"))
                {
                    _assetComponent.ShowCare("horse_deck");
                    _currentItem.UseItem();

                    HorseEventingSounds.Instance.PlayCareSound("happyness");

                    mouseParticle.GetComponent<ParticlesMaterialSelector>().SetParticleMaterial("hearts");
                    mouseParticle.Play();
                    lastHeartTime = TimeManager.Instance.MasterSource.TotalTime;

                }
                else if (_currentItem.name.Equals("curehorse_01"))
                {
                    _assetComponent.ShowCare("back_band");
                    _currentItem.UseItem();

                    HorseEventingSounds.Instance.PlayCareSound("happyness");
                    mouseParticle.GetComponent<ParticlesMaterialSelector>().SetParticleMaterial("hearts");
                    mouseParticle.Play();
                    lastHeartTime = TimeManager.Instance.MasterSource.TotalTime;
                }
                else if (_currentItem.name.Equals("curehorse_02"))
                {
                    _assetComponent.ShowCare("front_band");
                    _currentItem.UseItem();

                    HorseEventingSounds.Instance.PlayCareSound("happyness");
                    mouseParticle.GetComponent<ParticlesMaterialSelector>().SetParticleMaterial("hearts");
                    mouseParticle.Play();
                    lastHeartTime = TimeManager.Instance.MasterSource.TotalTime;
                }
            }

            DestroyCareTableIcons();
            FillCareTableIcons();


        }
        _mouseOverlayGlow.Visibility = false;
        Debug.Log("HIDE************************");
    }






    /// <summary>
    /// Decides whether a hit point is in a zone the current item accepts, using the point's y and z
    /// in Player local space. It shows the glow to match, and adds rubbing time for a correct point
    /// unless updateTime is false.
    /// </summary>
    protected bool OnMoveOnPlayer(RaycastHit hitInfo, bool updateTime = true)
    {
        bool correctPoint = false;

        Vector3 localHit = _player.InverseTransformPoint(hitInfo.point);

        float yVal = localHit.y;
        float zVal = localHit.z;

        // Rubbing time grows at twice real time, so the 3.5 threshold in UpdateMouseOverlay takes
        // 1.75 s on a correct zone.
        float timeProportion = 2f;

        GameInterface.Item.HorseZone zone = GameInterface.Item.HorseZone.All;
        // Zones by local height: below 0.55 is ground; below 1 are the legs, front for z in (0,
        // 1.1) and rear for z in (-0.7, 0); from 1 to 1.5 is the body, for z in (-0.7, 1.1). The
        // tests add up, so y 0.4 with z 0.5 is both ground and front legs, and either match makes
        // the point correct.
        if (yVal < 0.55f)
        {
            //ground
            zone = GameInterface.Item.HorseZone.Ground;
            // zoneMask is a bit set; a zone counts when it shares a bit with the mask.
            if ((_currentItem.zoneMask & zone) > 0){
                correctPoint = true;
            }
        }
        Debug.Log("MASK" + _currentItem.zoneMask);

        if (yVal < 1f)
        {
            if (zVal < 1.1f && zVal > 0f)
            {
                //front legs
                zone = GameInterface.Item.HorseZone.FrontLegs;
                if ((_currentItem.zoneMask & zone) > 0){
                    correctPoint = true;
                }
            }
            else if (zVal < 0f && zVal > -0.7f)
            {
                //rear legs
                zone = GameInterface.Item.HorseZone.RearLegs;
                if ((_currentItem.zoneMask & zone) > 0){
                    correctPoint = true;
                }
            }
        }
        else if (yVal < 1.5f)
        {
            if (zVal < 1.1f && zVal > -0.7f)
            {
                //body
                zone = GameInterface.Item.HorseZone.Body;
                if ((_currentItem.zoneMask & zone) > 0){
                    correctPoint = true;
                }
            }
        }

        // An item whose mask is exactly Muzzle uses only the muzzle box, y in (1.1, 2) and z in
        // (0.65, 1.3). That result replaces the outcome of the tests above.
        if(_currentItem.zoneMask == GameInterface.Item.HorseZone.Muzzle)
        {
            correctPoint = (yVal > 1.1f && yVal < 2f && zVal < 1.3f && zVal > 0.65f);
        }

        if (correctPoint && updateTime)
        {
            _timeMoving += TimeManager.Instance.MasterSource.DeltaTime * timeProportion;
        }
        else
        {
            // With updateTime false this branch also runs on a correct point, so a drop check
            // stops any running effects.
            if (_fxStarted)
            {
                _fxStarted = false;
                Debug.Log("stop3");
                HorseEventingSounds.Instance.StopCareSound();
                mouseParticle.Stop();

            }
            
        }

        // The glow stays hidden while a dropped item is flying to the stats.
        if (moveToStatTimer < 0f)
        {
            _mouseOverlayGlow.Visibility = correctPoint;
        }
        else
        {
            _mouseOverlayGlow.Visibility = false;
        }

        _prevHitPoint = localHit;
        Debug.Log("zval "+zVal + "yVAl " + yVal);

        return correctPoint;

    }



    /// <summary>
    /// Ends a drag and stops the rub effects. Unless a flight is already running, it stores the
    /// pointer as the flight start and then starts the flight when isCorrect is true, or destroys
    /// the image otherwise. The glow is hidden and the cursor shown in every case.
    /// </summary>
    protected void DettachMouseOverlay(bool isCorrect)
    {
        if (_fxStarted)
        {
            _fxStarted = false;

            HorseEventingSounds.Instance.StopCareSound();
            mouseParticle.Stop();
        }

        if (_mouseOverlay != null && moveToStatTimer < 0f)
        {
            lastMousePoint = _mousePosition;
            if (isCorrect)
            {
                moveToStatTimer = TimeManager.Instance.MasterSource.TotalTime;
            }
            else
            {
                _mouseOverlay.Destroy();
                _mouseOverlay = null;
            }
            DestroyArrowsOverlays();
        }
        if (_mouseOverlayGlow != null)
        {
            _mouseOverlayGlow.Visibility = false;
        }
        Debug.Log("********** SHOW CURSOR");
        Screen.showCursor = true;


    }

    /// <summary>
    /// Moves the dropped item image from lastMousePoint toward the status area, at 80% of the
    /// screen width and 22% of the height from the bottom (26% on the feed page). It fades the
    /// image out and frees it after 1.0 s.
    /// </summary>
    protected void MoveToStatMouseOverlay()
    {
        if (moveToStatTimer > 0f)
        {

            Vector3 toStats = new Vector3(Screen.width * 0.8f, Screen.height * 0.22f, 0) - lastMousePoint;

            if (InterfaceController.Instance.State == InterfaceController.FeedPage) {
                toStats = new Vector3(Screen.width * 0.8f, Screen.height * 0.26f, 0) - lastMousePoint;
            }

            Vector3 dir = toStats.normalized;
            float mag = toStats.magnitude;

            //timers moving the overlay
            float initialTimer = 0.3f;
            float movementTimer = 0.7f;

            // On the feed page the image waits 0.3 s and then moves over 0.7 s: at elapsed 0.65 it
            // is halfway (t 0.5), with alpha 1 - 0.65 = 0.35. On other pages it moves from the
            // start with t = elapsed / 0.7 and alpha 1 - t, so at 0.35 both are 0.5.
            float elapsed = TimeManager.Instance.MasterSource.TotalTime - moveToStatTimer;
            float t = 0;

            if (InterfaceController.Instance.State == InterfaceController.FeedPage) {
                if (elapsed < initialTimer) {
                    t = 0f;
                } else {
                    t = (elapsed - initialTimer) / movementTimer;
                }
            } else {
                t = (elapsed / movementTimer);
            }

            Vector3 overlayPos = lastMousePoint + t * mag * dir;

            // The animation ends at 0.3 + 0.7 = 1.0 s on every page. The timer is then reset to -1
            // and the image destroyed.
            if (elapsed > initialTimer + movementTimer)
            {
                moveToStatTimer = -1f;

                _mouseOverlay.Destroy();
                _mouseOverlay = null;
            }
            else
            {
                // Converts back to normalized coordinates with y from the top, as
                // AttachMouseOverlay does.
                float screenX = overlayPos.x / Screen.width;
                float screenY = (Screen.height - overlayPos.y) / Screen.height;

                UIRect rect = _scrRect;
                rect.x = screenX - rect.width * 0.5f;
                rect.y = screenY - rect.height * 0.5f;

                _mouseOverlay.ScreenRect = rect;

                float alphaRelative = elapsed / (initialTimer + movementTimer);
                Color c = _mouseOverlay.Color;

                if (InterfaceController.Instance.State == InterfaceController.FeedPage) {
                    c.a = 1 - alphaRelative;
                } else {c.a = 1 - t;}

                _mouseOverlay.Color = c;
            }
        }
    }

    /// <summary>
    /// The per-frame drag update, which runs while an image is attached and not flying. It keeps
    /// the image centred on the pointer and treats any raycast hit on release as a drop. Rub items
    /// run effects while held over a valid zone and are used up after enough rubbing. Other items
    /// only update the glow by zone.
    /// </summary>
    protected void UpdateMouseOverlay()
    {

        if (_mouseOverlay != null && moveToStatTimer < 0f)
        {
            _mousePosition = Input.mousePosition;
            float screenX = _mousePosition.x / Screen.width;
            float screenY = (Screen.height - _mousePosition.y) / Screen.height;

            UIRect rect = _scrRect;
            rect.x = screenX - rect.width * 0.5f;
            rect.y = screenY - rect.height * 0.5f;


            _mouseOverlay.ScreenRect = rect;
            // The glow first takes the image rect, then is resized to a fixed 0.17 by 0.19 box
            // around the pointer.
            _mouseOverlayGlow.ScreenRect = rect;

            rect.width = 0.17f;
            rect.height = 0.19f;
            rect.x = screenX - rect.width * 0.5f;
            rect.y = screenY - rect.height * 0.5f;

            _mouseOverlayGlow.ScreenRect = rect;


            RaycastHit hitInfo;
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            // A raycast hit on any collider counts as a drop. The image flies to the stats only
            // for drop items; rub items pass false and their image is destroyed.
            if (!Input.GetMouseButton(0))
            {
                bool isCorrect = false;

                if (Physics.Raycast (mouseRay, out hitInfo)) {
                    OnDropOnPlayer (hitInfo);
                    isCorrect = true;
                }
              

                DettachMouseOverlay(isCorrect && !_isToMove);
            }

            if (_isToMove)
            {
                // The rub effects need the button held, so after the release handled above this
                // block does nothing.
                if (Physics.Raycast (mouseRay, out hitInfo) && Input.GetMouseButton (0))
                {
                    if (OnMoveOnPlayer(hitInfo))
                    {
                        // The particles sit 1 unit from the hit point, toward the camera.
                        mouseParticle.transform.position = hitInfo.point + (Camera.main.transform.position - hitInfo.point).normalized * 1f;
                        // Effects start once per contact, with the particle material chosen by
                        // item name. CARE items also play particles, the care sound, and the mane
                        // animation for the brush or the care animation otherwise.
                        if (!_fxStarted)
                        {
                            //start
                            _fxStarted = true;

                            switch (_currentItem.name) {
                                case "shower":
                                case "shower2":
                                    mouseParticle.GetComponent<ParticlesMaterialSelector>().SetParticleMaterial("bubbles");
                                    break;
                                case "curehorse_00":
                                case "curehorse_01":
                                case "curehorse_02":
                                    mouseParticle.GetComponent<ParticlesMaterialSelector>().SetParticleMaterial("hearts");
                                    break;
                                default:
                                    mouseParticle.GetComponent<ParticlesMaterialSelector>().SetParticleMaterial("stars");
                                    break;
                            }

                            if (_currentItem.type == GameInterface.Item.CARE)
                            {
                                mouseParticle.Play();

                                HorseEventingSounds.Instance.PlayCareSound(_currentItem.name);

                                if (_currentItem.name == "brush")
                                {
                                    GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlayManeAnimation();
                                }
                                else
                                {
                                    GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlayCareAnimation();
                                }

                                Debug.Log("start particles" + _currentItem.name);
                            }

                            
                        }
                    }
                    else
                    {
                        // Leaving the valid zone stops the effects, and the rubbing time already
                        // gained is kept.
                        if (_fxStarted)
                        {
                            //stop
                            _fxStarted = false;

                            if (_currentItem.type == GameInterface.Item.CARE)
                            {
                                HorseEventingSounds.Instance.StopCareSound();
                                mouseParticle.Stop();
                            }

                        }
                    }
                    // After enough rubbing the item is used, detached with a flight to the stats,
                    // its sound stopped and the grid rebuilt. _timeMoving is reset only by the
                    // next AttachMouseOverlay.
                    if (_timeMoving > 3.5f && _currentItem.type == GameInterface.Item.CARE)
                    {
                        _currentItem.UseItem();
                        DettachMouseOverlay(true);

                        if (_currentItem.type == GameInterface.Item.FEED)
                        {
                            DestroyCareTableIcons();
                            FillCareTableIcons();
                        }
                        else if (_currentItem.type == GameInterface.Item.CARE)
                        {
                            HorseEventingSounds.Instance.StopCareSound();
                            
                            DestroyCareTableIcons();
                            FillCareTableIcons();
                        }

                    }
                }
            }
            else
            {
                // Drop items only get the zone glow while hovering, and no rubbing time is added.
                if (Physics.Raycast (mouseRay, out hitInfo)) {
                    OnMoveOnPlayer (hitInfo,false);
                }
            }
        }
    }
}
