using System;
using System.Reflection;
using Braveland.GameData;
using LitJson;
using RalteNex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The world map's jobs, each from the program's start: the main menu's Start, a difficulty,
	/// the intro comics, then the map, driven by typed commands. Then the map rules these jobs rest
	/// on.
	/// </summary>
	public class MapJobTests
	{
		/// <summary>From the program's start: Start, a difficulty, the intro comics, then the map.</summary>
		static void NewGame(string difficulty = "Normal")
		{
			GameRun.Start();
			GameRun.Do("wait 2", "tap Start", "wait 1", "tap " + difficulty, "wait 2");
			for (int i = 0; i < 20 && Application.loadedLevelName != "b2_worldmap"; i++) {
				GameRun.Do("tap ChatComics(Clone)", "wait 1");
			}
			GameRun.Do("wait 2");
			Assert.Equal("b2_worldmap", Application.loadedLevelName);
		}

		/// <summary>Taps through the open dialogue, a line a tap.</summary>
		static void Talk()
		{
			for (int i = 0; i < 30 && Host.ScreenPrinter.Find("Chat(Clone)") != null; i++) {
				GameRun.Do("tap Chat(Clone)", "wait 0.5");
			}
			Assert.Null(Host.ScreenPrinter.Find("Chat(Clone)"));
		}

		/// <summary>New game, the intro, then the Neophytes join at 10_0_1 (the reward's OK tapped).</summary>
		static void NewGameWithNeophytes()
		{
			NewGame();
			Talk();
			GameRun.Do("tap 10_0_1", "wait 2");
			Talk();
			GameRun.Do("wait 1", "tap OK", "wait 1");
		}

		/// <summary>Walks to 10_1, talks, and enters the first battle.</summary>
		static void EnterFirstBattle()
		{
			NewGameWithNeophytes();
			GameRun.Do("tap 10_1", "wait 2");
			Talk();
			GameRun.Do("wait 2");
			Assert.Equal("b2_mission1", Application.loadedLevelName);
		}

		/// <summary>
		/// Ends the battle the way BattleScene.Win/Exit end it (the result in the map's save, the
		/// XP granted, then LoadPreviousScene) and comes back to the map.
		/// </summary>
		static void EndBattle(JObject result, int xp = 0)
		{
			Save.Current.Player.AddXP(xp);
			Save.Current.WorldMap.NotifyEvent(BattleScene.missionNode, BattleScene.missionEvent, result);
			BattleScene.current.LoadPreviousScene();
			GameRun.Do("wait 3");
			Assert.Equal("b2_worldmap", Application.loadedLevelName);
		}

		/// <summary>
		/// Walks to the node and plays out what it holds: the dialogues are read, a battle is won,
		/// a reward's OK is tapped; back on the map with nothing open.
		/// </summary>
		static void Visit(string node)
		{
			GameRun.Do("tap " + node, "wait 2");
			for (int i = 0; i < 10; i++) {
				if (Application.loadedLevelName.StartsWith("b2_mission", StringComparison.Ordinal)) {
					EndBattle(new JObject { { "win", true } });
				} else if (Host.ScreenPrinter.Find("Chat(Clone)") != null) {
					Talk();
				} else if (Host.ScreenPrinter.Find("RewardPopup(Clone)/OK") != null) {
					GameRun.Do("tap RewardPopup(Clone)/OK");
				} else {
					break;
				}
				GameRun.Do("wait 1");
			}
			Assert.Equal(node, Save.Current.WorldMap.data.String("heroNode"));
		}

		/// <summary>What `screen` prints shows that part (the screen is the failure's message).</summary>
		static void Shows(string part)
		{
			string screen = GameRun.Screen();
			Assert.True(screen.Contains(part), "no \"" + part + "\" on:\n" + screen);
		}

		static JObject Node(string name)
		{
			return Save.Current.WorldMap.data.Object("nodes").Object(name);
		}

		// Jobs

		[Fact]
		public void TheMapOpensFromTheSaveWithNodesHeroHudAndTheIntro()
		{
			NewGame();
			string screen = GameRun.Screen();
			Shows("scene b2_worldmap");
			Shows("View/Hero (-420, -120) sprite hero_idle");
			Shows("Nodes/10_0 (-420, -120) sprite spot_active, button");
			Shows("Nodes/10_0_1 (-300, -10) sprite spot_active, button");
			Shows("HUD/XPBar/XP (-260, 350) text \"0/200\"");
			Shows("HUD/GoldBar/Gold");
			// The hero's node fires its event: the intro dialogue.
			Shows("sprite face_hero_wizard");
			Shows("text \"B2ChatH1.Intro.1\"");
		}

		[Fact]
		public void TheHeroWalksToATappedNodeAndLandsOutsideTheDemoStayBehindTheTrialGate()
		{
			NewGame();
			Talk();
			GameRun.Do("tap 10_0_1", "wait 0.3");
			Shows("View/Hero");
			Shows("sprite hero_walk");
			GameRun.Do("wait 2");
			Assert.Equal("10_0_1", Save.Current.WorldMap.data.String("heroNode"));
			Assert.Equal("10_0", Save.Current.WorldMap.data.String("heroNodePrev"));
			Talk();
			GameRun.Do("wait 1", "tap OK", "wait 1");

			// The road south leaves the demo: the buy prompt opens and the hero stays.
			GameRun.Do("tap 10_0_2", "wait 1");
			string screen = GameRun.Screen();
			Shows("BuyGamePopup(Clone)/Buy");
			Assert.Equal("10_0_1", Save.Current.WorldMap.data.String("heroNode"));
			GameRun.Do("tap Buy", "wait 1");
			Assert.False(SystemData.Current.IsUnlocked);
			Shows("Purchases are not available.");
			GameRun.Do("tap OK", "wait 1", "tap Close", "wait 1");
			Assert.DoesNotContain("BuyGamePopup", GameRun.Screen());
			Assert.Equal("10_0_1", Save.Current.WorldMap.data.String("heroNode"));
		}

		[Fact]
		public void AStoryEventRunsItsScriptTheNeophytesJoinAndTheNextNodeOpens()
		{
			NewGame();
			Talk();
			Assert.True(Node("10_0_1").Object("scripts").Object("TutorialArrow").Bool("enabled"));
			GameRun.Do("tap 10_0_1", "wait 2");
			Shows("sprite face_neophyte");
			Talk();
			GameRun.Do("wait 1");
			string screen = GameRun.Screen();
			Shows("RewardPopup(Clone)/Count/Text");
			Shows("text \"3\"");
			Assert.Contains(Save.Current.Player.AvailableArmy, a => a.Creature.className == "Neophyte" && a.Count == 3);
			GameRun.Do("tap OK", "wait 1");
			Assert.False(Node("10_0_1").Object("events").Object("JoinNeophyte").Bool("enabled", true));
			Assert.True(Node("10_1").Bool("enabled"));
			Assert.True(Node("10_1").Object("scripts").Object("TutorialArrow").Bool("enabled"));
			Shows("Nodes/10_1 (-170, 80) sprite spot_battle, button");
		}

		[Fact]
		public void AQuestionsNoLeavesTheChestForLaterAndYesFreesANeophyte()
		{
			NewGame();
			Talk();
			foreach (var node in new[] { "10_0_1", "10_1", "10_2" }) {
				Visit(node);
			}
			GameRun.Do("tap 10_2_1", "wait 2");
			Talk();
			GameRun.Do("wait 1", "tap No", "wait 1");
			Assert.True(Node("10_2_1").Object("events").Object("ChestWithQuestion").Bool("enabled", true));
			Assert.Equal(3, Neophytes());

			// Asked again on a tap, Yes frees one Neophyte and the chest is done.
			GameRun.Do("tap 10_2_1", "wait 1");
			Talk();
			GameRun.Do("wait 1", "tap Yes", "wait 1");
			Talk();
			GameRun.Do("wait 1", "tap RewardPopup(Clone)/OK", "wait 1");
			Assert.Equal(4, Neophytes());
			Assert.False(Node("10_2_1").Object("events").Object("ChestWithQuestion").Bool("enabled", true));
		}

		[Fact]
		public void ABattleNodeTalksThenEntersTheFirstTutorialBattle()
		{
			EnterFirstBattle();
			Assert.Equal("10_1", BattleScene.missionNode);
			Assert.Equal("Battle", BattleScene.missionEvent);
			Assert.Equal("10_1", Save.Current.WorldMap.data.String("heroNode"));
		}

		[Fact]
		public void AWinRunsTheOutroAndOpensTheRoadALossStepsBack()
		{
			EnterFirstBattle();
			EndBattle(new JObject { { "win", false }, { "gold", 0 }, { "round", 1 } });
			// Retreating in the first round earns no compensation; the hero steps back.
			Shows("You retreated too early to get any");
			GameRun.Do("tap OK", "wait 2");
			Assert.Equal("10_0_1", Save.Current.WorldMap.data.String("heroNode"));
			Assert.False(Node("10_2").Bool("enabled", false));

			GameRun.Do("tap 10_1", "wait 2");
			Talk();
			GameRun.Do("wait 2");
			EndBattle(new JObject { { "win", true } });
			Shows("sprite face_neophyte");
			Talk();
			GameRun.Do("wait 1");
			Assert.True(Node("10_2").Bool("enabled"));
			Assert.False(Node("10_1").Object("events").Object("Battle").Bool("enabled", true));
			Assert.Equal(0, Save.Current.Progress.consecutiveLosses);
			Shows("Nodes/10_2 (-40, 10) sprite spot_active, button");

			// A map state that no save has filled yet still takes a battle's result.
			var fresh = new Braveland.GameData.WorldMap();
			fresh.NotifyEvent("10_1", "Battle", new JObject { { "win", true } });
			Assert.True(fresh.data.Object("nodes").Object("10_1").Object("events").Object("Battle").Array("notifications")[0].Bool("win"));
		}

		[Fact]
		public void EnoughXPLevelsUpAndASkillIsLearned()
		{
			EnterFirstBattle();
			EndBattle(new JObject { { "win", true } }, 250);
			Shows("LevelUpPopup(Clone)/Level");
			Assert.Equal(2, Save.Current.Player.Level);
			int points = Braveland.Book2.GameData.Player.Current.AvailableSkillPoints;
			Assert.True(points >= 2);
			GameRun.Do("tap OK", "wait 5");
			Shows("SkillsPopup(Clone)/Skills/MightTactics");
			int leadership = Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership);
			GameRun.Do("tap MightTactics/Skill(Clone)", "wait 1", "tap Learn", "wait 1");
			Assert.Contains("MightTactics", Braveland.Book2.GameData.Player.Current.Skills);
			Assert.Equal(points - 2, Braveland.Book2.GameData.Player.Current.AvailableSkillPoints);
			Assert.Equal(leadership + 1, Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership));
		}

		[Fact]
		public void TheArmyPopupShowsTheUnitsAndKeepsTheLastOneInTheArmy()
		{
			NewGameWithNeophytes();
			GameRun.Do("tap HeroMenu", "wait 1", "tap ArmyTab", "wait 1");
			string screen = GameRun.Screen();
			Shows("ArmyPopup(Clone)/Unit1/Unit(Clone)/Count (-330, -35) text \"<color=#fff>3</color>/");
			Shows("ArmyPopup(Clone)/Slot1/InArmy(Clone)/Icon (-300, 170) sprite");
			Shows("ArmyPopup(Clone)/Stars (300, 200) text \"" + Save.Current.Player.GetEquippedArmy(0).Creature.level + "/15\"");
			// The only unit of the army cannot be taken out.
			GameRun.Do("tap Slot1/InArmy(Clone)", "wait 1");
			Assert.NotNull(Save.Current.Player.GetEquippedArmy(0));
			GameRun.Do("tap OK", "wait 1");
			Assert.DoesNotContain("ArmyPopup(Clone)", GameRun.Screen());
		}

		[Fact]
		public void TheHeroScreenShowsTheSlotsAndTheStaffIsTakenOffAndSold()
		{
			NewGame();
			Talk();
			var staff = Item.Find("WeaponWStaffSimple");
			Assert.NotNull(staff);
			Assert.Equal(staff, Save.Current.Player.GetEquippedItem(staff.slot));
			GameRun.Do("tap HeroMenu", "wait 1", "tap Weapon/Slot(Clone)", "wait 1");
			Shows("HeroItemsPopup(Clone)/Items/ItemCard(Clone)");
			GameRun.Do("tap ItemCard(Clone)", "wait 0.5");
			Assert.Null(Save.Current.Player.GetEquippedItem(staff.slot));
			int gold = Save.Current.Player.Gold;
			GameRun.Do("tap Sell", "wait 1", "tap Yes", "wait 1");
			Assert.DoesNotContain(Save.Current.Player.Items, i => i.Item == staff);
			Assert.Equal(gold + Mathf.RoundToInt(staff.cost * Save.Current.Player.ItemsSellFactor), Save.Current.Player.Gold);
			// The hero's weapon slot shows no staff any more.
			GameRun.Do("tap HeroItemsPopup(Clone)/OK", "wait 1");
			Assert.DoesNotContain("Weapon/Slot(Clone)/Item", GameRun.Screen());
		}

		[Fact]
		public void TheMapsSettingsChangeTheDifficultyAndTheMusic()
		{
			NewGame();
			Talk();
			GameRun.Do("tap Settings", "wait 1");
			Shows("SettingsPopup(Clone)/Normal/Mark/Sprite");
			GameRun.Do("tap Hard", "wait 0.5");
			Assert.Equal(2, Save.Current.Progress.difficulty);
			GameRun.Do("tap Volume", "wait 1", "tap Music", "wait 0.5");
			Assert.Equal(0f, PPSoundManager.current.musicVolume);
			GameRun.Do("tap Close", "wait 1", "tap Close", "wait 1");
			Assert.DoesNotContain("SettingsPopup(Clone)", GameRun.Screen());
		}

		// Rules the map jobs rest on

		[Fact]
		public void TheMapStateComesBackFromTheSaveAndTheIntroDoesNotReplay()
		{
			NewGameWithNeophytes();
			// Back to the main menu through the map's settings, then the slot is continued.
			GameRun.Do("tap Settings", "wait 1", "tap MainMenu", "wait 2");
			Assert.Equal("b2_mainmenu", Application.loadedLevelName);
			GameRun.Do("tap Start", "wait 1", "tap Slot1", "wait 3");
			Assert.Equal("b2_worldmap", Application.loadedLevelName);
			Shows("View/Hero (-300, -10) sprite hero_idle");
			Shows("Nodes/10_1 (-170, 80) sprite spot_battle, button");
			Shows("Nodes/10_0 (-420, -120) sprite spot_common, button");
			Assert.Null(Host.ScreenPrinter.Find("Chat(Clone)"));
			Assert.Contains(Save.Current.Player.AvailableArmy, a => a.Creature.className == "Neophyte" && a.Count == 3);
		}

		[Fact]
		public void EverySecondLossOffersALowerDifficultyAndALateRetreatIsCompensated()
		{
			EnterFirstBattle();
			var late = new JObject { { "win", false }, { "gold", 40 }, { "round", 3 } };
			EndBattle(late);
			Assert.Equal(1, Save.Current.Progress.consecutiveLosses);
			Assert.Equal(1, Save.Current.Progress.difficulty);
			Assert.Null(Host.ScreenPrinter.Find("PromptPopup(Clone)"));
			Shows("You get 40 gold as compensation.");
			GameRun.Do("tap OK", "wait 2");
			Assert.Equal(40, Save.Current.Player.Gold);
			Assert.Equal("10_0_1", Save.Current.WorldMap.data.String("heroNode"));

			GameRun.Do("tap 10_1", "wait 2");
			Talk();
			GameRun.Do("wait 2");
			EndBattle(late);
			Shows("You have lost several battles in a");
			GameRun.Do("tap Yes", "wait 1");
			Assert.Equal(0, Save.Current.Progress.difficulty);
			Assert.Equal(2, Save.Current.Progress.consecutiveLosses);
			Shows("You get 40 gold as compensation.");
			GameRun.Do("tap OK", "wait 2");
			Assert.Equal(80, Save.Current.Player.Gold);
			Assert.Equal("10_0_1", Save.Current.WorldMap.data.String("heroNode"));
		}

		[Fact]
		public void ATapWhileTheMapTalksDoesNotMoveTheHeroAndAHiddenNodeIsNotReached()
		{
			NewGame();
			// The intro's dialogue holds the map's controls.
			GameRun.Do("tap 10_0_1", "wait 2");
			Assert.Equal(string.Empty, Save.Current.WorldMap.data.String("heroNode") ?? string.Empty);
			Talk();
			// 10_1 opens only when the Neophytes have joined.
			GameRun.Do("touch -170 80", "wait 2");
			Assert.Equal(string.Empty, Save.Current.WorldMap.data.String("heroNode") ?? string.Empty);
			Shows("View/Hero (-420, -120)");
		}

		// The shop

		/// <summary>
		/// New game, the intro, then gold the way the game gives it at the start: the hero's
		/// staff sold on the hero's screen (half its cost, 50).
		/// </summary>
		static void NewGameWithGold()
		{
			NewGame();
			Talk();
			GameRun.Do("tap HeroMenu", "wait 1", "tap Weapon/Slot(Clone)", "wait 1", "tap ItemCard(Clone)", "wait 0.5",
				"tap Sell", "wait 1", "tap Yes", "wait 1", "tap HeroItemsPopup(Clone)/OK", "wait 1", "tap HeroPopup(Clone)/OK", "wait 1");
			Assert.Equal(50, Save.Current.Player.Gold);
		}

		static int Neophytes()
		{
			var army = Save.Current.Player.AvailableArmy.Find(a => a.Creature.className == "Neophyte");
			return army == null ? 0 : army.Count;
		}

		static JObject ShopItemData(string item)
		{
			return Node("10_0_3").Object("events").Object("Shop").Object("items").Object(item);
		}

		[Fact]
		public void TheShopSellsNeophytesForGoldAndRefusesWhenTheGoldRunsOut()
		{
			NewGameWithGold();
			GameRun.Do("tap 10_0_3", "wait 3");
			Shows("ShopPopup(Clone)/Gold (28, -203) text \"50\"");
			Shows("Slot(Clone)/Image (0, 30) sprite weapon_staff_simple");
			// The last card: Neophytes at 20 gold, 5 in stock.
			Shows("Slot(Clone)/Amount/Text (460, 110) text \"5\"");
			Shows("Slot(Clone)/BuyBox/Price (420, -110) text \"20\"");
			GameRun.Do("tap Buy", "wait 1", "tap Buy", "wait 1");
			Assert.Equal(10, Save.Current.Player.Gold);
			Assert.Equal(2, Neophytes());
			Assert.Equal(3, ShopItemData("Neophyte").Int("amount"));
			Shows("Slot(Clone)/Amount/Text (460, 110) text \"3\"");
			Shows("ShopPopup(Clone)/Gold (28, -203) text \"10\"");

			// 10 gold is not enough: the card's Buy is off and a tap buys nothing.
			Shows("Slot(Clone)/BuyBox/Buy (400, -110) sprite button_buy, button (disabled)");
			GameRun.Do("tap Buy", "wait 1");
			Assert.Equal(10, Save.Current.Player.Gold);
			Assert.Equal(2, Neophytes());
			Assert.Equal(3, ShopItemData("Neophyte").Int("amount"));

			GameRun.Do("tap Close", "wait 1");
			Assert.DoesNotContain("ShopPopup(Clone)", GameRun.Screen());
			Assert.Equal("10_0_3", Save.Current.WorldMap.data.String("heroNode"));
		}

		[Fact]
		public void TheShopsStockComesBackFromTheSaveAndTheShopOpensAgainOnATap()
		{
			NewGameWithGold();
			GameRun.Do("tap 10_0_3", "wait 3", "tap Buy", "wait 1", "tap Close", "wait 1");
			Assert.Equal(4, ShopItemData("Neophyte").Int("amount"));
			GameRun.Do("tap Settings", "wait 1", "tap MainMenu", "wait 2", "tap Start", "wait 1", "tap Slot1", "wait 3");
			Assert.Equal("b2_worldmap", Application.loadedLevelName);
			// The shop lets the hero stand on it without opening by itself.
			Shows("View/Hero (-480, 30) sprite hero_idle");
			Assert.DoesNotContain("ShopPopup(Clone)", GameRun.Screen());
			GameRun.Do("tap 10_0_3", "wait 2");
			Shows("Slot(Clone)/Amount/Text (460, 110) text \"4\"");
			Shows("ShopPopup(Clone)/Gold (28, -203) text \"30\"");
			Assert.Equal(1, Neophytes());
		}

		[Fact]
		public void ASpellIsBoughtOnceAndTheCardsHintsShowTheGoods()
		{
			NewGameWithGold();
			GameRun.Do("tap 10_0_3", "wait 3");
			// The first card (the Ice Arrow spell, 40 gold), at the left of the row.
			GameRun.Do("touch -400 -110", "wait 1");
			Assert.Equal(10, Save.Current.Player.Gold);
			Assert.Contains(Save.Current.Player.Spells, s => s != null && s.Spell.className == "Wizard.IceArrow");
			Assert.Equal(0, ShopItemData("IceArrow").Int("amount"));
			// Sold out: the picture gives way to the sold mark and the card offers nothing.
			Shows("Slot(Clone)/Sold/Sprite (-400, 30) sprite shop_sold");
			Assert.DoesNotContain("(-400, -110) sprite button_buy", GameRun.Screen());
			GameRun.Do("touch -400 -110", "wait 1");
			Assert.Equal(10, Save.Current.Player.Gold);

			// The Neophytes' hint: their unit card over the shop.
			GameRun.Do("tap Slot(Clone)/Hint", "wait 1");
			Shows("UnitInfoShortPopup(Clone)/Title (0, 130) text \"Creatures.Neophyte.Title\"");
			GameRun.Do("tap UnitInfoShortPopup(Clone)/OK", "wait 1");
			Assert.DoesNotContain("UnitInfoShortPopup(Clone)", GameRun.Screen());
			Shows("ShopPopup(Clone)/Close");
		}
	
		// The story's end

		[Fact]
		public void TheSandKingFallsAndTheChosenEndingFinishesTheStory()
		{
			NewGame();
			Talk();
			// The demo's road, its battles won, to the fork.
			foreach (var node in new[] { "10_0_1", "10_1", "10_2", "10_3", "10_3_1", "10_4", "10_5", "10_6" }) {
				Visit(node);
			}
			Assert.True(Save.Current.Variables.Data.Bool("ArcherIceSpecialEnabled"));
			GameRun.Do("tap 10_7", "wait 2");
			Talk();
			// The winter road is chosen (the avalanche closes the other), but the trial stops the
			// hero at the fork: the road lies outside the demo.
			GameRun.Do("tap 10_8", "wait 3");
			Talk();
			Shows("BuyGamePopup(Clone)/Buy");
			GameRun.Do("tap Close", "wait 1");
			Assert.Equal("10_7", Save.Current.WorldMap.data.String("heroNode"));

			// The test's own mark that the game is bought (the store never sells it here).
			SystemData.Current.IsTemporaryUnlocked = true;
			Visit("10_8");
			// The region's boss: his fall gives the Ice Arrow, opens the ice branch and asks for a rating.
			Visit("10_9");
			Assert.Contains(Achievements.Current.data, a => a.id == "yeti_dead");
			Assert.True(Save.Current.Variables.Data.Bool("enableIceBranch"));
			Assert.Contains(Save.Current.Player.Spells, s => s != null && s.Spell.className == "Wizard.IceArrow");
			Visit("30_8");
			GameRun.Do("tap 30_9", "wait 3");
			Shows("sprite face_jinn");
			for (int i = 0; i < 30 && Host.ScreenPrinter.Find("Question(Clone)") == null; i++) {
				GameRun.Do("tap Chat(Clone)", "wait 0.5");
			}
			GameRun.Do("wait 1");
			Shows("Question(Clone)/Text (0, -220) text \"B2ChatH3.SandKingOutro.7\"");
			// The answers come shuffled: the first on the screen, tapped, picks the ending (.9 the
			// second ending).
			string first = GameRun.Screen().Split("Answer(Clone)/Text")[1];
			string ending = first.Contains("B2ChatH3.SandKingOutro.9") ? "b2_comics_end_2" : "b2_comics_end_1";
			GameRun.Do("tap Answer(Clone) 1", "wait 1");
			for (int i = 0; i < 10 && Host.ScreenPrinter.Find("Chat(Clone)") != null; i++) {
				GameRun.Do("tap Chat(Clone)", "wait 0.5");
			}
			GameRun.Do("wait 3");
			Assert.Equal(ending, Application.loadedLevelName);
			Assert.Equal(1, PlayerPrefs.GetInt("HasCompletedGame2"));
			Assert.Contains(Achievements.Current.data, a => a.id == "sand_king_dead");
		}
	}
}
