/*
 * Plays whole battles through the host, as a player would, and checks the outcome. Each test calls
 * StartBattle, which starts the program, waits for the main menu, fills save slot 0 with a
 * difficulty, the tutorial flag, an army and an optional setup action, and then enters the mission
 * with BattleScene.StartBattle. The test then feeds GameRun.Do steps (tap, hold, touch, wait) and
 * checks the scene's fields, the save, PlayerPrefs, BattleResult and the lines of
 * GameRun.Screen(). WaitFor runs Engine frames until a condition holds, for steps whose timing
 * depends on animations or the enemy's turn. Stack, FieldOf and TileName find the stacks, the
 * field and the tap paths that the steps name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveland.GameData;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	/// <summary>
	/// The battle jobs through the battle scenes of the host, entered as the map enters
	/// them: BattleScene.StartBattle with the mission's level name.
	/// </summary>
	public class BattleJobTests
	{
		private readonly ITestOutputHelper _out;

		public BattleJobTests(ITestOutputHelper output)
		{
			_out = output;
		}

		/// <summary>
		/// The program's start, then the save of a new game made the way the main menu makes it (slot 0,
		/// a difficulty) and the followers the map's scripts give, then the battle as the map's battle
		/// event starts it.
		/// </summary>
		private static BattleScene StartBattle(string mission, int difficulty = 1, bool tutorial = false, params (string creature, int count)[] army)
		{
			// Same as the overload below with no setup action.
			return StartBattle(mission, null, difficulty, tutorial, army);
		}

		private static BattleScene StartBattle(string mission, Action setup, int difficulty = 1, bool tutorial = false, params (string creature, int count)[] army)
		{
			// The order matters: the slot is chosen and reloaded before difficulty, tutorial flag
			// and creatures are written into it, and the setup action runs last, so it sees the
			// army and can change save variables, spells or completed tutorials before the battle
			// reads them.
			GameRun.Start();
			Assert.True(WaitFor(() => Application.loadedLevelName == "b2_mainmenu"), "the main menu did not load");
			GameRun.Do("wait 0.5");
			SaveManager.current.currentSlot = 0;
			SaveManager.current.ReloadSlotData();
			Save.Current.Progress.InitializeDifficulty(difficulty);
			Save.Current.Progress.disableTutorial = !tutorial;
			// Called with no army, params gives an empty array, so every test has at least three
			// Neophytes.
			if (army.Length == 0) {
				army = new[] { ("Neophyte", 3) };
			}
			foreach (var (creature, count) in army) {
				Save.Current.Player.AddCreatures(CreatureMetadata.Find(creature), count);
			}
			// Null-safe: the short overload passes no setup.
			setup?.Invoke();
			BattleScene.StartBattle(mission);
			// Two seconds of frames let the scene load before BattleScene.current is read.
			GameRun.Do("wait 2");
			return BattleScene.current;
		}

		private static CreatureStack Stack(BattleScene scene, string name)
		{
			// Searches the player's stacks first, then the CPU's; First throws when no stack has
			// that class name, and with two such stacks the player's one wins.
			return scene.userPlayer.totalArmy.Concat(scene.cpuPlayer.totalArmy).First(s => s.creature.metadata.className == name);
		}

		/// <summary>Runs frames until the condition holds (at most the given game time).</summary>
		private static bool WaitFor(Func<bool> condition, float seconds = 10f)
		{
			// The counter adds Engine.FrameTime, not Time.deltaTime, so the limit is in unscaled
			// frames: a timeScale of 1.7 does not shorten it. The condition is checked before each
			// frame, so one that already holds costs no frame.
			for (var t = 0f; t < seconds; t += Engine.FrameTime) {
				if (condition()) {
					return true;
				}
				Engine.RunFrame();
			}
			// One last check after the final frame, so a condition met on that frame still counts.
			return condition();
		}

		/// <summary>The battle's field (the scene's Field object).</summary>
		private static Field FieldOf(BattleScene scene)
		{
			// Looks the Field up by type among the loaded objects.
			return UnityEngine.Object.FindObjectOfType<Field>();
		}

		private static string TileName(FieldTile tile)
		{
			// Gives the same path form the steps use for tiles, such as "Field/Tile 4,2".
			return "Field/" + tile.name;
		}

		[Fact]
		public void TheBattleIsSetUpWithBothArmiesOnTheField()
		{
			var scene = StartBattle("mission5");

			// The mission name "mission5" loads the level named with the "b2_" prefix.
			Assert.Equal("b2_mission5", Application.loadedLevelName);
			var neophyte = Stack(scene, "Neophyte");
			Assert.Equal(3, neophyte.count);
			Assert.Same(scene.userPlayer, neophyte.player);
			Assert.Same(neophyte, neophyte.tile.creature);
			// Two enemy stacks here; the later steps use them as the Goblin and the Wolf.
			Assert.Equal(2, scene.cpuPlayer.totalArmy.Count);
			// The first meeting with an enemy creature shows its card, one at a time.
			var screen = GameRun.Screen();
			Assert.Contains("UnitInfoPopup(Clone)/Title (0, 200) text \"Creatures.Goblin.Title\"", screen);
			Assert.Contains("Goblin", string.Join(",", Save.Current.Progress.encounteredCreatures));
			Assert.Equal(0, scene.currentRound);
			// The field's camera fits the 1024 wide screen as it is, and stays so.
			var view = Camera.main.GetComponent<BattleFieldCameraConfiguration>();
			Assert.Equal(Host.Scenes.ScreenHalfHeight, view.camera.orthographicSize);
			Assert.False(view.enabled);
		}

		[Fact]
		public void RoundsGoOnAndTheEnemyActsOnItsTurn()
		{
			var scene = StartBattle("mission5");
			var wolf = Stack(scene, "Wolf");
			var wolfTile = wolf.tile;
			// The OK taps, with a wait between, clear the popups shown at the start, the enemy
			// cards coming one at a time.
			GameRun.Do("tap OK", "wait 1", "tap OK");

			// The wolf (initiative 7) acts before the neophyte (5): the AI moves it forward.
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer && scene.currentRound == 1));
			Assert.NotSame(wolfTile, wolf.tile);
			// The neophyte walks its full speed: its turn is over, the enemies act, round 2 comes.
			GameRun.Do("tap Field/Tile 4,2");
			Assert.True(WaitFor(() => scene.currentRound == 2 && scene.currentPlayer == scene.userPlayer));
			Assert.Contains("WaitButton (60, -340) sprite button_wait, button", GameRun.Screen());
		}

		[Fact]
		public void TheStackMovesToATappedTileAndKeepsItsTurnWhilePointsAreLeft()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK", "wait 2");
			var neophyte = Stack(scene, "Neophyte");
			// GetTileAtIndex takes x then y, matching the "Tile 3,2" name tapped below.
			var target = FieldOf(scene).GetTileAtIndex(3, 2);

			GameRun.Do("tap Field/Tile 3,2", "wait 2");

			Assert.Same(target, neophyte.tile);
			Assert.Same(neophyte, target.creature);
			// Two points spent and one left, so the turn is not over and the round stays 1.
			Assert.Equal(2, neophyte.actionPointsSpent);
			Assert.Equal(1, neophyte.GetActionPoints());
			Assert.Equal(1, scene.currentRound);
			Assert.Contains("LeftArmy/Neophyte/Neophyte (-225, -30)", GameRun.Screen());
		}

		[Fact]
		public void AMeleeAttackHurtsTheTargetAndTheTargetStrikesBack()
		{
			// Mission 1 with the tutorial off: the neophyte waits and the goblin comes two tiles near.
			var scene = StartBattle("mission1", army: ("Neophyte", 1));
			GameRun.Do("tap OK", "wait 1");
			var neophyte = Stack(scene, "Neophyte");
			var goblin = Stack(scene, "Goblin");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			// Waiting lets the goblin come nearer; the second WaitFor returns when the neophyte's
			// turn comes back.
			GameRun.Do("tap WaitButton", "wait 0.5");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var goblinBefore = goblin.totalHitPoints;
			var neophyteBefore = neophyte.totalHitPoints;
			Assert.Equal(2, scene.GetDistance(neophyte.tile.index, goblin.tile.index, true));

			// The stack walks next to the goblin, then strikes.
			GameRun.Do("tap " + TileName(goblin.tile));
			// Done once the turn has passed to the CPU or a new round has begun.
			Assert.True(WaitFor(() => scene.currentPlayer != scene.userPlayer || scene.currentRound == 2));

			Assert.Equal(1, scene.GetDistance(neophyte.tile.index, goblin.tile.index, true));
			// The goblins outlive one neophyte's blow (3 at most), so they strike back.
			Assert.False(goblin.isDead);
			Assert.True(goblin.totalHitPoints < goblinBefore);
			Assert.True(neophyte.totalHitPoints < neophyteBefore);
		}

		[Fact]
		public void ARangedShotHitsFromAfarWithNoRetaliation()
		{
			var scene = StartBattle("mission5", army: ("ArcherIce", 3));
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var archer = Stack(scene, "ArcherIce");
			var goblin = Stack(scene, "Goblin");
			var before = goblin.totalHitPoints;

			// The shot is taken from where the archer stands, with no walk.
			GameRun.Do("tap " + TileName(goblin.tile), "wait 1");

			Assert.True(goblin.totalHitPoints < before);
			// A full count and full hit points on the archers show nothing struck back.
			Assert.Equal(archer.startCount, archer.count);
			Assert.Equal(archer.GetEffectiveAttributes().maxHitPoints, archer.hitPoints);
		}

		[Fact]
		public void WaitingGivesASecondTurnLaterAndDefendingRaisesTheDefense()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var neophyte = Stack(scene, "Neophyte");
			var defense = neophyte.GetEffectiveAttributes().physicalDefense;

			GameRun.Do("tap WaitButton", "wait 0.5");
			// isWaiting is read at once after the tap, before WaitFor runs the goblin's turn.
			Assert.True(neophyte.isWaiting);
			// The goblin acts, then the neophyte's turn comes back in the same round.
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			Assert.Equal(1, scene.currentRound);
			// The wait button shows disabled on the returned turn, as a stack waits once a round.
			Assert.Contains("WaitButton (60, -340) sprite button_wait, button (disabled)", GameRun.Screen());

			GameRun.Do("tap DefenseButton");
			// effects is null until a first effect is added, so the null check comes first.
			Assert.True(WaitFor(() => neophyte.effects != null && neophyte.effects.Exists(e => e.id == StandardDefenseEffect.Id), 1f));
			// Defending adds 20 to physical defense.
			Assert.Equal(defense + 20, neophyte.GetEffectiveAttributes().physicalDefense);
		}

		[Fact]
		public void AWolfsBiteDrawsNoStrikeBack()
		{
			// Mission 2: the wolf is the fastest and comes first; the neophytes hold their ground.
			var scene = StartBattle("mission2", army: ("Neophyte", 10));
			GameRun.Do("tap OK", "wait 1", "tap OK");
			var neophytes = Stack(scene, "Neophyte");
			var wolf = Stack(scene, "Wolf");
			var ours = neophytes.totalHitPoints;
			var wolfBefore = wolf.totalHitPoints;
			// Defends for up to four turns and stops as soon as the neophytes lose hit points,
			// which is the wolf's first bite.
			for (var i = 0; i < 4 && neophytes.totalHitPoints == ours; ++i) {
				Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
				GameRun.Do("tap DefenseButton", "wait 1");
			}
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			Assert.True(neophytes.totalHitPoints < ours);
			Assert.Equal(1, scene.GetDistance(neophytes.tile.index, wolf.tile.index, true));
			// The wolf is adjacent and still at its starting hit points, so no blow came back.
			Assert.Equal(wolfBefore, wolf.totalHitPoints);
		}

		[Fact]
		public void TheSpecialAbilityIsSelectedOnItsButtonAndSpentOnATarget()
		{
			// Without this save variable the special is locked, as the next test shows.
			var scene = StartBattle("mission3", () => Save.Current.Variables.Data["ArcherIceSpecialEnabled"] = true, army: ("ArcherIce", 3));
			GameRun.Do("tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var archer = Stack(scene, "ArcherIce");
			var bandit = Stack(scene, "Bandit");
			var special = archer.creature.specialActions[0];
			Assert.False(special.isLocked);
			// The counter shows two charges; one use leaves one, checked below.
			Assert.Contains("SpecialButton/Counter (-60, -340) text \"2\"", GameRun.Screen());

			GameRun.Do("tap SpecialButton", "wait 0.5", "tap " + TileName(bandit.tile));

			// The frozen arrows freeze the target until its next turn.
			Assert.True(WaitFor(() => bandit.effects != null && bandit.effects.Exists(e => e.id == FreezeEffect.Id), 1f));
			Assert.Equal(1, special.GetChargesLeft());
		}

		[Fact]
		public void ALockedSpecialAbilityCannotBeSelected()
		{
			var scene = StartBattle("mission3", army: ("ArcherIce", 3));
			GameRun.Do("tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var archer = Stack(scene, "ArcherIce");
			Assert.True(archer.creature.specialActions[0].isLocked);
			Assert.Contains("SpecialButton/Frame (-60, -340) sprite frame_locked", GameRun.Screen());

			GameRun.Do("tap SpecialButton", "wait 0.5");

			// Tapping the locked button changes neither the action nor the button.
			Assert.Equal(BattleScenePlayerAction.None, scene.playerAction);
			Assert.False(scene.specialButton.isSelected);
		}

		[Fact]
		public void AChestIsOpenedForItsGoldAndTheWinPaysIt()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			// Tile 3,3 holds the chest; after it is opened the tile has no activatable.
			var chest = FieldOf(scene).GetTileAtIndex(3, 3).GetActivatable();
			Assert.NotNull(chest);

			// Two tiles away: the stack walks next to it, then opens it.
			GameRun.Do("tap Placeables/Chest", "wait 3");

			Assert.Null(FieldOf(scene).GetTileAtIndex(3, 3).GetActivatable());
			// The chest's 50 gold is added to the reward paid on a win.
			Assert.Equal(50, scene.GetRewardGold());
		}

		[Fact]
		public void AStackThatStepsOnATrapIsHurtAndStopsThere()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var neophyte = Stack(scene, "Neophyte");
			var trapTile = FieldOf(scene).GetTileAtIndex(1, 1);
			Assert.IsType<Trap>(trapTile.GetActivatable());
			var before = neophyte.totalHitPoints;

			// The only way up to tile 1,0 leads over the trap.
			GameRun.Do("tap Field/Tile 1,0", "wait 2");

			Assert.Same(trapTile, neophyte.tile);
			Assert.Equal(before - 4, neophyte.totalHitPoints);
			Assert.Null(trapTile.GetActivatable());
			Assert.DoesNotContain("Placeables/Trap", GameRun.Screen());
			// One step taken: the stack keeps its turn.
			Assert.Equal(1, neophyte.actionPointsSpent);
			Assert.Same(scene.userPlayer, scene.currentPlayer);
		}

		[Fact]
		public void AHealingPotionHealsTheStackThatTakesIt()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var neophyte = Stack(scene, "Neophyte");
			var full = neophyte.totalHitPoints;
			// Stepping on the trap first costs 4 hit points, so the potion has something to heal:
			// its indicator shows 4 and the stack ends at full.
			GameRun.Do("tap Field/Tile 1,0", "wait 2");
			Assert.Equal(full - 4, neophyte.totalHitPoints);

			// The potion beside the trap: the stack steps on it and drinks, and its healing flies up.
			GameRun.Do("tap Placeables/Potion");
			// Polled every frame rather than after a fixed wait, for at most 2 seconds.
			Assert.True(WaitFor(() => GameRun.Screen().Contains("Field/Tile 0,0/HealingIndicator(Clone)/Value (-425, -80) text \"4\""), 2f));
			GameRun.Do("wait 2");

			Assert.Same(FieldOf(scene).GetTileAtIndex(0, 0), neophyte.tile);
			Assert.Equal(full, neophyte.totalHitPoints);
			Assert.Null(neophyte.tile.GetActivatable());
			Assert.DoesNotContain("Placeables/Potion", GameRun.Screen());
		}

		[Fact]
		public void TwoHeroSpellsAreCastFromTheSpellsPopupAndAnUnaffordableOneIsRefused()
		{
			var scene = StartBattle("mission5", () => {
				Save.Current.Player.AddSpell(Spell.Find("Wizard.IceArrow"));
				Save.Current.Player.AddSpell(Spell.Find("Wizard.FireRain"));
			});
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			// Cast to the Book2 player to reach mana and the spell button.
			var hero = (Braveland.Book2.BattlePlayer)scene.userPlayer;
			Assert.Equal(10, hero.mana);

			// Fire Rain asks for no target: it falls on the two enemy stacks.
			var enemies = scene.cpuPlayer.totalArmy.Sum(s => s.totalHitPoints);
			GameRun.Do("tap RageButton", "wait 1");
			Assert.Contains("Spells/Wizard.FireRain/Spell(Clone)/Cost (150, 30) text \"6\"", GameRun.Screen());
			GameRun.Do("tap Wizard.FireRain/Spell(Clone)/Cast", "wait 3");
			// 10 mana minus Fire Rain's 6 leaves 4.
			Assert.Equal(4, hero.mana);
			Assert.True(scene.cpuPlayer.totalArmy.Sum(s => s.totalHitPoints) < enemies);
			// A spell does not end the stack's turn; a second spell this turn is refused.
			Assert.Same(scene.userPlayer, scene.currentPlayer);
			Assert.False(hero.isSpecialButtonAvailable);

			// The next turn brings one mana: Fire Rain's 6 is out of reach, the Ice Arrow's 3 is not.
			GameRun.Do("tap DefenseButton");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer && hero.isSpecialButtonAvailable));
			// 4 plus the one mana of the new turn gives 5.
			Assert.Equal(5, hero.mana);
			GameRun.Do("tap RageButton", "wait 1");
			Assert.Contains("Wizard.FireRain/Spell(Clone)/Cast (150, 80) sprite spell, button (disabled)", GameRun.Screen());
			GameRun.Do("tap Wizard.FireRain/Spell(Clone)/Cast", "wait 1");
			// The refused cast leaves the 5 mana unspent.
			Assert.Equal(5, hero.mana);
			var goblin = Stack(scene, "Goblin");
			var before = goblin.totalHitPoints;
			GameRun.Do("tap Wizard.IceArrow/Spell(Clone)/Cast", "wait 1", "tap " + TileName(goblin.tile), "wait 2");
			// 5 minus the Ice Arrow's 3 leaves 2.
			Assert.Equal(2, hero.mana);
			Assert.True(goblin.totalHitPoints < before);
		}

		[Fact]
		public void UnitInfoHelpModeEyeAndEscapeInTheFirstRound()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));

			// Held on a stack's help icon, the full card opens.
			GameRun.Do("hold RightArmy/Goblin/StackIndication(Clone)/HelpIcon 1", "wait 0.5");
			Assert.Contains("UnitInfoFullPopup(Clone)/HitPoints (200, 150) text \"6\"", GameRun.Screen());
			GameRun.Do("tap UnitInfoFullPopup(Clone)/OK", "wait 1");

			GameRun.Do("tap EyeButton", "wait 0.2");
			// The eye mode is kept in PlayerPrefs as 1.
			Assert.Equal(1, PlayerPrefs.GetInt(BattleScene.EyeModeActiveKey, 0));
			Assert.True(scene.eyeButton.isSelected);

			GameRun.Do("tap HelpButton", "wait 0.5");
			Assert.True(scene.helpButton.isSelected);
			// In help mode the buttons get hint markers; tapping one opens its InfoPopup.
			Assert.Contains("UI/HintWait (60, -280)", GameRun.Screen());
			GameRun.Do("tap HintWait", "wait 1");
			Assert.Contains("InfoPopup(Clone)/Title (0, 200) text \"BattleHelp.Wait.Title\"", GameRun.Screen());
			GameRun.Do("tap InfoPopup(Clone)/OK", "wait 1", "tap HelpButton", "wait 0.5");
			Assert.False(scene.helpButton.isSelected);

			// Escaping in round 1 goes back where the battle was started from, with no result popup.
			GameRun.Do("tap ExitButton", "wait 1", "tap Yes");
			Assert.True(WaitFor(() => Application.loadedLevelName == "b2_mainmenu"));
		}

		[Fact]
		public void TheSpeedButtonSpeedsUpActionsAndIsKeptForTheNextBattle()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var neophyte = Stack(scene, "Neophyte");
			var target = FieldOf(scene).GetTileAtIndex(3, 2);

			GameRun.Do("tap SpeedButton", "wait 0.2");
			Assert.True(scene.speedButton.isSelected);
			// The speed mode is kept in PlayerPrefs as 1, which the next battle reads.
			Assert.Equal(1, PlayerPrefs.GetInt(BattleScene.SpeedModeActiveKey, 0));
			Assert.Contains("SpeedButton (-420, -340) sprite button_speed_on", GameRun.Screen());

			// The walk plays at x1.7; the game's time goes back to normal once it is over.
			GameRun.Do("tap Field/Tile 3,2");
			// Time.timeScale is 1.7 while the walk plays; not yet being on the target shows the
			// walk is under way.
			Assert.True(WaitFor(() => Time.timeScale == 1.7f, 1f));
			Assert.NotSame(target, neophyte.tile);
			Assert.True(WaitFor(() => neophyte.tile == target && Time.timeScale == 1f, 2f));

			// The next battle starts with the speed mode on.
			GameRun.Do("tap ExitButton", "wait 1", "tap Yes");
			Assert.True(WaitFor(() => Application.loadedLevelName == "b2_mainmenu"));
			GameRun.Do("wait 0.5");
			// Entered straight from the menu, not through StartBattle, so no GameRun.Start comes
			// between the two battles.
			BattleScene.StartBattle("mission5");
			GameRun.Do("wait 2");
			Assert.Equal("b2_mission5", Application.loadedLevelName);
			// A new scene object, yet its speed button starts selected.
			Assert.NotSame(scene, BattleScene.current);
			Assert.True(BattleScene.current.speedButton.isSelected);
		}

		[Fact]
		public void Tutorial1TeachesMovingAndAttackingAndIsRecordedDone()
		{
			var scene = StartBattle("mission1", tutorial: true);
			GameRun.Do("tap OK");
			// The goblin's scripted walk, then the lessons at the neophyte's turn.
			Assert.True(WaitFor(() => GameRun.Screen().Contains("text \"Tutorial2.Mission1.1\"")));
			Assert.Equal(FieldOf(scene).GetTileAtIndex(4, 2), Stack(scene, "Goblin").tile);
			// Each touch and wait moves the tutorial one message on.
			GameRun.Do("touch 0 300", "wait 1", "touch 0 300", "wait 1", "touch 0 300", "wait 1");
			Assert.Contains("TutorialMessageArrow(Clone)/Text", GameRun.Screen());
			// Only the taught move is accepted.
			GameRun.Do("tap Field/Tile 2,2", "wait 1");
			Assert.Equal(FieldOf(scene).GetTileAtIndex(1, 2), Stack(scene, "Neophyte").tile);
			GameRun.Do("tap Field/Tile 3,2", "wait 2", "touch 0 300", "wait 1", "tap Field/Tile 4,2", "wait 3");
			Assert.Contains("text \"Tutorial2.Mission1.7\"", GameRun.Screen());
			GameRun.Do("touch 0 300", "wait 1", "touch 0 300", "wait 1");

			Assert.Contains("Tutorial2.Mission1", Save.Current.Progress.completedTutorials);
			// Either a goblin died or the top one lost some of its 6 hit points (the figure on the
			// full card).
			Assert.True(Stack(scene, "Goblin").count < Stack(scene, "Goblin").startCount || Stack(scene, "Goblin").hitPoints < 6);
		}

		[Fact]
		public void Tutorials2To4TeachShootingTheSpecialShotAndTheSpell()
		{
			var scene = StartBattle("mission2", tutorial: true, army: ("ArcherIce", 3));
			GameRun.Do("tap OK", "wait 1", "tap OK", "wait 2");
			var wolf = Stack(scene, "Wolf");
			Assert.Equal(FieldOf(scene).GetTileAtIndex(6, 2), wolf.tile);
			GameRun.Do("touch 0 300", "wait 1", "touch 0 300", "wait 1", "touch 0 300", "wait 1", "touch 0 300", "wait 1");
			var before = wolf.totalHitPoints;
			GameRun.Do("tap Field/Tile 6,2", "wait 1");
			Assert.True(wolf.totalHitPoints < before);
			Assert.Contains("Tutorial2.Mission2", Save.Current.Progress.completedTutorials);

			// StartBattle restarts the program, so each mission here begins from a new save slot
			// setup.
			scene = StartBattle("mission3", () => Save.Current.Variables.Data["ArcherIceSpecialEnabled"] = true, tutorial: true, army: ("ArcherIce", 3));
			GameRun.Do("tap OK", "wait 2", "touch 0 300", "wait 1");
			Assert.Contains("text \"Tutorial2.Mission3.2\"", GameRun.Screen());
			GameRun.Do("tap SpecialButton", "wait 1", "tap " + TileName(Stack(scene, "Bandit").tile), "wait 3");
			Assert.Equal(1, Stack(scene, "ArcherIce").creature.specialActions[0].GetChargesLeft());

			scene = StartBattle("mission4", () => Save.Current.Player.AddSpell(Spell.Find("Wizard.IceArrow")), tutorial: true);
			GameRun.Do("tap OK", "wait 1", "tap OK", "wait 2", "touch 0 300", "wait 1", "touch 0 300", "wait 1", "tap RageButton", "wait 2", "touch 0 300", "wait 1");
			Assert.Contains("text \"Tutorial2.Mission4.5\"", GameRun.Screen());
			GameRun.Do("tap Wizard.IceArrow/Spell(Clone)/Cast", "wait 2", "tap " + TileName(Stack(scene, "Goblin").tile), "wait 2");
			Assert.Contains("Tutorial2.Mission4", Save.Current.Progress.completedTutorials);
			// 10 mana minus the Ice Arrow's 3 leaves 7.
			Assert.Equal(7, ((Braveland.Book2.BattlePlayer)scene.userPlayer).mana);
		}

		[Fact]
		public void ACompletedTutorialDoesNotRunAgain()
		{
			// Marking the tutorial done before the battle is what keeps it from starting.
			var scene = StartBattle("mission1", () => Save.Current.Progress.completedTutorials.Add("Tutorial2.Mission1"), tutorial: true);
			GameRun.Do("tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));

			Assert.Null(scene.tutorial);
			Assert.DoesNotContain("TutorialMessage", GameRun.Screen());
		}

		[Fact]
		public void AWonBattlePaysGoldAndXPAndGoesBack()
		{
			var scene = StartBattle("mission3", army: ("ArcherIce", 8));
			GameRun.Do("tap OK");
			var bandit = Stack(scene, "Bandit");
			// At most eight shots, stopping once the bandit is dead.
			for (var i = 0; i < 8 && !bandit.isDead; ++i) {
				Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
				GameRun.Do("tap " + TileName(bandit.tile), "wait 1");
			}
			Assert.True(bandit.isDead);
			Assert.DoesNotContain("Bandit/StackIndication(Clone)/Panel/CountPanel/Count", GameRun.Screen());
			Assert.True(WaitFor(() => GameRun.Screen().Contains("BattleEndPopup/Title (0, 200) text \"Victory!\"")));
			Assert.True(BattleResult.win);
			Assert.True(BattleResult.goldPlus > 0);
			// The gold and XP shown in the result are already in the save.
			Assert.Equal(BattleResult.gold, Save.Current.Player.Gold);
			Assert.Equal(BattleResult.xp, Save.Current.Player.XP);

			GameRun.Do("wait 3", "tap BattleEndPopup/OK");
			Assert.True(WaitFor(() => Application.loadedLevelName == "b2_mainmenu"));
		}

		[Fact]
		public void EscapingAfterTheFirstRoundIsALostBattle()
		{
			var scene = StartBattle("mission5");
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			GameRun.Do("tap DefenseButton");
			Assert.True(WaitFor(() => scene.currentRound == 2 && scene.currentPlayer == scene.userPlayer));

			GameRun.Do("tap ExitButton", "wait 1", "tap Yes");

			Assert.True(WaitFor(() => GameRun.Screen().Contains("text \"Defeat\"")));
			Assert.False(BattleResult.win);
			Assert.Equal(0, BattleResult.goldPlus);
			// A defeat pays no gold but still at least one XP.
			Assert.True(BattleResult.xp >= 1);
		}

		/// <summary>An archer next to an enemy may still shoot anyone in range unless its proximity rule forbids it.</summary>
		[Fact]
		public void ARangedActionNextToAnEnemyFollowsItsProximityRule()
		{
			var scene = StartBattle("mission2", army: ("ArcherIce", 3));
			GameRun.Do("tap OK", "wait 1", "tap OK");
			Assert.True(WaitFor(() => scene.currentPlayer == scene.userPlayer));
			var archer = Stack(scene, "ArcherIce");
			var wolf = Stack(scene, "Wolf");
			var bandit = Stack(scene, "Bandit");
			// The wolf stands beside the archer.
			FieldOf(scene).AssignStackToTile(wolf, FieldOf(scene).GetTileAtIndex(archer.tile.tileX + 1, archer.tile.tileY));
			var shot = (ActionRanged)archer.creature.defaultAction;

			shot.proximity = ActionRangedProximity.None;
			// UpdateState is called after each proximity change so inProximity and availability
			// are worked out again.
			shot.UpdateState();
			Assert.True(shot.inProximity);
			Assert.True(shot.IsAvailable());
			Assert.True(shot.CanTarget(bandit.tile));

			// With proximity Disallowed, an enemy beside the archer makes the shot unavailable and
			// gives a reason to show.
			shot.proximity = ActionRangedProximity.Disallowed;
			shot.UpdateState();
			Assert.False(shot.IsAvailable());
			Assert.True(shot.HasAvailabilityDescription());
		}
	}
}
