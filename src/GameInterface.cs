/// <summary>
/// Holds the player's progress, the horse's stats and the shop's items,
/// and saves or loads them from the player preferences.
/// </summary>
public class GameInterface : UnityEngine.MonoBehaviour
{
	#region Inner types
	/// <summary>
	/// A goal tied to one gameplay type and difficulty. Its status is saved and loaded by its
	/// position in awardsList. Any item or dress whose unlocked field holds that position stays
	/// hidden from the catalogue queries until the status is true.
	/// </summary>
	public class Award
	{
		/// <summary>
		/// Copies each argument as given. In awardsList every perfect entry passes -1 as value,
		/// while the time and atLeast entries pass a positive number.
		/// </summary>
		public Award(Game.GameplayTypes gameplayType, Game.Difficulties gameplayDifficult, condition type, int value, bool status)
		{
			this.gameplayType = gameplayType;
			this.gameplayDifficult = gameplayDifficult;
			this.type = type;
			this.value = value;
			this.status = status;
		}

		public Game.GameplayTypes gameplayType;
		public Game.Difficulties gameplayDifficult;
		public condition type;
		public int value;
		public bool status;

		/// <summary>
		/// Says how value is read for an award. For perfect entries, value is -1 and unused.
		/// </summary>
		public enum condition
		{
			time,
			atLeast,
			perfect
		}
	}


	/// <summary>
	/// A challenge for a single run. AchievementChange indexes achievementsList by id, so each id
	/// must equal the entry's position in that array.
	/// </summary>
	public class Achievement
	{
		/// <summary>
		/// Every achievement starts in state none and has no description. ResetAchievements later
		/// puts the state back to none before each run.
		/// </summary>
		public Achievement(string name, int prize, int id)
		{
			currentState = state.none;
			this.prize = prize;
			this.name = name;
			this.id = id;
		}

		/// <summary>
		/// Moves from none to passed or failed only through AchievementChange.
		/// AchievementLevelCompleted settles any that are still none.
		/// </summary>
		public state currentState;
		public int prize;
		public string name;
		public string description;
		public int id;

		public enum state
		{
			none,
			passed,
			failed
		}
	}


	/// <summary>
	/// One cosmetic catalogue entry. Its name is the prefix for every PlayerPrefs key saved for it,
	/// so names must stay unique and unchanged, or saved ownership, colour and equipment no longer
	/// match. An unlocked value of -1 means the entry is always listed; any other value is an index
	/// into awardsList that gates visibility.
	/// </summary>
	public class Dresses : GenericItem
	{
		/// <summary>
		/// Stores every argument as given. Optional bone, model and minXpLevel default to empty
		/// strings and level 0, so entries that omit them have no attachment data.
		/// </summary>
		public Dresses(string name, int type, int subType, bool owned, bool equipped, bool buyable, int unlocked, int price,
		               bool hasPattern, int pattern, bool hasColor, UnityEngine.Color color, string bone = "", string model = "",
		               int minXpLevel = 0)
		{
			this.name = name;
			this.type = type;
			this.subType = subType;
			this.owned = owned;
			this.equipped = equipped;
			this.buyable = buyable;
			this.hasPattern = hasPattern;
			this.pattern = pattern;
			this.hasColor = hasColor;
			this.color = color;
			this.bone = bone;
			this.model = model;

			this.unlocked = unlocked;
			this.price = price;
			this.minXpLevel = minXpLevel;
		}
		#region GenericTypes
		/// <summary>
		/// Top-level categories held in type. The catalogue queries match type exactly; they have
		/// no wildcard for type.
		/// </summary>
		public const int HORSE = 0;
		public const int GIRL = 1;
		public const int WEATHER = 2;
		public const int BACKGROUND = 3;
		#endregion GenericTypes
		/// <summary>
		/// Slot numbers held in subType. Weather and background entries use -1 instead, so a query
		/// with subtype -1 matches every entry of that type. These are static but not readonly, so
		/// assigning one at runtime would change every later comparison.
		/// </summary>
		public static int HEAD = 0;
		public static int HAIR = 1;
		public static int JACKET = 2;
		public static int JEANS = 3;
		public static int BOOTS = 4;
		public static int HATS = 5;
		public static int HORSESKIN = 6;
		public static int HORSECRINE = 7;
		public static int HORSESOCKS = 8;
		public static int HORSESADDLE = 9;
		public static int HORSEADDON = 10;


		/// <summary>
		/// Also the key prefix for the _owned, _equipped, _pattern, _haspattern, _color and
		/// _hascolor saves. A name whose first underscore-separated part is "empty" marks a
		/// placeholder, which ColorDress and PatternDress skip.
		/// </summary>
		public string name;
		public int type;
		public int subType;
		public bool owned;
		public bool buyable;
		public bool equipped;
		public bool hasColor;
		public UnityEngine.Color color;
		public bool hasPattern;
		public int pattern;
		public string bone;
		public string model;

		/// <summary>
		/// Either -1 (no award needed) or an index into awardsList. The dress queries read
		/// awardsList at this index for every entry they scan, so any other value throws.
		/// </summary>
		public int unlocked;
		public int price;
		public int minXpLevel;

		/// <summary>
		/// Copies each constructor-backed field. Start uses it to build dressesBackup, and
		/// ResetData uses it to restore dressesList. A new field must be added both to the
		/// constructor and here, or a reset will not restore it.
		/// </summary>
		public Dresses Clone()
		{
			return new Dresses(name, type, subType, owned, equipped, buyable, unlocked, price,
			                   hasPattern, pattern, hasColor, color, bone, model, minXpLevel);
		}


		#region GenericItem implementation
		public string GetName()
		{
			return name;
		}
		public int GetPrice()
		{
			return price;
		}
		public int GetUnlocked()
		{
			return unlocked;
		}
		public bool GetBuyable()
		{
			return buyable;
		}
		public bool GetOwned()
		{
			return owned;
		}
		/// <summary>
		/// Dresses never count as happy. The method is present so that dresses satisfy GenericItem.
		/// </summary>
		public bool Happy()
		{
			return false;
		}
		#endregion GenericItem implementation
		/// <summary>
		/// Gets the minimal XP level
		/// </summary>
		public int GetMinXpLevel()
		{
			return minXpLevel;
		}
		public string GetColorString ()
		{
			return ComputeColorString(color);
		}
		/// <summary>
		/// Scales each channel to 0–255, truncates it and pads it to three digits, giving a
		/// nine-character string. For example, (250/255, 200/255, 100/255) gives "250200100", and a
		/// green of 0.1 gives 25.5, then 25, then "025". SaveDressesColor stores this string, and
		/// ColorStringToColor reads it back.
		/// </summary>
		public static string ComputeColorString(UnityEngine.Color color)
		{
			int R = (int)(color.r * 255);
			int G = (int)(color.g * 255);
			int B = (int)(color.b * 255);
			string r = (R < 10) ? "00" + R : ((R < 100) ? "0" + R : "" + R);
			string g = (G < 10) ? "00" + G : ((G < 100) ? "0" + G : "" + G);
			string b = (B < 10) ? "00" + B : ((B < 100) ? "0" + B : "" + B);
			return r + g + b;
		}
		/// <summary>
		/// Reverses ComputeColorString. Subtracting 48 (the code of '0') turns each character into
		/// its digit, and each group of three digits is read as hundreds, tens and ones. For
		/// example, "025100255" gives r 25, g 100 and b 255, each then divided by 255. The string
		/// needs at least nine digit characters.
		/// </summary>
		public static UnityEngine.Color ColorStringToColor (string colorString)
		{
			char[] cs = colorString.ToCharArray();
			float r = (cs[0]-48) * 100.0f + (cs[1]-48) * 10.0f + (cs[2]-48) * 1.0f;
			float g = (cs[3]-48) * 100.0f + (cs[4]-48) * 10.0f + (cs[5]-48) * 1.0f;
			float b = (cs[6]-48) * 100.0f + (cs[7]-48) * 10.0f + (cs[8]-48) * 1.0f;
			return new UnityEngine.Color(r / 255.0f, g / 255.0f, b / 255.0f);
		}

	}


	/// <summary>
	/// A care or feed item. Buyable items are a stock held in count and used up one at a time.
	/// Items that are not buyable are reusable, and they record the time of each use in timeStamp.
	/// barAffection holds the amounts added to hunger, mood and clean, in that order.
	/// </summary>
	public class Item : GenericItem
	{
		/// <summary>
		/// The menu types
		/// </summary>
		public static int CARE = 0;
		/// <summary>
		/// Values stored in Item.type and matched by GetItemsByType and GetOwnedItemsByType. The
		/// shown itemList uses only CARE and FEED.
		/// </summary>
		public static int FEED = 1;
		public static int BACKGROUND = 2;
		/// <summary>
		/// Each zone has its own bit, so masks combine with |, as clamp does with FrontLegs |
		/// RearLegs. All is Int32.MaxValue, which sets every non-sign bit and so contains every
		/// named zone.
		/// </summary>
		[System.Flags]
		public enum HorseZone : int
		{
			None = 0,
			Ground = 1 << 0,
			FrontLegs = 1 << 1,
			RearLegs = 1 << 2,
			Body = 1 << 3,
			Muzzle = 1 << 4,
			All = System.Int32.MaxValue
		}
		/// <summary>
		/// timeStamp starts equal to lockDuration, and count starts at 0 whatever owned says.
		/// LoadItemTimeStamp and LoadItemCount then replace both with saved values, or with 0 when
		/// no key exists.
		/// </summary>
		public Item(string name,
		            int type,
		            bool owned,
		            bool buyable,
		            int unlocked,
		            int price,
		            double lockDuration,
		            int[] barAffection,
		            HorseZone zoneMask = HorseZone.All,
		            int minXpLevel = 0,
		            int bundleSize = 5
		            )
		{
			this.name = name;
			this.type = type;
			this.owned = owned;
			this.price = price;
			this.lockDuration = lockDuration;
			this.timeStamp = this.lockDuration;
			this.barAffection = barAffection;
			this.zoneMask = zoneMask;

			this.unlocked = unlocked;
			this.buyable = buyable;
			this.minXpLevel = minXpLevel;
			count = 0;
			this.bundleSize = bundleSize;
		}

		public string name;
		public int type;
		public bool owned;
		public int price;
		/// <summary>
		/// Holds the seconds value that DateTimeToTimestamp returned at the last use of a reusable
		/// item. It is saved as an int, so the fraction is dropped.
		/// </summary>
		public double timeStamp;
		public double lockDuration;
		/// <summary>
		/// Must have at least three entries, in the order hunger, mood, clean. The three properties
		/// below read these indexes directly.
		/// </summary>
		public int[] barAffection;
		public HorseZone zoneMask;
		public double lastUse;

		public int unlocked;
		public bool buyable;
		public int minXpLevel;
		/// <summary>
		/// Stock left for a buyable item. UseItem asserts that it is positive, and owned follows
		/// it. bundleSize is only stored and copied by Clone.
		/// </summary>
		public int count;
		public int bundleSize;

		public int HungerAffection
		{
			get { return barAffection[0]; }
		}
		public int MoodAffection
		{
			get { return barAffection[1]; }
		}
		public int CleanAffection
		{
			get { return barAffection[2]; }
		}


		#region GenericItem implementation
		public string GetName()
		{
			return name;
		}
		public int GetPrice()
		{
			return price;
		}
		public int GetUnlocked()
		{
			return unlocked;
		}
		public bool GetBuyable()
		{
			return buyable;
		}
		public bool GetOwned()
		{
			return owned;
		}
		/// <summary>
		/// True only when mood is raised and at least one of hunger or clean is raised too. For
		/// example, {0, 8, 0} gives mood 8 &gt; 0 but hunger 0 and clean 0, so the result is false.
		/// </summary>
		public bool Happy()
		{
			return barAffection[1] > 0.0 && (barAffection[0] > 0.0 || barAffection[2] > 0.0);
		}
		#endregion GenericItem implementation
		/// <summary>
		/// Gets the minimal XP level
		/// </summary>
		public int GetMinXpLevel()
		{
			return minXpLevel;
		}

		/// <summary>
		/// Passes the same barAffection array to the new item, so both refer to one array. count
		/// goes back to 0, timeStamp goes back to lockDuration, and lastUse is not copied.
		/// </summary>
		public Item Clone()
		{
			return new Item(name, type, owned, buyable, unlocked, price, lockDuration, barAffection, zoneMask, minXpLevel, bundleSize);
		}

		/// <summary>
		/// Applies one use of the item to the horse. It takes stock or records the time, adds the
		/// item's amounts to the three levels, may advance the tutorial, reacts to a very high
		/// mood, and finally saves and refreshes the stats.
		/// </summary>
		public void UseItem()
		{
			if (buyable)
			{
				DALTETEC.Core.Asserts.Assert(count > 0);
				count--;
				// When the last unit is used, owned turns false. GetOwnedItemsByType then stops
				// listing the item, and SaveItemOwned stores "false".
				owned = (count > 0);
			}
			if (!buyable)
				timeStamp = GameInterface.DateTimeToTimestamp(System.DateTime.UtcNow);

			// The setters clamp each level to 0–100. For example, a mood of 95 plus 8 gives 103,
			// which is stored as 100.
			Instance.HungerLevel += HungerAffection;
			Instance.MoodLevel += MoodAffection;
			Instance.CleanLevel += CleanAffection;

			// Using an item while the tutorial is at step 8 moves it on. NextTutorialStep also
			// saves all preferences.
			if (Instance.TutorialStep == 8)
			{
				Instance.NextTutorialStep();
				InterfaceController.Instance.HideTooltip();
				InterfaceController.Instance.ShowTutorialTooltip(-1);
			}

			// Needs a scene object named Player with a child named PlayerBase. GameObject.Find
			// returns null when none exists, and reading .transform then throws.
			UnityEngine.Transform player = (UnityEngine.GameObject.Find("Player").transform.FindChild("PlayerBase"));
			// A mood of 98 or more plays the happy reaction, sets hunger to exactly 97.5 and sends
			// OnRandomHorseGirl without needing a receiver.
			if (Instance.MoodLevel >= 98)
			{
				player.GetComponent<AnimationController>().PlayHappyAnimation();
				HorseEventingSounds.Instance.PlayHappy();
				Instance.HungerLevel = 97.5f;
				player.SendMessage("OnRandomHorseGirl", UnityEngine.SendMessageOptions.DontRequireReceiver);
				// Slot 0 of GameplayTrophies is set only once. Preferences are saved at once and
				// the new-achievement notice is shown a single time.
				if ( Instance.GameplayTrophies[0] < 1 )
				{
					UnityEngine.Debug.Log("NEW TROPHY ALL MAX" + 1);
					Instance.GameplayTrophies[0] = 1;
					Instance.SavePlayerPrefs();
					InterfaceController.Instance._offgameStates.NotifyNewAchievement(1);
				}
			}
			else if (Instance.MoodLevel >= Instance.SadAnimationThreshold)
			{
				player.GetComponent<AnimationController>().PlayIdleAnimation();
			}
			// UpdateHorseStats reads hunger, mood and clean back from PlayerPrefs. Saving first
			// makes the values just changed the new starting point; without this save they would
			// be replaced by the older stored values.
			Instance.SaveHorseStat();
			Instance.UpdateHorseStats();
		}
	}
	/// <summary>
	/// A group of common methods shared by the various item types.
	/// </summary>
	public interface GenericItem
	{
		#region Methods
		string GetName();
		int GetPrice();
		/// <summary>
		/// Returns -1 or an awardsList index. GetItemIconByAward compares this value across items
		/// and dresses.
		/// </summary>
		int GetUnlocked();
		bool GetBuyable();
		bool GetOwned();
		/// <summary>
		/// For Item this is true when mood and at least one other bar are raised. Dresses always
		/// return false.
		/// </summary>
		bool Happy();
		int GetMinXpLevel();
		#endregion Methods
	}
	#endregion Inner types

	#region Fields

	/// <summary>
	/// Becomes true the first time Instance finds the scene object, and it stays true. IsValid
	/// reports it without triggering that search.
	/// </summary>
	protected static bool isValid = false;
	// Internal use
	protected float timer;
	protected bool isOffgameShown;
	protected bool isInitialized;
	/// <summary>
	/// Seconds value, from DateTimeToTimestamp, of the moment the stats were last brought up to
	/// date. UpdateHorseStats measures mood decay from it, then moves it to now.
	/// </summary>
	private double _initialTimestamp;


	private int _difficulty;
	/// <summary>
	/// Set to -1 in Awake, before any gameplay is chosen. ResetData sets it to 0 instead.
	/// </summary>
	private int _gameplayType;
	private WeatherManager.WeatherType weatherType;
	/// <summary>
	/// The three levels stay within 0–100 when written through the HungerLevel, MoodLevel and
	/// CleanLevel setters. ResetData writes the fields directly.
	/// </summary>
	private float _hungerLevel;
	private float _moodLevel;
	private float _cleanLevel;
	/// <summary>
	/// Capped at 9999 by the Money setter. LoadPlayerPrefs and ResetData write the field directly,
	/// without that cap.
	/// </summary>
	private int _money;
	private int _xpLevel;
	private int _xp;
	/// <summary>
	/// 1 on a fresh start. NextTutorialStep sets it to -1 after step 11. OnDestroy moves some steps
	/// back before saving.
	/// </summary>
	private int _tutorialStep;
	private int _exitCode;

	public UnityEngine.Font unityFont;
	private string _out = string.Empty;

	/// <summary>
	/// TimeManager total time at the last UpdateHorseStats call. Update calls again once more than
	/// 5 seconds have passed since then.
	/// </summary>
	private float lastHorseStatsUpdateTime = 1.0f;
	public float SadAnimationThreshold = 50.0f;


	/// <summary>
	/// Compared with CleanLevel in UpdateHorseStats. Below 50 gives dirt level 1, below 25 gives 2,
	/// and below 10 gives 3.
	/// </summary>
	private float _dirtThreshold = 50.0f;
	private float _veryDirtThreshold = 25.0f;
	private float _veryVeryDirtThreshold = 10.0f;


	/// <summary>
	/// The save and load loops use the fixed counts 3, 8 and 9. These arrays must keep at least
	/// those lengths, including the arrays ResetData and the property setters put in their place.
	/// </summary>
	private int[] _gameplayPlayed = new int[3];
	private int[] _gameplayTrophies = new int[8];
	private int[] _gameplayVictories = new int[9];


	/// <summary>
	/// One row per difficulty, filled in Awake. The second values of the barrel and calf rows equal
	/// the time values of the matching awardsList entries.
	/// </summary>
	public int[][] barrel_times = new int[3][];
	public int[][] calf_times = new int[3][];
	public int[][] show_times = new int[3][];

	/// <summary>
	/// -1 is the default both here and when loading a missing key.
	/// </summary>
	public int[] barrelMedals = { -1, -1, -1 };
	public int[] calfMedals = { -1, -1, -1 };
	public int[] showMedals = { -1, -1, -1 };
	public int[] _eventsCompleted = new int[3];

	/// <summary>
	/// Placeholder text until Start replaces it with the localised horse_name string or the saved
	/// name.
	/// </summary>
	string horseName = "Horse name";
	protected bool tutorialCareShown;
	protected bool tutorialFeedShown;
	protected bool tutorialDressShown;

	/// <summary>
	/// Position is identity. Each status is saved under "aw_&lt;index&gt;_status", and dress and
	/// item unlocked values point at positions; for example, horse_skin_16 uses 18 and
	/// horse_skin_17 uses 19. Inserting or reordering entries moves saved statuses and unlock gates
	/// onto different awards.
	/// </summary>
	public Award[] awardsList = {
		new Award (Game.GameplayTypes.barrel, Game.Difficulties.easy, Award.condition.time, 32, false),
		new Award (Game.GameplayTypes.barrel, Game.Difficulties.easy, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.barrel, Game.Difficulties.medium, Award.condition.time, 40, false),
		new Award (Game.GameplayTypes.barrel, Game.Difficulties.medium, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.barrel, Game.Difficulties.hard, Award.condition.time, 52, false),
		new Award (Game.GameplayTypes.barrel, Game.Difficulties.hard, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.calf, Game.Difficulties.easy, Award.condition.time, 66, false),
		new Award (Game.GameplayTypes.calf, Game.Difficulties.easy, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.calf, Game.Difficulties.medium, Award.condition.time, 70, false),
		new Award (Game.GameplayTypes.calf, Game.Difficulties.medium, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.calf, Game.Difficulties.hard, Award.condition.time, 80, false),
		new Award (Game.GameplayTypes.calf, Game.Difficulties.hard, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.easy, Award.condition.atLeast, 5, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.easy, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.medium, Award.condition.atLeast, 6, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.medium, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.hard, Award.condition.atLeast, 7, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.hard, Award.condition.perfect, -1, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.hard, Award.condition.atLeast, 7, false),
		new Award (Game.GameplayTypes.show, Game.Difficulties.hard, Award.condition.perfect, -1, false)
	};

	/// <summary>
	/// The id passed to each constructor equals its position, which AchievementChange depends on.
	/// SetAchievements draws ids 0–5 for barrel, 6–12 for calf and 13–17 for show.
	/// </summary>
	public Achievement[] achievementsList = {
		new Achievement("BR Max 0 barrels", 200, 0),
		new Achievement("BR Max 1 barrels", 150, 1),
		new Achievement("BR Max 2 barrels", 100, 2),
		new Achievement("Never release", 200, 3),
		new Achievement("Jump at every", 200, 4),
		new Achievement("Jump 10 times", 150, 5),

		new Achievement("CC Max 0 barrels", 200, 6),
		new Achievement("CC Max 1 barrels", 150, 7),
		new Achievement("CC Max 2 barrels", 100, 8),
		new Achievement("never hit the calf", 200, 9),
		new Achievement("never stop the horse", 200, 10),
		new Achievement("max push 16", 200, 11),
		new Achievement("max push 20", 150, 12),

		new Achievement("Show 0 mistakes", 200, 13),
		new Achievement("Show 1 mistakes", 150, 14),
		new Achievement("Show 2 mistakes", 100, 15),
		new Achievement("10 in a row", 100, 16),
		new Achievement("20 in a row", 150, 17)
	};
	/// <summary>
	/// The two achievement ids that SetAchievements draws for the current run. Only these two
	/// trigger a popup in AchievementChange.
	/// </summary>
	public int[] CurrentAchievements = new int[2];

	/// <summary>
	/// Default catalogue. Start clones it into dressesBackup before any save is loaded, and
	/// ResetData restores it by index, so the length and order must match between the two. Entries
	/// with equipped true are the default choice for their slot, and entries named empty_ let a
	/// slot be left blank.
	/// </summary>
	public Dresses[] dressesList = {
		new Dresses ("girl_head_00", Dresses.GIRL, Dresses.HEAD, true, true, false, -1, 200, false, 1, true, UnityEngine.Color.white),
		new Dresses ("girl_head_01", Dresses.GIRL, Dresses.HEAD, false, false, true, -1, 150, false, 1, true, UnityEngine.Color.white),
		new Dresses ("girl_head_02", Dresses.GIRL, Dresses.HEAD, false, false, true, -1, 150, false, 1, true, UnityEngine.Color.white, "", "", 2),
		new Dresses ("girl_head_03", Dresses.GIRL, Dresses.HEAD, false, false, true, -1, 150, false, 1, true, UnityEngine.Color.white, "", "", 5),
		new Dresses ("girl_head_04", Dresses.GIRL, Dresses.HEAD, false, false, true, -1, 150, false, 1, true, UnityEngine.Color.white, "", "", 8),
		new Dresses ("girl_head_05", Dresses.GIRL, Dresses.HEAD, false, false, true, -1, 200, false, 1, true, UnityEngine.Color.white, "", "", 10),

		new Dresses ("girl_hair_01", Dresses.GIRL, Dresses.HAIR, true, true, false, -1, 150, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair8"),
		new Dresses ("girl_hair_02", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 200, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair7"),
		new Dresses ("girl_hair_03", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 250, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair6", 3),
		new Dresses ("girl_hair_04", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 300, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair5", 5),
		new Dresses ("girl_hair_05", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 350, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair4", 10),
		new Dresses ("girl_hair_06", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 350, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair3", 12),
		new Dresses ("girl_hair_07", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 400, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair2", 15),
		new Dresses ("girl_hair_08", Dresses.GIRL, Dresses.HAIR, false, false, true, -1, 400, false, 1, true, new UnityEngine.Color(250.0f/255.0f, 200.0f/255.0f, 100.0f/255.0f), "head", "hair1", 15),

		new Dresses ("girl_jacket_01", Dresses.GIRL, Dresses.JACKET, true, false, false, -1, 150, false, 1, true, UnityEngine.Color.white),
		new Dresses ("girl_jacket_02", Dresses.GIRL, Dresses.JACKET, true, true, false, -1, 150, true, 4, false, UnityEngine.Color.white),
		new Dresses ("girl_jacket_03", Dresses.GIRL, Dresses.JACKET, false, false, true, -1, 150, false, 1, true, UnityEngine.Color.white, "", "", 2),
		new Dresses ("girl_jacket_04", Dresses.GIRL, Dresses.JACKET, false, false, true, -1, 250, false, 1, true, UnityEngine.Color.white, "", "", 6),

		new Dresses ("girl_jeans_00", Dresses.GIRL, Dresses.JEANS, true, true, false, -1, 150, false, 1, true, new UnityEngine.Color(41.0f/255.0f, 101.0f/255.0f, 189.0f/255.0f)),
		new Dresses ("girl_jeans_01", Dresses.GIRL, Dresses.JEANS, true, false, false, -1, 150, false, 1, true, new UnityEngine.Color(41.0f/255.0f, 101.0f/255.0f, 189.0f/255.0f)),
		new Dresses ("girl_jeans_02", Dresses.GIRL, Dresses.JEANS, false, false, true, -1, 200, false, 1, true, new UnityEngine.Color(41.0f/255.0f, 101.0f/255.0f, 189.0f/255.0f), "", "", 3),
		new Dresses ("girl_jeans_03", Dresses.GIRL, Dresses.JEANS, false, false, true, -1, 250, false, 1, true, new UnityEngine.Color(41.0f/255.0f, 101.0f/255.0f, 189.0f/255.0f), "", "", 10),

		new Dresses ("girl_boots_00", Dresses.GIRL, Dresses.BOOTS, true, true, false, -1, 100, false, 1, true, new UnityEngine.Color(1f, 67.0f/255.0f, 192.0f/255.0f)),
		new Dresses ("girl_boots_01", Dresses.GIRL, Dresses.BOOTS, true, false, false, -1, 100, false, 1, true, new UnityEngine.Color(1f, 67.0f/255.0f, 192.0f/255.0f)),
		new Dresses ("girl_boots_02", Dresses.GIRL, Dresses.BOOTS, false, false, true, -1, 100, false, 1, true, new UnityEngine.Color(1f, 67.0f/255.0f, 192.0f/255.0f), "", "", 2),
		new Dresses ("girl_boots_03", Dresses.GIRL, Dresses.BOOTS, false, false, true, -1, 150, false, 1, true, new UnityEngine.Color(1f, 67.0f/255.0f, 192.0f/255.0f), "", "", 6),

		new Dresses ("girl_hats_00", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 100, true, 1, true, UnityEngine.Color.white, "head", "hat1"),
		new Dresses ("girl_hats_01", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 100, true, 1, true, UnityEngine.Color.white, "head", "hat10", 2),
		new Dresses ("girl_hats_02", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 150, true, 1, true, UnityEngine.Color.white, "head", "hat3", 5),
		new Dresses ("girl_hats_03", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 100, true, 1, true, UnityEngine.Color.white, "head", "hat6", 8),
		new Dresses ("girl_hats_04", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 100, true, 1, true, UnityEngine.Color.white, "head", "hat2", 10),
		new Dresses ("girl_hats_05", Dresses.GIRL, Dresses.HATS, true, true, false, -1, 150, true, 1, true, UnityEngine.Color.white, "head", "hat4"),
		new Dresses ("girl_hats_06", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 100, true, 1, true, UnityEngine.Color.white, "head", "hat5", 10),
		new Dresses ("girl_hats_07", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 150, true, 1, true, UnityEngine.Color.white, "head", "hat11", 12),
		new Dresses ("girl_hats_08", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 200, true, 1, true, UnityEngine.Color.white, "head", "hat9", 14),
		new Dresses ("girl_hats_09", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 200, true, 1, true, UnityEngine.Color.white, "head", "hat13", 15),
		new Dresses ("girl_hats_10", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 250, true, 1, true, UnityEngine.Color.white, "head", "hat14", 18),
		new Dresses ("girl_hats_11", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 200, true, 1, true, UnityEngine.Color.white, "head", "hat12", 20),
		new Dresses ("girl_hats_12", Dresses.GIRL, Dresses.HATS, false, false, true, -1, 250, true, 1, true, UnityEngine.Color.white, "head", "hat16", 20),
		new Dresses ("empty_hats", Dresses.GIRL, Dresses.HATS, true, false, false, -1, 100, false, 1, false, UnityEngine.Color.white),

		new Dresses ("weather_sunny", Dresses.WEATHER, -1, true, true, false, -1, 100, false, 1, false, UnityEngine.Color.white),
		new Dresses ("weather_dusk", Dresses.WEATHER, -1, false, false, true, -1, 200, false, 1, false, UnityEngine.Color.white, "", "", 2),
		new Dresses ("weather_raining", Dresses.WEATHER, -1, false, false, true, -1, 200, false, 1, false, UnityEngine.Color.white, "", "", 5),

		new Dresses ("horse_skin_00", Dresses.HORSE, Dresses.HORSESKIN, true, true, false, -1, 100, false, 1, true, UnityEngine.Color.white),
		new Dresses ("horse_skin_01", Dresses.HORSE, Dresses.HORSESKIN, true, false, false, -1, 100, false, 1, true, UnityEngine.Color.white),
		new Dresses ("horse_skin_02", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 100, false, 1, true, UnityEngine.Color.white),
		new Dresses ("horse_skin_03", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 100, false, 1, true, UnityEngine.Color.white),
		new Dresses ("horse_skin_04", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 150, false, 1, true, UnityEngine.Color.white, "", "", 5),
		new Dresses ("horse_skin_05", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 200, false, 1, true, UnityEngine.Color.white, "", "", 6),
		new Dresses ("horse_skin_06", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 200, false, 1, true, UnityEngine.Color.white, "", "", 6),
		new Dresses ("horse_skin_07", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 250, false, 1, true, UnityEngine.Color.white, "", "", 10),
		new Dresses ("horse_skin_08", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 250, false, 1, true, UnityEngine.Color.white, "", "", 12),
		new Dresses ("horse_skin_09", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 250, false, 1, true, UnityEngine.Color.white, "", "", 12),
		new Dresses ("horse_skin_10", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 250, false, 1, true, UnityEngine.Color.white, "", "", 15),
		new Dresses ("horse_skin_11", Dresses.HORSE, Dresses.HORSESKIN, false, false, false, -1, 300, false, 1, true, UnityEngine.Color.white, "", "", 15),
		new Dresses ("horse_skin_12", Dresses.HORSE, Dresses.HORSESKIN, false, false, false, -1, 300, false, 1, true, UnityEngine.Color.white, "", "", 15),
		new Dresses ("horse_skin_13", Dresses.HORSE, Dresses.HORSESKIN, false, false, false, -1, 300, false, 1, true, UnityEngine.Color.white, "", "", 16),
		new Dresses ("horse_skin_14", Dresses.HORSE, Dresses.HORSESKIN, false, false, true, -1, 400, false, 1, true, UnityEngine.Color.white, "", "", 18),
		new Dresses ("horse_skin_15", Dresses.HORSE, Dresses.HORSESKIN, false, false, false, -1, 500, false, 1, true, UnityEngine.Color.white, "", "", 20),
		new Dresses ("horse_skin_16", Dresses.HORSE, Dresses.HORSESKIN, true, false, false, 18, 500, false, 1, true, UnityEngine.Color.white),
		new Dresses ("horse_skin_17", Dresses.HORSE, Dresses.HORSESKIN, true, false, false, 19, 500, false, 1, true, UnityEngine.Color.white),

		new Dresses ("horse_crine", Dresses.HORSE, Dresses.HORSECRINE, true, true, false, -1, 100, false, 1, true, new UnityEngine.Color(0f, 0f, 0f)),

		new Dresses ("horse_socks_01", Dresses.HORSE, Dresses.HORSESOCKS, true, true, false, -1, 100, false, 1, true, new UnityEngine.Color(253.0f/255.0f, 174.0f/255.0f, 226.0f/255.0f)),
		new Dresses ("empty_socks", Dresses.HORSE, Dresses.HORSESOCKS, true, false, false, -1, 100, false, 1, false, UnityEngine.Color.white),

		new Dresses ("horse_saddle_01", Dresses.HORSE, Dresses.HORSESADDLE, true, true, false, -1, 100, false, 1, true, new UnityEngine.Color(253.0f/255.0f, 174.0f/255.0f, 226.0f/255.0f)),
		new Dresses ("horse_saddle_02", Dresses.HORSE, Dresses.HORSESADDLE, false, false, true, -1, 200, false, 1, true, new UnityEngine.Color(253.0f/255.0f, 174.0f/255.0f, 226.0f/255.0f), "", "", 2),
		new Dresses ("empty_saddle", Dresses.HORSE, Dresses.HORSESADDLE, true, false, false, -1, 100, false, 1, false, UnityEngine.Color.white),

		new Dresses ("horse_add_01", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 100, false, 1, false, UnityEngine.Color.white),
		new Dresses ("horse_add_02", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 100, false, 1, false, UnityEngine.Color.white),
		new Dresses ("horse_add_03", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 100, false, 1, false, UnityEngine.Color.white, "head_horse", "add_7"),
		new Dresses ("horse_add_04", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 150, false, 1, false, UnityEngine.Color.white, "head_horse", "add_4", 2),
		new Dresses ("horse_add_05", Dresses.HORSE, Dresses.HORSEADDON, true, false, false, -1, 100, false, 1, false, UnityEngine.Color.white, "head_horse", "add_2", 4),
		new Dresses ("horse_add_06", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 150, false, 1, false, UnityEngine.Color.white, "head_horse", "add_5", 5),
		new Dresses ("horse_add_07", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 100, false, 1, false, UnityEngine.Color.white, "head_horse", "add_6", 5),
		new Dresses ("horse_add_08", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 100, false, 1, false, UnityEngine.Color.white, "head_horse", "add_3", 8),
		new Dresses ("horse_add_09", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 150, false, 1, false, UnityEngine.Color.white, "head_horse", "add_8", 8),
		new Dresses ("horse_add_10", Dresses.HORSE, Dresses.HORSEADDON, true, false, false, -1, 150, false, 1, false, UnityEngine.Color.white, "head_horse", "add_12", 10),
		new Dresses ("horse_add_11", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 200, false, 1, false, UnityEngine.Color.white, "head_horse", "add_13", 10),
		new Dresses ("horse_add_12", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 200, false, 1, false, UnityEngine.Color.white, "head_horse", "add_10", 12),
		new Dresses ("horse_add_13", Dresses.HORSE, Dresses.HORSEADDON, true, false, false, -1, 200, false, 1, false, UnityEngine.Color.white, "head_horse", "add_14", 15),
		new Dresses ("horse_add_14", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 200, false, 1, false, UnityEngine.Color.white, "head_horse", "add_15", 15),
		new Dresses ("horse_add_15", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 200, false, 1, false, UnityEngine.Color.white, "head_horse", "add_11", 18),
		new Dresses ("horse_add_16", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 200, false, 1, false, UnityEngine.Color.white, "head_horse", "add_9", 20),
		new Dresses ("horse_add_17", Dresses.HORSE, Dresses.HORSEADDON, false, false, true, -1, 150, false, 1, false, UnityEngine.Color.white, "", "", 2),
		new Dresses ("horse_add_18", Dresses.HORSE, Dresses.HORSEADDON, false, false, false, -1, 300, false, 1, false, UnityEngine.Color.white, "head_horse", "add_1"),
		new Dresses ("empty_add", Dresses.HORSE, Dresses.HORSEADDON, true, true, false, -1, 100, false, 1, false, UnityEngine.Color.white),

		new Dresses ("bg_0", Dresses.BACKGROUND, -1, true, true, false, -1, 200, false, 1, false, UnityEngine.Color.white),
		new Dresses ("bg_1", Dresses.BACKGROUND, -1, true, false, false, -1, 250, false, 1, false, UnityEngine.Color.white, "", "", 3),
		new Dresses ("bg_2", Dresses.BACKGROUND, -1, false, false, true, -1, 250, false, 1, false, UnityEngine.Color.white, "", "", 5),
		new Dresses ("bg_3", Dresses.BACKGROUND, -1, false, false, true, -1, 250, false, 1, false, UnityEngine.Color.white, "", "", 10),
		new Dresses ("bg_4", Dresses.BACKGROUND, -1, false, false, true, -1, 250, false, 1, false, UnityEngine.Color.white, "", "", 15),
		new Dresses ("bg_5", Dresses.BACKGROUND, -1, false, false, true, -1, 300, false, 1, false, UnityEngine.Color.white, "", "", 20)
	};

	/// <summary>
	/// Constructor arguments in order: name, type, owned, buyable, unlocked, price, lockDuration,
	/// barAffection, zone mask, minimum XP level, bundle size. bodybrush and apple are owned and
	/// not buyable, so they are reusable. Every other entry is buyable and starts with no stock.
	/// </summary>
	public Item[] itemList =
	{
		new Item("bodybrush", Item.CARE, true, false, -1, 0, 30.0, new int[] {   0,  8,  0}, Item.HorseZone.Body, 0, 5	),
		new Item("broom",     Item.CARE, false, true, -1, 150,     30.0, new int[] {   0,  8,  0}, Item.HorseZone.Ground, 5, 1	 ),
		new Item("brush",     Item.CARE, false, true, -1, 150,     35.0, new int[] {   0,  6,  0}, Item.HorseZone.Muzzle, 5, 3 ),
		new Item("shower",    Item.CARE, false, true, -1, 200,     35.0, new int[] {   0, 10,  0}, Item.HorseZone.All, 8, 2 ),
		new Item("shower2",   Item.CARE, false, true, -1, 150,     30.0, new int[] {   0,  8,  0}, Item.HorseZone.All, 0, 3	 ),
		new Item("clamp",     Item.CARE, false, true, -1, 150,     40.0, new int[] {   0,  8,  0}, Item.HorseZone.FrontLegs | Item.HorseZone.RearLegs, 6, 2 ),
		new Item("toothbrush",Item.CARE, false, true, -1, 150,     30.0, new int[] {   0,  6,  0}, Item.HorseZone.Muzzle, 15, 3 ),
		new Item("curehorse_00",Item.CARE,false, true, -1, 400,     45.0, new int[] {   0, 12,  0}, Item.HorseZone.All, 8, 1	 ),
		new Item("curehorse_01",Item.CARE,false, true, -1, 200,     30.0, new int[] {   0,  8,  0}, Item.HorseZone.RearLegs, 2, 2  ),
		new Item("curehorse_02",Item.CARE,false, true, -1, 200,     30.0, new int[] {   0,  8,  0}, Item.HorseZone.FrontLegs, 6, 2    ),

		new Item("apple", Item.FEED, true, false, -1,   0, 35.0, new int[] {  0,  6,  0 }, Item.HorseZone.All, 0, 5),
		new Item("carrot",Item.FEED, false, true, -1, 100, 40.0, new int[] {  0,  4,  0 }, Item.HorseZone.All, 0, 5),
		new Item("corn",  Item.FEED, false, true, -1, 150, 40.0, new int[] {  0,  8,  0 }, Item.HorseZone.All, 2, 4),
		new Item("egg",   Item.FEED, false, true, -1, 150, 30.0, new int[] {  0,  9,  0 }, Item.HorseZone.All, 5, 3),
		new Item("grass", Item.FEED, false, true, -1, 200, 20.0, new int[] {  0,  9,  0 }, Item.HorseZone.All, 8, 3),
		new Item("hay",   Item.FEED, false, true, -1, 400, 30.0, new int[] {  0, 10,  0 }, Item.HorseZone.All, 10, 3),
		new Item("water", Item.FEED, false, true, -1, 600, 20.0, new int[] {  0, 12,  0 }, Item.HorseZone.All, 15, 2),
		new Item("wheat", Item.FEED, false, true, -1, 600, 35.0, new int[] {  0, 16,  0 }, Item.HorseZone.All, 20, 1 ),
	};
	#endregion Fields

	#region Constructor
	/// <summary>
	/// Initializes a new instance of the <see cref="GameInterface"/> class.
	/// Mono forbids the creation of MonoBehaviour-derived classes
	/// outside of Unity's own methods.
	/// </summary>
	public GameInterface()
	{
	}
	#endregion Constructor

	#region Properties
	/// <summary>
	/// Cached by the Instance getter, which fills it on first access.
	/// </summary>
	protected static GameInterface _instance = null;
	/// <summary>
	/// On first access, searches the scene for GameInterface objects, asserts that there is exactly
	/// one and caches it. If none exist, instances[0] throws IndexOutOfRangeException. Awake's
	/// DontDestroyOnLoad keeps the cached object alive across scene loads.
	/// </summary>
	public static GameInterface Instance
	{
		get
		{
			if (null == _instance)
			{
				UnityEngine.Object[] instances = UnityEngine.Object.FindObjectsOfType(typeof(GameInterface));
				DALTETEC.Core.Asserts.Assert(instances.Length == 1);

				_instance = instances[0] as GameInterface;
				isValid = true;
			}
			return _instance;
		}
	}

	/// <summary>
	/// False until Instance has been read at least once.
	/// </summary>
	public static bool IsValid { get { return isValid; }}

	public WeatherManager.WeatherType WeatherType
	{
		get { return weatherType; }
		set { weatherType = value; }
	}

	/// <summary>
	/// Values above 9999 are capped. For example, 9950 plus 100 is stored as 9999. When cheatBuild
	/// is set, every write stores 9999 whatever the value.
	/// </summary>
	public int Money
	{
		get { return _money; }
		set
		{
			_money = UnityEngine.Mathf.Min(value, 9999);
			if (cheatBuild) { _money = 9999; }
		}
	}
	public int Xp
	{
		get { return _xp; }
		set { _xp = value; }
	}
	public int TutorialStep
	{
		get { return _tutorialStep; }
		set { _tutorialStep = value; }
	}
	/// <summary>
	/// Step 11 is the last step: it becomes -1 and nothing is saved here. Any other step is
	/// incremented and all preferences are saved.
	/// </summary>
	public void NextTutorialStep()
	{
		if (_tutorialStep == 11)
			_tutorialStep = -1;
		else
		{
			_tutorialStep++;
			SavePlayerPrefs();
		}
	}
	/// <summary>
	/// Steps back by one and saves. It does not stop at any lower bound.
	/// </summary>
	public void PrevTutorialStep()
	{
		_tutorialStep--;
		SavePlayerPrefs();
	}

	/// <summary>
	/// Scales the gain by level: below 2 by 1.5, 2–4 by 1.25, 5–9 by 1, 10–19 by 0.8, and 20 or
	/// more by 0.5. The result is truncated to an int. For example, at level 3, 30 becomes 37.5,
	/// then 37, and _xp 80 becomes 117. That subtracts 100 to leave 17, raises the level and
	/// returns true. Only one level is granted per call, so 90 plus 150 leaves 140.
	/// </summary>
	public bool AddXp(float howMuch)
	{
		float xp_mod = 1.0f;
		
		if (_xpLevel < 2) { xp_mod = 1.5f; }
		else if (_xpLevel < 5) { xp_mod = 1.25f; }
		else if (_xpLevel >= 10 && _xpLevel < 20) { xp_mod = 0.8f; }
		else if (_xpLevel >= 20) { xp_mod = 0.5f; }

		howMuch *= xp_mod;
		
		_xp = _xp + (int)howMuch;
		if (_xp >= 100)
		{
			_xp -= 100;
			NewXpLevel();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Raises the level by one and sets no upper limit.
	/// </summary>
	void NewXpLevel()
	{
		_xpLevel++;
	}

	public int XpLevel
	{
		get { return _xpLevel; }
		set { _xpLevel = value; }
	}

	public string HorseName
	{
		get { return horseName;}
		// horseNameChanged latches true on the first assignment that differs from the current
		// name, and this setter never clears it. ResetData and the load methods set it from other
		// sources.
		set
		{
			if (!horseNameChanged) horseNameChanged = (value != horseName);
			horseName = value;
		}
	}
	protected bool horseNameChanged = false;
	public bool HorseNameChanged { get { return horseNameChanged; } }

	public float DirtThreshold
	{
		get { return _dirtThreshold; }
	}
	public float VeryDirtThreshold
	{
		get { return _veryDirtThreshold; }
	}
	public float VeryVeryDirtThreshold
	{
		get { return _veryVeryDirtThreshold; }
	}


	public int Difficulty
	{
		get { return _difficulty; }
		set { _difficulty = value; }
	}
	public int GameplayType
	{
		get { return _gameplayType; }
		set { _gameplayType = value; }
	}
	public int ExitCode
	{
		get { return _exitCode; }
		set { _exitCode = value; }
	}


	/// <summary>
	/// Clamps to 0–100, so adding or subtracting freely can never leave the range.
	/// </summary>
	public float HungerLevel
	{
		get { return _hungerLevel; }
		set
		{
			_hungerLevel = value;
			if (_hungerLevel > 100.0f) { _hungerLevel = 100.0f; }
			if (_hungerLevel < 0.0f) { _hungerLevel = 0.0f; }
		}
	}
	public float MoodLevel
	{
		get { return _moodLevel; }
		set
		{
			_moodLevel = value;
			if (_moodLevel > 100.0f) { _moodLevel = 100.0f; }
			if (_moodLevel < 0.0f) { _moodLevel = 0.0f; }
		}
	}
	public float CleanLevel
	{
		get { return _cleanLevel; }
		set
		{
			_cleanLevel = value;
			if (_cleanLevel > 100.0f) { _cleanLevel = 100.0f; }
			if (_cleanLevel < 0.0f) { _cleanLevel = 0.0f; }
		}
	}
	/// <summary>
	/// These return the stored arrays themselves. Callers change them in place; for example,
	/// UseItem writes GameplayTrophies[0].
	/// </summary>
	public int[] GameplayPlayed
	{
		get { return _gameplayPlayed; }
		set { _gameplayPlayed = value; }
	}
	public int[] GameplayTrophies
	{
		get { return _gameplayTrophies; }
		set { _gameplayTrophies = value; }
	}
	public int[] GameplayVictories
	{
		get { return _gameplayVictories; }
		set { _gameplayVictories = value; }
	}
	public bool TutorialCareShown
	{
		get { return tutorialCareShown; }
		set { tutorialCareShown = value; }
	}
	public bool TutorialFeedShown
	{
		get { return tutorialFeedShown; }
		set { tutorialFeedShown = value; }
	}
	public bool TutorialDressShown
	{
		get { return tutorialDressShown; }
		set { tutorialDressShown = value; }
	}
	#endregion Properties


	#region MonoBehaviour implementation
	// Use this for initialization
	void Awake ()
	{
		// Keeps this object across scene loads. Scene-independent defaults are set here, before
		// Start loads saved data.
		UnityEngine.Object.DontDestroyOnLoad(gameObject);

		_difficulty = (int)Game.Difficulties.easy;
		_gameplayType = -1;
		isOffgameShown = false;
		isInitialized = false;

		timer = -1.0f;

		// Rows are indexed easy, medium, hard. Each row holds two values.
		barrel_times[0] = new int[] {34,32};
		barrel_times[1] = new int[] {43,40};
		barrel_times[2] = new int[] {55,52};

		calf_times[0] = new int[] {70,66};
		calf_times[1] = new int[] {76,70};
		calf_times[2] = new int[] {84,80};

		show_times[0] = new int[] {4,5};
		show_times[1] = new int[] {5,7};
		show_times[2] = new int[] {6,7};

		// Raises the frame cap to 600 frames per second.
		UnityEngine.Application.targetFrameRate = 600;
	}
	

	private void Start()
	{
		// Registers this object as a listener, creates the interface controller, and takes the
		// localised default name before LoadHorseName so that it serves as the fallback when no
		// name is saved.
		SpilGames.Instance.listeners.Add(gameObject);

		UIManager.Instance.controller = new InterfaceController();

		if (!horseNameChanged) { horseName = SpilGames.Instance.getString("horse_name"); }
		LoadHorseName();
		
		SpilGames.Instance.initialize();
		
		int a = 0;
		int b = dressesList.Length;
		
		// Backups are cloned before LoadPlayerPrefs runs, so they hold the default catalogue
		// rather than saved progress. ResetData depends on this.
		dressesBackup = new Dresses[b];
		for (;a<b;a++)
		{
			dressesBackup[a] = dressesList[a].Clone();
		}
		
		// Repeat for the other type of items
		b = itemList.Length;
		
		itemsBackup = new Item[b];
		a = 0;
		for (;a<b;a++)
		{
			itemsBackup[a] = itemList[a].Clone();
		}
		
		// Loading comes last, after the controller and backups exist, because LoadPlayerPrefs
		// calls into the interface controller and the weather manager.
		LoadPlayerPrefs();
	}
	/// <summary>
	/// Tutorial steps 5 or 6 are saved as 4, and step 8 as 7, so the next launch resumes from the
	/// earlier step.
	/// </summary>
	void OnDestroy()
	{
		if (_tutorialStep == 5 || _tutorialStep == 6)
			_tutorialStep = 4;
		if (_tutorialStep == 8)
			_tutorialStep = 7;
		SavePlayerPrefs();
	}

	protected Dresses[] dressesBackup;
	protected Item[] itemsBackup;

	/// <summary>
	/// When true, money is forced to 9999, a fresh save starts at level 29, and trophy slots 6 and
	/// 7 load as earned.
	/// </summary>
	bool cheatBuild = false;
	

	// Update is called once per frame
	void Update ()
	{
		// While the loaded level is horse_eventing_3, no load is in progress and stable can be
		// streamed, the stable scene starts loading asynchronously. OnLoadNewLevel runs first so
		// this object is detached before the switch.
		if ((UnityEngine.Application.loadedLevelName == "horse_eventing_3") && (!UnityEngine.Application.isLoadingLevel) && UnityEngine.Application.CanStreamedLevelBeLoaded("stable"))
		{
			UnityEngine.Debug.Log("loadng" + UnityEngine.Application.isLoadingLevel);
			OnLoadNewLevel();
			UnityEngine.Application.LoadLevelAsync("stable");
		}
		// Refreshes the decayed stats once more than 5 seconds of TimeManager time have passed
		// since the last refresh.
		if (TimeManager.Instance.MasterSource.TotalTime - lastHorseStatsUpdateTime > 5.0f)
		{
			UpdateHorseStats();
		}
	}

	/// <summary>
	/// After each scene load, tells UIManager, then parents this object under the scene's LevelRoot
	/// when one exists. OnLoadNewLevel undoes the parenting before the next load.
	/// </summary>
	void OnLevelWasLoaded (int level)
	{
		UnityEngine.Debug.Log("*******************************GI LEVEL LOADED");
		UIManager.Instance.OnNewLevelLoaded();
		UnityEngine.Object stableObj = UnityEngine.Object.FindObjectOfType(typeof(LevelRoot));
		if (stableObj != null)
		{
			transform.parent = ((LevelRoot)stableObj).transform;
		}
	}

	/// <summary>
	/// Lets every overlays layer prepare for the load, then makes this object a root again. Unity's
	/// DontDestroyOnLoad only keeps root objects alive, so it would otherwise be lost with its
	/// LevelRoot parent.
	/// </summary>
	public void OnLoadNewLevel()
	{
		OverlaysLayer[] allOverlays = UnityEngine.Object.FindObjectsOfType(typeof(OverlaysLayer)) as OverlaysLayer[];
		foreach (OverlaysLayer overlays in allOverlays)
		{
			overlays.OnLoadNewLevel();
		}
		transform.parent = null;
	}
	#endregion MonoBehaviour implementation

	#region Local files load/save

	//Unix timestamp is seconds past epoch
	public static System.DateTime TimestampToDateTime( double unixTimeStamp )
	{
		// Adds the seconds to midnight at the epoch and converts the result to local time.
		System.DateTime dtDateTime = new System.DateTime(1970,1,1,0,0,0,0);
		dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
		return dtDateTime;
	}

	public static double DateTimeToTimestamp(System.DateTime value)
	{
		// Returns the seconds between value and the epoch converted with ToLocalTime, including a
		// fraction. Callers pass DateTime.UtcNow and often cast the result to int.
		System.TimeSpan span = (value - new System.DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());
		
		
		return span.TotalSeconds;
		
	}

	public static double GetTimestampToNow(double timestamp)
	{
		// Seconds elapsed since a value that DateTimeToTimestamp produced earlier. Both sides come
		// from the same conversion.
		return DateTimeToTimestamp(System.DateTime.UtcNow) - timestamp;
	}
	
	public void SetLastTimePlayed()
	{
		// Stores the current timestamp as whole seconds. The fraction is dropped by the int cast.
		UnityEngine.PlayerPrefs.SetInt("LastTimePlayed", (int)DateTimeToTimestamp(System.DateTime.UtcNow));
	}
	public bool GetLastTimePlayed()
	{
		// A missing key gives -1. The method then starts the clock at now and returns true to mark
		// a first run; otherwise it returns false with the saved time loaded. LoadPlayerPrefs
		// ignores the return value.
		_initialTimestamp = UnityEngine.PlayerPrefs.GetInt("LastTimePlayed", -1);
		
		if (_initialTimestamp < 0)
		{
			_initialTimestamp = DateTimeToTimestamp(System.DateTime.UtcNow);
			return true;
		}
		return false;
	}

    public void OnLanguageChanged( spill.localisation.Language lang )
	{
		UnityEngine.Debug.Log("horseNameChanged: " + horseNameChanged);

		// A name the player has set is kept. Only the default name follows the new language, and
		// the controller is told about the change.
		if (!horseNameChanged)
		{
			horseName = SpilGames.Instance.getString("horse_name");
			InterfaceController.Instance.NotityHorseNameChanged();
		}
	}

	/// <summary>
	/// Saves all the properties that define the progress of the game.
	/// </summary>
	public void SavePlayerPrefs()
	{
		// The loop counts are fixed at 8, 9 and 3, and each key name must match the one
		// LoadPlayerPrefs reads. GameplayPlayed is written by SaveGameplayPlayed further down.
		for (int i = 0; i < 8; i++) { UnityEngine.PlayerPrefs.SetInt("Trophies" + i, _gameplayTrophies[i]); }
		for (int i = 0; i < 9; i++) { UnityEngine.PlayerPrefs.SetInt("Victories" + i, _gameplayVictories[i]); }
		for (int i = 0; i < 3; i++) { UnityEngine.PlayerPrefs.SetInt("EventsCompleted" + i, _eventsCompleted[i]); }
		for (int i = 0; i < 3; i++) { UnityEngine.PlayerPrefs.SetInt("BarrelMedals" + i, barrelMedals[i]); }
		for (int i = 0; i < 3; i++) { UnityEngine.PlayerPrefs.SetInt("CalfMedals" + i, calfMedals[i]); }
		for (int i = 0; i < 3; i++) { UnityEngine.PlayerPrefs.SetInt("ShowMedals" + i, showMedals[i]); }

		UnityEngine.PlayerPrefs.SetInt("Money", _money);
		UnityEngine.PlayerPrefs.SetInt("Xp", _xp);
		UnityEngine.PlayerPrefs.SetInt("XpLevel", _xpLevel);
		UnityEngine.PlayerPrefs.SetInt("TutorialStep", _tutorialStep);
		UnityEngine.PlayerPrefs.SetString("HorseName", horseName);
		// Writes the current clamped levels, which become the starting point for the next
		// UpdateHorseStats.
		SaveHorseStat();
		// Records now as the last-played time. GetLastTimePlayed reads it as the start of decay on
		// the next launch.
		SetLastTimePlayed();
		SaveItemTimeStamp();
		SaveItemCount();
		SaveItemOwned();
		SaveDressesOwned();
		SaveDressesPattern();
		SaveDressesColor();
		SaveDressesEquipped();
		SaveGameplayPlayed();
		SaveAwardsStatus();
		UnityEngine.PlayerPrefs.SetInt("TutorialCareShown", (tutorialCareShown) ? 1 : 0);
		UnityEngine.PlayerPrefs.SetInt("TutorialFeedShown", (tutorialFeedShown) ? 1 : 0);
		UnityEngine.PlayerPrefs.SetInt("TutorialDressShown", (tutorialDressShown) ? 1 : 0);
		UnityEngine.PlayerPrefs.SetInt("HorseNameChanged", (horseNameChanged) ? 1 : 0);
		// Flushes every value set above to storage in one step.
		UnityEngine.PlayerPrefs.Save();
	}

	/// <summary>
	/// Returns to a new game. It sets the fields to fresh values, deletes every stored preference,
	/// rebuilds both catalogues from the backups made in Start, then calls LoadPlayerPrefs. Because
	/// no keys are left, loading falls back to defaults; for example, hunger, mood and clean all
	/// come back as 55. Start must have run first so the backups exist.
	/// </summary>
	public void ResetData()
	{
		timer = 0;

		_initialTimestamp = 0;
		_difficulty = (int)Game.Difficulties.easy;
		_gameplayType = 0;
		weatherType = WeatherManager.WeatherType.Midday;
		_hungerLevel = 0.0f;
		_moodLevel = 0.0f;
		_cleanLevel = 0.0f;
		lastHorseStatsUpdateTime = 1.0f;
		
		_money = 0;
		_xpLevel = 0;
		_xp = 0;
		_tutorialStep = 1;
		
		_gameplayPlayed = new int[3];
		_gameplayTrophies = new int[8];
		_gameplayVictories = new int[9];
		
		_eventsCompleted = new int[3];
		
		barrelMedals = new int[] { -1, -1, -1 };
		calfMedals = new int[] { -1, -1, -1 };
		showMedals = new int[] { -1, -1, -1 };
		
		horseName = SpilGames.Instance.getString("horse_name");
		horseNameChanged = false;
		
		// Unity's DeleteAll removes every PlayerPrefs key, including keys written by other code.
		UnityEngine.PlayerPrefs.DeleteAll();
		UnityEngine.PlayerPrefs.Save();
		
		int a = 0;
		int b = dressesList.Length;
		// Puts new clones into each slot. Any references that callers still hold to the old
		// Dresses or Item objects no longer point into the lists.
		for (;a<b;a++)
		{
			dressesList[a] = dressesBackup[a].Clone();
		}

		// Repeat for the other type of items
		b = itemList.Length;
		
		a = 0;
		for (;a<b;a++)
		{
			itemList[a] = itemsBackup[a].Clone();
		}

		LoadPlayerPrefs();
	}

	/// <summary>
	/// Loads all the properties that define the progress of the game.
	/// </summary>
	public void LoadPlayerPrefs()
	{
		// GetLastTimePlayed must run before LoadHorseStat, because the stat refresh measures mood
		// decay from the _initialTimestamp it sets. The dresses must be loaded before the weather
		// is chosen further down.
		GetLastTimePlayed();
		LoadHorseStat();
		LoadItemTimeStamp();
		LoadItemCount();
		LoadItemOwned();
		LoadDressesOwned();
		LoadDressesPattern();
		LoadDressesColor();
		LoadDressesEquipped();
		LoadAwardsStatus();

		// Missing keys give 0 for counts and trophies and -1 for medals, matching the field
		// initialisers.
		for (int i = 0; i < 3; i++) { _gameplayPlayed[i] = UnityEngine.PlayerPrefs.GetInt("GameplayPlayed" + i, 0); }
		for (int i = 0; i < 8; i++)
		{
			_gameplayTrophies[i] = UnityEngine.PlayerPrefs.GetInt("Trophies" + i, 0);
			if(cheatBuild && i >= 6)
				_gameplayTrophies[i] = 1;
  		}
		for (int i = 0; i < 9; i++) { _gameplayVictories[i] = UnityEngine.PlayerPrefs.GetInt("Victories" + i, 0); }
		for (int i = 0; i < 3; i++) { barrelMedals[i] = UnityEngine.PlayerPrefs.GetInt("BarrelMedals" + i, -1); }
		for (int i = 0; i < 3; i++) { calfMedals[i] = UnityEngine.PlayerPrefs.GetInt("CalfMedals" + i, -1); }
		for (int i = 0; i < 3; i++) { showMedals[i] = UnityEngine.PlayerPrefs.GetInt("ShowMedals" + i, -1); }
		for (int i = 0; i < 3; i++) { _eventsCompleted[i] = UnityEngine.PlayerPrefs.GetInt("EventsCompleted" + i, 0); }

		int defMoney = 0;
		int defLevel = 0;
		if (cheatBuild) { defMoney = 9999; defLevel = 29; }
		else { defMoney = 0; defLevel = 0; }
		// Writes the fields directly, so the Money cap does not apply to loaded values.
		_money = UnityEngine.PlayerPrefs.GetInt("Money", defMoney);
		_xp = UnityEngine.PlayerPrefs.GetInt("Xp", 0);
		_xpLevel = UnityEngine.PlayerPrefs.GetInt("XpLevel", defLevel);
		_tutorialStep = UnityEngine.PlayerPrefs.GetInt("TutorialStep", 1);
		// With no saved name, the current name (the localised default) stays.
		horseName = UnityEngine.PlayerPrefs.GetString("HorseName", horseName);
		
		// When no weather dress is equipped, this returns a placeholder named "none". No branch
		// then matches, and the weather manager keeps its current weather.
		Dresses d = GetEquippedDressByType(Dresses.WEATHER, -1);

		if (d.name == "weather_sunny") {
			WeatherManager.Instance.Weather = WeatherManager.WeatherType.Midday;
		}
		else if (d.name == "weather_raining") {
			WeatherManager.Instance.Weather = WeatherManager.WeatherType.Rain;
		}
		else if (d.name == "weather_dusk") {
			WeatherManager.Instance.Weather = WeatherManager.WeatherType.Sunset;
		}
		
		// Copies the manager's resulting weather into WeatherType, so the two agree even when no
		// branch above ran.
		Instance.WeatherType = WeatherManager.Instance.Weather;

		tutorialCareShown = UnityEngine.PlayerPrefs.GetInt("TutorialCareShown", 0) == 1;
		tutorialFeedShown = UnityEngine.PlayerPrefs.GetInt("TutorialFeedShown", 0) == 1;
		tutorialDressShown = UnityEngine.PlayerPrefs.GetInt("TutorialDressShown", 0) == 1;
		
		horseNameChanged = (1 == UnityEngine.PlayerPrefs.GetInt("HorseNameChanged", 0));
	}

	/// <summary>
	/// Loads only the name and its changed flag. Start uses it before the full load.
	/// </summary>
	public void LoadHorseName()
	{
		horseName = UnityEngine.PlayerPrefs.GetString("HorseName", horseName);
		horseNameChanged = (1 == UnityEngine.PlayerPrefs.GetInt("HorseNameChanged", 0));
		UnityEngine.Debug.Log("loaded horseNameChanged: " + horseNameChanged);
	}
	/// <summary>
	/// Sets both keys but does not flush them. A later PlayerPrefs.Save, such as the one at the end
	/// of SavePlayerPrefs, writes them out.
	/// </summary>
	public void SaveHorseName()
	{
		UnityEngine.PlayerPrefs.SetString("HorseName", horseName);
		UnityEngine.PlayerPrefs.SetInt("HorseNameChanged", (horseNameChanged) ? 1 : 0);
	}
	public void SaveGameplayPlayed()
	{
		for (int i = 0; i < 3; i++) { UnityEngine.PlayerPrefs.SetInt("GameplayPlayed" + i, _gameplayPlayed[i]); }
	}

	/// <summary>
	/// Writes the three levels without flushing. UpdateHorseStats reads these keys back as its
	/// starting values.
	/// </summary>
	public void SaveHorseStat()
	{
		UnityEngine.PlayerPrefs.SetFloat("HungerLevel", HungerLevel);
		UnityEngine.PlayerPrefs.SetFloat("MoodLevel", MoodLevel);
		UnityEngine.PlayerPrefs.SetFloat("CleanLevel", CleanLevel);
	}
	/// <summary>
	/// Loading the stats means running UpdateHorseStats, which reads the saved levels and applies
	/// decay since _initialTimestamp.
	/// </summary>
	public void LoadHorseStat()
	{
		UpdateHorseStats();
	}

	public void UpdateHorseStats()
	{
		// Time since the last refresh, or since the last-played time on the first call after
		// launch.
		double diff = GetTimestampToNow(_initialTimestamp);
		// The seconds are divided by 60. Example: 600 s gives 10 minutes, which is above 9, so the
		// slower mood rate applies.
		float minutes_diff = (float)diff / 60.0f;

		// Missing keys give 55 for each level, as on a fresh or reset game.
		float initialHungerLevel = UnityEngine.PlayerPrefs.GetFloat("HungerLevel", 55.0f);

		float initialCleanLevel = UnityEngine.PlayerPrefs.GetFloat("CleanLevel", 55.0f);

		float initialMoodLevel = UnityEngine.PlayerPrefs.GetFloat("MoodLevel", 55.0f);
		float morale_reduce_mod = 1.0f;
		// Above 9 the factor becomes 0.15 * 4.5 = 0.675; otherwise it is 4.5. Example: minutes_diff
		// 20 lowers mood by 20 * 0.131 * 0.675 ≈ 1.77. minutes_diff 5 lowers it by 5 * 0.131 * 4.5 ≈
		// 2.95.
		if (minutes_diff > 9) { morale_reduce_mod = 0.15f; }
		morale_reduce_mod *= 4.5f;
		
		// Hunger and cleanliness are restored unchanged; only mood decays with elapsed time.
		HungerLevel = initialHungerLevel;
		CleanLevel = initialCleanLevel;
		MoodLevel = initialMoodLevel - minutes_diff * 0.131f * morale_reduce_mod;

		// The horse's animation is switched only on the care, main and dress pages. These calls
		// need Player and PlayerBase to exist while those pages are shown.
		if (InterfaceController.Instance.State == InterfaceController.CarePage
		    || InterfaceController.Instance.State == InterfaceController.MainPage
		    || InterfaceController.Instance.State == InterfaceController.DressPage)
		{
			if (MoodLevel < SadAnimationThreshold)
			{
				UnityEngine.GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlaySadAnimation();
			}
			else
			{
				UnityEngine.GameObject.Find("Player").transform.FindChild("PlayerBase").GetComponent<AnimationController>().PlayIdleAnimation();
			}
		}

       
		// Picks the dirt level from CleanLevel. For example, 30 is not below 10 or 25 but is below
		// 50, so the level is 1.
		if (UnityEngine.GameObject.Find("Player") != null)
		{
			if (CleanLevel < VeryVeryDirtThreshold) { UnityEngine.GameObject.Find("Player").GetComponent<AssetComponent>().SetDirt(3); }
			else if (CleanLevel < VeryDirtThreshold) {   UnityEngine.GameObject.Find("Player").GetComponent<AssetComponent>().SetDirt(2); }
			else if (CleanLevel < DirtThreshold) {  UnityEngine.GameObject.Find("Player").GetComponent<AssetComponent>().SetDirt(1); }
			else {  UnityEngine.GameObject.Find("Player").GetComponent<AssetComponent>().SetDirt(0); }
		}
		

		// Marks this refresh so Update waits another 5 seconds before the next one.
		lastHorseStatsUpdateTime = TimeManager.Instance.MasterSource.TotalTime;
		// Moves the decay start to now, so the next call only decays for the time that has passed
		// since this one.
		_initialTimestamp = DateTimeToTimestamp(System.DateTime.UtcNow);
		// Saves the decayed levels so the next refresh starts from them rather than from older
		// values.
		SaveHorseStat();
	}

	public void SaveItemTimeStamp()
	{
		foreach (GameInterface.Item i in itemList)
		{
			// Saved as whole seconds.
			UnityEngine.PlayerPrefs.SetInt(i.name + "_timestamp", (int)i.timeStamp);
		}
	}
	public void LoadItemTimeStamp()
	{
		foreach (GameInterface.Item i in itemList)
		{
			// A missing key gives 0 rather than the constructor's lockDuration value.
			i.timeStamp = UnityEngine.PlayerPrefs.GetInt(i.name + "_timestamp", 0);
		}
	}
	public void SaveItemCount()
	{
		foreach (GameInterface.Item i in itemList)
		{
			// Each item's stock is saved under "<name>_count", with 0 as the default on load.
			UnityEngine.PlayerPrefs.SetInt(i.name + "_count", i.count);
		}
	}
	public void LoadItemCount()
	{
		foreach (GameInterface.Item i in itemList)
		{
			i.count = UnityEngine.PlayerPrefs.GetInt(i.name + "_count", 0);
		}
	}
	public void SaveItemOwned()
	{
		foreach (GameInterface.Item i in itemList)
		{
			// Items and dresses both use "<name>_owned", so an item and a dress with the same name
			// would share one key.
			UnityEngine.PlayerPrefs.SetString(i.name + "_owned", (i.owned) ? "true" : "false");
		}
	}
	public void LoadItemOwned()
	{
		foreach (GameInterface.Item i in itemList)
		{
			// "none" marks a missing key. The flag from the catalogue definition is then kept, so
			// default-owned entries stay owned on a first run.
			string owned = UnityEngine.PlayerPrefs.GetString(i.name + "_owned", "none");
			if (!owned.Equals("none")) {
				i.owned = owned.Equals("true");
			}
		}
	}

	public void SaveDressesOwned()
	{
		foreach (GameInterface.Dresses d in dressesList)
		{
			// Stored as the strings "true" or "false". The loader treats any string other than
			// "none" or "true" as false.
			UnityEngine.PlayerPrefs.SetString(d.name + "_owned", (d.owned) ? "true" : "false");
		}
	}
	public void LoadDressesOwned()
	{
		foreach (GameInterface.Dresses d in dressesList)
		{
			// Same "none" check as for items: a missing key keeps the catalogue default.
			string owned = UnityEngine.PlayerPrefs.GetString(d.name + "_owned", "none");
			if (!owned.Equals("none")) {
				d.owned = owned.Equals("true");
			}
		}
	}

	public void SaveDressesEquipped()
	{
		foreach (GameInterface.Dresses d in dressesList)
		{
			// Each dress's equipped flag is saved under "<name>_equipped" as "true" or "false".
			// Nothing here checks that only one dress per slot is equipped.
			UnityEngine.PlayerPrefs.SetString(d.name + "_equipped", (d.equipped) ? "true" : "false");
		}
	}
	public void LoadDressesEquipped()
	{
		foreach (GameInterface.Dresses d in dressesList)
		{
			// A missing key keeps the default, so each slot's default choice is equipped on a
			// first run.
			string equipped = UnityEngine.PlayerPrefs.GetString(d.name + "_equipped", "none");
			if (!equipped.Equals("none")) {
				d.equipped = equipped.Equals("true");
			}
		}
	}

	public void SaveDressesPattern()
	{
		foreach (GameInterface.Dresses d in dressesList)
		{
			// Saves the pattern index together with whether a pattern or a colour is active for
			// this dress.
			UnityEngine.PlayerPrefs.SetInt(d.name + "_pattern", d.pattern);
			UnityEngine.PlayerPrefs.SetString(d.name + "_haspattern", (d.hasPattern) ? "true" : "false");
		}
	}
	public void LoadDressesPattern()
	{
		foreach (GameInterface.Dresses d in dressesList)
		{
			// -1 means no saved pattern, and any negative stored value is ignored in the same way.
			int p = UnityEngine.PlayerPrefs.GetInt(d.name + "_pattern", -1);
			if (p >= 0){
				d.pattern = p;
			}
			string h = UnityEngine.PlayerPrefs.GetString(d.name + "_haspattern", "none");
			if (!h.Equals("none")) {
				d.hasPattern = (h == "true");
			}
		}
	}

	public void SaveDressesColor()
	{
		foreach (Dresses d in dressesList)
		{
			// Stored as the nine-digit string from ComputeColorString.
			UnityEngine.PlayerPrefs.SetString(d.name + "_color", Dresses.ComputeColorString(d.color));
			UnityEngine.PlayerPrefs.SetString(d.name + "_hascolor", (d.hasColor) ? "true" : "false");
		}
	}
	public void LoadDressesColor()
	{
		foreach (Dresses d in dressesList)
		{
			// Any stored string other than "none" is parsed as nine digits by ColorStringToColor.
			string c = UnityEngine.PlayerPrefs.GetString(d.name + "_color", "none");
			if (!c.Equals("none"))
			{
				d.color = Dresses.ColorStringToColor(c);
			}
			string h = UnityEngine.PlayerPrefs.GetString(d.name + "_hascolor", "none");
			if (!h.Equals("none")) {
				d.hasColor = (h == "true");
			}
		}
	}

	public void SaveAwardsStatus()
	{
		for (int i = 0; i < awardsList.Length; i++)
		{
			Award aw = awardsList[i];
			// Keyed by position in awardsList rather than by any award field.
			UnityEngine.PlayerPrefs.SetString("aw_" + i + "_status", aw.status ? "true" : "false");
		}
	}
	public void LoadAwardsStatus()
	{
		for (int i = 0; i < awardsList.Length; i++)
		{
			Award aw = awardsList[i];
			// A missing key leaves the status set in the awardsList initialiser, which is false
			// for every entry.
			string status = UnityEngine.PlayerPrefs.GetString("aw_" + i + "_status", "none");
			if (!status.Equals("none"))
			{
				aw.status = status.Equals("true");
			}
		}
	}

	public void SetAchievements(Game.GameplayTypes gameplayType)
	{
		// Resets all states, builds the achievement groups for the given gameplay type, then draws
		// two ids from two different groups. gameplayType must be barrel, calf or show. Any other
		// value leaves three null groups, and reading .Length on one throws.
		ResetAchievements();

		int[][] startAchievements = new int[3][];
		switch(gameplayType)
		{
			case Game.GameplayTypes.barrel:
				startAchievements = new int[3][];
				startAchievements[0] = new int[] { 0, 1, 2 };
				startAchievements[1] = new int[] { 3 };
				startAchievements[2] = new int[] { 4, 5 };
				break;
			case Game.GameplayTypes.calf:
				startAchievements = new int[4][];
				startAchievements[0] = new int[] { 6, 7, 8 };
				startAchievements[1] = new int[] { 9 };
				startAchievements[2] = new int[] { 10 };
				startAchievements[3] = new int[] { 11 , 12 };
				break;
			case Game.GameplayTypes.show:
				startAchievements = new int[2][];
				startAchievements[0] = new int[] { 13, 14, 15 };
				startAchievements[1] = new int[] { 16, 17 };
				break;
		}

		System.Collections.Generic.List<int[]> groups = new System.Collections.Generic.List<int[]>(startAchievements);
		// UnityEngine.Random.Range with int arguments excludes the maximum, so the index is always
		// a valid group. For example, with the barrel groups {0,1,2}, {3} and {4,5}, drawing group
		// 1 picks id 3, and that group is then removed.
		int groupIndex = UnityEngine.Random.Range(0, groups.Count);
		CurrentAchievements[0] = groups[groupIndex][UnityEngine.Random.Range(0, groups[groupIndex].Length)];
		groups.RemoveAt(groupIndex);

		// The first group has been removed, so the second id always comes from a different group
		// than the first.
		groupIndex = UnityEngine.Random.Range(0, groups.Count);
		CurrentAchievements[1] = groups[groupIndex][UnityEngine.Random.Range(0, groups[groupIndex].Length)];

		UnityEngine.Debug.Log("ACHIEVEMENTS" + CurrentAchievements[0] + " " + CurrentAchievements[1]);
	}
	/// <summary>
	/// Settles every achievement still in state none at the end of a level. Ids 5, 16 and 17 fail
	/// and all others pass. Achievements already passed or failed during play keep their state.
	/// </summary>
	public void AchievementLevelCompleted()
	{
		foreach (GameInterface.Achievement a in achievementsList)
		{
			if (a.currentState == Achievement.state.none)
			{
				if(a.id == 5 || a.id == 16 || a.id == 17)
				{
					AchievementChange(a.id, Achievement.state.failed);
				}
				else
				{
					AchievementChange(a.id, Achievement.state.passed);
				}
			}
		}
	}
	/// <summary>
	/// Does nothing when the state is unchanged, so each change shows at most one popup. id must be
	/// a valid index into achievementsList. Only the two current achievements show a popup.
	/// </summary>
	public void AchievementChange(int id, Achievement.state state)
	{
		if (achievementsList[id].currentState != state)
		{
			UnityEngine.Debug.Log("ACHIEVEMENT " + id + " " + state);
			achievementsList[id].currentState = state;
			if (CurrentAchievements[0] == id || CurrentAchievements[1] == id)
			{
				if (state == Achievement.state.failed)
				{
					UnityEngine.Debug.Log("SHOW FAILED" + id);
					InterfaceController.Instance.ShowAchievementPopup(id, state, 0, achievementsList[id].prize);
				}
				else
				{
					UnityEngine.Debug.Log("SHOW PASSED" + id);
					InterfaceController.Instance.ShowAchievementPopup(id, state, 0, achievementsList[id].prize);
				}
			}
		}
	}
	/// <summary>
	/// Puts every achievement back to none. SetAchievements calls this before drawing new ones.
	/// </summary>
	public void ResetAchievements()
	{
		foreach (GameInterface.Achievement a in achievementsList)
		{
			a.currentState = Achievement.state.none;
		}
	}
	#endregion Local files load/save
	#region Get Computed Values
	/// <summary>
	/// Returns the name of the first item, or else the first dress, whose unlocked equals awardId,
	/// or an empty string if none does. For example, 18 gives "horse_skin_16". Passing -1 matches
	/// the first always-unlocked item, "bodybrush".
	/// </summary>
	public string GetItemIconByAward(int awardId)
	{
		foreach (GenericItem item in itemList)
		{
			if (item.GetUnlocked() == awardId)
			{
				return item.GetName();
			}
		}
		
		foreach (GenericItem item in dressesList)
		{
			if (item.GetUnlocked() == awardId)
			{
				return item.GetName();
			}
		}
		
		return string.Empty;
	}
	
	// ==================================================
	//
	// DRESS METHODS
	//
	// ==================================================
	public void ColorDress(Dresses item, UnityEngine.Color color)
	{
		// Applies the colour to every dress with the same type and subtype as item, not only to
		// item itself. Each one is switched from pattern to colour. For example, colouring
		// girl_hair_03 recolours all eight hair entries.
		foreach (Dresses d in dressesList)
		{
			string[] nameSplitted = d.name.Split('_');
			bool isPlaceholder = false;
			// String.Split always returns at least one element, so this test always passes. A name
			// is a placeholder when the part before its first underscore is "empty".
			if (nameSplitted.Length > 0)
			{
				if (nameSplitted[0].Equals("empty")) { isPlaceholder = true; }
			}
			if (d.type == item.type && d.subType == item.subType && !isPlaceholder)
			{
				d.hasColor = true;
				d.hasPattern = false;
				d.color = color;
			}
		}
	}
	public void PatternDress(Dresses item, int pattern)
	{
		// Mirror of ColorDress: every non-placeholder dress in the same slot gets the pattern, and
		// its colour is turned off.
		foreach (Dresses d in dressesList)
		{
			string[] nameSplitted = d.name.Split('_');
			bool isPlaceholder = false;
			if (nameSplitted.Length > 0)
			{
				if (nameSplitted[0].Equals("empty")) { isPlaceholder = true; }
			}
			if (d.type == item.type && d.subType == item.subType && !isPlaceholder)
			{
				d.hasColor = false;
				d.hasPattern = true;
				d.pattern = pattern;
			}
		}
	}
	public void EquippDress(Dresses item)
	{
		// Unequips every dress in item's type and subtype, including item, then equips item.
		// Weather and background entries share subtype -1, so each of these types holds one
		// choice.
		foreach (Dresses d in dressesList)
		{
			if (d.type == item.type && d.subType == item.subType)
			{
				d.equipped = false;
			}
		}
		item.equipped = true;
	}
	public System.Collections.Generic.List<Dresses> GetDressesByTypeOwned(int type, int subtype, bool owned)
	{
		// Filters by type, subtype (-1 matches any), the owned flag and the unlock gate, keeping
		// catalogue order. For example, horse_skin_16 is owned but has unlocked 18, so it is
		// listed only once awardsList[18].status is true.
		System.Collections.Generic.List<Dresses> dresses = new System.Collections.Generic.List<Dresses>();	
		
		foreach (Dresses d in dressesList)
		{
			// The gate is read before the type check, so every dress in the list needs a valid
			// unlocked value, not only those of the requested type.
			bool bUnlocked = d.unlocked == -1;
			if (!bUnlocked)
			{
				bUnlocked = awardsList[d.unlocked].status;
			}
			if (d.type == type)
			{
				if (subtype == -1 || d.subType == subtype)
				{
					if (d.owned == owned && bUnlocked)
					{
						dresses.Add(d);
					}
				}
			}
		}
		
		return dresses;
	}
	public System.Collections.Generic.List<Dresses> GetDressesByType(int type, int subtype)
	{
		// Same filter as GetDressesByTypeOwned without the owned test, so it lists both owned and
		// unowned dresses.
		System.Collections.Generic.List<Dresses> dresses = new System.Collections.Generic.List<Dresses>();	
		
		foreach (Dresses d in dressesList)
		{
			bool bUnlocked = d.unlocked == -1;
			if (!bUnlocked)
			{
				bUnlocked = awardsList[d.unlocked].status;
			}
			if (d.type == type)
			{
				if (subtype == -1 || d.subType == subtype)
				{
					if (bUnlocked)
					{
						dresses.Add(d);
					}
				}
			}
		}
		
		return dresses;
	}
	public Dresses GetEquippedDressByType(int type, int subtype)
	{
		// Fallback returned when nothing matches. It has the name "none" and type -1, so callers
		// always get an object and never null.
		Dresses dress = new Dresses ("none", -1, -1, false, false, false, -1, 1, false, -1, false, UnityEngine.Color.white);
		foreach (Dresses d in dressesList)
		{
			if (d.type == type)
			{
				if (subtype == -1 || d.subType == subtype)
				{
					// Later matches replace earlier ones, so if several dresses are equipped the
					// last one in catalogue order is returned.
					if (d.equipped)
					{
						dress = d;
					}
				}
			}
		}
		return dress;
	}
	public Dresses GetDressesByName(string name)
	{
		// Returns the first dress whose name matches exactly, or null.
		foreach (Dresses d in dressesList)
		{
			if (d.name == name)
			{
				return d;
			}
		}
		return null;
	}
	public System.Collections.Generic.List<Dresses> GetOwnedDressesByType(int type, int subtype)
	{
		// Owned dresses of one type and subtype that have passed their unlock gate.
		return GetDressesByTypeOwned(type, subtype, true);
	}
	public System.Collections.Generic.List<Dresses> GetOwnedDressesByType(int type)
	{
		// Subtype -1 matches every subtype of the type.
		return GetDressesByTypeOwned(type, -1, true);
	}
	// ==================================================
	//
	// ITEM METHODS
	//
	// ==================================================
	System.Collections.Generic.List<Item> GetItemsByTypeOwned(int type, bool owned)
	{
		// Keeps items of the type whose owned flag matches and whose unlock gate is open, in
		// catalogue order. With the shown itemList every unlocked value is -1, so the award lookup
		// is never used.
		System.Collections.Generic.List<GameInterface.Item> items = new System.Collections.Generic.List<GameInterface.Item>();	
		
		foreach (Item i in itemList)
		{
			bool bUnlocked = i.unlocked == -1;
			if (!bUnlocked)
			{
				bUnlocked = awardsList[i.unlocked].status;
			}
			if (i.type == type && i.owned == owned && bUnlocked)
			{
				items.Add(i);
			}
		}
		
		return items;
	}
	public Item GetItemByName(string name)
	{
		// Returns the first item with this exact name, or null.
		foreach (Item i in itemList)
		{
			if (i.name == name)
			{
				return i;
			}
		}
		return null;
	}
	public System.Collections.Generic.List<Item> GetOwnedItemsByType(int type)
	{
		// Owned items only. A buyable item drops out once UseItem takes its count to zero.
		return GetItemsByTypeOwned(type, true);
	}
	public System.Collections.Generic.List<Item> GetItemsByType(int type)
	{
		// Every unlocked item of the type, owned or not.
		System.Collections.Generic.List<Item> items = new System.Collections.Generic.List<GameInterface.Item>();	
		
		foreach (Item i in itemList)
		{
			bool bUnlocked = i.unlocked == -1;
			if (!bUnlocked)
			{
				bUnlocked = awardsList[i.unlocked].status;
			}
			if (i.type == type && bUnlocked)
			{
				items.Add(i);
			}
		}
		return items;
	}
	#endregion Get Computed Values
}
