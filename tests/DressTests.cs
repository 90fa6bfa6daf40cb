/*
 * UI-driven checks of the dress page: each test starts a Session from saved prefs, clicks tabs,
 * mini tabs, cells, price buttons or swatches at fixed screen fractions, and then checks the dress
 * list, the saved prefs and what the models show. Model gives a single text snapshot of what is
 * worn, so a test can compare it before and after a click without knowing which mechanism a slot
 * uses. Several tests restart the session to prove a change was saved, then reach the player's
 * assets again through Assets, because the objects from before the restart are not used.
 */
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The dress page: equipping, buying, colours and patterns, weather and the stable spot.
/// </summary>
public class DressTests
{
	// Dress button on the main page; tabs horse, rider, weather, background; the mini tabs by row.
	const string Dress = "click 0.858 0.425";
	/// <summary>
	/// The first entry of Minitab is empty so the indexes start at 1, like those of Cell and Price.
	/// </summary>
	static readonly string[] Tab = { "click 0.56 0.18", "click 0.66 0.18", "click 0.76 0.18", "click 0.86 0.18" };
	static readonly string[] Minitab = { "", "click 0.948 0.273", "click 0.948 0.359", "click 0.948 0.444", "click 0.948 0.53", "click 0.948 0.615", "click 0.948 0.70" };
	// The centres of the nine cells, and of the price buttons over the lower part of the cells.
	static readonly string[] Cell = { "", "0.58 0.32", "0.70 0.32", "0.82 0.32", "0.58 0.47", "0.70 0.47", "0.82 0.47", "0.58 0.61", "0.70 0.61", "0.82 0.61" };
	/// <summary>
	/// Each price button lies below its cell's centre: 0.05 lower in the first row and 0.045 lower
	/// in the two rows below it.
	/// </summary>
	static readonly string[] Price = { "", "0.58 0.37", "0.70 0.37", "0.82 0.37", "0.58 0.515", "0.70 0.515", "0.82 0.515", "0.58 0.66", "0.70 0.66", "0.82 0.66" };

	static AssetComponent Assets()
	{
		return GameObject.Find("Player").GetComponent<AssetComponent>();
	}

	static GameInterface.Dresses Item(string name)
	{
		return GameInterface.Instance.GetDressesByName(name);
	}

	/// <summary>
	/// What the horse and rider wear: the pieces placed on bones, the hidable pieces shown, the
	/// coat laid on the horse's texture.
	/// </summary>
	static string Model()
	{
		// Joins the names of every child under every attachable bone, then the names of the active
		// hidables, then the saved horse_skin_assets pref, all separated by spaces.
		StringBuilder model = new StringBuilder();
		AssetComponent assets = Assets();
		foreach (AssetComponent.Attachable a in assets.listAttachables)
			for (int i = 0; i < a.bone.GetChildCount(); i++)
				model.Append(a.bone.GetChild(i).name).Append(' ');
		foreach (AssetComponent.Hidable h in assets.listHidables)
			if (h.hidable.gameObject.activeSelf)
				model.Append(h.name).Append(' ');
		return model.Append(PlayerPrefs.GetString("horse_skin_assets")).ToString();
	}

	[Fact]
	public void PagingToTheNoHatCellAndClickingItTakesTheHatOff()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			Transform head = Assets().listAttachables[0].bone;
			Assert.NotNull(head.Find("head_hat4"));
			// Rider tab and its sixth mini tab, where the hat cells are listed.
			game.Run(Dress, "wait 1", Tab[1], Minitab[6], "click 0.891 0.652");
			// One row further with the scroll bar, to the last page.
			game.Run("move 0.889 0.46", "down", "move 0.889 0.56", "wait 0.1", "up");
			// The up arrow without the down arrow shows the list has reached its last page.
			Assert.True(game.Shows("arrow_scroll_up"));
			Assert.False(game.Shows("arrow_scroll_down"));
			// On that page the eighth cell holds empty_hats; picking it unequips the worn hat and
			// removes the head_hat4 piece from the head bone.
			game.Run("click " + Cell[8], "wait 0.5");
			Assert.True(Item("empty_hats").equipped);
			Assert.False(Item("girl_hats_05").equipped);
			Assert.Null(head.Find("head_hat4"));
		}
	}

	[Theory]
	[InlineData(1, 2, "horse_skin_01")] // a texture region rewritten
	[InlineData(3, 2, "empty_socks")]   // a hidable group hidden
	[InlineData(5, 5, "horse_add_05")]  // a piece placed on the head bone
	public void EquippingAnOwnedHorseItemChangesTheHorseAndUnequipsTheRestOfItsSlot(int minitab, int cell, string name)
	{
		using (Session game = new Session("TutorialStep", -1)) {
			game.Run(Dress, "wait 1", Minitab[minitab]);
			// The snapshot is taken after the mini tab opens, so only the cell click can change
			// it.
			string before = Model();
			game.Run("click " + Cell[cell], "wait 0.5");
			Assert.NotEqual(before, Model());
			GameInterface.Dresses dress = Item(name);
			// The clicked dress must be the one returned as equipped for its type and sub type.
			Assert.Equal(dress, GameInterface.Instance.GetEquippedDressByType(dress.type, dress.subType));
			// Exactly one dress of that type and sub type stays equipped after the click.
			Assert.Single(System.Array.FindAll(GameInterface.Instance.dressesList, d => d.equipped && d.type == dress.type && d.subType == dress.subType));
		}
	}

	[Fact]
	public void BuyingADressTakesTheMoneyEquipsItAndSaves()
	{
		using (Session game = new Session("TutorialStep", -1, "Money", 2000)) {
			// The price button of the third cell buys horse_skin_02 for 100 coins: 2000 becomes
			// 1900.
			game.Run(Dress, "wait 1", "click " + Price[3], "wait 0.5");
			Assert.Equal(1900, GameInterface.Instance.Money);
			Assert.True(Item("horse_skin_02").owned);
			Assert.True(Item("horse_skin_02").equipped);
			// Ownership and money are saved at once: the owned flag as the string "true", the
			// money as an int.
			Assert.Equal("true", PlayerPrefs.GetString("horse_skin_02_owned"));
			Assert.Equal(1900, PlayerPrefs.GetInt("Money"));
			Assert.True(game.Shows("\"1900\""));
		}
	}

	[Theory]
	[InlineData(150, 5, null)]
	[InlineData(149, 5, "Not enough")]
	[InlineData(2000, 4, "Reach level ")]
	public void APriceButtonNeedsTheMoneyAndTheLevelAndItsTooltipSaysWhich(int money, int level, string tooltip)
	{
		// horse_skin_04: 150 coins from level 5, in the fifth cell.
		using (Session game = new Session("TutorialStep", -1, "Money", money, "XpLevel", level)) {
			// Hovering first lets the tooltip show before the click.
			game.Run(Dress, "wait 1", "move " + Price[5], "wait 0.5");
			Assert.Equal(tooltip != null, game.Button("150").Contains("disabled"));
			Assert.Equal(tooltip != null, game.Shows("tooltip_bg"));
			if (tooltip != null)
				Assert.True(game.Shows(tooltip));
			// Clicking a disabled price button buys nothing, so the skin stays unowned.
			game.Run("click " + Price[5], "wait 0.5");
			Assert.Equal(tooltip == null, Item("horse_skin_04").owned);
		}
	}

	[Theory]
	[InlineData(0, "horse_skin_02", 3, 4)] // trophy 5: every horse dress
	[InlineData(1, "girl_head_01", 2, 5)]  // trophy 6: every rider dress
	public void BuyingTheLastDressOfAKindGrantsItsTrophy(int tab, string last, int cell, int trophy)
	{
		using (Session game = new Session("TutorialStep", -1, "Money", 2000, "XpLevel", 30)) {
			// Every dress the call returns for the tab is marked owned except the last one, so a
			// single purchase completes the set.
			foreach (GameInterface.Dresses d in GameInterface.Instance.GetDressesByType(tab, -1))
				d.owned = d.name != last;
			game.Run(Dress, "wait 1", Tab[tab], "click " + Price[cell], "wait 0.5");
			Assert.True(Item(last).owned);
			Assert.Equal(1, GameInterface.Instance.GameplayTrophies[trophy]);
			// 9 - trophy picks the other tab's trophy (4 for 5, 5 for 4), which must stay unwon.
			Assert.Equal(0, GameInterface.Instance.GameplayTrophies[9 - trophy]);
			Assert.Equal(1, PlayerPrefs.GetInt("Trophies" + trophy));
		}
	}

	[Theory]
	[InlineData("false", 16)]
	[InlineData("true", 17)]
	public void AnAwardLockedHorseSkinIsListedOnlyOnceItsAwardIsWon(string status, int skins)
	{
		// horse_skin_16 waits for award 18 (four trophies).
		using (Session game = new Session("TutorialStep", -1, "aw_18_status", status)) {
			// The award pref adds one skin to the list: 16 without it, 17 with it.
			Assert.Equal(skins, GameInterface.Instance.GetDressesByType(GameInterface.Dresses.HORSE, GameInterface.Dresses.HORSESKIN).Count);
		}
	}

	[Fact]
	public void SwatchesRecolourTheWholeHairSlotAndPatternTheJacketAndBothAreSaved()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			Transform head = Assets().listAttachables[0].bone;
			Texture2D hairTexture = (Texture2D)head.Find("head_hair8").renderer.material.mainTexture;
			// The colour of the first pixel before the swatch is applied, for the comparison
			// below.
			Color hairBefore = hairTexture.GetPixel(0, 0);
			// Rider, hair: the first swatch, dark blue 020020090.
			game.Run(Dress, "wait 1", Tab[1], Minitab[2], "click 0.547 0.738", "wait 0.5");
			Assert.NotEqual(hairBefore, hairTexture.GetPixel(0, 0));
			// The swatch colours every hair item, not only the one worn.
			foreach (GameInterface.Dresses d in GameInterface.Instance.GetDressesByType(1, GameInterface.Dresses.HAIR))
				Assert.Equal("020020090", d.GetColorString());
			// Each item's colour is saved under its own name with a _color suffix.
			Assert.Equal("020020090", PlayerPrefs.GetString("girl_hair_05_color"));
			// Jacket: the second pattern.
			game.Run(Minitab[3], "click 0.772 0.784", "wait 0.5");
			// A pattern is saved under the slot key, the worn item's key, and a haspattern flag on
			// another jacket.
			Assert.Equal(2, PlayerPrefs.GetInt("girl_jacket_pattern"));
			Assert.Equal(2, PlayerPrefs.GetInt("girl_jacket_02_pattern"));
			Assert.Equal("true", PlayerPrefs.GetString("girl_jacket_01_haspattern"));
			// The restart shows the colours and patterns load back from the prefs.
			game.Restart();
			Assert.Equal("020020090", Item("girl_hair_01").GetColorString());
			Assert.Equal(2, Item("girl_jacket_02").pattern);
			// The red channel of the reloaded hair is 20/255, matching the first three digits of
			// 020020090, checked to two decimals.
			Assert.Equal(20f / 255f, ((Texture2D)Assets().listAttachables[0].bone.Find("head_hair8").renderer.material.mainTexture).GetPixel(0, 0).r, 2);
		}
	}

	[Theory]
	[InlineData("000192255")]
	[InlineData("255067192")]
	[InlineData("005010099")]
	public void AColourStringSurvivesTheRoundTripThroughAColour(string colour)
	{
		// A colour string is three three-digit channel values from 0 to 255, and converting it to
		// a Color and back gives the same string.
		Assert.Equal(colour, GameInterface.Dresses.ComputeColorString(GameInterface.Dresses.ColorStringToColor(colour)));
	}

	[Fact]
	public void ASwatchSkipsTheEmptyItemOfTheSlot()
	{
		using (Session game = new Session("TutorialStep", -1)) {
			// Horse tab, third mini tab (socks): the first swatch colours horse_socks_01.
			game.Run(Dress, "wait 1", Minitab[3], "click 0.547 0.738", "wait 0.5");
			Assert.Equal("000192255", Item("horse_socks_01").GetColorString());
			Assert.False(Item("empty_socks").hasColor);
			// The empty item takes no colour and still reports white, 255255255.
			Assert.Equal("255255255", Item("empty_socks").GetColorString());
		}
	}

	[Fact]
	public void RainFromTheWeatherTabSetsLightSkyOverlayAndSoundAndTheEventKeepsIt()
	{
		using (Session game = new Session("TutorialStep", -1, "Money", 2000, "XpLevel", 5)) {
			// The weather tab's third price button buys rain, with enough money and level.
			game.Run(Dress, "wait 1", Tab[2], "click " + Price[3], "wait 0.5");
			WeatherManager weather = WeatherManager.Instance;
			Assert.Equal(WeatherManager.WeatherType.Rain, weather.Weather);
			Assert.Equal(WeatherManager.WeatherType.Rain, GameInterface.Instance.WeatherType);
			// Rain uses index 1 of the ambient colours and the sky textures.
			Assert.Equal(weather.ambientColors[1], RenderSettings.ambientLight);
			Assert.Equal(weather.skyTextures[1], weather.skyMaterial.mainTexture);
			Assert.True(GameObject.Find("WeatherSceneData/Rain").activeSelf);
			// The Midday scene object is no longer found, since GameObject.Find skips inactive
			// objects.
			Assert.Null(GameObject.Find("WeatherSceneData/Midday"));
			Assert.True(game.Shows("  rain"));
			Assert.Contains(Object.FindObjectsOfType(typeof(AudioSource)), s => ((AudioSource)s).isPlaying && ((AudioSource)s).clip.name == "rain");
			// Barrels, easy: the event level shows the rain too.
			game.Run("click 0.5 0.95", "wait 1", "click 0.858 0.30", "wait 1", "click 0.166 0.597", "wait 5");
			Assert.Equal("barrel", Application.loadedLevelName);
			Assert.Equal(WeatherManager.WeatherType.Rain, weather.Weather);
			Assert.True(game.Shows("  rain"));
		}
	}

	[Fact]
	public void ASaveWithNoWeatherEquippedStillLoadsTheStable()
	{
		using (Session game = new Session("TutorialStep", -1, "weather_sunny_equipped", "false")) {
			// With no weather equipped the manager reports Invalid and the stable still shows its
			// status bar.
			Assert.Equal(WeatherManager.WeatherType.Invalid, WeatherManager.Instance.Weather);
			Assert.True(game.Shows("h_statbar"));
		}
	}

	[Fact]
	public void SunnyAgainTakesTheRainAway()
	{
		using (Session game = new Session("TutorialStep", -1, "weather_raining_owned", "true", "weather_raining_equipped", "true", "weather_sunny_equipped", "false")) {
			Assert.Equal(WeatherManager.WeatherType.Rain, WeatherManager.Instance.Weather);
			Assert.True(game.Shows("  rain"));
			// The first weather cell is sunny; choosing it sets Midday and removes the rain
			// overlay.
			game.Run(Dress, "wait 1", Tab[2], "click " + Cell[1], "wait 0.5");
			Assert.Equal(WeatherManager.WeatherType.Midday, GameInterface.Instance.WeatherType);
			Assert.False(game.Shows("  rain"));
		}
	}

	[Theory]
	[InlineData("bg_1", 2, true)]
	[InlineData("bg_5", 6, false)] // no rain over this backdrop
	public void ABackgroundMovesThePlayerToItsStableSpot(string name, int cell, bool rain)
	{
		// bg_5 is owned through the prefs and rain is equipped in place of sunny.
		using (Session game = new Session("TutorialStep", -1, "bg_5_owned", "true", "weather_raining_equipped", "true", "weather_sunny_equipped", "false")) {
			game.Run(Dress, "wait 1", Tab[3], "click " + Cell[cell], "wait 0.5");
			Assert.True(Item(name).equipped);
			// The player is moved to the position of the backdrop's object under World.
			Assert.Equal(GameObject.Find("World/" + name).transform.position, GameObject.Find("Player").transform.position);
			Assert.Equal(rain, game.Shows("  rain"));
		}
	}
}
