/*
 * Runs the game's menu and in-game interface as a page state machine, with popups, toolbars, a
 * stats strip, tooltips and sparkle effects. The constructor registers each page id with enter,
 * exec, optional GUI and exit callbacks taken from three state holders, builds every popup once
 * inside a single popup stack, and ends on the loading page. Pages and other classes then call the
 * Create and Destroy helpers in pairs to put the nav bar, header logo and horse status strip on
 * screen and take them off. Showing and hiding popups is tied to the master time source: popups
 * can pause it, HidePopup always resumes it, and the play/pause buttons are re-synced from its
 * paused flag after each change. Tooltips are built with BeginTooltip, AddElementToTooltip and
 * EndTooltip, in that order, and are then moved each frame by UpdateTooltip. Sparkles are spawned
 * and animated by UpdateSparkles for whichever button was last hovered.
 */
using System;
using System.Collections.Generic;
using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.Math;
using UnityEngine;

/// <summary>
/// Singleton page controller: page ids from the constants below are the State values handled by the
/// base class, and the button handlers further down switch State or push popups.
/// </summary>
public class InterfaceController : DALTETEC.UI.UIController
{
	/// <summary>
	/// Set in the constructor. The assert there fails if a second controller is built while this
	/// field still points at the first.
	/// </summary>
	protected static InterfaceController instance = null;
	public static InterfaceController Instance {
		get {
			return instance;
		}
	}
	/// <summary>
	/// Page ids used as keys for AddState and compared against State in the handlers. The values
	/// are not contiguous.
	/// </summary>
	public const int MainPage = 0;
	public const int EventPage = 1;
	public const int BarrelPage = 2;
	public const int DressPage = 3;
	public const int CarePage = 4;
	public const int FeedPage = 5;
	public const int ShopPage = 6;
	public const int RewardPage =7;
	public const int CalfPage = 9;
	public const int ShowPage = 10;
	public const int LoadingPage = 11;
	public const int AchievementsPage = 12;
	public const int SettingsPage = 13;

	/// <summary>
	/// Whether the "girl" part of the Player asset is shown. The constructor sets it to true,
	/// CreateNavBar picks the horse button sprite from it, and onHorseRelease flips it.
	/// </summary>
	public bool isGirlShown;
	
	/// <summary>
	/// Stack of popups registered as "main_holder". Every popup built here lives in it and is shown
	/// by pushing its name, so FrontPopup is the topmost one.
	/// </summary>
	protected PopupsHolder mainHolder;
	protected Popup helpPopup;
	protected Popup pausePopup;
	protected Popup quitPopup;
	protected Popup deletePopup;
	protected Popup startPopup;
	/// <summary>
	/// Sparkles that are live or still waiting for their spawn time. They are appended in
	/// spawn-time order, and UpdateSparkles reads the last entry to space out new spawns.
	/// </summary>
	protected List<Sparkle> sparkles = new List<Sparkle>();
	/// <summary>
	/// Button that currently gets new sparkles. Setting it to null only stops new spawns; sparkles
	/// already in the list finish their animation.
	/// </summary>
	protected Button sparklesButton;
	/// <summary>
	/// Set when the hovered button changes, so the next UpdateSparkles spawns at once instead of
	/// waiting 1.25 time units after the last spawn.
	/// </summary>
	protected bool forceSparklesSpawn;

	/// <summary>
	/// Holders of the page callbacks. The constructor binds each page id to methods of exactly one
	/// of them, and some nav bar buttons call into _stableStates directly.
	/// </summary>
	public OffgameStates _offgameStates;
	private IngameStates _ingameStates;
	public StableStates _stableStates;

	/// <summary>
	/// Must run before any other member is used, because the state table, the popup stack and all
	/// popups are built here. It ends by assigning State, so the loading page is the first page.
	/// </summary>
	public InterfaceController() {

		DALTETEC.Core.Asserts.Assert(null == instance);
		
		// Published before the states and popups are built, so any code that runs from the State
		// assignment at the end can already reach Instance.
		instance = this;

		_offgameStates = new OffgameStates();
		_ingameStates = new IngameStates();
		_stableStates = new StableStates();

		// Main, Dress, Care and Settings pages pass five callbacks, including a GUIExec one for
		// the GUI pass. The other pages pass only enter, exec and exit.
		AddState(MainPage, _stableStates.OnMainPageEnter, _stableStates.OnMainPageExec, _stableStates.OnMainPageGUIExec, _stableStates.OnMainPageExit);
		AddState(DressPage, _stableStates.OnDressPageEnter, _stableStates.OnDressPageExec, _stableStates.OnDressPageGUIExec, _stableStates.OnDressPageExit);
		AddState(CarePage, _stableStates.OnCarePageEnter, _stableStates.OnCarePageExec, _stableStates.OnCarePageGUIExec, _stableStates.OnCarePageExit);
		// Game pages. onBackRelease and onHelpRelease test for these three ids to choose the quit
		// and help popups.
		AddState(BarrelPage, _ingameStates.OnBarrelPageEnter, _ingameStates.OnBarrelPageExec, _ingameStates.OnBarrelPageExit);
		AddState(CalfPage, _ingameStates.OnCalfPageEnter, _ingameStates.OnCalfPageExec, _ingameStates.OnCalfPageExit);
		AddState(ShowPage, _ingameStates.OnShowPageEnter,_ingameStates.OnShowPageExec, _ingameStates.OnShowPageExit);
		// Off-game pages. Back from any of these except Loading returns to MainPage.
		AddState(EventPage, _offgameStates.OnEventPageEnter, _offgameStates.OnEventPageExec, _offgameStates.OnEventPageExit);
		AddState(RewardPage, _offgameStates.OnRewardPageEnter,_offgameStates.OnRewardPageExec, _offgameStates.OnRewardPageExit);
		AddState(LoadingPage, _offgameStates.OnLoadingPageEnter,_offgameStates.OnLoadingPageExec, _offgameStates.OnLoadingPageExit);
		AddState(AchievementsPage, _offgameStates.OnAchievementsPageEnter,_offgameStates.OnAchievementsPageExec, _offgameStates.OnAchievementsPageExit);
		AddState(SettingsPage, _offgameStates.OnSettingsPageEnter,_offgameStates.OnSettingsPageExec, _offgameStates.OnSettingsPageGUIExec, _offgameStates.OnSettingsPageExit);

		isGirlShown = true;
		mainHolder = UIManager.Instance.RegisterPopupsHolder("main_holder");

		// Help popup. The "xkey" overlay and the "arrows_text", "x_text" and "help_text" items are
		// named so the help branch of ShowPopup can fill or hide them for the current game page;
		// their text starts empty.
		helpPopup = mainHolder.CreatePopup("popup_help");
		helpPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "popup_bg", 0.1968f, 0.2604f));
		helpPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "help_keyarrows", 0.225f, 0.295f));
		helpPopup.AddOverlay("xkey", UIHelper.Instance.CreateOverlay("Offgame_atlas", "help_keyx", 0.275f, 0.415f));
		BitmapFontText txtHelpArrows = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.45f, 0.295f, 0.3f, 0.15f), string.Empty);
		txtHelpArrows.MultiLine = true;
		helpPopup.AddText("arrows_text", txtHelpArrows);
		helpPopup.AddText("x_text", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.45f, 0.415f, 0.3f, 0.1145f), string.Empty, true));
		helpPopup.AddText("help_text", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.45f, 0.525f, 0.3025f, 0.06f), string.Empty, true));
		// Its play button goes to onHelpPlayRelease, which closes the popup with HidePopup and so
		// resumes the master time source.
		Button btnHelpPlay = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.42f, 0.6025f, 0.156f, 0.12f), "{btn_pop_play}");
		btnHelpPlay.onRelease = onHelpPlayRelease;
		helpPopup.AddButton(btnHelpPlay);

		// Pause popup, shown by onPlayRelease with pausing on. Its play button hides it only when
		// time is actually paused.
		pausePopup = mainHolder.CreatePopup("popup_pause");
		pausePopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "popup_bg", 0.1968f, 0.2604f));
		pausePopup.AddText(UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.1968f, 0.2604f, 0.6062f, 0.4f), "{game_paused}"));
		Button btnPausePlay = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.41f, 0.6025f, 0.156f, 0.12f), "{btn_pop_play}");
		btnPausePlay.onRelease = onPopupPlayRelease;
		pausePopup.AddButton(btnPausePlay);

		// Quit confirmation for game pages. Yes leads to onYesRelease, which leaves the event and
		// loads the stable scene. No closes the popup and resumes time.
		quitPopup = mainHolder.CreatePopup("popup_quit");
		quitPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "popup_bg", 0.1968f, 0.2604f));
		BitmapFontText txtQuitPopup = UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.23f, 0.2604f, 0.52f, 0.4f), "{exit_game}");
		txtQuitPopup.MultiLine = true;
		quitPopup.AddText(txtQuitPopup);
		Button btnQuitNo = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.55f, 0.58f, 0.12f, 0.12f), "{btn_pop_no}");
		Button btnQuitYes = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.33f, 0.58f, 0.12f, 0.12f), "{btn_pop_yes}");
		btnQuitNo.onRelease = onNoRelease;
		btnQuitYes.onRelease = onYesRelease;
		quitPopup.AddButton(btnQuitNo);
		quitPopup.AddButton(btnQuitYes);

		// Data reset confirmation. Both buttons close it with HidePopupNoPause, so neither touches
		// the time source, and both report the close to the off-game states.
		deletePopup = mainHolder.CreatePopup("popup_delete");
		Overlay deleteBg = UIHelper.Instance.CreateOverlay("Offgame_atlas", "popup_bg", 0.1968f, 0.2904f);
		deletePopup.AddOverlay(deleteBg);
		deletePopup.AddText(UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.1968f, 0.2604f, 0.6062f, 0.4f), "{options_are_you_sure}", true));
		Button btnDeleteNo = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.55f, 0.58f, 0.12f, 0.12f), "{btn_pop_no}");
		Button btnDeleteYes = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.33f, 0.58f, 0.12f, 0.12f), "{btn_pop_yes}");
		btnDeleteNo.onRelease = onNoDeleteRelease;
		btnDeleteYes.onRelease = onYesDeleteRelease;
		deletePopup.AddButton(btnDeleteNo);
		deletePopup.AddButton(btnDeleteYes);

		// Vertical shift added to every start popup element except the play button, so the
		// briefing content moves as one block when this value changes.
		float dy = -0.018f;
		// Briefing shown before an event. Every named item here is filled or hidden by the
		// "popup_start" branch of ShowPopup, which reads the current gameplay type, difficulty,
		// medals and achievements.
		startPopup = mainHolder.CreatePopup("popup_start");
		startPopup.AddText("event_title", UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.4f, 0.025f + dy, 0.2f, 0.1f), "{event_title}"));
		startPopup.AddText("event_short", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.3f, 0.086f + dy, 0.2f, 0.1f), string.Empty));
		startPopup.AddText("diff_short", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.51f, 0.086f + dy, 0.2f, 0.1f), string.Empty));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgleftcap", 0.114f, 0.035f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.164f, 0.035f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.5f, 0.035f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgrightcap", 0.836f, 0.035f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_separatorOriz", 0.17f, 0.540f + dy));
		// The two achievement rows sit 0.118 apart, the same step added to the second condition
		// and prize texts below.
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_bg_large", 0.1968f, 0.645f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_bg_large", 0.1968f, 0.763f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", 0.7028f, 0.674f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", 0.7028f, 0.792f + dy));
		// The bronze, silver and gold rows are spaced 0.104 apart, matching the y of the request
		// and current medal texts beside them.
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_bronzesmall", 0.534f, 0.194f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_silversmall", 0.534f, 0.298f + dy));
		startPopup.AddOverlay(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_goldsmall", 0.534f, 0.402f + dy));
		startPopup.AddText("request_bronze", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.425f, 0.217f + dy, 0.1f, 0.052f), string.Empty));
		startPopup.AddText("request_silver", UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.425f, 0.321f + dy, 0.1f, 0.052f), string.Empty));
		startPopup.AddText("request_gold", UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.425f, 0.425f + dy, 0.1f, 0.052f), string.Empty));
		startPopup.AddText("your_current_medal_bronze", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.636f, 0.219f + dy, 0.20625f, 0.0541f), "{your_current_medal}", true));
		startPopup.AddText("your_current_medal_silver", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.636f, 0.323f + dy, 0.20625f, 0.0541f), "{your_current_medal}", true));
		startPopup.AddText("your_current_medal_gold", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.636f, 0.427f + dy, 0.20625f, 0.0541f), "{your_current_medal}", true));
		// Named "clock" so the show branch of ShowPopup can hide it; that branch shows movement
		// labels instead.
		startPopup.AddOverlay("clock", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tmeicon", 0.29f, 0.325f + dy));
		startPopup.AddText("movements_text_silver", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.255f, 0.325f + dy, 0.2f, 0.052f), "{reward_movements}:"));
		startPopup.AddText("movements_text_gold", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.255f, 0.427f + dy, 0.2f, 0.052f), "{reward_movements}:"));
		startPopup.AddText("achievements_text", UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.3f, 0.576f + dy, 0.4f, 0.058f), "{btn_sp_achievements}"));
		BitmapFontText txtAchievementCond1 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.2768f, 0.6496f + dy, 0.42f, 0.10f), string.Empty);
		txtAchievementCond1.MultiLine = true;
		startPopup.AddText("achievements_cond1", txtAchievementCond1);
		BitmapFontText txtAchievementCond2 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.2768f, 0.6496f + dy + 0.118f, 0.42f, 0.10f), string.Empty);
		txtAchievementCond2.MultiLine = true;
		startPopup.AddText("achievements_cond2", txtAchievementCond2);
		startPopup.AddText("achievements_prize1", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.7468f, 0.6496f + dy, 0.2f, 0.1f), string.Empty));
		startPopup.AddText("achievements_prize2", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.7468f, 0.6496f + dy + 0.118f, 0.2f, 0.1f), string.Empty));
		// Placed without dy, so it stays fixed when the briefing block is shifted.
		Button btnContinue = UIHelper.Instance.CreateButton("btn_big", new UIRect(0.4f, 0.875f, 0.2f, 0.13f), "{btn_pop_play}");
		btnContinue.onRelease = onBriefingPlayRelease;
		startPopup.AddButton(btnContinue);

		State = LoadingPage;

	}

	/// <summary>
	/// Read access to the ingame state holder, which, unlike the other two, is a private field.
	/// </summary>
	public IngameStates IngameStates {
		get {
			return _ingameStates;
		}
	}

	#region Gui UI

	/**
	* @brief Basic interface function to create a button using 2 sprites of a batch. Note: the batch with these sprites must be already created or loaded on scene.
	* @param batchName the batch where the 2 sprites are for this new button.
	* @param up string that contains the name of the sprite when the button is normal (not pressed nor hovered).
	* @param dn string that contains the name of the sprite when the button is pressed or hovered.
	* @param x the X axis to where going to be the element created.
	* @param y the Y axis to where going to be the element created.
	* @param onRelease the event managing where to pass us when this element is released (touch ends).
	* @return we return the button created. 
	**/
	public Button CreateButton(string batchName, string up, string dn, float x, float y, Button.Event onRelease)
	{
		// The batch must already be loaded. The two source rects come from it and are reused as
		// the image rects of the overlays.
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		Rect tmpUpRect = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect tmpDnRect = UIManager.Instance.GetOverlayRect(batchName, dn);
		
		// The copies keep each sprite's own size. Only the position is taken from x and y.
		UIRect upRect = tmpUpRect;
		UIRect dnRect = tmpDnRect;
		
		upRect.x = x;
		// Centers the down sprite on the up sprite. For example, widths 100 and 90 shift the down
		// sprite right by (100 - 90) * 0.5 = 5, and heights are handled the same way on y.
		dnRect.x = x + (upRect.width - dnRect.width)*0.5f;
		upRect.y = y;
		dnRect.y = y + (upRect.height - dnRect.height)*0.5f;
		
		// The down overlay is used for both the second and third state slots and the fourth is
		// null. Buttons made through UIManager.Instance.AddButton are later removed with
		// UIManager.Instance.DestroyButton, as onHorseRelease does.
		Button button = UIManager.Instance.AddButton(
			new Overlay(batch, DALTETECMatrix4x4.identity, upRect, tmpUpRect, Color.white),
			new Overlay(batch, DALTETECMatrix4x4.identity, dnRect, tmpDnRect, Color.white),
			new Overlay(batch, DALTETECMatrix4x4.identity, dnRect, tmpDnRect, Color.white),
			null);
		button.onRelease = onRelease;
		return button;
	}
	
	/**
	* @brief Same as CreateButton() but the button states are compositions stretched to the given width around the core rect.
	* @see CreateButton()
	**/
	public Button CreateCompositionButton(string batchName, string up, string dn, float x, float y, float width, Rect core, Button.Event onRelease, Button.Event onPressed = null)
	{
		// Same lookup as CreateButton. The core rect is passed unchanged to each Composition as
		// the part the doc above stretches around.
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		Rect tmpUpRect = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect tmpDnRect = UIManager.Instance.GetOverlayRect(batchName, dn);
		
		UIRect upRect = tmpUpRect;
		UIRect dnRect = tmpDnRect;
		UIRect coreRect = core;
		
		// Both states take the given width but keep their sprite heights. As a result, the x
		// offset below always works out to zero and only the y centering can move the down state.
		upRect.width = width;
		dnRect.width = width;		
		
		upRect.x = x;
		dnRect.x = x + (upRect.width - dnRect.width)*0.5f;
		upRect.y = y;
		dnRect.y = y + (upRect.height - dnRect.height)*0.5f;
		
		// This overload passes null for the second state slot, while the next two overloads put
		// the up composition there.
		Button button = UIManager.Instance.AddButton(new Composition(batch,
		                                                             DALTETECMatrix4x4.identity,
		                                                             coreRect,
		                                                             upRect,
		                                                             tmpUpRect,
		                                                             true,
		                                                             Color.white),
		                                             null,
		                                             new Composition(batch,
		                                                             DALTETECMatrix4x4.identity,
		                                                             coreRect,
		                                                             dnRect,
		                                                             tmpDnRect,
		                                                             true,
		                                                             Color.white),
		                                             null);
		button.onRelease = onRelease;
		button.onPressed = onPressed;
		return button;
	}
	/// <summary>
	/// Like the overload above, but the height is also forced. Both states then have the same size,
	/// and the down state sits exactly at x, y.
	/// </summary>
	public Button CreateCompositionButton(string batchName, string up, string dn, float x, float y, float width, float height, Rect core, Button.Event onRelease, Button.Event onPressed = null)
	{
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		Rect tmpUpRect = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect tmpDnRect = UIManager.Instance.GetOverlayRect(batchName, dn);
		
		UIRect upRect = tmpUpRect;
		UIRect dnRect = tmpDnRect;
		UIRect coreRect = core;
		
		upRect.width = width;
		dnRect.width = width;
		upRect.height = height;
		dnRect.height = height;

		upRect.x = x;
		dnRect.x = x + (upRect.width - dnRect.width)*0.5f;
		upRect.y = y;
		dnRect.y = y + (upRect.height - dnRect.height)*0.5f;
		
		Button button = UIManager.Instance.AddButton(new Composition(batch,
		                                                             DALTETECMatrix4x4.identity,
		                                                             coreRect,
		                                                             upRect,
		                                                             tmpUpRect,
		                                                             true,
		                                                             Color.white),
		                                             new Composition(batch,
		                                                             DALTETECMatrix4x4.identity,
		                                                             coreRect,
		                                                             upRect,
		                                                             tmpUpRect,
		                                                             true,
		                                                             Color.white),
		                                             new Composition(batch,
		                                                             DALTETECMatrix4x4.identity,
		                                                             coreRect,
		                                                             dnRect,
		                                                             tmpDnRect,
		                                                             true,
		                                                             Color.white),
		                                             null);
		button.onRelease = onRelease;
		button.onPressed = onPressed;
		return button;
	}
	
	/// <summary>
	/// Same layout as the width-only overload, but the button is made directly with new rather than
	/// through UIManager.Instance.AddButton. The up composition fills the first two slots and the
	/// down composition the third.
	/// </summary>
	public DALTETEC.UI.spill.SpilButton CreateSpillCompositionButton(string batchName, string up, string dn, float x, float y, float width, Rect core, Button.Event onRelease, Button.Event onPressed = null)
	{
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		Rect tmpUpRect = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect tmpDnRect = UIManager.Instance.GetOverlayRect(batchName, dn);
		
		UIRect upRect = tmpUpRect;
		UIRect dnRect = tmpDnRect;
		UIRect coreRect = core;
		
		upRect.width = width;
		dnRect.width = width;		
		
		upRect.x = x;
		dnRect.x = x + (upRect.width - dnRect.width)*0.5f;
		upRect.y = y;
		dnRect.y = y + (upRect.height - dnRect.height)*0.5f;
		
		DALTETEC.UI.spill.SpilButton button = new DALTETEC.UI.spill.SpilButton(new Composition(batch,
		                                                                             DALTETECMatrix4x4.identity,
		                                                                             coreRect,
		                                                                             upRect,
		                                                                             tmpUpRect,
		                                                                             true,
		                                                                             Color.white),
		                                                             new Composition(batch,
		                                                                             DALTETECMatrix4x4.identity,
		                                                                             coreRect,
		                                                                             upRect,
		                                                                             tmpUpRect,
		                                                                             true,
		                                                                             Color.white),
		                                                             new Composition(batch,
		                                                                             DALTETECMatrix4x4.identity,
		                                                                             coreRect,
		                                                                             dnRect,
		                                                                             tmpDnRect,
		                                                                             true,
		                                                                             Color.white),
		                                                             null);
		button.onRelease = onRelease;
		button.onPressed = onPressed;
		return button;
	}
	
	/// <summary>
	/// Places a sprite at x, y at its own size. Nothing in this class keeps the result, so the
	/// caller has to call Destroy on it, as DestroyHeaderBar does for logoSmall.
	/// </summary>
	public Overlay CreateOverlay(string batchName, string name, float x, float y)
	{
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		Rect tmpUpRect = UIManager.Instance.GetOverlayRect(batchName, name);
		
		UIRect itemRect = tmpUpRect;
		
		itemRect.x = x;
		itemRect.y = y;
		
		return new Overlay(batch, DALTETECMatrix4x4.identity, itemRect, tmpUpRect, Color.white);
	}
	
	/// <summary>
	/// Same as above, but width and height replace the sprite size for the placed rect. The source
	/// rect is still the whole sprite.
	/// </summary>
	public Overlay CreateOverlay(string batchName, string name, float x, float y, float width, float height)
	{
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		Rect tmpUpRect = UIManager.Instance.GetOverlayRect(batchName, name);
		
		UIRect itemRect = tmpUpRect;
		
		itemRect.x = x;
		itemRect.y = y;
		itemRect.width = width;
		itemRect.height = height;
		
		return new Overlay(batch, DALTETECMatrix4x4.identity, itemRect, tmpUpRect, Color.white);
	}	
	/// <summary>
	/// Header logo created by CreateHeaderBar. DestroyHeaderBar clears it to null, so calling it
	/// twice, or before creation, does nothing.
	/// </summary>
	protected Overlay logoSmall;
	public void CreateHeaderBar()
	{
		logoSmall = CreateOverlay("Offgame_atlas", "logo_small", 0, 0);
	}

	public void DestroyHeaderBar()
	{
		if (logoSmall != null) {
			logoSmall.Destroy ();
			logoSmall = null;
		}
	}
	
	/// <summary>
	/// Nav bar buttons. A field is null whenever its group was not created, and DestroyNavBar uses
	/// those null checks to decide what to remove.
	/// </summary>
	protected Button btnHelp;
	protected Button btnMusicOn;
	protected Button btnMusicOff;
	protected Button btnSoundOn;
	protected Button btnSoundOff;
	protected Button btnHorse;
	protected Button btnBack;
	protected Button btnExit;
	protected Button btnPlay;
	protected Button btnPause;
	protected Button btnSettings;
	protected Button btnAwards;
	
	public void CreateNavBar (bool isStartpage, string backText)
	{
		CreateNavBar(isStartpage, backText,false);
	}
	/// <summary>
	/// Builds one of three layouts. In game it adds play/pause, exit and music and sound toggles;
	/// on the start page it adds settings, awards and the horse toggle; on any other page it adds a
	/// back button. The help button is always created but is visible only in game. Call
	/// DestroyNavBar before building again, or the current references are overwritten.
	/// </summary>
	public void CreateNavBar(bool isStartpage, string backText, bool isIngame)
	{
		// Shared y of the bottom toolbar row in the game and non-start layouts.
		float dy = 0.948f;
		btnHelp = UIHelper.Instance.CreateButton("btn_help", 0.116f, dy, string.Empty);
		btnHelp.onRelease = onHelpRelease;
		btnHelp.Visibility = isIngame;
		if (isIngame) {
			// x of the play/pause spot; the other in-game buttons are placed from it. For example,
			// exit lands at 0.171 + 0.055 = 0.226, sound at 0.171 - 0.108 = 0.063 and music at
			// 0.171 - 0.163 = 0.008.
			float offset = 0.171f;
			// Play and pause share one spot, and exactly one is made visible from the master
			// source's paused flag. Both call onPlayRelease, which decides what to do from that
			// same flag.
			btnPlay = UIHelper.Instance.CreateButton ("btn_play", offset, dy, string.Empty);
			btnPause = UIHelper.Instance.CreateButton ("btn_pause", offset, dy, string.Empty);

			btnPlay.onRelease = btnPause.onRelease = onPlayRelease;
			btnPlay.Visibility = TimeManager.Instance.MasterSource.IsPaused;
			btnPause.Visibility = !TimeManager.Instance.MasterSource.IsPaused;
			
			btnExit = UIHelper.Instance.CreateButton ("btn_exit", offset + 0.055f, dy, string.Empty);
			btnExit.onRelease = onBackRelease;

			// Each on/off pair shares a spot, and visibility mirrors the SoundsManager flag.
			// onMusicRelease and onSoundRelease flip the flag and swap which one shows.
			btnMusicOff = UIHelper.Instance.CreateButton ("btn_music_off", offset - 0.163f, dy, string.Empty);
			btnMusicOn = UIHelper.Instance.CreateButton ("btn_music_on", offset - 0.163f, dy, string.Empty);
			btnMusicOff.onRelease = btnMusicOn.onRelease =  onMusicRelease;
			btnMusicOff.Visibility = !SoundsManager.Instance.MusicActive;
			btnMusicOn.Visibility = SoundsManager.Instance.MusicActive;
			
			btnSoundOff = UIHelper.Instance.CreateButton ("btn_sounds_off", offset - 0.108f, dy, string.Empty);
			btnSoundOn = UIHelper.Instance.CreateButton ("btn_sounds_on", offset - 0.108f, dy, string.Empty);
			btnSoundOff.onRelease = btnSoundOn.onRelease = onSoundRelease;
			btnSoundOff.Visibility = !SoundsManager.Instance.SoundsActive;
			btnSoundOn.Visibility = SoundsManager.Instance.SoundsActive;
		} else if (isStartpage) {
			// Always 0.84 here, because this branch is reached only when isStartpage is true.
			float dyy = isStartpage?0.84f:0.91f;
			btnSettings = UIHelper.Instance.CreateButton ("btn_settings", 0.003f, dyy, string.Empty);
			btnSettings.onRelease = _stableStates.onSettingsRelease;
			btnAwards = UIHelper.Instance.CreateButton ("btn_awards", 0.07f, dyy, string.Empty);
			btnAwards.onRelease = _stableStates.onAchievementsRelease;
			// The same sprite is given for up and down, so pressing does not change its look.
			// onHorseRelease rebuilds the button to switch sprites.
			string horseSprite = isGirlShown ? "horseJockey_on" : "horseJockey_off";
			btnHorse = CreateButton ("Offgame_atlas", horseSprite, horseSprite, 0.788f, 0.87f, onHorseRelease);
		}
		// Reached on pages that are neither the start page nor in game. Hovering the back button
		// feeds it to the sparkle system, and leaving it stops new sparkles.
		if (!isStartpage && !isIngame)
		{
			btnBack = UIHelper.Instance.CreateButton("btn_back", new UIRect(0.45f, 0.905f, 0.1f, 0.095f), backText);
			btnBack.onMouseOver = delegate { SpawnSparklesOnButton(btnBack); };
			btnBack.onMouseOut = delegate { StopSparklesOnButton(btnBack); };
			btnBack.onRelease = onBackRelease;
		}
	}
	
	/// <summary>
	/// Each group is removed only when its marker field is non-null. btnSoundOff stands for all
	/// four audio buttons and btnPlay for play and pause, because CreateNavBar always creates them
	/// together.
	/// </summary>
	public void DestroyNavBar()
	{

		if (btnSoundOff != null) {
			UIManager.Instance.DestroyButton (btnSoundOff);
			UIManager.Instance.DestroyButton (btnSoundOn);
			UIManager.Instance.DestroyButton (btnMusicOff);
			UIManager.Instance.DestroyButton (btnMusicOn);
			btnSoundOff = null;
			btnSoundOn = null;
			btnMusicOff = null;
			btnMusicOn = null;
		}
		// Destroyed without a null check because every CreateNavBar call creates it. This method
		// therefore expects a nav bar to exist.
		UIManager.Instance.DestroyButton(btnHelp);
		btnHelp = null;
		
		if (btnSettings != null) {
			UIManager.Instance.DestroyButton(btnSettings);
			UIManager.Instance.DestroyButton(btnAwards);
		}
		
		if (btnPlay != null)
		{
			UIManager.Instance.DestroyButton(btnPlay);
			UIManager.Instance.DestroyButton(btnPause);
			btnPlay = null;
			btnPause = null;
		}
		
		if (btnHorse != null)
		{
			UIManager.Instance.DestroyButton(btnHorse);
			btnHorse = null;
		}
		// Sparkles are cleared first so those drawn around the back button go away with it.
		if (btnBack != null)
		{
			ClearSparkles();
			UIManager.Instance.DestroyButton(btnBack);
			btnBack = null;
		}
		if (btnExit != null)
		{
			UIManager.Instance.DestroyButton(btnExit);
			btnExit = null;
		}
	}
	/// <summary>
	/// Valid only while a non-start, off-game nav bar exists; in any other layout btnBack is null.
	/// </summary>
	public void DisableBackButton() {
		btnBack.Visibility = false;
	}
	public void EnableBackButton() {
		btnBack.Visibility = true;
	}
	
	#endregion
	
	protected DALTETEC.UI.Composition statsTableBg;
	protected DALTETEC.UI.Button statsTitle;
	protected List<DALTETEC.UI.Overlay> statsOverlays = new List<Overlay>();
	/// <summary>
	/// Full pixel width of the happy bar, floored once at creation before any resize.
	/// UpdateHappyBar scales it by a 0..1 value.
	/// </summary>
	protected int happyBarWidth;
	protected DALTETEC.UI.Overlay happyBar;
	protected DALTETEC.UI.Overlay happyCursor;
	/// <summary>
	/// Full pixel width of the XP bar, captured like happyBarWidth and used by UpdateXpBar.
	/// </summary>
	protected int xpBarWidth;
	protected DALTETEC.UI.Overlay xpBar;
	protected Rect panelRect;

	/// <summary>
	/// Set by the title button's release handler and consumed on the next call to
	/// UpdateHorseStatusBarOnGUI, which opens the rename field.
	/// </summary>
	protected bool statsTitleClicked=false;
	/// <summary>
	/// True while the rename text field is drawn in place of the title button.
	/// </summary>
	protected bool showTitleTextField=false;
	/// <summary>
	/// Last level and money written to the texts. UpdateHorseStatusBars rebuilds a text only when
	/// the game value differs from these.
	/// </summary>
	protected int shownLevel = 0;
	protected int shownMoney = 0;
	protected BitmapFontText txtStatsLevel;
	protected BitmapFontText txtStatsMoney;
	/// <summary>
	/// Default overload with zero position and empty cut.
	/// </summary>
	public void CreateHorseStatusPanel() {
		CreateHorseStatusPanel(0,0,string.Empty);
	}
	
	
	/// <summary>
	/// Builds the top stats strip: a background composition, star, XP and happy bars with cursor,
	/// coin icon, a title button showing the horse name, and level and money texts. Overlays go
	/// into statsOverlays so DestroyHorseStatusPanel can remove them in one loop. It ends by sizing
	/// the bars from current data.
	/// </summary>
	public void CreateHorseStatusPanel(float x, float y, string bgCut)
	{
		// Horizontal nudges added to the star, XP bar and happy bar groups, so each group moves as
		// a unit.
		float starDx = 0.042f;
		float xpBarDx = 0.031f;
		float happyBarDx=0.019f;
		statsTableBg = UIHelper.Instance.CreateComposition("h_statbar",new UIRect(0,0.006f,1,0.083f));
		statsOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_star", 0.216f + starDx,0.010f));
		statsOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_barbg", 0.278f+ xpBarDx, 0.021f));
		// xpBar and happyBar are also kept in fields, because the update methods resize them in
		// place.
		statsOverlays.Add(xpBar = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_xpbar", 0.280f + xpBarDx, 0.023f));
		statsOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_happyicon", 0.547f+happyBarDx+0.002f,0.012f));
		statsOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_barhappybg", 0.595f+happyBarDx, 0.021f));
		statsOverlays.Add(happyBar = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_happybar", 0.595f+happyBarDx, 0.023f));
		// The cursor starts at the happy bar's right edge. Dividing by Screen.width turns that
		// pixel edge into the screen fraction the other positions use.
		statsOverlays.Add(happyCursor = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_currentcursor", happyBar.ScreenRect.xMax/Screen.width, 0.018f));
		statsOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", 0.870f, 0.019f));
		statsTitle = UIHelper.Instance.CreateButton("btn_moregames", new UIRect(0.021f, 0.017f, 0.200f, 0.058f), GameInterface.Instance.HorseName);
		// The click only sets a flag. The text field is drawn in UpdateHorseStatusBarOnGUI,
		// because Unity's GUI.TextField has to be called during the GUI pass.
		statsTitle.onRelease = delegate() { statsTitleClicked = true; };
		// Widths are read here while the bars are still at full size. UpdateHorseStatusBars at the
		// end shrinks them, so moving it above these lines would store shrunken widths.
		xpBarWidth = Mathf.FloorToInt(xpBar.ScreenRect.width);
		happyBarWidth = Mathf.FloorToInt(happyBar.ScreenRect.width);
		txtStatsLevel = new BitmapFontText();
		txtStatsLevel.Font = UIManager.Instance.GetFont ("yikes_small_font");
		txtStatsLevel.Align = BitmapFontText.TextAlign.MiddleCenter;
		txtStatsLevel.ScreenRect = new UIRect(0.216f + starDx, 0.017f, 0.051f, 0.058f);
		shownLevel = GameInterface.Instance.XpLevel;
		txtStatsLevel.Text = shownLevel.ToString();
		
		txtStatsMoney = new BitmapFontText();
		txtStatsMoney.Font = UIManager.Instance.GetFont ("yikes_small_font");
		txtStatsMoney.Align = BitmapFontText.TextAlign.MiddleRight;
		txtStatsMoney.ScreenRect = new UIRect(0.917f, 0.017f, 0.072f, 0.058f);
		shownMoney = GameInterface.Instance.Money;
		txtStatsMoney.Text = shownMoney.ToString();
		
		
		// Applies mood, XP, money and level right away, so the strip does not start with full
		// bars.
		UpdateHorseStatusBars();
	}

	// GUI Function
	public void UpdateHorseStatusBarOnGUI() {
		// True only on the pass where the field opens. It names and focuses the control and skips
		// the focus-loss check on that pass, when the field does not yet have focus.
		bool confirm = false;
		if (statsTitleClicked) {
			confirm = true;
			statsTitleClicked = false;
			showTitleTextField = true;
			statsTitle.Visibility = false; // Hide the button
		}
		
		bool enterPressed = false;
		if (showTitleTextField) {
			// Widens the title button's hit rect by 2 on the left and right for the field.
			RectOffset statsOffset = new RectOffset(2,2,0,0);
			// Text field look with no background, white centered text, no wrapping and the game's
			// Unity font.
			GUIStyle nameStyle = new GUIStyle("textfield");
			nameStyle.normal.background = null;
			nameStyle.normal.textColor = Color.white;
			nameStyle.hover.background = null;
			nameStyle.onHover.background = null;
			nameStyle.alignment = TextAnchor.MiddleCenter;
			nameStyle.wordWrap = false;
			nameStyle.font = GameInterface.Instance.unityFont;
			// The key is checked before GUI.TextField and consumed with Use, so Return closes the
			// field instead of reaching it.
			if (Event.current!=null && Event.current.isKey) {
				if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter) {
					enterPressed = true;
					Event.current.Use();
				}
			}
			if (confirm) GUI.SetNextControlName ("MyTextField");
			// Until the name has been changed once, the field starts empty instead of showing the
			// default name.
			string value = GameInterface.Instance.HorseNameChanged?GameInterface.Instance.HorseName:string.Empty;
			value = GUI.TextField(statsOffset.Add(statsTitle.HitRect),value, 14, nameStyle);
			// Written back on every pass, so HorseName follows each keystroke even before the
			// field closes.
			GameInterface.Instance.HorseName = value;
			// After the opening pass, the field closes as soon as it loses focus, the same as
			// pressing Enter.
			if (!confirm && GUI.GetNameOfFocusedControl() != "MyTextField") {
				enterPressed = true;
			}
		}
		
		if (enterPressed) {
			showTitleTextField = false;
			statsTitle.Text = GameInterface.Instance.HorseName;
			// The button is reset to Normal before it is shown again.
			statsTitle.State = Button.StateType.Normal;
			statsTitle.Visibility = true; // Show the button
			
			// An empty entry falls back to the default name and clears the saved keys, so nothing
			// stored overrides it on reload, and the title is refreshed.
			if (statsTitle.Text == string.Empty) {
				GameInterface.Instance.HorseName = SpilGames.Instance.getString("horse_name");
				// The saved name goes first, else LoadHorseName brings it back over the default.
				PlayerPrefs.DeleteKey("HorseName");
				PlayerPrefs.DeleteKey("HorseNameChanged");
				GameInterface.Instance.LoadHorseName();
				NotityHorseNameChanged ();
			}
			// Saved on every close, including after the default was restored.
			GameInterface.Instance.SaveHorseName ();
			
			// Tutorial step 3 moves on only once the player has really changed the name. The
			// events button is enabled at the same time.
			if (GameInterface.Instance.TutorialStep == 3 && GameInterface.Instance.HorseNameChanged == true) {
				GameInterface.Instance.NextTutorialStep ();
				Instance.HideTooltip ();
				Instance.ShowTutorialTooltip ();
				_stableStates.EnableEventsButton();
			}
		} else if (confirm) { // Text field just opened: give it the focus
			GUI.FocusControl("MyTextField");
		}
	}
	
	/// <summary>
	/// MoodLevel and Xp are treated as percentages. For example, MoodLevel 45 gives 0.45 of the
	/// bar, and values outside 0..100 are clamped to empty or full. The null checks let this run
	/// before the strip exists or after it is destroyed.
	/// </summary>
	public void UpdateHorseStatusBars() {
		UpdateHappyBar(Mathf.Clamp01(GameInterface.Instance.MoodLevel * 0.01f));
		UpdateXpBar(Mathf.Clamp01(GameInterface.Instance.Xp * 0.01f));
		
		if (shownMoney != GameInterface.Instance.Money) {
			shownMoney = GameInterface.Instance.Money;
			if (txtStatsMoney != null) {
				txtStatsMoney.Text = shownMoney.ToString();
			}
		}
		if (shownLevel != GameInterface.Instance.XpLevel) {
			shownLevel = GameInterface.Instance.XpLevel;
			if (txtStatsLevel != null) {
				txtStatsLevel.Text = shownLevel.ToString();
			}
		}
	}
	
	/// <summary>
	/// For example, happyBarWidth 120 and value 0.45 give FloorToInt(54) = 54. Both the source rect
	/// and the screen rect are set to 54, and the cursor moves to the bar's new right edge. Nothing
	/// is written when the floored width already matches, and happyCursor is assumed to exist
	/// whenever happyBar does.
	/// </summary>
	public void UpdateHappyBar(float value)
	{
		if (happyBar == null) {return;}
		Rect HappyBarScreenRect = happyBar.ScreenRect;
		int newWidth = Mathf.FloorToInt(value * happyBarWidth);
		if (newWidth != Mathf.FloorToInt(HappyBarScreenRect.width)) {
			Rect imageRect = happyBar.ImageRect;
			imageRect.width = newWidth;
			HappyBarScreenRect.width = newWidth;
			happyBar.ImageRect = imageRect;
			happyBar.ScreenRect = HappyBarScreenRect;
			
			Rect happyCursorScreenRect = happyCursor.ScreenRect;
			happyCursorScreenRect.x = HappyBarScreenRect.xMax;
			happyCursor.ScreenRect = happyCursorScreenRect;
		}
	}
	
	/// <summary>
	/// Same width calculation as UpdateHappyBar, from xpBarWidth, but there is no cursor to move.
	/// </summary>
	public void UpdateXpBar(float value)
	{
		if (xpBar == null) {return;} // Safeguard
		Rect XpBarScreenRect = xpBar.ScreenRect;
		int newWidth = Mathf.FloorToInt(value * xpBarWidth);
		if (newWidth != Mathf.FloorToInt(XpBarScreenRect.width)) {
			Rect imageRect = xpBar.ImageRect;
			imageRect.width = newWidth;
			XpBarScreenRect.width = newWidth;
			xpBar.ImageRect = imageRect;
			xpBar.ScreenRect = XpBarScreenRect;
		}
	}
	
	public void UpdateHungerBar(float kValue) {
	}
	public void UpdateMoodBar(float kValue) {
	}
	public void UpdateCleanBar(float kValue) {
	}

	/// <summary>
	/// The title goes through DestroyButton; the composition, overlays and texts are destroyed
	/// directly. The two texts are used without null checks, so this must follow
	/// CreateHorseStatusPanel and run only once per panel.
	/// </summary>
	public void DestroyHorseStatusPanel()
	{
		UIManager.Instance.DestroyButton(statsTitle);
		statsTitle = null;
		
		if (statsTableBg != null) {
			statsTableBg.Destroy();
		}
		statsTableBg = null;


		foreach (Overlay aoverlay in statsOverlays) {
			aoverlay.Destroy ();
		}
		statsOverlays.Clear ();
		txtStatsLevel.Destroy ();
		txtStatsLevel = null;
		txtStatsMoney.Destroy ();
		txtStatsMoney = null;
	}
	
	/// <summary>
	/// Refreshes the title from GameInterface.Instance.HorseName. Does nothing while no status
	/// strip exists.
	/// </summary>
	public void NotityHorseNameChanged() {
		if (statsTitle != null) {
			statsTitle.Text = GameInterface.Instance.HorseName;
		}
	}
	
	#region Gui Events
	
	// Common buttons
	protected void onBackRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		Debug.Log ("onBackRelease"+State+string.Empty+GameInterface.Instance.TutorialStep);
		if (State == EventPage || State == ShopPage || State == DressPage || State == CarePage  || State == FeedPage || State == AchievementsPage || State == SettingsPage)
		{
			// Pops without resuming time, since off-game pages do not pause when showing the
			// tutorial popup.
			HideUnpausePopup();
			// Leaving Dress at step 2 advances only if a horse was picked there. Leaving Event at
			// step 5 or Care at step 8 goes back a step, and leaving Care at step 9 advances.
			if (State == DressPage && GameInterface.Instance.TutorialStep == 2) {
				if(_stableStates.tutStepHorseSelected){
					GameInterface.Instance.NextTutorialStep();
				}
			}
			if (State == EventPage && GameInterface.Instance.TutorialStep == 5)
			{
				GameInterface.Instance.PrevTutorialStep();
			}
			if (State == CarePage && GameInterface.Instance.TutorialStep == 8)
			{
				GameInterface.Instance.PrevTutorialStep();
			}
			
			if (State == CarePage && GameInterface.Instance.TutorialStep == 9)
				{
				GameInterface.Instance.NextTutorialStep();
			}
			State = MainPage;
		}
		else if (State == RewardPage)
		{
			if (mainHolder.IsInStack("popup_tutorial"))
			{
				HidePopup ();
			}
			State = MainPage;
		}
		else if (State == BarrelPage || State == CalfPage || State == ShowPage)
		{
			ShowPopup("popup_quit", true);
		}
		
	}

	/// <summary>
	/// Care, Dress and Feed pages show the tutorial popup without pausing. Game pages show the help
	/// popup with pausing on. Any other page does nothing apart from the click sound.
	/// </summary>
	protected void onHelpRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		Debug.Log ("onHelpRelease");
		if (State == DressPage || State == CarePage || State == FeedPage)
		{
			ShowPopup("popup_tutorial", false);
		}
		if (State == BarrelPage || State == CalfPage || State == ShowPage)
		{
			ShowPopup("popup_help", true);
		}
	}

	/// <summary>
	/// Flips the music flag and swaps the visible button. It uses the audio buttons without a null
	/// check, and those exist only in the in-game nav bar.
	/// </summary>
	protected void onMusicRelease()
	{
		SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
		btnMusicOff.Visibility = !SoundsManager.Instance.MusicActive;
		btnMusicOn.Visibility = SoundsManager.Instance.MusicActive;
		HorseEventingSounds.Instance.PlayClickSound();
	}

	/// <summary>
	/// Same as onMusicRelease, for the sound effects flag and its pair of buttons.
	/// </summary>
	protected void onSoundRelease()
	{
		SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
		btnSoundOff.Visibility = !SoundsManager.Instance.SoundsActive;
		btnSoundOn.Visibility = SoundsManager.Instance.SoundsActive;
		HorseEventingSounds.Instance.PlayClickSound();
	}



	/// <summary>
	/// Toggles the "girl" part of the object named "Player" through its AssetComponent. Both states
	/// use one sprite for up and down, so the button is destroyed and rebuilt with the other sprite
	/// at the same spot.
	/// </summary>
	protected void onHorseRelease()
	{
		Debug.Log ("onHorseRelease");
		isGirlShown = !isGirlShown;

		GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("girl", isGirlShown);
		HorseEventingSounds.Instance.PlayClickSound();
		UIManager.Instance.DestroyButton(btnHorse);
		if (!isGirlShown) {
			btnHorse = CreateButton ("Offgame_atlas", "horseJockey_off", "horseJockey_off", 0.788f, 0.87f, onHorseRelease);
		}
		else {
			btnHorse = CreateButton ("Offgame_atlas", "horseJockey_on", "horseJockey_on", 0.788f, 0.87f, onHorseRelease);
		}
	}

	/// <summary>
	/// While running, this shows the pause popup with pausing on. While paused, it empties the
	/// popup stack: other popups go through HidePopup, which resumes time, and the briefing is
	/// popped directly and pushed back afterwards without pausing, so it is the only popup left.
	/// </summary>
	void onPlayRelease()
	{
		bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
		
		if (!isPaused) {
			ShowPopup("popup_pause", true);
		} else {
			bool forceStartPopup = false;
			while (mainHolder.FrontPopup != null) {
				// Do not use HidePopup() method because it will unpause the game.
				if ("popup_start" == mainHolder.FrontPopup.Name) {
					forceStartPopup = true;
					mainHolder.Pop ();
				} else {
					HidePopup ();
				}
			}
			btnPause.Visibility = true;
			if (forceStartPopup) {
				ShowPopup("popup_start", false);
			}
		}
		
		HorseEventingSounds.Instance.PlayClickSound ();
	}
	/// <summary>
	/// Pushes a popup by name, first filling the named items of the tutorial, help and start
	/// popups. A popup already in the stack is removed and pushed again on top, and in that case
	/// time is not paused a second time. Afterwards the master source is paused when asked, and any
	/// play/pause buttons follow its state.
	/// </summary>
	public void ShowPopup(string name, bool isPausePopup = true) 
	{
		bool tobePaused = isPausePopup;
		
		if (mainHolder.IsInStack(name)) {
			tobePaused = false;
			mainHolder.Remove(name);
		}
		
		// The tutorial text depends on the page. On any page other than Dress, Care or Feed it
		// stays empty.
		if ("popup_tutorial" == name)
		{
			string text = string.Empty;
			Dictionary<string, Popup.ItemDesc> textsAndImage = new Dictionary<string, Popup.ItemDesc>();
			
			switch (State)
			{
			case DressPage: text = "{tutorial_dress}"; break;
			case CarePage: text = "{tutorial_care}"; break;
			case FeedPage: text = "{tutorial_feed}"; break;
			}
			textsAndImage.Add("text", new Popup.ItemDesc(true, text));
			
			mainHolder.Push(name, textsAndImage);
		}
		else if ("popup_help" == name)
		{
			// Help texts are chosen per game page. The first ItemDesc argument is true for items
			// given text and false for the show page's key image and its text, which that page
			// leaves out.
			string text = string.Empty;
			string arrows = string.Empty;
			Dictionary<string, Popup.ItemDesc> textsAndImage = new Dictionary<string, Popup.ItemDesc>();
			switch (State)
			{
			case BarrelPage: text = "{help_barrel}"; arrows = "{help_barrel_arrows}";
				textsAndImage.Add("x_text", new Popup.ItemDesc(true, "{help_barrel_xkey}"));
				break;
			case CalfPage: text = "{help_calf}"; arrows = "{help_calf_arrows}";
				textsAndImage.Add("x_text", new Popup.ItemDesc(true, "{help_calf_xkey}"));
				break;
			case ShowPage: text = "{help_show}"; arrows = "{help_show_arrows}";
				textsAndImage.Add("xkey", new Popup.ItemDesc(false, string.Empty));
				textsAndImage.Add("x_text", new Popup.ItemDesc(false, string.Empty));
				break;
			}
			// Added after the switch for every page. On a non-game page both texts are empty.
			textsAndImage.Add("help_text", new Popup.ItemDesc(true, text));
			textsAndImage.Add("arrows_text", new Popup.ItemDesc(true, arrows));
			mainHolder.Push(name, textsAndImage);
		}
		else if ("popup_start" == name)
		{
			string achievements_text = string.Empty;
			string achievements_text2 = string.Empty;
			string current_event_short = string.Empty;
			string current_difficulty = string.Empty;
			string request_bronze = string.Empty;
			string request_silver = string.Empty;
			string request_gold = string.Empty;
			string current_bronze = string.Empty;
			string current_silver = string.Empty;
			string current_gold = string.Empty;
			string prize1 = string.Empty;
			string prize2 = string.Empty;
			Dictionary<string, Popup.ItemDesc> textsAndImage = new Dictionary<string, Popup.ItemDesc>();
			
			// CurrentAchievements must hold at least two ids. Each one becomes a "{mission_<id>}"
			// key for the condition text and indexes achievementsList to get its prize.
			achievements_text = "{mission_"+GameInterface.Instance.CurrentAchievements[0]+"}";
			achievements_text2 = "{mission_"+GameInterface.Instance.CurrentAchievements[1]+"}";
			textsAndImage.Add("achievements_cond1", new Popup.ItemDesc(true, achievements_text));
			textsAndImage.Add("achievements_cond2", new Popup.ItemDesc(true, achievements_text2));
			prize1 = GameInterface.Instance.achievementsList[GameInterface.Instance.CurrentAchievements[0]].prize.ToString();
			prize2 = GameInterface.Instance.achievementsList[GameInterface.Instance.CurrentAchievements[1]].prize.ToString();
			textsAndImage.Add("achievements_prize1", new Popup.ItemDesc(true, prize1));
			textsAndImage.Add("achievements_prize2", new Popup.ItemDesc(true, prize2));

			// Stays 0 when GameplayType matches none of the cases below, which puts the current
			// medal label on the bronze row.
			int medal=0;
			Debug.Log("SHOW WITH" + GameInterface.Instance.Difficulty);
			Debug.Log("SHOW WITH" + GameInterface.Instance.GameplayType);
			Debug.Log("SHOW WITH" + GameInterface.Instance.barrel_times[0][0]);
			Debug.Log("SHOW WITH" + GameInterface.Instance.barrel_times[0][1]);
			switch(GameInterface.Instance.GameplayType) {
			case (int)Game.GameplayTypes.barrel: current_event_short = "{barrel_racing_short} -"; 
				request_bronze = "{finish_the_race}";
				// barrel_times and calf_times hold seconds, indexed by difficulty and then by
				// medal (0 is silver, 1 is gold). show_times is printed as a plain number of
				// movements.
				request_silver = DALTETEC.Core.StringUtils.SecondsToTime(GameInterface.Instance.barrel_times[GameInterface.Instance.Difficulty][0],false);
				request_gold = DALTETEC.Core.StringUtils.SecondsToTime(GameInterface.Instance.barrel_times[GameInterface.Instance.Difficulty][1],false);
				medal=GameInterface.Instance.barrelMedals[GameInterface.Instance.Difficulty];
				// Barrel and calf requirements are times, so the movement labels are hidden and
				// the clock stays visible.
				textsAndImage.Add("movements_text_silver", new Popup.ItemDesc(false, string.Empty));
				textsAndImage.Add("movements_text_gold", new Popup.ItemDesc(false, string.Empty));

				break;
			case (int)Game.GameplayTypes.calf: current_event_short = "{calf_cutting_short} -"; 
				request_bronze = "{finish_the_race}";
				request_silver = DALTETEC.Core.StringUtils.SecondsToTime(GameInterface.Instance.calf_times[GameInterface.Instance.Difficulty][0],false);
				request_gold = DALTETEC.Core.StringUtils.SecondsToTime(GameInterface.Instance.calf_times[GameInterface.Instance.Difficulty][1],false);
				medal=GameInterface.Instance.calfMedals[GameInterface.Instance.Difficulty];
				textsAndImage.Add("movements_text_silver", new Popup.ItemDesc(false, string.Empty));
				textsAndImage.Add("movements_text_gold", new Popup.ItemDesc(false, string.Empty));
				break;
			// Show requirements are plain numbers, so the clock is hidden and both movement labels
			// are shown.
			case (int)Game.GameplayTypes.show: current_event_short = "{horse_showmanship_short} -";
				request_bronze = "{finish_the_show}";
				request_silver = GameInterface.Instance.show_times[GameInterface.Instance.Difficulty][0].ToString();
				request_gold = GameInterface.Instance.show_times[GameInterface.Instance.Difficulty][1].ToString();
				medal=GameInterface.Instance.showMedals[GameInterface.Instance.Difficulty];
				textsAndImage.Add("clock", new Popup.ItemDesc(false, string.Empty));
				textsAndImage.Add("movements_text_silver", new Popup.ItemDesc(true, "{reward_movements}:"));
				textsAndImage.Add("movements_text_gold", new Popup.ItemDesc(true, "{reward_movements}:"));
				break;
			}
			// Difficulty label. It stays empty for a value outside the three listed.
			switch(GameInterface.Instance.Difficulty) {
				case (int)Game.Difficulties.easy: current_difficulty = "{easy_uppercase}";
					break;
				case (int)Game.Difficulties.medium: current_difficulty = "{medium_uppercase}"; 
					break;
				case (int)Game.Difficulties.hard: current_difficulty = "{hard_uppercase}"; 
					break;
			}
			// -1 leaves all three labels empty; 0, 1 and 2 put "{your_current_medal}" on the
			// bronze, silver or gold row. Any other value also leaves all three empty.
			switch (medal)
			{
				case -1:
					current_bronze = string.Empty;
					current_silver = string.Empty;
					current_gold = string.Empty;
					break;
				case 0:
				current_bronze = "{your_current_medal}";
					current_silver = string.Empty;
					current_gold = string.Empty;
					break;
				case 1:
					current_bronze = string.Empty;
					current_silver = "{your_current_medal}";
					current_gold = string.Empty;
					break;
				case 2:
					current_bronze = string.Empty;
					current_silver = string.Empty;
					current_gold = "{your_current_medal}";
					break;
			}
			textsAndImage.Add("event_short", new Popup.ItemDesc(true, current_event_short));
			textsAndImage.Add("diff_short", new Popup.ItemDesc(true, current_difficulty));
			textsAndImage.Add("request_bronze", new Popup.ItemDesc(true, request_bronze));
			textsAndImage.Add("request_silver", new Popup.ItemDesc(true, request_silver));
			textsAndImage.Add("request_gold", new Popup.ItemDesc(true, request_gold));
			textsAndImage.Add("your_current_medal_bronze", new Popup.ItemDesc(true, current_bronze));
			textsAndImage.Add("your_current_medal_silver", new Popup.ItemDesc(true, current_silver));
			textsAndImage.Add("your_current_medal_gold", new Popup.ItemDesc(true, current_gold));

			mainHolder.Push(name, textsAndImage);
		}
		else
		{
			mainHolder.Push(name);
		}
		// Pausing happens after the push, and it is skipped when the popup was already in the
		// stack.
		if (tobePaused)
		{
			TimeManager.Instance.MasterSource.Pause();
		}
		
		// btnPlay exists only with the in-game nav bar, so the sync is skipped on other pages.
		if (btnPlay != null)
		{
			bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
			btnPlay.Visibility = isPaused;
			btnPause.Visibility = !isPaused;
		}
	}
	
	/// <summary>
	/// Checks whether the tutorial popup is anywhere in the stack, then pops the front popup. Time
	/// is not resumed.
	/// </summary>
	public void HideUnpausePopup()
	{
		if (mainHolder.IsInStack("popup_tutorial"))
		{
			mainHolder.Pop ();
		}
	}
	
	/// <summary>
	/// Pops the front popup and always resumes time, whether or not that popup paused it. Any
	/// play/pause buttons are then re-synced.
	/// </summary>
	public void HidePopup()
	{
		mainHolder.Pop();
		
		TimeManager.Instance.MasterSource.Resume();
		
		if (btnPlay != null)
		{
			bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
			btnPlay.Visibility = isPaused;
			btnPause.Visibility = !isPaused;
		}
	}
	/// <summary>
	/// Pops without touching time or the play/pause buttons. The delete popup handlers use this.
	/// </summary>
	public void HidePopupNoPause()
	{
		mainHolder.Pop();
	}

	/// <summary>
	/// Master time when row 1 and row 2 were shown, or -1 while the row is absent.
	/// ShowAchievementPopup sets them and DestroyAchievementPopup resets them.
	/// </summary>
	public float achievementShowTime1 = -1;
	public float achievementShowTime2 = -1;
	/// <summary>
	/// Shows an achievement result row below the popups. If row 1's background already exists the
	/// row goes into slot 2, 0.11 lower at y 0.84; otherwise it goes into slot 1 at y 0.73. A
	/// failed result shows the lost icon and a prize of 0, passed shows the win icon, and none
	/// shows no icon.
	/// </summary>
	public void ShowAchievementPopup(int id,GameInterface.Achievement.state state,int type,int prize) {
		bool firstAchievement = true;
		float x=0.1968f;
		float y=0.7300f;
		float height=0.1100f;
		
		if (achievementBg1 != null) {
			firstAchievement = false;
			achievementShowTime2 = TimeManager.Instance.MasterSource.TotalTime;
			y = y + height;
		} else {
			achievementShowTime1 = TimeManager.Instance.MasterSource.TotalTime;
		}
		if (firstAchievement)
		{
			achievementBg1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_bg_large", x, y);
			achievementCond1 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(x+0.08f, y + 0.0046f, 0.42f, 0.10f), "{mission_"+id+"}");
			achievementCond1.MultiLine = true;
			achievementCoin1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", x+0.506f, y+0.029f);

			
			switch (state) {
				case GameInterface.Achievement.state.passed: 
					achievementPassFailed1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_win", x+0.0133f, y+0.021f);					
					break;
				case GameInterface.Achievement.state.failed: 
					achievementPassFailed1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_lost", x+0.0133f, y+0.021f);
					prize=0;
					break;
				case GameInterface.Achievement.state.none: 
					achievementPassFailed1 = null;
					break;
				}
			
			// Shows the prize after the state switch, so a failed row always reads 0.
			achievementPrize1 = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(x+0.55f, y + 0.0046f, 0.2f, 0.10f), prize.ToString());
		}
		else
		{
			achievementBg2 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_bg_large", x, y);
			achievementCond2 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(x+0.08f, y + 0.0046f, 0.42f, 0.10f), "{mission_"+id+"}");
			achievementCond2.MultiLine = true;
			achievementCoin2 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", x+0.506f, y+0.029f);

			switch (state) {
				case GameInterface.Achievement.state.passed: 
					achievementPassFailed2 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_win", x+0.0133f, y+0.021f);
					break;
				case GameInterface.Achievement.state.failed: 
					achievementPassFailed2 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_lost", x+0.0133f, y+0.021f);
					prize=0;
					break;
				case GameInterface.Achievement.state.none:  
					achievementPassFailed2 = null;
					break;
			}
			achievementPrize2 = UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(x+0.55f, y + 0.0046f, 0.2f, 0.10f), prize.ToString());
		}
	}
	
	/// <summary>
	/// 1 removes row 1, 2 removes row 2, and 0 removes both; any other id does nothing. Each part
	/// is null-checked, so repeated calls are harmless.
	/// </summary>
	public void DestroyAchievementPopup(int id)
	{
		if (id == 1 || id == 0)
		{
			achievementShowTime1 = -1;
			if (achievementBg1 != null)
			{
				achievementBg1.Destroy();
				achievementBg1 = null;
			}
			if (achievementCond1 != null) {
				achievementCond1.Destroy();
				achievementCond1 = null;
			}
			if (achievementPassFailed1 != null) {
				achievementPassFailed1.Destroy();
				achievementPassFailed1 = null;
			}
			if (achievementCoin1 != null) {
				achievementCoin1.Destroy();
				achievementCoin1 = null;
			}
			if (achievementPrize1 != null) {
				achievementPrize1.Destroy();
				achievementPrize1 = null;
			}
		}
		if (id == 2 || id == 0)
		{
			achievementShowTime2 = -1;
			if (achievementPassFailed2 != null) {
				achievementPassFailed2.Destroy();
				achievementPassFailed2 = null;
			}
			if (achievementBg2 != null)
			{
				achievementBg2.Destroy();
				achievementBg2 = null;
			}
			if (achievementCoin2 != null) {
				achievementCoin2.Destroy();
				achievementCoin2 = null;
			}
			if (achievementCond2 != null) {
				achievementCond2.Destroy();
				achievementCond2 = null;
			}
			if (achievementPrize2 != null) {
				achievementPrize2.Destroy();
				achievementPrize2 = null;
			}
		}
	}
	
	
	/// <summary>
	/// Parts of the two achievement rows. achievementBg1 being non-null is how ShowAchievementPopup
	/// decides whether slot 1 is taken.
	/// </summary>
	protected Overlay achievementBg1;
	protected Overlay achievementBg2;
	
	protected Overlay achievementPassFailed1;
	protected Overlay achievementPassFailed2;
	
	protected Overlay achievementCoin1;
	protected Overlay achievementCoin2;
	protected BitmapFontText achievementCond1;
	protected BitmapFontText achievementCond2;
	
	protected BitmapFontText achievementPrize1;
	protected BitmapFontText achievementPrize2;
	// Start Popup
	void onYesRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		while (mainHolder.FrontPopup != null)
		{
			// Do not use HidePopup() method because it will unpause the game.
			if ("popup_start" == mainHolder.FrontPopup.Name)
			{
				mainHolder.Pop();
			}
			else
			{
				HidePopup();
			}
		}
		
		GameInterface.Instance.GameplayType = -1;
		GameInterface.Instance.ExitCode = 0;
		GameInterface.Instance.OnLoadNewLevel();
		HorseEventingSounds.Instance.ChangeMusic(0);
		Instance.State = LoadingPage;
		if (GameInterface.Instance.TutorialStep == 6){
			GameInterface.Instance.PrevTutorialStep();
			GameInterface.Instance.PrevTutorialStep();
		}
		Application.LoadLevelAsync("stable");
	}
	/// <summary>
	/// Closes the popup without touching time, notifies the off-game states, resets saved game
	/// data, then resets the Player asset and the animation controller on its "PlayerBase" child.
	/// Both objects must exist under "World/Player".
	/// </summary>
	void onYesDeleteRelease()
	{
		HidePopupNoPause ();
		Instance._offgameStates.DeletePopupClosed ();
		GameInterface.Instance.ResetData();

		GameObject player = GameObject.Find("World/Player");
		AssetComponent components = player.GetComponent<AssetComponent>();

		components.ResetPlayer ();

		AnimationController playerAnims = player.transform.Find("PlayerBase").gameObject.GetComponent<AnimationController>();
		playerAnims.ResetData();
	}
	
	/// <summary>
	/// Closes the quit popup and resumes time. btnPlay and btnPause are used without a check, which
	/// holds because this popup is only opened from game pages.
	/// </summary>
	void onNoRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		HidePopup ();
		bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
		btnPlay.Visibility = isPaused;
		btnPause.Visibility = !isPaused;
	}
	/// <summary>
	/// Cancels the reset: it closes the popup without touching time and tells the off-game states
	/// it closed.
	/// </summary>
	public void onNoDeleteRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		HidePopupNoPause();
		Instance._offgameStates.DeletePopupClosed ();
	}
	
	/// <summary>
	/// Hides the pause popup only when time is paused, so a press while running just re-syncs the
	/// buttons. Like onNoRelease, it expects the in-game buttons to exist.
	/// </summary>
	void onPopupPlayRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
		if (isPaused){
			HidePopup();
		}
		isPaused = TimeManager.Instance.MasterSource.IsPaused;
		btnPlay.Visibility = isPaused;
		btnPause.Visibility = !isPaused;
		Debug.Log("PLAY RELEASE");
	}
	
	/// <summary>
	/// HidePopup resumes time, so gameplay continues as the help popup closes.
	/// </summary>
	void onHelpPlayRelease()
	{
		Debug.Log ("HELP PLAY");
		HorseEventingSounds.Instance.PlayClickSound();
		HidePopup();
		if (btnPlay != null)
		{
			bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
			btnPlay.Visibility = isPaused;
			btnPause.Visibility = !isPaused;
		}
	}
	/// <summary>
	/// Starts the event. It pops the briefing, shows the HUD, clears both achievement rows and
	/// calls StartGameplay on the "Game" object. The first time each gameplay type is played it is
	/// marked as played and saved, then the help popup opens; on a game page that popup also
	/// pauses.
	/// </summary>
	void onBriefingPlayRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		mainHolder.Pop();
		Instance.IngameStates.ShowHudAfterBriefing();
		DestroyAchievementPopup(0);
		GameObject.Find("Game").GetComponent<Gameplay>().StartGameplay();
		
		// GameplayPlayed is indexed by the current gameplay type, and a value below 1 means it has
		// not been played yet.
		if (GameInterface.Instance.GameplayPlayed[GameInterface.Instance.GameplayType] < 1) {
			GameInterface.Instance.GameplayPlayed[GameInterface.Instance.GameplayType] = 1; // Mark the gameplay as played
			GameInterface.Instance.SaveGameplayPlayed ();
			
			onHelpRelease (); // Show the help popup the first time
		}
	}
	
	void onContinueRelease()
	{
		HorseEventingSounds.Instance.PlayClickSound();
		HideUnpausePopup();
	}
	
	#endregion
	
	#region Tooltips
	
	public static float minButtonWidth = 80f;
	public static Color btnTextColor = new Color(1f, 1f, 1f);
	/// <summary>
	/// Elements of the tooltip on screen. Only one tooltip exists at a time, because BeginTooltip
	/// destroys the previous one.
	/// </summary>
	protected UICollection tooltipColl;
	/// <summary>
	/// Bounding box of the tooltip's elements plus padding, set by EndTooltip. UpdateTooltip uses
	/// it to flip the tooltip away from screen edges.
	/// </summary>
	protected Rect tooltipSize;
	/// <summary>
	/// UpdateTooltip moves the tooltip only while this is true.
	/// </summary>
	protected bool tooltipActive;
	
	/// <summary>
	/// Tutorial arrows are kept outside the collection but share its "tooltip" scissor name, so
	/// they move with it. HideTooltip destroys them.
	/// </summary>
	protected Overlay tutorialArrow1;
	protected Overlay tutorialArrow2;
	
	/// <summary>
	/// First step of building a tooltip. Call AddElementToTooltip for each element, then
	/// EndTooltip, which needs at least one element.
	/// </summary>
	protected void BeginTooltip() {
		if (tooltipColl != null) {
			tooltipColl.Destroy();
			tooltipColl = null;
		}
		tooltipActive = false;
	}
	
	/// <summary>
	/// Creates the collection on first use. Names must be distinct within a tooltip; "bg" is added
	/// later by EndTooltip.
	/// </summary>
	protected void AddElementToTooltip(string name, UIElement elem) {
		if (tooltipColl == null) {
			tooltipColl = new UICollection();
		}
		tooltipColl.AddElement(name, elem);
	}
	
	/// <summary>
	/// Computes the bounding box of all elements, starting from inverted extremes so the first
	/// element sets it. Padding is added, a background of that size is inserted, the whole set is
	/// tagged for moving, and the tooltip becomes active.
	/// </summary>
	protected void EndTooltip(RectOffset padding, Color bgColor) {
		tooltipSize = Rect.MinMaxRect(float.MaxValue,
		                              float.MaxValue,
		                              float.MinValue,
		                              float.MinValue);
		
		foreach (UIElement elem in tooltipColl.GetElements()) {
			tooltipSize.xMin = Mathf.Min(tooltipSize.xMin, elem.ScreenRect.xMin);
			tooltipSize.yMin = Mathf.Min(tooltipSize.yMin, elem.ScreenRect.yMin);
			tooltipSize.xMax = Mathf.Max(tooltipSize.xMax, elem.ScreenRect.xMax);
			tooltipSize.yMax = Mathf.Max(tooltipSize.yMax, elem.ScreenRect.yMax);
		}
		
		tooltipSize = padding.Add(tooltipSize);
		
		Composition bg = UIHelper.Instance.CreateComposition("tooltip", tooltipSize);
		bg.Color = bgColor;
		bg.Depth -= 1;
		
		tooltipColl.AddElement("bg", bg);
		// Puts every collection element under the full-screen "tooltip" scissor rect.
		// UpdateTooltip then moves all of them with one offset.
		tooltipColl.SetScissorRect("tooltip", new UIRect(0,0,1,1)); // Set initial position
		tooltipActive = true;
	}
	
	protected void EndTooltip(RectOffset padding) {
		EndTooltip(padding, Color.white);
	}
	
	/// <summary>
	/// Removes the tooltip and both arrows and deactivates following. Safe to call when nothing is
	/// shown.
	/// </summary>
	public void HideTooltip() {
		if (tooltipColl != null) {
			tooltipColl.Destroy();
			tooltipColl = null;
		}
		if (tutorialArrow1 != null) {
			tutorialArrow1.Destroy();
			tutorialArrow1 = null;
		}
		if (tutorialArrow2 != null) {
			tutorialArrow2.Destroy();
			tutorialArrow2 = null;
		}
		tooltipActive = false;
	}
	
	/// <summary>
	/// Moves the tooltip so its corner sits at the mouse, flipping left or up when there is not
	/// enough room. For example, width 0.3 with the mouse at x 0.8 leaves 0.2 of room, so offset.x
	/// becomes -0.3 + 0.8 - xMin and the tooltip spans 0.5 to 0.8.
	/// </summary>
	public void UpdateTooltip()
	{
		if (!tooltipActive) { return; }
		
		// After the conversion to UIVector2 the code treats coordinates as 0..1 fractions. Unity's
		// mouse y counts from the bottom, hence the flip below.
		UIVector2 mouse = (Vector2)Input.mousePosition;
		
		// invert
		mouse.y = 1f - mouse.y;
		
		UIVector2 mouseToMaxMargin = new UIVector2(1f - mouse.x, 1f - mouse.y);
		
		UIRect sizeOffset = tooltipSize;
		UIVector2 offset = new UIVector2(0f,0f);
		
		if (mouseToMaxMargin.x < sizeOffset.width) {
			offset.x -= sizeOffset.width;
		}
		if (mouseToMaxMargin.y < sizeOffset.height) {
			offset.y -= sizeOffset.height;
		}
		
		offset.x += mouse.x - sizeOffset.xMin;
		offset.y += mouse.y - sizeOffset.yMin;
		UIManager.Instance.GetOverlaysLayer().SetScissorRectOffset("tooltip", offset);
	}
	
	/// <summary>
	/// Does nothing at tutorial step 2. The four trailing spaces make room for a coin, and index
	/// Length - 2 of the replaced text falls inside that blank run, so the coin is drawn at that
	/// character's left edge.
	/// </summary>
	public void ShowNotEnoughMoneyTooltip() {
		DALTETEC.UI.spill.SpilBitmapFontText titleText = new DALTETEC.UI.spill.SpilBitmapFontText();
		if (GameInterface.Instance.TutorialStep == 2) {
			return;
		}
		titleText.Font = UIManager.Instance.GetFont("yikes_small_font");
		titleText.Align = BitmapFontText.TextAlign.MiddleCenter;
		titleText.MultiLine = true;
		titleText.ScreenRect = new UIRect(0,0,0.22f,0.129f);
		titleText.Text = "{not_enough_money}    ";
		
		UIRect lastCharRect = titleText.GetCharacterRect(titleText.ReplacedText.Length - 2);
		BeginTooltip();
		AddElementToTooltip("text", titleText);
		
		// Add the icons
		Overlay coinIcon = UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", lastCharRect.xMin, lastCharRect.yMax - 0.048f);
		AddElementToTooltip("c", coinIcon);
		
		EndTooltip(new RectOffset(16, 16, 20, 20)); // Some paddings
	}
	
	/// <summary>
	/// Does nothing at tutorial step 2. The index points at the level's first digit: for level 7
	/// the text ends "7 " and Length - 2 is the 7; for level 12 it ends "12 " and Length - 3 is the
	/// 1. A star is drawn just left of that digit.
	/// </summary>
	public void ShowXpLevelItemTooltip(int level) {
		if (GameInterface.Instance.TutorialStep == 2) {
			return;
		}
		DALTETEC.UI.spill.SpilBitmapFontText titleText = new DALTETEC.UI.spill.SpilBitmapFontText();
		titleText.Font = UIManager.Instance.GetFont("yikes_small_font");
		titleText.Align = BitmapFontText.TextAlign.MiddleCenter;
		titleText.MultiLine = true;
		titleText.ScreenRect = new UIRect(0,0,0.19f,0.129f);
		
		string levelStr = level.ToString();
		// The level is placed after replacing the first key, so the index is counted on the final
		// text. The second key is appended only after the index has been taken.
		string splitText = SpilGames.Instance.replaceText("{star_requirement_item_1}  " + levelStr + " ");
		int index = splitText.Length - (levelStr.Length == 1 ? 2 : 3);
		titleText.Text = splitText + " {star_requirement_item_2}";
		
		UIRect charRect = titleText.GetCharacterRect(index);
		
		BeginTooltip();
		
		AddElementToTooltip("text", titleText);
		
		AddElementToTooltip("s", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_star", charRect.xMin - (levelStr.Length == 1 ? 0.012f : 0.0052f), charRect.yMax - 0.054f));
		
		EndTooltip(new RectOffset(36, 36, 28, 42)); // Some paddings
	}
	/// <summary>
	/// Same layout as ShowXpLevelItemTooltip with the event keys. This one has no tutorial step
	/// check.
	/// </summary>
	public void ShowXpLevelEventTooltip(int level) {
		DALTETEC.UI.spill.SpilBitmapFontText titleText = new DALTETEC.UI.spill.SpilBitmapFontText();
		titleText.Font = UIManager.Instance.GetFont("yikes_small_font");
		titleText.Align = BitmapFontText.TextAlign.MiddleCenter;
		titleText.MultiLine = true;
		titleText.ScreenRect = new UIRect(0,0,0.19f,0.129f);
		
		string levelStr = level.ToString();
		string splitText = SpilGames.Instance.replaceText("{star_requirement_event_1}  " + levelStr + " ");
		int index = splitText.Length - (levelStr.Length == 1 ? 2 : 3);
		titleText.Text = splitText + " {star_requirement_event_2}";
		
		UIRect charRect = titleText.GetCharacterRect(index);
		
		BeginTooltip();
		
		AddElementToTooltip("text", titleText);
		
		AddElementToTooltip("s", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_star", charRect.xMin - (levelStr.Length == 1 ? 0.012f : 0.0052f), charRect.yMax - 0.054f));
		
		EndTooltip(new RectOffset(36, 36, 28, 42)); // Some paddings
	}
	
	/// <summary>
	/// Draws a small happy bar in the tooltip: its fill comes from MoodLevel / 100, the current
	/// cursor sits at the fill's right edge, and a goal marker sits at fraction value of the bar.
	/// For example, a bar starting at 200 and 120 wide with value 0.5 gives goalX 260 before it is
	/// divided by Screen.width.
	/// </summary>
	public void ShowHappyTooltip(float value) {
		DALTETEC.UI.spill.SpilBitmapFontText titleText = new DALTETEC.UI.spill.SpilBitmapFontText();
		titleText.Font = UIManager.Instance.GetFont("yikes_small_font");
		titleText.Align = BitmapFontText.TextAlign.MiddleLeft;
		titleText.MultiLine = true;
		titleText.ScreenRect = new UIRect(0,0,0.44f,0.129f);
		titleText.Text = "{happy_requirement_event}";
		
		BeginTooltip();
		
		AddElementToTooltip("text", titleText);
		AddElementToTooltip("happyIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_happyicon", 0.053f, 0.130f));
		AddElementToTooltip("happyBg", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_barhappybg", 0.102f, 0.139f));
		
		Overlay happyOver = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_happybar", 0.102f, 0.141f);
		Rect happyRect = happyOver.ScreenRect;
		Rect happyImgRect = happyOver.ImageRect;
		float goalX = Mathf.Round(happyRect.xMin + (happyRect.width * value));
		happyRect.width = Mathf.Round(happyRect.width * GameInterface.Instance.MoodLevel * (1f / 100f));
		happyImgRect.width = happyRect.width;
		happyOver.ScreenRect = happyRect;
		happyOver.ImageRect = happyImgRect;
		AddElementToTooltip("happyBar", happyOver);
		
		AddElementToTooltip("happyCursor", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_currentcursor", happyOver.ScreenRect.xMax/Screen.width, 0.137f));
		goalX = goalX / Screen.width;
		goalX -= 0.014f;
		AddElementToTooltip("happyGoal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_goalcursor", goalX, 0.119999990f));
		
		EndTooltip(new RectOffset(16, 16, 4, 16)); // Some paddings
	}
	
	
	/// <summary>
	/// Tutorial hint for a step, defaulting to the current one. Each step sets the box position and
	/// one of three sizes, and steps 1, 3, 4, 7 and 9 add an arrow. A step outside 1 to 11 gets a
	/// centered, default-sized box. The text key is "{first_play_loop_&lt;step&gt;}".
	/// </summary>
	public void ShowTutorialTooltip(int step = -1) {
		DALTETEC.UI.spill.SpilBitmapFontText titleText = new DALTETEC.UI.spill.SpilBitmapFontText();
		titleText.Font = UIManager.Instance.GetFont("yikes_small_font");
		titleText.Align = BitmapFontText.TextAlign.MiddleCenter;
		titleText.MultiLine = true;
		// 0 is the short 0.38 by 0.1 box, 1 the default 0.4836 by 0.293, and 2 the large 0.46
		// square.
		int rectType = 1;
		float x = 0.5f;
		float y = 0.50f;
		BeginTooltip();
		Color col = Color.white;
		
		if (step == -1) { step = GameInterface.Instance.TutorialStep; }
		
		switch (step) {
			case 1:
				rectType = 0;
				x = 0.2f;
				y = 0.22f;
				tutorialArrow1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tutarrowrightdown", x+0.37f, y+0.043f);
				tutorialArrow1.SetScissorRect("tooltip", new UIRect(0,0,1,1));
				tutorialArrow1.Depth = -1;
					break;
			case 2:
				x = 0.02f;
				y = 0.025f;
				break;
			case 3:
				rectType = 0;
				x = 0.025f;
				y = 0.195f;
				tutorialArrow1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tutarrowup", x, y-0.125f);
				tutorialArrow1.SetScissorRect("tooltip", new UIRect(0,0,1,1));
				tutorialArrow1.Depth = -1;
				break;
			case 4:
				rectType = 0;
				x = 0.226f;
				y = 0.098f;
				tutorialArrow1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tutarrowrightdown", x+0.37f, y+0.043f);
				tutorialArrow1.SetScissorRect("tooltip", new UIRect(0,0,1,1));
				tutorialArrow1.Depth = -1;
				break;
			case 5:
				x = 0.28f;
				y = 0.10f;
				break;
			case 6:
				x = 0.25f;
				y = 0.14f;
				break;
			case 7:
				x = 0.075f;
				y = 0.43f;
				tutorialArrow1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tutarrowright", x+0.44f, y+0.07f);
				tutorialArrow1.SetScissorRect("tooltip", new UIRect(0,0,1,1));
				tutorialArrow1.Depth = -1;
				break;
			case 8:
				x = 0.021f;
				y = 0.088f;
				break;
			case 9:
				x = 0.4f;
				y = 0.28f;
				tutorialArrow1 = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tutarrowup", x+0.2f, y-0.19f);
				tutorialArrow1.SetScissorRect("tooltip", new UIRect(0,0,1,1));
				break;
			case 10:
				x = 0.04f;
				y = 0.51f;
				rectType = 1;
				break;
			case 11:
				x = 0.04f;
				y = 0.44f;
				rectType = 2;
				// Adds 150 money on every call for step 11, so showing this tooltip again pays
				// again.
				GameInterface.Instance.Money += 150;
				break;
			}
		switch (rectType) {
			case 0: titleText.ScreenRect = new UIRect(x,y,0.38f,0.1f);
				break;
			case 1: titleText.ScreenRect = new UIRect(x,y,0.4836f,0.293f);
				break;
			case 2: titleText.ScreenRect = new UIRect(x,y,0.46f,0.46f);
				break;
		}
		titleText.Text = "{first_play_loop_"+step+"}";
		AddElementToTooltip("text", titleText);
		
		EndTooltip(new RectOffset(16, 16, 4, 4), col); // Some paddings
	}
	
	#endregion Tooltips
	
	#region Sparkles
	/// <summary>
	/// One sparkle. overlay stays null until spawnTime is reached; pos is the spawn point, and the
	/// rotation goes from startRotation to endRotation over lifeTime.
	/// </summary>
	protected class Sparkle
	{
		public Overlay overlay;
		public float spawnTime;
		public float lifeTime;
		public UIVector2 pos;
		public float scale;
		public float startRotation;
		public float endRotation;
	}
	
	/// <summary>
	/// A different button forces an immediate spawn. Hovering the same button again keeps the
	/// current spacing.
	/// </summary>
	public void SpawnSparklesOnButton(DALTETEC.UI.Button button) {
		forceSparklesSpawn = (sparklesButton != button);
		sparklesButton = button;
	}
	
	/// <summary>
	/// Clears the target only if it is this button, so a late mouse-out from an old button does not
	/// stop sparkles on the new one.
	/// </summary>
	public void StopSparklesOnButton(DALTETEC.UI.Button button) {
		if (button == sparklesButton) {
			sparklesButton = null;
		}
	}
	
	/// <summary>
	/// Puts the sparkle on the edge of hitRect, along a random direction from its center. For
	/// example, a 100 by 40 rect with direction (0.5, 0.5) gives maxX 100 and maxY 40, so the
	/// sparkle is offset (20, 20) onto the top or bottom edge. A component near zero gets MaxValue,
	/// so the other axis decides.
	/// </summary>
	protected void AddSparkle(float spawnTime, Rect hitRect) {
		Sparkle sparkle = new Sparkle();
		sparkle.spawnTime = spawnTime;
		sparkle.lifeTime = UnityEngine.Random.Range(0.75f, 1.25f);
		sparkle.scale = UnityEngine.Random.Range(0.6f, 1f);
		Vector2 randomDir = UnityEngine.Random.insideUnitCircle;
		float maxX = Mathf.Approximately(randomDir.x, 0f) ? float.MaxValue : Mathf.Abs(hitRect.width * 0.5f / randomDir.x);
		float maxY = Mathf.Approximately(randomDir.y, 0f) ? float.MaxValue : Mathf.Abs(hitRect.height * 0.5f / randomDir.y);
		sparkle.pos = hitRect.center + randomDir * Mathf.Min(maxX, maxY);
		sparkle.startRotation = UnityEngine.Random.Range(-180f, 180f);
		// Each sparkle turns by 180 to 240 degrees over a lifetime of 0.75 to 1.25 time units, at
		// a fixed scale of 0.6 to 1.
		sparkle.endRotation = sparkle.startRotation + UnityEngine.Random.Range(180f, 240f);
		sparkles.Add(sparkle);
	}
	
	/// <summary>
	/// Spawns a pair of sparkles when the list is empty, when 1.25 time units have passed since the
	/// last spawn, or when forced, up to 16 queued. The second of the pair starts 0.2 to 0.4 later.
	/// Existing sparkles then animate and expire.
	/// </summary>
	public void UpdateSparkles() {
		float time = UIManager.Instance.TimeSource.TotalTime;
		int sparklesInQueueCount = sparkles.Count;
		
		if (sparklesButton != null && sparklesInQueueCount < 16) {
			if (sparklesInQueueCount == 0 || time > sparkles[sparklesInQueueCount-1].spawnTime + 1.25f || forceSparklesSpawn) {			
				forceSparklesSpawn = false;
				// A destroyed or invalid button is dropped here, which also covers ClearSparkles
				// leaving sparklesButton set.
				if (sparklesButton.IsValid) {
					// Unity's RectOffset.Add moves the left and top edges out by 8 and the right
					// and bottom edges in by 24. For example, x 100 and width 100 become x 92 and
					// width 84, spanning 92 to 176.
					Rect hitRect = new RectOffset(8, -24, 8, -24).Add(sparklesButton.HitRect);
					AddSparkle(time, hitRect);
					AddSparkle(time + UnityEngine.Random.Range(0.2f, 0.4f), hitRect);
				} else {
					sparklesButton = null;
				}
			}
		}
		
		// Walks backward from the count taken before spawning, so RemoveAt does not skip entries.
		// Sparkles added this frame are handled on the next frame.
		for (int i = sparklesInQueueCount-1;i >= 0;i--) {
			Sparkle sparkle = sparkles[i];
			
			if (sparkle.overlay == null) {
				// Pending sparkles get no overlay until their spawn time.
				if (time < sparkle.spawnTime) { continue; }
				sparkle.overlay = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_sparkle", sparkle.pos.x, sparkle.pos.y);
				sparkle.overlay.SetScissorRect("tooltip", new UIRect(0,0,1,1));
			}
			
			// Fraction of life used. alphaTime keeps the raw value, and animTime is clamped before
			// easing.
			float animTime = (time - sparkle.spawnTime)/sparkle.lifeTime;
			float alphaTime = animTime;
			bool expired = animTime > 1f;
			animTime = Mathf.Clamp01(animTime);
			// For example, t = 0.25 becomes 0.5 and then 0.125; t = 0.75 becomes 1.5, then 0.5,
			// then -0.5 * (0.5 * -1.5 - 1) = 0.875.
			animTime *= 2f; // easeInOutQuad
			if (animTime < 1f) {
				animTime = 0.5f * animTime * animTime;
			} else {
				animTime--;
				animTime = -0.5f * (animTime * (animTime - 2) - 1);
			}
			
			// Rotation and scale are both applied about a point shifted from pos by a fixed
			// amount.
			UIVector2 pivot = sparkle.pos;
			pivot.x += 0.025f;
            pivot.y += 0.033f;
			
			sparkle.overlay.Transform = Overlay.RotateAroundPivot(sparkle.startRotation * (1f-animTime) + sparkle.endRotation * animTime, pivot) *
										Overlay.ScaleAroundPivot(new Vector2(sparkle.scale, sparkle.scale), pivot);
			
			// Alpha follows sin(pi * t): 0 at spawn, 1 at mid-life, and back to 0 at the end. An
			// expired sparkle is removed in the same pass.
			sparkle.overlay.Color = new Color(1f, 1f, 1f, Mathf.Sin(alphaTime * Mathf.PI));
			
			if (expired) {
				sparkle.overlay.Destroy();
				sparkles.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Destroys every created overlay and empties the list, pending sparkles included.
	/// sparklesButton is left as is, so spawning goes on while that button stays valid.
	/// </summary>
	public void ClearSparkles() {
		for (int i = sparkles.Count-1;i >= 0;i--) {
			Sparkle sparkle = sparkles[i];
			
			if (sparkle.overlay == null) {
				continue;
			}
			sparkle.overlay.Destroy();
			sparkle.overlay = null;
		}
		sparkles.Clear();
	}

	#endregion Sparkles
}
