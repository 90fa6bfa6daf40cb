/*
 * Drives the off-game screens as Enter, Exec and Exit handlers that a UIController calls: event
 * selection, the post-run reward page, loading, the trophy page and settings. Each Enter builds
 * its UI elements into fields or lists, Exec runs every frame for hover, timers and tooltips, and
 * Exit destroys those elements and nulls the fields, so an Exit must follow its own Enter. The
 * reward page reads RewardParameters, grades a medal, and updates medals, XP, money, victories and
 * trophies in GameInterface. It then plays a chain of iTween value tweens in which each completion
 * callback starts the next step. Trophy popups are raised by NotifyNewAchievement and timed from
 * the reward page's Exec loop.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.UI;
using DALTETEC.UI.spill;

public class OffgameStates
{
	public static int[] moneyBaseByGameplay = {50, 50, 20};
	public static int[] moneyXSecByDifficulty = {5, 8, 10};
	public static int[] moneyXMovementByDifficulty = {10, 15, 20};

	public static int[] moneyMinTimeBarrelByDifficulty = {34, 45, 55};
	public static int[] moneyMinTimeCalfByDifficulty = {56, 67, 75};

	public static int moneyXMistake = -5;
	public static int moneyMistakeMin = -40;

	/// <summary>
	/// Unlock thresholds, indexed as event*3 + difficulty to match the loop in OnEventPageEnter.
	/// For example, index 5 is event 1 on difficulty 2 and needs XP level 9 and mood 30. The easy
	/// entry of every event needs nothing.
	/// </summary>
	public static int[] eventsMinXpLevel = { 0, 1, 7, 0, 3, 9, 0, 5, 11 };
	public static int[] eventsMinHappyLevel = { 0, 15, 30, 0, 15, 30, 0, 15, 30 };

	private Overlay			pageBg;
	private DaltavikBitmapFontText				chooseTitle;
	private Button			btnLevel1;
	private Button			btnLevel2;
	private Button			btnLevel3;
	/// <summary>
	/// Nine difficulty buttons, three per event, in the same event*3 + difficulty order as the
	/// unlock tables.
	/// </summary>
	private Button[] 		btnEvents = new Button[9];
	/// <summary>
	/// Transparent buttons laid over locked difficulty buttons to carry their hover tooltips. They
	/// are destroyed and the list is cleared on event page exit.
	/// </summary>
	private List<Button>	btnMouseoverTips = new List<Button>();
	private List<Overlay>	chooseBgOverlays = new List<Overlay>();
	private ParticleSystem	rewardParticle;
	/// <summary>
	/// Total time at which the gold-medal confetti started. -1 means none; exit resets it.
	/// </summary>
	private float			rewardConfettiTime = -1f;

	protected Overlay		achievementGlow;
	private Overlay[]		btnAchievements = new Overlay[8];
	private float startAchievementX;
	private float startAchievementY;
	private float achievementsWidth;
	private float achievementsHeight;
	private Vector3 _mousePosition;
	/// <summary>
	/// Total time at which a trophy popup was queued, or -1 when none is waiting. OnRewardPageExec
	/// shows the popup 1.8 s after this time.
	/// </summary>
	private float hasToShowAchievementTime = -1f;
	/// <summary>
	/// A second trophy earned on the same reward page while another is already queued, or -1 when
	/// there is none. It is moved into rewardAchievementId once the first popup closes.
	/// </summary>
	private int rewardAchievementId2 = -1;
	protected BitmapFontText achievementRequest;
	protected BitmapFontText achievementRequest2;
	protected BitmapFontText achievementRequest3;
	protected Overlay		achievementRequestStar;
	private Overlay			achievementPopupBg;
	protected BitmapFontText achievementPopupCond;
	protected BitmapFontText achievementPopupCond2;
	protected Overlay		achievementPopupCondStar;
	protected Overlay		achievementPopupTrophy;
	/// <summary>
	/// Time the current trophy popup appeared, or -1 when no popup is up. The reward Exec loop
	/// removes the popup 3.6 s after this time.
	/// </summary>
	public float			achievementPopupTime = -1f;
	/// <summary>
	/// Time of the reward page's first Exec frame, set only while negative. The tutorial step 6
	/// timer counts 8 s from it.
	/// </summary>
	private float			stateEntertime = -1f;
	private DaltavikBitmapFontText				rewardTitle;
	private int							  rewardAchievementId;

	protected UICollection	rewBg;
	protected UICollection	rewHighestScore;
	protected UICollection	rewTime;
	protected UICollection	rewXp;
	protected bool			rewLevelUp;
	protected bool			rewLevelUpDone;
	/// <summary>
	/// XP within the level before this run's award, used as the start of the bar animation.
	/// rewXpAnim holds the last XP value drawn, so a drop in it reveals a wrap past 100.
	/// </summary>
	protected int			rewPrevXp;
	protected int			rewXpAnim;
	/// <summary>
	/// Full-width screen rect of the xp bar, captured before that bar is cut down to the old XP.
	/// The grow bar is redrawn each frame as a slice of this rect.
	/// </summary>
	protected Rect			rewXpBarRect;
	protected UICollection	rewCoins;
	protected bool			rewHappy;
	protected int			rewPrize;
	protected UICollection	rewAchiev1;
	protected UICollection	rewAchiev2;
	protected int			rewAchievPrize1;
	protected int			rewAchievPrize2;
	/// <summary>
	/// The achievement row that the shared RewardAchiev tweens currently drive. It starts as
	/// rewAchiev1 and is switched to rewAchiev2 once, with rewCurrentPrize following it.
	/// </summary>
	protected UICollection	rewCurrentAchiev;
	protected int			rewCurrentPrize;

	protected Composition	loadingBg;
	protected Overlay		loadingWheel;
	protected Overlay		loadingShadow;
	protected BitmapFontText loadingText;
	private float			loadingTextBlinkTime;
	private int				loadingDotCounter;

	protected List<UIElement> settingsElements = new List<UIElement>();
	protected bool FocusOnNamePlate;
	protected Button		btnDelProgress;
	protected Button		btnMusicOnSet;
	protected Button		btnMusicOffSet;
	protected Button		btnSoundsOnSet;
	protected Button		btnSoundsOffSet;
	protected bool			popup_delete_shown;
	
	/// <summary>
	/// GameObjects that each host one tween. StopAndDestroyAllTweens empties this list.
	/// </summary>
	protected List<GameObject>		tweenGOList = new List<GameObject>();
	protected List<Overlay>			rewardOverlays = new List<Overlay>();
	protected List<BitmapFontText>	rewardTexts = new List<BitmapFontText>();

	/// <summary>
	/// Ease used by every slide-in and scale pop on the reward page. The XP bar and the prize
	/// counters use "linear" instead.
	/// </summary>
	public	 string	easeType = "easeInOutBack";
	
	public OffgameStates()
	{
	}

#region Event selection

	public void OnEventPageEnter (UIController self, float time)
	{
		Debug.Log("OnEventPageEnter");

		// Every page's Enter turns the language logo on at the same position, and its Exit turns
		// it off again.
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 450;

		InterfaceController.Instance.CreateNavBar(false, "{btn_back}");

		//Create graphics
		if (GameInterface.Instance.TutorialStep == 5)
		{
			// In tutorial step 5 the tutorial tooltip is called with -1. The same step also
			// suppresses the lock tooltips below, and onStartGameplay advances it when a run
			// starts.
			InterfaceController.Instance.ShowTutorialTooltip(-1);
		}

		// Three background modules at x 0, 0.336 and 0.672, one per event column, with vertical
		// separators between them.
		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.000f, 0.035f));
		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.336f, 0.035f));
		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.672f, 0.035f));

		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_separatorVert", 0.327f, 0.081f));
		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_separatorVert", 0.661f, 0.081f));
		
		chooseTitle = new DaltavikBitmapFontText();
		chooseTitle.Font = UIManager.Instance.GetFont("yikes_big_font");
		chooseTitle.Align = BitmapFontText.TextAlign.MiddleCenter;
		chooseTitle.Text = "{choose_event}";
		chooseTitle.ScreenRect = new UIRect(0.419f, 0.020f, 0.16f, 0.08f);

		btnLevel1 = UIHelper.Instance.CreateButton("btn_level1", 0.027f, 0.16f, "{barrel_racing}");
		btnLevel1.MultiLine = true;
		btnLevel2 = UIHelper.Instance.CreateButton("btn_level2", 0.363f, 0.16f, "{calf_cutting}");
		btnLevel2.MultiLine = true;
		btnLevel3 = UIHelper.Instance.CreateButton("btn_level3", 0.695f, 0.16f, "{horse_showmanship}");
		btnLevel3.MultiLine = true;

		string[] nCaptions = {"{easy}", "{medium}", "{hard}"};
		float[] nPositionsFirst = {0.031f, 0.367f, 0.700f};
		float[] nPositionsSecond = {0.549f, 0.649f, 0.749f};
		
		// The loop covers the 3x3 grid: nEvent = i/3 picks the column and nDiff = i%3 picks the
		// row. For i = 7 that is event 2 on difficulty 1, placed at x 0.700, y 0.649.
		for (int i=0;i<9;++i)
		{
			int nDiff = i%3;
			int nEvent = i/3;

			// The handlers capture the per-iteration locals btn, nDiff, nEvent and the thresholds
			// rather than i, which a for loop shares across iterations. This way each closure
			// keeps its own button's values.
			Button btn = btnEvents[i] = UIHelper.Instance.CreateButton("btn_difficulty", new UIRect(nPositionsFirst[nEvent], nPositionsSecond[nDiff], 0.27f, 0.095f), nCaptions[nDiff]);
			btnEvents[i].onMouseOver = delegate ()
			{
				InterfaceController.Instance.SpawnSparklesOnButton(btn);
			};

			btnEvents[i].onMouseOut = delegate ()
			{
				InterfaceController.Instance.StopSparklesOnButton(btn);
			};

			btnEvents[i].MultiLine = true;
			btnEvents[i].TextDisabledColor = new Color(0.6f, 0.6f, 0.6f, 0.6f);

			// Stored medal for this event and difficulty: -1 means none, and 0, 1 and 2 pick the
			// bronze, silver and gold badges below. A badge sits at the button's right edge, 0.229
			// from its left.
			int nMedal = -1;
			switch (nEvent)
			{
				case (int)Game.GameplayTypes.barrel:
					nMedal = GameInterface.Instance.barrelMedals[nDiff];
					break;
				case (int)Game.GameplayTypes.calf:
					nMedal = GameInterface.Instance.calfMedals[nDiff];
					break;
				case (int)Game.GameplayTypes.show:
					nMedal = GameInterface.Instance.showMedals[nDiff];
					break;
			}

			switch (nMedal)
			{
				case -1:
					break;
				case 0:		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_bronzesmall", nPositionsFirst[nEvent] + 0.229f, nPositionsSecond[nDiff] - 0.004f));
					break;
				case 1:		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_silversmall", nPositionsFirst[nEvent] + 0.229f, nPositionsSecond[nDiff] - 0.004f));
					break;
				case 2:		chooseBgOverlays.Add(UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_goldsmall", nPositionsFirst[nEvent] + 0.229f, nPositionsSecond[nDiff] - 0.004f));
					break;
			}

			int nMinXpLevel = eventsMinXpLevel[i];
			int nMinHappy = eventsMinHappyLevel[i];
				
			// XP level is checked before mood, so a button that fails both shows only the XP
			// tooltip. A locked button gets a transparent button over the same hit rect that shows
			// the requirement on hover, except in tutorial step 5.
			if (GameInterface.Instance.XpLevel < nMinXpLevel)
			{
				btnEvents[i].State = Button.StateType.Disabled;

				Button bTmp = UIHelper.Instance.CreateButton("btn_transparent", btnEvents[i].HitRect, "");
				if (GameInterface.Instance.TutorialStep != 5)
				{
					bTmp.onMouseOver = delegate ()
					{
						InterfaceController.Instance.ShowXpLevelEventTooltip(nMinXpLevel);
					};
					bTmp.onMouseOut = delegate ()
					{
						InterfaceController.Instance.HideTooltip();
					};
				}
				btnMouseoverTips.Add(bTmp);
			}
			else if (GameInterface.Instance.MoodLevel < nMinHappy)
			{
				btnEvents[i].State = Button.StateType.Disabled;

				Button bTmp = UIHelper.Instance.CreateButton("btn_transparent", btnEvents[i].HitRect, "");
				if (GameInterface.Instance.TutorialStep != 5)
				{
					bTmp.onMouseOver = delegate ()
					{
						// Mood thresholds are whole numbers but the tooltip takes a fraction, so
						// 30 becomes 0.3.
						InterfaceController.Instance.ShowHappyTooltip(nMinHappy*0.01f);
					};
					bTmp.onMouseOut = delegate ()
					{
						InterfaceController.Instance.HideTooltip();
					};
				}
				btnMouseoverTips.Add(bTmp);
			}
			else
			{
				// Only unlocked buttons get a release handler. The arguments go in as (difficulty,
				// gameplayType).
				btnEvents[i].onRelease = delegate()
				{
					onStartGameplay(nDiff, nEvent);
				};
			}
		}
	}
	
	public void OnEventPageExec (UIController self, float time)
	{
		// Tooltips are not refreshed during tutorial step 5, matching the tooltip handlers that
		// Enter left off in that step.
		if (GameInterface.Instance.TutorialStep != 5)
			InterfaceController.Instance.UpdateTooltip();

		InterfaceController.Instance.UpdateSparkles();
	}
	
	public void OnEventPageExit (UIController self, float time)
	{
		InterfaceController.Instance.HideTooltip();
		DaltavikUIManager.Instance.showLangLogo = false;

		// Teardown mirrors Enter: overlays, title, column buttons, the nine difficulty buttons,
		// the tooltip overlays and the nav bar. Fields are nulled and lists cleared so the next
		// Enter starts empty.
		foreach (var ov in chooseBgOverlays) ov.Destroy();
		chooseBgOverlays.Clear();
		
		chooseTitle.Destroy();
		chooseTitle = null;
		UIManager.Instance.DestroyButton(btnLevel1);
		UIManager.Instance.DestroyButton(btnLevel2);
		UIManager.Instance.DestroyButton(btnLevel3);
		btnLevel1 = null;
		btnLevel2 = null;
		btnLevel3 = null;
		for (int i=0;i<9;++i)
		{
			UIManager.Instance.DestroyButton(btnEvents[i]);
			btnEvents[i] = null;
		}
		foreach (Button btnMouseover in btnMouseoverTips)
		{
			UIManager.Instance.DestroyButton(btnMouseover);
		}
		btnMouseoverTips.Clear();
		InterfaceController.Instance.DestroyNavBar();
	}
	
#endregion
	
#region Event results

	/// <summary>
	/// Each tween gets its own GameObject with an iTweenAnimator. The GameObject is tracked in
	/// tweenGOList so that leaving the reward page can stop and destroy every tween.
	/// </summary>
	private iTweenAnimator CreateNewTween()
	{
		GameObject goTmp = new GameObject("tweenGO");
		iTweenAnimator tAnimComponent = goTmp.AddComponent<iTweenAnimator>();
		tweenGOList.Add(goTmp);
		return tAnimComponent;
	}
	
	/// <summary>
	/// Runs iTween.ValueTo between two Vector3 values after delay seconds. It calls onStart once,
	/// onUpdate with the current Vector3 (boxed as object) on each step, and onComplete at the end.
	/// With reset true, onUpdate is applied to from at once, so the target shows its starting state
	/// during the delay.
	/// </summary>
	private iTweenAnimator CreateNewTween(Vector3 from, Vector3 to, float time, string easeType, float delay, System.Action<object> onStart, System.Action<object> onUpdate, System.Action<object> onComplete, bool reset=false)
	{
		iTweenAnimator anim = CreateNewTween();
		anim.onStart = onStart;
		anim.onUpdate = onUpdate;
		anim.onComplete = onComplete;
		iTween.ValueTo(anim.gameObject,	iTween.Hash("from", from,
											         "to", to,
											         "time", time,
											     	 "easeType", easeType,
											         "loopType", "none",
											         "delay", delay,
											         "onstart", anim.onStart,
											         "onupdate", anim.onUpdate,
											         "oncomplete", anim.onComplete));
		if (reset) anim.onUpdate(from);
		
		return anim;
	}
	
	private void StopAndDestroyAllTweens()
	{
		if (tweenGOList == null) return;
		iTween.Stop();
		// iTween.Stop halts all running tweens first. The loop then walks backward so that
		// RemoveAt does not shift entries not yet visited.
		for(int i=tweenGOList.Count-1; i>=0; i--)
		{
			GameObject.DestroyImmediate(tweenGOList[i]);
			tweenGOList.RemoveAt(i);
		}
		tweenGOList.Clear();
	}
	
	/// <summary>
	/// Slide-ins share one shape: the collection's offset tweens from x 0.7 to 0 over 0.8 s with
	/// easeType, the start callback plays the enter sound, and the update callback applies the
	/// offset.
	/// </summary>
	private void RewardBackground(float delay=1.0f)
	{
		CreateNewTween(	new Vector3(0.7f, 0.0f, 0.0f),
						new Vector3(0.0f, 0.0f, 0.0f),
						0.8f,easeType,
						delay,
						RewardBackgroundTWS,
						RewardBackgroundTWU,
						RewardBackgroundTWC,false);
	}
	public void RewardBackgroundTWS(object v)
	{
		HorseEventingSounds.Instance.PlayRewardEnter();
	}
	public void RewardBackgroundTWU(object v)
	{
		rewBg.SetPosition((Vector3)v);
	}
	public void RewardBackgroundTWC(object v)
	{
	}
	
	private void RewardHighestScore(float delay=1.0f)
	{
		CreateNewTween(	new Vector3(0.7f, 0.0f, 0.0f),
						new Vector3(0.0f, 0.0f, 0.0f),
						0.8f,easeType,
						delay,
						RewardHighestScoreTWS,
						RewardHighestScoreTWU,
						RewardHighestScoreTWC,false);
	}

	public void RewardHighestScoreTWS(object v)
	{
		HorseEventingSounds.Instance.PlayRewardEnter();
	}
	/// <summary>
	/// The collection was hidden on enter and its tween starts after a delay, so visibility is
	/// switched on here once the values begin moving.
	/// </summary>
	public void RewardHighestScoreTWU(object v)
	{
		rewHighestScore.SetPosition((Vector3)v);
		rewHighestScore.SetVisibility(true);
	}
	public void RewardHighestScoreTWC(object v)
	{
	}

	private void RewardTime(float delay=1.0f)
	{
		CreateNewTween(	new Vector3(0.7f, 0.0f, 0.0f),
						new Vector3(0.0f, 0.0f, 0.0f),
						0.8f,easeType,
						delay,
						RewardTimeTWS,
						RewardTimeTWU,
						RewardTimeTWC,false);
	}

	public void RewardTimeTWS(object v)
	{
		HorseEventingSounds.Instance.PlayRewardEnter();
	}
	public void RewardTimeTWU(object v)
	{
		rewTime.SetPosition((Vector3)v);
		rewTime.SetVisibility(true);
	}
	public void RewardTimeTWC(object v)
	{
	}

	private void RewardXp(float delay=1.0f)
	{
		CreateNewTween(	new Vector3(0.7f, 0.0f, 0.0f),
						new Vector3(0.0f, 0.0f, 0.0f),
						0.8f,easeType,
						delay,
						RewardXpTWS,
						RewardXpTWU,
						RewardXpTWC,false);
	}

	/// <summary>
	/// The start callback puts the row at its start offset and shows it. It then hides the grow bar
	/// and the level-up text, which appear later in their own animations.
	/// </summary>
	public void RewardXpTWS(object v)
	{
		rewXp.SetPosition(new Vector3(0.7f, 0.0f, 0.0f));
		rewXp.SetVisibility(true);

		rewXp.GetElement("bar_grow").Visibility = false;
		if (rewLevelUp) rewXp.GetElement("levelup").Visibility = false;
		HorseEventingSounds.Instance.PlayRewardEnter();
	}
	public void RewardXpTWU(object v)
	{
		rewXp.SetPosition((Vector3)v);
	}
	/// <summary>
	/// The XP bar fill starts with no extra delay once the row has slid in.
	/// </summary>
	public void RewardXpTWC(object v)
	{
		RewardXpBar(0.0f);
	}

	private void RewardXpBar(float delay=1.0f)
	{
		// Gain in XP hundredths. Without a level-up it is new XP minus old XP; with one, it is the
		// rest of the old level plus the new XP. For example, old 90 and new 20 after a level-up
		// gives 30, so the tween runs from 0 to 0.3 in 0.9 s, at 3 s per full bar.
		float fXpTimes100 = rewLevelUp? 100-rewPrevXp + GameInterface.Instance.Xp : GameInterface.Instance.Xp - rewPrevXp;
		float fXp = fXpTimes100 * 0.01f;
		CreateNewTween(	new Vector3(0.0f, 0.0f, 0.0f),
						new Vector3(fXp, 0.0f, 0.0f),
						fXp * 3.0f,"linear",
						delay,
						RewardXpBarTWS,
						RewardXpBarTWU,
						RewardXpBarTWC,false);
	}

	/// <summary>
	/// The grow bar restarts at zero width on the xp bar's full rect, and rewXpAnim starts at the
	/// old XP so a wrap can be detected.
	/// </summary>
	public void RewardXpBarTWS(object v)
	{
		UIElement eTmp = rewXp.GetElement("bar_grow");
		Rect rTmp = rewXpBarRect;
		rTmp.width = 0;
		eTmp.ScreenRect = rTmp;
		eTmp.Visibility = true;
		rewLevelUpDone = false;
		rewXpAnim = rewPrevXp;
		HorseEventingSounds.Instance.StartRewardXpBar();
	}
	public void RewardXpBarTWU(object v)
	{
		// Current XP on a 0..99 scale: with old XP 90 and tween value 0.15 it is (90+15)%100 = 5.
		// A value below the last one drawn means the bar passed 100, which the assert ties to a
		// level-up.
		int xp = (rewPrevXp + Mathf.RoundToInt(((Vector3)v).x*100f)) % 100;
		if (xp < rewXpAnim)
		{
			Asserts.Assert(rewLevelUp);
			// The level-up text pops from 1.3 to 1.0 scale, the old-progress bar is hidden and the
			// level number moves to the new level. rewLevelUpDone makes later frames draw the grow
			// bar from the bar's left end.
			CreateNewTween(	new Vector3(1.3f, 1.3f, 0.0f),
							new Vector3(1.0f, 1.0f, 0.0f),
							0.5f,easeType,
							0f,
							RewardLevelUpTWS,
							RewardLevelUpTWU,
							RewardLevelUpTWC,false);
			rewXp.GetElement("bar_xp").Visibility = false;
			(rewXp.GetElement("level") as BitmapFontText).Text =
				GameInterface.Instance.XpLevel.ToString();
			rewLevelUpDone = true;
		}
		// Before the wrap, the grow bar starts where the old XP ends; after it, the bar starts at
		// 0.
		int iPrevXp = rewLevelUpDone? 0 : rewPrevXp;

		rewXpAnim = xp;
		UIElement eTmp = rewXp.GetElement("bar_grow");
		Rect rTmp = rewXpBarRect;
		rTmp.xMin += Mathf.RoundToInt(rewXpBarRect.width * iPrevXp*0.01f);
		// Width is in pixels of the full bar. For example, on a 200 px bar with iPrevXp 40 and
		// rewXpAnim 70, the rect starts 80 px in and is 60 px wide.
		rTmp.width = Mathf.RoundToInt(rewXpBarRect.width * (rewXpAnim-iPrevXp)*0.01f);
		eTmp.ScreenRect = rTmp;
	}
	/// <summary>
	/// The bar loop sound stops and the coin row starts once the fill is complete.
	/// </summary>
	public void RewardXpBarTWC(object v)
	{
		HorseEventingSounds.Instance.StopRewardXpBar();
		RewardCoins(0.0f);
	}

	public void RewardLevelUpTWS(object v)
	{
		HorseEventingSounds.Instance.PlayRewardLevelUp();
		
		UIElement eTmp = rewXp.GetElement("levelup");
		eTmp.Transform = Overlay.ScaleAroundPivot(new Vector2(1.3f, 1.3f), eTmp.ScreenRect.center);
		eTmp.Visibility = true;
	}
	public void RewardLevelUpTWU(object v)
	{
		UIElement eTmp = rewXp.GetElement("levelup");
		eTmp.Transform = Overlay.ScaleAroundPivot((Vector3)v, eTmp.ScreenRect.center);
	}
	public void RewardLevelUpTWC(object v)
	{
	}

	/// <summary>
	/// Starts two tweens with the same delay: the coin row's slide-in, and a one-second linear
	/// count from 0 to rewPrize.
	/// </summary>
	private void RewardCoins(float delay=1.0f)
	{
		CreateNewTween(	new Vector3(0.7f, 0.0f, 0.0f),
						new Vector3(0.0f, 0.0f, 0.0f),
						0.8f,easeType,
						delay,
						RewardCoinsTWS,
						RewardCoinsTWU,
						RewardCoinsTWC,false);

		CreateNewTween(	new Vector3(0.0f, 0.0f, 0.0f),
						new Vector3(1.0f, 0.0f, 0.0f),
						1.0f,"linear",
						delay,
						RewardPrizeTWS,
						RewardPrizeTWU,
						RewardPrizeTWC,false);
	}

	public void RewardCoinsTWS(object v)
	{
		rewCoins.SetPosition(new Vector3(0.7f, 0.0f, 0.0f));
		rewCoins.SetVisibility(true);
		// The happy bonus text stays hidden until the count reaches the bonus share.
		if (rewHappy) rewCoins.GetElement("happy").Visibility = false;
		HorseEventingSounds.Instance.PlayRewardEnter();
	}
	public void RewardCoinsTWU(object v)
	{
		rewCoins.SetPosition((Vector3)v);
	}
	public void RewardCoinsTWC(object v)
	{
	}

	public void RewardPrizeTWS(object v)
	{
		HorseEventingSounds.Instance.StartRewardPrize();
	}

	public void RewardPrizeTWU(object v)
	{
		BitmapFontText bTmp = rewCoins.GetElement("prize") as BitmapFontText;
		// Rounding up lets the count reach exactly rewPrize at value 1. The bonus text pops when
		// the count enters the last 50, which is the bonus share: for rewPrize 300 that happens at
		// 250. Clearing rewHappy makes it fire only once.
		int nMoney = Mathf.CeilToInt(rewPrize * ((Vector3)v).x);
		if (rewHappy && nMoney >= rewPrize-50)
		{
			CreateNewTween(	new Vector3(1.3f, 1.3f, 0.0f),
							new Vector3(1.0f, 1.0f, 0.0f),
							0.5f,easeType,
							0f,
							RewardHappyTWS,
							RewardHappyTWU,
							RewardHappyTWC,false);
			rewHappy = false;
		}
		bTmp.Text = nMoney.ToString();
	}
	public void RewardPrizeTWC(object v)
	{
		HorseEventingSounds.Instance.StopRewardPrize();

		// The first achievement row starts after the coin count ends. Both rows use the same
		// RewardAchiev tweens through rewCurrentAchiev and rewCurrentPrize.
		rewCurrentAchiev = rewAchiev1;
		rewCurrentPrize = rewAchievPrize1;
		RewardAchiev(0.0f);
	}

	public void RewardHappyTWS(object v)
	{
		HorseEventingSounds.Instance.PlayRewardLevelUp();

		UIElement eTmp = rewCoins.GetElement("happy");
		eTmp.Transform = Overlay.ScaleAroundPivot(new Vector2(1.3f, 1.3f), eTmp.ScreenRect.center);
		eTmp.Visibility = true;
	}
	public void RewardHappyTWU(object v)
	{
		UIElement eTmp = rewCoins.GetElement("happy");
		eTmp.Transform = Overlay.ScaleAroundPivot((Vector3)v, eTmp.ScreenRect.center);
	}
	public void RewardHappyTWC(object v)
	{
	}

	private void RewardAchiev(float delay=1.0f)
	{
		CreateNewTween(	new Vector3(0.7f, 0.0f, 0.0f),
						new Vector3(0.0f, 0.0f, 0.0f),
						0.8f,easeType,
						delay,
						RewardAchievTWS,
						RewardAchievTWU,
						RewardAchievTWC,false);
	}

	public void RewardAchievTWS(object v)
	{
		HorseEventingSounds.Instance.PlayRewardEnter();

		rewCurrentAchiev.SetPosition(new Vector3(0.7f, 0.0f, 0.0f));
		rewCurrentAchiev.SetVisibility(true);
		
		// The award icon stays hidden during the slide and appears when its own scale tween
		// starts.
		rewCurrentAchiev.GetElement("awardIcon").Visibility = false;
	}
	public void RewardAchievTWU(object v)
	{
		rewCurrentAchiev.SetPosition((Vector3)v);
	}
	public void RewardAchievTWC(object v)
	{
		// The icon animation and the prize count start as soon as the row has slid in.
		RewardAchievIcon(0.0f);
	}

	private void RewardAchievIcon(float delay=1.0f)
	{
		// The icon shrinks from 4x to 1x over 1 s while the row's prize counts up in parallel.
		CreateNewTween(	new Vector3(4.0f, 4.0f, 0.0f),
						new Vector3(1.0f, 1.0f, 0.0f),
						1.0f,easeType,
						delay,
						RewardAchievIconTWS,
						RewardAchievIconTWU,
						RewardAchievIconTWC,false);

		CreateNewTween(	new Vector3(0.0f, 0.0f, 0.0f),
						new Vector3(1.0f, 0.0f, 0.0f),
						1.0f,"linear",
						delay,
						RewardAchievPrizeTWS,
						RewardAchievPrizeTWU,
						RewardAchievPrizeTWC,false);
	}

	public void RewardAchievIconTWS(object v)
	{
		// A prize of 0 marks a failed achievement, as set in OnRewardPageEnter, and plays the fail
		// sound.
		if (rewCurrentPrize == 0)
		{
			HorseEventingSounds.Instance.PlayRewardAchievKo();
		}
		else
		{
			HorseEventingSounds.Instance.PlayRewardAchievOk();
		}
		rewCurrentAchiev.GetElement("awardIcon").Visibility = true;
	}
	public void RewardAchievIconTWU(object v)
	{
		UIElement eTmp = rewCurrentAchiev.GetElement("awardIcon");
		eTmp.Transform = Overlay.ScaleAroundPivot((Vector3)v, eTmp.ScreenRect.center);
	}
	public void RewardAchievIconTWC(object v)
	{
	}

	public void RewardAchievPrizeTWS(object v)
	{
		// The counting sound is used only when there is a prize to count; the completion callback
		// stops it under the same condition.
		if (rewCurrentPrize > 0) HorseEventingSounds.Instance.StartRewardPrize();
	}

	public void RewardAchievPrizeTWU(object v)
	{
		BitmapFontText bTmp = rewCurrentAchiev.GetElement("prize") as BitmapFontText;
		bTmp.Text = Mathf.CeilToInt(rewCurrentPrize * ((Vector3)v).x).ToString();
	}
	public void RewardAchievPrizeTWC(object v)
	{
		if (rewCurrentPrize > 0) HorseEventingSounds.Instance.StopRewardPrize();

		// After the first row, the second row runs with its own prize. After the second row,
		// rewCurrentAchiev is rewAchiev2, so the chain ends here.
		if (rewCurrentAchiev == rewAchiev1)
		{
			rewCurrentAchiev = rewAchiev2;
			rewCurrentPrize = rewAchievPrize2;
			RewardAchiev(0.0f);
		}
	}

	public void OnRewardPageEnter (UIController self, float time)
	{
		Debug.Log("OnRewardPageEnter");

		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 450;

		// The player's bucket is hidden, music switches to track 0 and the stable camera to view 2
		// for the reward scene.
		GameObject.Find("Player").GetComponent<AssetComponent>().SetVisibilityByName("bucket", false);
		HorseEventingSounds.Instance.ChangeMusic(0);
		GameObject.FindWithTag("MainCamera").GetComponent<StableCamera>().CurrentCamera = 2;

		//GameInterface parameters.
		int nGameplayType		= RewardParameters.Instance.GameplayType-1;
		// Like the type on the line above, the difficulty from RewardParameters is reduced by one
		// before it indexes the per-difficulty tables and enum values.
		int nGameplayDifficulty	= RewardParameters.Instance.Difficulty-1;
		int nDanceMovements		= RewardParameters.Instance.DanceMoves;
		float fGameTime			= RewardParameters.Instance.GameplayTime;
		// Marks this event type as completed in GameInterface's per-event flags.
		GameInterface.Instance._eventsCompleted[nGameplayType] = 1;
		
		//Create graphics
		rewBg = new UICollection();
		rewBg.AddElement("bg0", UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.383f, 0.035f));
		rewBg.AddElement("bg1", UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.719f, 0.035f));
		rewBg.AddElement("bg2", UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgleftcap", 0.333f, 0.035f));
		
		// Medal for this run: 0 (bronze) unless a threshold is met, 1 silver, 2 gold. Barrel and
		// calf compare the run time against per-difficulty limits, [1] for gold and [0] for
		// silver, where lower is better. Show compares dance moves, where higher is better. The
		// stored medal is only ever raised.
		int nMedalImgNumber = 0;
		int nBestMedal = 0;
		
		switch(nGameplayType)
		{
			case (int)Game.GameplayTypes.barrel:
				if (fGameTime<= GameInterface.Instance.barrel_times[nGameplayDifficulty][1])
				{
					nMedalImgNumber = 2;
				}
				else if (fGameTime< GameInterface.Instance.barrel_times[nGameplayDifficulty][0])
				{
					nMedalImgNumber =1;
				}

				if(nMedalImgNumber > GameInterface.Instance.barrelMedals[nGameplayDifficulty])
				{
					GameInterface.Instance.barrelMedals[nGameplayDifficulty] = nMedalImgNumber;
				}
				// nBestMedal is the stored best, shown as "highest score"; nMedalImgNumber is this
				// run's medal.
				nBestMedal = GameInterface.Instance.barrelMedals[nGameplayDifficulty];
				break;
			case (int)Game.GameplayTypes.calf:
				if (fGameTime <= GameInterface.Instance.calf_times[nGameplayDifficulty][1])
				{
					nMedalImgNumber = 2;
				}
				else if (fGameTime <= GameInterface.Instance.calf_times[nGameplayDifficulty][0])
				{
					nMedalImgNumber =1;
				}
				if(nMedalImgNumber > GameInterface.Instance.calfMedals[nGameplayDifficulty])
				{
					GameInterface.Instance.calfMedals[nGameplayDifficulty] = nMedalImgNumber;
				}
				nBestMedal = GameInterface.Instance.calfMedals[nGameplayDifficulty];
				break;
			case (int)Game.GameplayTypes.show:
				if (nDanceMovements >= GameInterface.Instance.show_times[nGameplayDifficulty][1])
				{
					nMedalImgNumber = 2;
				}
				else if (nDanceMovements >= GameInterface.Instance.show_times[nGameplayDifficulty][0])
				{
					nMedalImgNumber = 1;
				}
				if(nMedalImgNumber > GameInterface.Instance.showMedals[nGameplayDifficulty])
				{
					GameInterface.Instance.showMedals[nGameplayDifficulty] = nMedalImgNumber;
				}
				nBestMedal = GameInterface.Instance.showMedals[nGameplayDifficulty];
				break;
		}

		// The big medal shows this run's result, while the small one in rewHighestScore shows the
		// stored best.
		switch(nMedalImgNumber)
		{
			case 0:		rewBg.AddElement("medal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_bronzebig", 0.368f, 0.013f)); break;
			case 1:		rewBg.AddElement("medal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_silverbig", 0.368f, 0.013f)); break;
			case 2:		rewBg.AddElement("medal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_goldbig", 0.368f, 0.013f)); break;
		}
		
		rewHighestScore = new UICollection();
		switch(nBestMedal)
		{
			case 0:		rewHighestScore.AddElement("medal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_bronzesmall", 0.755f, 0.196f)); break;
			case 1:		rewHighestScore.AddElement("medal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_silversmall", 0.755f, 0.196f)); break;
			case 2:		rewHighestScore.AddElement("medal", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_goldsmall", 0.755f, 0.196f)); break;
		}

		// Shared x nudge for the icons and level text in the XP, coin and time rows.
		float fXoffset = -0.018f;

		rewXp = new UICollection();
		rewXp.AddElement("star", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_star", 0.523f+fXoffset, 0.417f));

		rewCoins = new UICollection();
		rewCoins.AddElement("creditIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", 0.530f+fXoffset, 0.527f));
		
		rewBg.AddElement("title0", UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.504f, 0.029f, 0.378125f, 0.079166f), "{reward_event_completed}"));
		
		rewTime = new UICollection();
		// Barrel and calf show the run time as text; show displays the dance move count with its
		// label instead.
		switch(nGameplayType)
		{
			case (int)Game.GameplayTypes.barrel:		rewBg.AddElement("title1", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.442f, 0.113f, 0.2671f, 0.0583333f), "{barrel_racing_short} -"));
				rewTime.AddElement("time", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.658f, 0.331f, 0.1f, 0.05208f), StringUtils.SecondsToTime(fGameTime, false)));
				rewTime.AddElement("time_icon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tmeicon", 0.530f+fXoffset, 0.333f)); break;
			case (int)Game.GameplayTypes.calf:		rewBg.AddElement("title1", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.442f, 0.113f, 0.2671f, 0.0583333f), "{calf_cutting_short} -"));
				rewTime.AddElement("time", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.658f, 0.331f, 0.1f, 0.05208f), StringUtils.SecondsToTime(fGameTime, false)));
				rewTime.AddElement("time_icon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_tmeicon", 0.530f+fXoffset, 0.333f)); break;
			case (int)Game.GameplayTypes.show:		rewBg.AddElement("title1", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.442f, 0.113f, 0.2671f, 0.0583333f), "{horse_showmanship_short} -"));
				rewTime.AddElement("moves", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.656f, 0.331f, 0.1f, 0.05208f), nDanceMovements.ToString()));
				rewTime.AddElement("moves_text", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.376f, 0.333f, 0.200f, 0.05416f), "{reward_movements}")); break;
		}
		
		switch(nGameplayDifficulty)
		{
			case (int)Game.Difficulties.easy:		rewBg.AddElement("title2", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.726f, 0.113f, 0.2671f, 0.0583333f), "{easy_uppercase}")); break;
			case (int)Game.Difficulties.medium:		rewBg.AddElement("title2", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.726f, 0.113f, 0.2671f, 0.0583333f), "{medium_uppercase}")); break;
			case (int)Game.Difficulties.hard:		rewBg.AddElement("title2", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.726f, 0.113f, 0.2671f, 0.0583333f), "{hard_uppercase}")); break;
		}
		
		rewHighestScore.AddElement("text", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.538f, 0.221f, 0.20625f, 0.05416f), "{your_highest_score}", true));
		
		// Prize is 50 per step of difficulty and medal on top of a base of 50: hard (2) with gold
		// (2) gives 50+100+100 = 250. A mood of 98 or more adds 50 more and flags the happy bonus
		// animation.
		int nPrize = 50+nGameplayDifficulty*50+nMedalImgNumber*50;
		rewHappy = false;
		if(GameInterface.Instance.MoodLevel >= 98)
		{
			Debug.Log("HAPPY"+GameInterface.Instance.MoodLevel);
			BitmapFontText textTmp = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.770f, 0.527f, 0.2256f, 0.05416f), "{happy_horse_bonus}", true);
			textTmp.MultiLine = true;
			rewCoins.AddElement("happy", textTmp);
			nPrize += 50;
			rewHappy = true;
		}
		
		rewPrize = nPrize;
		// The prize text starts at "0" and is counted up by RewardPrizeTWU.
		rewCoins.AddElement("prize", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.675f, 0.523f, 0.07656f, 0.05416f), "0"));
		
		//Achievements
		rewAchiev1 = new UICollection();
		rewAchiev2 = new UICollection();
		int nAchievXp1 = 0;
		int nAchievXp2 = 0;
		
		rewAchiev1.AddElement("bg", UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_bg_large", 0.369f, 0.623f));
		rewAchiev2.AddElement("bg", UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_bg_large", 0.369f, 0.760f));
		
		// Each achievement row shows the localized mission text keyed by CurrentAchievements[0] or
		// [1].
		BitmapFontText bfTmp1 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.44099998f, 0.6276f, 0.42f, 0.1f), "{mission_"+GameInterface.Instance.CurrentAchievements[0]+"}");
		bfTmp1.MultiLine = true;
		rewAchiev1.AddElement("text", bfTmp1);
		BitmapFontText bfTmp2 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.44099998f, 0.7646f, 0.42f, 0.1f), "{mission_"+GameInterface.Instance.CurrentAchievements[1]+"}");
		bfTmp2.MultiLine = true;
		rewAchiev2.AddElement("text", bfTmp2);
		rewAchiev1.AddElement("plus", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.854f, 0.6276f, 0.20f, 0.1f), "+"));
		rewAchiev2.AddElement("plus", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.854f, 0.7646f, 0.20f, 0.1f), "+"));
		rewAchiev1.AddElement("creditIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", 0.875f, 0.652f));
		rewAchiev2.AddElement("creditIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "creditIcon", 0.875f, 0.789f));
		
		// A passed achievement pays its listed prize and 5 XP and gets the win icon. Otherwise its
		// prize and XP are 0 and the lost icon is used, and a zero prize later selects the fail
		// sound.
		if (GameInterface.Instance.achievementsList[GameInterface.Instance.CurrentAchievements[0]].currentState == GameInterface.Achievement.state.passed)
		{
			rewAchiev1.AddElement("awardIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_win", 0.3823f, 0.64400005f));
			rewAchievPrize1 = GameInterface.Instance.achievementsList[GameInterface.Instance.CurrentAchievements[0]].prize;
			nAchievXp1 = 5;
		}
		else
		{
			rewAchievPrize1 = 0;
			nAchievXp1 = 0;
			rewAchiev1.AddElement("awardIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_lost", 0.3823f, 0.64400005f));
		}
		
		if (GameInterface.Instance.achievementsList[GameInterface.Instance.CurrentAchievements[1]].currentState == GameInterface.Achievement.state.passed)
		{
			rewAchiev2.AddElement("awardIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_win", 0.3823f, 0.781f));
			rewAchievPrize2 = GameInterface.Instance.achievementsList[GameInterface.Instance.CurrentAchievements[1]].prize;
			nAchievXp2 = 5;
		}
		else
		{
			rewAchievPrize2 = 0;
			nAchievXp2 = 0;
			rewAchiev2.AddElement("awardIcon", UIHelper.Instance.CreateOverlay("Offgame_atlas", "award_lost", 0.3823f, 0.781f));
		}
		
		rewAchiev1.AddElement("prize", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.919f, 0.6276f, 0.20f, 0.1f), "0"));
		rewAchiev2.AddElement("prize", UIHelper.Instance.CreateText("yikes_medium_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.919f, 0.7646f, 0.20f, 0.1f), "0"));
		
		//XP
		rewPrevXp = GameInterface.Instance.Xp;
		// rewPrevXp is read before AddXp so the bar can animate from the old value. Example gain:
		// medium (1), silver (1) and one passed achievement give 22+2+2+5+0 = 31. At level 99
		// nothing is added and rewLevelUp stays false.
		int iXp = 22+nMedalImgNumber*2+nGameplayDifficulty*2+nAchievXp1+nAchievXp2;
		rewLevelUp = false;
		if (GameInterface.Instance.XpLevel == 99)
		{
			iXp = 0;
		}
		else
		{
			// AddXp's result is used as the level-up flag that drives the bar wrap and the
			// level-up text.
			rewLevelUp = GameInterface.Instance.AddXp(iXp);
		}
		
		float fBarXoffset = -0.024f;
		rewXp.AddElement("bar_bg", UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_barbg", 0.581f+fBarXoffset, 0.425f));
		Overlay ovBarGrow = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_growbar", 0.584f+fBarXoffset, 0.429f);
		rewXp.AddElement("bar_grow", ovBarGrow);
		Overlay ovBarXp = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_xpbar", 0.584f+fBarXoffset, 0.429f);
		rewXp.AddElement("bar_xp", ovBarXp);
		
		// The full xp bar rect is stored first, then bar_xp is cut to the old XP by giving its
		// image and screen rects the same width. With old XP 40 on a 200 px bar, that width is 80
		// px.
		Rect rTmpBar = (rewXpBarRect = ovBarXp.ScreenRect);
		Rect rGrowBar = ovBarGrow.ScreenRect;
		int iTotalX = Mathf.FloorToInt(ovBarXp.ScreenRect.width),
		    iTotalB = Mathf.FloorToInt(ovBarGrow.ScreenRect.width);
		float fPrevBarX = rewPrevXp*0.01f;
		int iExtraX = Mathf.FloorToInt(fPrevBarX * iTotalX);
		Rect rTmpImg = ovBarXp.ImageRect;
		rTmpImg.width = iExtraX;
		rTmpBar.width = iExtraX;
		ovBarXp.ImageRect = rTmpImg;
		ovBarXp.ScreenRect = rTmpBar;

		rewardAchievementId2 = -1;
		hasToShowAchievementTime = -1f;
		// New fill fraction for the grow bar; after a level-up the bar is drawn full.
		float fNewXp = (rewPrevXp + iXp) * 0.01f;
		if (rewLevelUp)
		{
			fNewXp = 1f;
			rewXp.AddElement("levelup", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.805f, 0.41f, 0.11f, 0.05416f), "{level_up}", true));

			// Reaching level 10 or 20 for the first time grants trophy index 6 or 7, shown as
			// trophy id 7 or 8 (ids are index plus one). These checks run before any other popup
			// is queued, so they use the main slot.
			if (GameInterface.Instance.XpLevel == 10 && GameInterface.Instance.GameplayTrophies[6] == 0)
			{
				Debug.Log("TROPHY XP LEVEL 10!");
				GameInterface.Instance.GameplayTrophies[6] = 1;
				
				hasToShowAchievementTime = TimeManager.Instance.MasterSource.TotalTime;
				rewardAchievementId = 7;
			}

			if (GameInterface.Instance.XpLevel == 20 && GameInterface.Instance.GameplayTrophies[7] == 0)
			{
				Debug.Log("TROPHY XP LEVEL 20!");
				GameInterface.Instance.GameplayTrophies[7] = 1;

				hasToShowAchievementTime = TimeManager.Instance.MasterSource.TotalTime;
				rewardAchievementId = 8;
			}

			// At the top level, XP is pinned to 100 so the bar reads full.
			if (GameInterface.Instance.XpLevel == 99)
			{
				GameInterface.Instance.Xp = 100;
			}
		}
		int iXAmount = Mathf.FloorToInt(fNewXp*iTotalB);
		Rect rImgTmp = ovBarGrow.ImageRect;
		rImgTmp.width = iXAmount;
		rGrowBar.width = iXAmount;
		ovBarGrow.ImageRect = rImgTmp;
		ovBarGrow.ScreenRect = rGrowBar;
		// After a level-up the text shows the previous level; RewardXpBarTWU switches it to the
		// new level when the bar wraps.
		rewXp.AddElement("level", UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(0.511f+fXoffset, 0.424f, .07656f, .05416f), (GameInterface.Instance.XpLevel-(rewLevelUp?1:0)).ToString()));
		
		Debug.Log("gameplayType: "+nGameplayType+" gameplayDifficulty: "+nGameplayDifficulty);
		
		// The total money, including both achievement prizes, is added at once; the counters only
		// animate toward it.
		GameInterface.Instance.Money += nPrize + rewAchievPrize1 + rewAchievPrize2;
		
		// Gold plays the happy animation and the confetti particles, and records when they
		// started. Any other medal plays the sad animation.
		if (nMedalImgNumber == 2)
		{
			GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlayRewardHappyAnimation();
			rewardParticle = GameObject.Find("RewardParticle").GetComponent<ParticleSystem>();
			rewardParticle.Play();
			rewardConfettiTime = TimeManager.Instance.MasterSource.TotalTime;
		}
		else
		{
			GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlayRewardSadAnimation();
		}

		if(nMedalImgNumber == 2)
		{
			// nPos = type*3 + difficulty, so indices 0, 3 and 6 are the easy runs of the three
			// events. A first gold in a slot marks it. Gold in all three events at one difficulty
			// awards trophy index 1, 2 or 3 (ids 2, 3, 4). If a popup is already queued, the new
			// trophy goes into rewardAchievementId2.
			int nPos = nGameplayType*3+nGameplayDifficulty;
			if (GameInterface.Instance.GameplayVictories[nPos] < 1)
			{
				GameInterface.Instance.GameplayVictories[nPos] = 1;
				Debug.Log("NEW VICTORY IDX"+nPos);

				if (GameInterface.Instance.GameplayVictories[0]+GameInterface.Instance.GameplayVictories[3]+GameInterface.Instance.GameplayVictories[6] >= 3 && GameInterface.Instance.GameplayTrophies[1]<1)
				{
					Debug.Log("EASY TROPHY");
					GameInterface.Instance.GameplayTrophies[1]=1;
					if (hasToShowAchievementTime > 0f)
						rewardAchievementId2 = 2;
					else
					{
						hasToShowAchievementTime = TimeManager.Instance.MasterSource.TotalTime;
						rewardAchievementId = 2;
					}
				}
				if (GameInterface.Instance.GameplayVictories[1]+GameInterface.Instance.GameplayVictories[4]+GameInterface.Instance.GameplayVictories[7] >= 3 && GameInterface.Instance.GameplayTrophies[2]<1)
				{
					Debug.Log("MEDIUM TROPHY");
					GameInterface.Instance.GameplayTrophies[2]=1;
					if (hasToShowAchievementTime > 0f)
						rewardAchievementId2 = 3;
					else
					{
						hasToShowAchievementTime = TimeManager.Instance.MasterSource.TotalTime;
						rewardAchievementId = 3;
					}
				}
				if (GameInterface.Instance.GameplayVictories[2]+GameInterface.Instance.GameplayVictories[5]+GameInterface.Instance.GameplayVictories[8] >= 3 && GameInterface.Instance.GameplayTrophies[3]<1)
				{
					Debug.Log("HARD TROPHY");
					GameInterface.Instance.GameplayTrophies[3]=1;
					if (hasToShowAchievementTime > 0f)
						rewardAchievementId2 = 4;
					else
					{
						hasToShowAchievementTime = TimeManager.Instance.MasterSource.TotalTime;
						rewardAchievementId = 4;
					}
				}

				// Progress is saved only on this path, where a new gold victory was recorded.
				GameInterface.Instance.SavePlayerPrefs();
			}
		}

		InterfaceController.Instance.CreateHeaderBar();
		InterfaceController.Instance.CreateNavBar(false, "{btn_continue}");
		
		//Animations
		RewardBackground(0f);
		
		// Staggered start: background at 0 s, highest score at 1 s, time at 1.5 s, XP at 2 s.
		// Coins and both achievement rows have no timer of their own; completion callbacks start
		// them, so they stay hidden here until then.
		rewHighestScore.SetVisibility(false);
		RewardHighestScore(1.0f);
		
		rewTime.SetVisibility(false);
		RewardTime(1.50f);
		
		rewXp.SetVisibility(false);
		RewardXp(2.00f);
		
		rewCoins.SetVisibility(false);
		
		rewAchiev1.SetVisibility(false);
		rewAchiev2.SetVisibility(false);

		// In tutorial step 6 the back button stays disabled until OnRewardPageExec advances the
		// step after 8 s.
		if (GameInterface.Instance.TutorialStep == 6)
		{
			InterfaceController.Instance.DisableBackButton();
		}
	}
	
	public void OnRewardPageExec (UIController self, float time)
	{
		if (stateEntertime < 0)
		{
			stateEntertime = TimeManager.Instance.MasterSource.TotalTime;
		}

		if (hasToShowAchievementTime > 0f)
		{
			// A queued trophy popup is shown 1.8 s after it was queued, and the queue is cleared.
			if (TimeManager.Instance.MasterSource.TotalTime - hasToShowAchievementTime > 1.8f)
			{
				NotifyNewAchievement(rewardAchievementId);
				hasToShowAchievementTime = -1f;
			}
		}
		if (achievementPopupTime > 0f)
		{
			// The popup is removed after 3.6 s. A second trophy is then queued 1.2 s in the past,
			// so it appears 0.6 s later instead of 1.8 s.
			if (TimeManager.Instance.MasterSource.TotalTime - achievementPopupTime > 3.6f)
			{
				DestroyAchievementPopup();

				if (rewardAchievementId2 > 0)
				{
					hasToShowAchievementTime = TimeManager.Instance.MasterSource.TotalTime-1.2f;
					rewardAchievementId = rewardAchievementId2;
					rewardAchievementId2 = -1;
				}
			}
		}
		if (GameInterface.Instance.TutorialStep == 6)
		{
			// Eight seconds after the page's first frame, the tutorial tooltip is called with -1,
			// the tutorial advances and the back button is re-enabled.
			if (TimeManager.Instance.MasterSource.TotalTime > stateEntertime + 8f)
			{
				InterfaceController.Instance.ShowTutorialTooltip(-1);
				GameInterface.Instance.NextTutorialStep();
				InterfaceController.Instance.EnableBackButton();
			}
		}

		InterfaceController.Instance.UpdateSparkles();
	}
	
	public void OnRewardPageExit (UIController self, float time)
	{
		// The looping counter sounds are stopped here because leaving mid-count skips the
		// completion callbacks that would stop them.
		HorseEventingSounds.Instance.StopRewardPrize();
		HorseEventingSounds.Instance.StopRewardXpBar();

		rewBg.Destroy();
		rewBg = null;
		rewHighestScore.Destroy();
		rewHighestScore = null;
		rewTime.Destroy();
		rewTime = null;
		rewXp.Destroy();
		rewXp = null;
		rewCoins.Destroy();
		rewCoins = null;
		rewAchiev1.Destroy();
		rewAchiev1 = null;
		rewAchiev2.Destroy();
		rewAchiev2 = null;
		
		// Tweens are stopped and their host objects destroyed after the UI collections are gone.
		StopAndDestroyAllTweens();

		DaltavikUIManager.Instance.showLangLogo = false;
		InterfaceController.Instance.DestroyNavBar();
		InterfaceController.Instance.DestroyHeaderBar();
		InterfaceController.Instance.HideTooltip();

		foreach (var ov in rewardOverlays) ov.Destroy();
		foreach (var te in rewardTexts) te.Destroy();
		DestroyAchievementPopup();

		// The player returns to idle, and confetti stops if a gold run started it.
		GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().ResetIdleAnimation();
		if (rewardParticle != null)
			rewardParticle.Stop();
		rewardConfettiTime = -1f;
	}
	
	/////Loading//////
	public void OnLoadingPageEnter (UIController self, float time)
	{
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 450;

		// A Fader is added to the UI manager's object if none exists, so the StartFadeOut message
		// below has a receiver.
		Fader fader = UIManager.Instance.gameObject.GetComponent<Fader>();
		if (null == fader)
		{
			fader = UIManager.Instance.gameObject.AddComponent<Fader>();
		}
		
		loadingBg = UIHelper.Instance.CreateComposition("bg_tile", new UIRect(0f, 0f, 1.5f, 1.15f));
		Rect rScreenSize = new Rect(0, 0, Screen.width, Screen.height);

		loadingShadow = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_shadowframe", rScreenSize);
		loadingWheel = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_loading_logo", 0.261f, 0.257f);
		loadingText = UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0f, 0.80f, 1f, 0f), "{loading_text}");
		// The loading text changes every 0.2 s.
		loadingTextBlinkTime = TimeManager.Instance.MasterSource.TotalTime + 0.2f;
		loadingDotCounter = 0;

		UIManager.Instance.gameObject.SendMessage("StartFadeOut", 0.15f);
	}
	
	public void OnLoadingPageExec (UIController self, float time)
	{
		float fTime = TimeManager.Instance.MasterSource.TotalTime;
		if (fTime > loadingTextBlinkTime)
		{
			loadingDotCounter++;
			loadingTextBlinkTime = fTime + 0.2f;
			// The counter steps 1, 2, 3 and is then set to -1, which the next increment makes 0.
			// The text cycles plain, then one to three dots, with leading spaces matching the
			// dots.
			switch (loadingDotCounter)
			{
				case 0: loadingText.Text = "{loading_text}"; break;
				case 1: loadingText.Text = " {loading_text}."; break;
				case 2: loadingText.Text = "  {loading_text}.."; break;
				case 3: loadingText.Text = "   {loading_text}..."; loadingDotCounter = -1; break;
			}
		}
	}
	
	public void OnLoadingPageExit (UIController self, float time)
	{
		loadingBg.Destroy();
		loadingWheel.Destroy();
		loadingText.Destroy();
		loadingShadow.Destroy();
		loadingWheel = null;
		loadingBg = null;
		loadingText = null;
		loadingShadow = null;

		// The fade back in takes 3 s after the loading UI is gone.
		UIManager.Instance.gameObject.SendMessage("StartFadeIn", 3f);
		Debug.Log("EXIT LOADING");
	}
#endregion

#region Trophies and achievements

#region Achievements
	public void OnAchievementsPageEnter (UIController self, float time)
	{
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 450;
		
		pageBg = InterfaceController.Instance.CreateOverlay("Offgame_atlas", "achiev_bg", 0.461f, 0.063f);
		rewardTitle = new DaltavikBitmapFontText();
		rewardTitle.Font = UIManager.Instance.GetFont("yikes_big_font");
		rewardTitle.Align = BitmapFontText.TextAlign.MiddleCenter;
		rewardTitle.Text = "{trophies_title}";
		rewardTitle.ScreenRect = new UIRect(0.226f, 0.192f, 1.0f, 0.05f);
		
		achievementRequest = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.50f, 0.609f, 0.445f, 0f), "{achievement_cond1}", true);
		achievementRequest2 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.603f, 0.609f, 0.445f, 0f), "", true);
		achievementRequest3 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.346f, 0.609f, 0.445f, 0f), "", true);
		achievementRequestStar = UIHelper.Instance.CreateOverlay("Offgame_atlas", "h_star", 0.8f, 0.572f);
		
		InterfaceController.Instance.CreateNavBar(false, "{btn_done}");
		
		// Trophy grid layout in screen fractions: top-left at (0.506, 0.275), cells 0.114 wide and
		// 0.138 high. OnAchievementsPageExec uses the same values for hit testing.
		startAchievementX = 0.506f;
		startAchievementY = 0.275f;
		achievementsWidth = 0.114f;
		achievementsHeight = 0.138f;
		
		float fHeight = 0f;
		float fWidth;
		
		achievementGlow = UIHelper.Instance.CreateOverlay("Offgame_atlas", "achievement_glow", 0f, 0f);
		achievementGlow.Visibility = false;
		
		string nName;
		bool bGameplayTrophy;

		// Eight trophies in two rows of four. Earned ones show their icon and the rest a ghost,
		// each named by one-based index.
		for (int i=0;i<8;++i)
		{
			fWidth = i*achievementsWidth;
			if (i > 3)
			{
				fHeight = achievementsHeight;
				fWidth = (i-4)*achievementsWidth;
			}

			bGameplayTrophy = GameInterface.Instance.GameplayTrophies[i] > 0;
			
			if (bGameplayTrophy)
				nName = "achievement_"+(i+1);
			else
				nName = "achievement_ghost_"+(i+1);
			
			btnAchievements[i] = UIHelper.Instance.CreateOverlay("Objects_atlas", nName, startAchievementX+fWidth, startAchievementY+fHeight);
		}
	}
	
	public void OnAchievementsPageExec (UIController self, float time)
	{
		InterfaceController.Instance._stableStates.HorseRotationUpdate();

		// Both axes become screen fractions. Y is flipped because Input.mousePosition counts from
		// the bottom, while the UI rects count from the top.
		_mousePosition = Input.mousePosition;
		float fMouseX = _mousePosition.x / Screen.width;
		float fMouseY = (Screen.height - _mousePosition.y)/Screen.height;
		
		int nTrophy = 1;
		float fTrophyDy = 0f;
		
		// Hit test over the 4x2 grid. For example, mouse (0.75, 0.45) is past 0.506+2*0.114 =
		// 0.734 and below 0.848, so column 3. It is also below 0.275+0.138 = 0.413, so row two and
		// trophy 7, with its cell starting at x 0.734.
		if (fMouseX >= startAchievementX && fMouseX <= startAchievementX + 4f*achievementsWidth && fMouseY >= startAchievementY && fMouseY <= startAchievementY + 2f*achievementsHeight)
		{
			if (fMouseX < startAchievementX+achievementsWidth)
			{
				nTrophy = 1;
			}
			else if (fMouseX < startAchievementX+achievementsWidth*2f)
			{
				nTrophy = 2;
			}
			else if (fMouseX < startAchievementX+achievementsWidth*3f)
			{
				nTrophy = 3;
			}
			else
			{
				nTrophy = 4;
			}
			
			float fTrophyX = startAchievementX+(nTrophy-1)*achievementsWidth;
			
			if (fMouseY > startAchievementY+achievementsHeight)
			{
				nTrophy += 4;
				fTrophyDy = achievementsHeight;
				fTrophyX = startAchievementX+(nTrophy-5)*achievementsWidth;
			}
			
			achievementRequest.Text = "{achievement_cond"+nTrophy+"}";
			
			// Trophies 1 to 6 show a centered condition text. Trophies 7 and 8, the XP-level
			// trophies, show the text right-aligned with a star and level 10 or 20.
			if (nTrophy < 7)
			{
				achievementRequest2.Text = "";
				achievementRequest3.Text = "";
				achievementRequest.Align = BitmapFontText.TextAlign.MiddleCenter;
				achievementRequestStar.Visibility = false;
			}
			else
			{
				achievementRequest.Text = "";
				achievementRequestStar.Visibility = true;
				achievementRequest3.Text = "{achievement_cond"+nTrophy+"}";
				if (nTrophy == 7)
				{
					achievementRequest2.Text = "10";
				}
				else
				{
					achievementRequest2.Text = "20";
				}
			}
			// The glow is shifted up and left and drawn larger than the cell so it frames the
			// trophy icon.
			fTrophyDy -= 0.015f;
			fTrophyX -= 0.023f;
			achievementGlow.ScreenRect = new UIRect(fTrophyX, startAchievementY+fTrophyDy, 0.145f, 0.155f);
			achievementGlow.Visibility = true;
			Color cTmp = Color.white;
			cTmp.a = 0.80f;
			achievementGlow.Color = cTmp;
		}
		else
		{
			achievementRequest.Text = "";
			achievementRequest2.Text = "";
			achievementRequest3.Text = "";
			achievementGlow.Visibility = false;
			achievementRequestStar.Visibility = false;
		}
		InterfaceController.Instance.UpdateSparkles();
	}
	
	public void OnAchievementsPageExit (UIController self, float time)
	{
		DaltavikUIManager.Instance.showLangLogo = false;
		InterfaceController.Instance.DestroyNavBar();
		pageBg.Destroy();
		pageBg = null;
		for (int i=0;i<btnAchievements.Length;++i)
		{
			btnAchievements[i].Destroy();
			btnAchievements[i] = null;
		}
		rewardTitle.Destroy();
		rewardTitle = null;
		achievementRequest.Destroy();
		achievementRequest = null;
		achievementGlow.Destroy();
		achievementGlow = null;
		// The second and third request texts and the star are created together in Enter, so one
		// null check covers all three.
		if(achievementRequest2!=null)
		{
			achievementRequest2.Destroy();
			achievementRequest2=null;
			achievementRequestStar.Destroy();
			achievementRequestStar=null;
			achievementRequest3.Destroy();
			achievementRequest3=null;
		}
	}
#endregion
	
	public void NotifyNewAchievement(int trophyId)
	{
		Debug.Log("NEW ACHIEVE"+trophyId+"achievementPopupBg"+achievementPopupBg);
		HorseEventingSounds.Instance.PlayTrophySound();
		// A popup still on screen is replaced, not stacked. Its optional second text and star are
		// destroyed only when they exist.
		if (achievementPopupBg!=null)
		{
			achievementPopupBg.Destroy();
			achievementPopupBg = null;
			achievementPopupCond.Destroy();
			achievementPopupCond = null;
			achievementPopupTrophy.Destroy();
			achievementPopupTrophy = null;
			if (achievementPopupCond2 != null)
			{
				achievementPopupCond2.Destroy();
				achievementPopupCond2 = null;
			}
			if (achievementPopupCondStar != null)
			{
				achievementPopupCondStar.Destroy();
				achievementPopupCondStar = null;
			}
		}
		float fX,fY;
		fX = 0.294f;
		fY = -0.010f;

		achievementPopupBg = UIHelper.Instance.CreateOverlay("Objects_atlas", "achiev_popup", fX, fY);
		achievementPopupTrophy = UIHelper.Instance.CreateOverlay("Objects_atlas", "achievement_"+trophyId, fX+0.040f, fY+0.025f);
		// Trophies below 7 get a centered condition text. Trophies 7 and 8 get right-aligned text
		// plus the level number and a star, like the trophy page.
		if(trophyId<7)
		{
			achievementPopupCond = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(fX+0.16f, fY+0.08f, 0.34f, 0f), "{achievement_cond"+trophyId+"}", true);
		}
		else
		{
			achievementPopupCond = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleRight, new UIRect(fX-0.018f, fY+0.08f, 0.32f, 0f), "{achievement_cond"+trophyId+"}", true);
			if (trophyId == 7)
				achievementPopupCond2 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(fX+0.32f, fY+0.08f, 0.10f, 0f), "10", true);
			else
				achievementPopupCond2 = UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleLeft, new UIRect(fX+0.32f, fY+0.08f, 0.10f, 0f), "20", true);
			
			achievementPopupCondStar = UIHelper.Instance.CreateOverlay("Objects_atlas", "h_star", fX+0.311f, fY+0.045f);
			// Raising depth keeps the popup pieces above the page underneath. On the reward page
			// they are also given the full-screen "tooltip" scissor rect.
			achievementPopupCondStar.Depth++;
			achievementPopupCond2.Depth++;
			achievementPopupCondStar.Depth++;
			if (InterfaceController.Instance.State == InterfaceController.RewardPage)
			{
				achievementPopupCond2.SetScissorRect("tooltip", new UIRect(0f, 0f, 1f, 1f));
				achievementPopupCondStar.SetScissorRect("tooltip", new UIRect(0f, 0f, 1f, 1f));
			}
		}
		
		// Starting the popup timer lets the reward Exec loop remove the popup after 3.6 s.
		achievementPopupTime = TimeManager.Instance.MasterSource.TotalTime;
		achievementPopupBg.Depth++;
		achievementPopupTrophy.Depth++;
		achievementPopupCond.Depth++;
		// On the reward page the popup parts get the full-screen "tooltip" scissor rect as well.
		if (InterfaceController.Instance.State == InterfaceController.RewardPage)
		{
			achievementPopupBg.SetScissorRect("tooltip", new UIRect(0f, 0f, 1f, 1f));
			achievementPopupTrophy.SetScissorRect("tooltip", new UIRect(0f, 0f, 1f, 1f));
			achievementPopupCond.SetScissorRect("tooltip", new UIRect(0f, 0f, 1f, 1f));
		}

		// Counts earned trophies after the new one is set. Exactly 4 sets award entry 18 and
		// exactly 8 sets award entry 19, each followed by a save.
		int nTrophiesWon = 0;
		for (int i=0;i<GameInterface.Instance.GameplayTrophies.Length;++i)
		{
			if (GameInterface.Instance.GameplayTrophies[i] > 0)
				nTrophiesWon++;
		}
		if (nTrophiesWon == 4)
		{
			GameInterface.Instance.awardsList[18].status = true;
			GameInterface.Instance.SavePlayerPrefs();
		}
		if (nTrophiesWon == 8)
		{
			GameInterface.Instance.awardsList[19].status = true;
			GameInterface.Instance.SavePlayerPrefs();
		}
	}
	
	/// <summary>
	/// Each popup part is null-checked, so calling this with no popup up only resets the timer. It
	/// also makes the trophy page title visible again if that title exists.
	/// </summary>
	public void DestroyAchievementPopup()
	{
		if (achievementPopupBg!=null)
		{
			achievementPopupBg.Destroy();
			achievementPopupBg = null;
			achievementPopupCond.Destroy();
			achievementPopupCond = null;
			achievementPopupTrophy.Destroy();
			achievementPopupTrophy = null;
		}
		achievementPopupTime = -1f;
		if (achievementPopupCond2 != null)
		{
			achievementPopupCond2.Destroy();
			achievementPopupCond2 = null;
		}
		if (achievementPopupCondStar != null)
		{
			achievementPopupCondStar.Destroy();
			achievementPopupCondStar = null;
		}
		if (rewardTitle!= null)
		{
			rewardTitle.Visibility = true;
		}
	}
#endregion

#region Settings screen
	/// <summary>
	/// Opens the delete confirmation and hides the delete button and settingsElements[5] and [6],
	/// which are the audio and rename labels added fifth and sixth in OnSettingsPageEnter. The flag
	/// stops the name field from being drawn.
	/// </summary>
	protected void onDelProgressRelease()
	{
		InterfaceController.Instance.ShowPopup("popup_delete", false);

		btnDelProgress.Visibility = false;
		settingsElements[5].Visibility = false;
		settingsElements[6].Visibility = false;
		popup_delete_shown = true;
	}

	/// <summary>
	/// Undoes onDelProgressRelease, showing the same two labels and the button again.
	/// </summary>
	public void DeletePopupClosed()
	{
		settingsElements[5].Visibility = true;
		settingsElements[6].Visibility = true;
		popup_delete_shown = false;
		btnDelProgress.Visibility = true;
	}

	/// <summary>
	/// The on and off buttons sit on the same rect, and only the one matching the new setting is
	/// visible. Both share this handler.
	/// </summary>
	protected void onMusicRelease()
	{
		SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
		btnMusicOffSet.Visibility = !SoundsManager.Instance.MusicActive;
		btnMusicOnSet.Visibility = SoundsManager.Instance.MusicActive;
		HorseEventingSounds.Instance.PlayClickSound();
	}

	protected void onSoundRelease()
	{
		SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
		btnSoundsOffSet.Visibility = !SoundsManager.Instance.SoundsActive;
		btnSoundsOnSet.Visibility = SoundsManager.Instance.SoundsActive;
		HorseEventingSounds.Instance.PlayClickSound();
	}

	public void OnSettingsPageEnter(UIController self, float time)
	{
		DaltavikUIManager.Instance.showLangLogo = true;
		DaltavikUIManager.Instance.logoPosX = 450;
		DaltavikUIManager.Instance.logoPosY = 450;

		InterfaceController.Instance.CreateNavBar(false, "{btn_done}");
		// Requests keyboard focus on the name field for the first GUI pass only.
		FocusOnNamePlate = true;

		float fOffset = -0.018f;
		settingsElements.Add(UIHelper.Instance.CreateText("yikes_big_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0f, 0.025f+fOffset, 1f, 0.1f), "{options_title}"));
		settingsElements.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgleftcap", 0.114f, 0.035f+fOffset));
		settingsElements.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.164f, 0.035f+fOffset));
		settingsElements.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgmodule", 0.500f, 0.035f+fOffset));
	    settingsElements.Add(UIHelper.Instance.CreateOverlay("OffgameAdd_atlas", "h_bgrightcap", 0.836f, 0.035f+fOffset));
		settingsElements.Add(UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0f, 0.181f+fOffset, 1f, 0.058f), "{options_audio}"));
		settingsElements.Add(UIHelper.Instance.CreateText("yikes_small_font", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0f, 0.433f+fOffset, 1f, 0.058f), "{options_rename_horse}"));
		
		// Buttons are created after the settings labels, so the label indices used by the delete
		// popup handlers stay fixed.
		btnDelProgress = UIHelper.Instance.CreateButton("btn_delete", new UIRect(0.348f, 0.673f+fOffset, 0.310f, 0.095f), "{options_delete_progress}");
		btnDelProgress.onRelease = onDelProgressRelease;
		
		btnMusicOnSet = UIHelper.Instance.CreateButton("btn_music_on_set", new UIRect(0.520f, 0.235f+fOffset, 0.116f, 0.102f), "");
		btnMusicOffSet = UIHelper.Instance.CreateButton("btn_music_off_set", new UIRect(0.520f, 0.235f+fOffset, 0.116f, 0.102f), "");
		btnMusicOnSet.onRelease = btnMusicOffSet.onRelease = onMusicRelease;
		btnMusicOffSet.Visibility = !SoundsManager.Instance.MusicActive;
		btnMusicOnSet.Visibility = SoundsManager.Instance.MusicActive;
		
		btnSoundsOnSet = UIHelper.Instance.CreateButton("btn_sounds_on_set", new UIRect(0.364f, 0.235f+fOffset, 0.116f, 0.102f), "");
		btnSoundsOffSet = UIHelper.Instance.CreateButton("btn_sounds_off_set", new UIRect(0.364f, 0.235f+fOffset, 0.116f, 0.102f), "");
		btnSoundsOnSet.onRelease = btnSoundsOffSet.onRelease = onSoundRelease;
		btnSoundsOffSet.Visibility = !SoundsManager.Instance.SoundsActive;
		btnSoundsOnSet.Visibility = SoundsManager.Instance.SoundsActive;
	}

	public void OnSettingsPageExec(UIController self, float time)
	{
		InterfaceController.Instance.UpdateSparkles();
	}
	
	public void OnSettingsPageGUIExec(UIController self, float time)
	{
		// The name field is not drawn while the delete popup is shown.
		if (popup_delete_shown) return;
		
		RectOffset cRectOffset = new RectOffset(4, 4, 0, 0);
			
		GUIStyle tfTmp = new GUIStyle("textfield");
		tfTmp.normal.background = null;
		tfTmp.normal.textColor = Color.white;
		tfTmp.hover.background = null;
		tfTmp.onHover.background = null;
		tfTmp.alignment = TextAnchor.MiddleCenter;
		tfTmp.wordWrap = false;
		tfTmp.font = GameInterface.Instance.unityFont;

		if (FocusOnNamePlate) GUI.SetNextControlName("MyTextField");
		// The field edits the horse name directly, capped at 14 characters, with a borderless
		// white centered style.
		string sTmp = GUI.TextField(cRectOffset.Remove(new UIRect(.37f, .49f, 0.25f, 0.058f)), GameInterface.Instance.HorseName, 14, tfTmp);
		// Newlines are stripped one by one, and the search resumes at the same index because each
		// removal shifts the rest left. For example, "ab\n\ncd" becomes "abcd".
		int i = sTmp.IndexOf('\n', 0);
		while(i >= 0)
		{
			sTmp = sTmp.Remove(i, 1);
			i = sTmp.IndexOf('\n', i);
		}
		GameInterface.Instance.HorseName = sTmp;
		// Focus is applied after the named field exists and then the request is dropped, so the
		// user can move focus away later.
		if (FocusOnNamePlate)
		{
			GUI.FocusControl("MyTextField");
			FocusOnNamePlate = false;
		}
	}

	public void OnSettingsPageExit(UIController self, float time)
	{
		// Leaving with the delete popup open closes it through the same path as answering no.
		if (popup_delete_shown)
		{
			InterfaceController.Instance.onNoDeleteRelease();
		}
		foreach (UIElement elem in settingsElements)
		{
			elem.Destroy();
		}
		settingsElements.Clear();
		
		UIManager.Instance.DestroyButton(btnDelProgress);
		btnDelProgress = null;
		UIManager.Instance.DestroyButton(btnMusicOnSet);
		btnMusicOnSet = null;
		UIManager.Instance.DestroyButton(btnMusicOffSet);
		btnMusicOffSet = null;
		UIManager.Instance.DestroyButton(btnSoundsOnSet);
		btnSoundsOnSet = null;
		UIManager.Instance.DestroyButton(btnSoundsOffSet);
		btnSoundsOffSet = null;
		InterfaceController.Instance.DestroyNavBar();
	}
	
	/// <summary>
	/// Starts a run: advances the tutorial from step 5 and switches the UI to the loading page. It
	/// stores difficulty and type, picks the achievements for that type, and loads the "barrel"
	/// scene with a one-second black fade for every type.
	/// </summary>
	protected void onStartGameplay(int difficulty, int gameplayType)
	{
		Debug.Log("onStartGameplay");

		if (GameInterface.Instance.TutorialStep == 5)
		{
			GameInterface.Instance.NextTutorialStep();
		}

		HorseEventingSounds.Instance.PlayClickSound();
		
		InterfaceController.Instance.State = InterfaceController.LoadingPage;
		GameInterface.Instance.Difficulty = difficulty;
		GameInterface.Instance.GameplayType = gameplayType;
		
		switch(gameplayType)
		{
			case (int)Game.GameplayTypes.barrel:
				GameInterface.Instance.SetAchievements(Game.GameplayTypes.barrel);
				break;
			case (int)Game.GameplayTypes.calf:
				GameInterface.Instance.SetAchievements(Game.GameplayTypes.calf);
				break;
			case (int)Game.GameplayTypes.show:
				GameInterface.Instance.SetAchievements(Game.GameplayTypes.show);
				break;
		}
		GameInterface.Instance.OnLoadNewLevel();
		AutoFade.LoadLevel("barrel",1f,1f,Color.black);
	}
#endregion
}
