/*
 * Runs the first battle tutorial as a coroutine of tutorial states. It finds the player's neophyte
 * stack, makes the goblin move to goblinTarget and end its turn, then guides the player to move
 * the neophyte to neophyteTarget and act on goblinTarget. Localized message bubbles are shown
 * between these steps. Each yield hands one state to the caller, which resumes the sequence after
 * that state completes.
 */
using System.Collections.Generic;
using Braveland.GameData;
using PixelPizza;
using UnityEngine;

namespace Braveland.Book2 {
  public class BattleTutorial1 : BattleTutorialLogic {
    public CreatureMetadata neophyteType;
    public Creature goblin;
    public FieldTile goblinTarget;
    public FieldTile neophyteTarget;

    public override IEnumerator<BattleTutorialState> Logic() {
      CreatureStack neophyte = null;
      // Takes the first alive stack whose creature class name equals neophyteType's; any later
      // stacks of the same class are ignored.
      for (int i = 0; i < scene.userPlayer.aliveArmy.Count; i++) {
        var creature = scene.userPlayer.aliveArmy[i];
        if (creature.creature.metadata.className == neophyteType.className) {
          neophyte = creature;
          break;
        }
      }
      // Without a matching stack the tutorial ends before any scripted move, so the goblin is
      // never driven.
      if (neophyte == null)
        yield break;
      
      // The goblin's scripted move and end of turn run first, so it already stands on goblinTarget
      // when the player is later told to act there.
      yield return BattleTutorial.SkipUntil(goblin.stack);
      yield return BattleTutorial.Command(BattleTutorialCommand.Move, goblinTarget);
      yield return BattleTutorial.Command(BattleTutorialCommand.EndTurn);
      yield return BattleTutorial.SkipUntil(neophyte, BattleTutorialPhase.SelectStart);

      BattleTutorialMessageCorner msg = scene.ShowTutorialMessageWaitLocalized(neophyte.tile, "Tutorial2.Mission1.1", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.1"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageWaitLocalized(neophyte.tile, "Tutorial2.Mission1.2", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.2"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageWaitLocalized(neophyteTarget, "Tutorial2.Mission1.3", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.3"));
      yield return msg.WaitTutorial(180);
      // The arrow bubble stays open while WaitForUser blocks until the player moves onto
      // neophyteTarget; it is closed only after that move.
      msg = scene.ShowTutorialMessageArrowLocalized(neophyteTarget, "Tutorial2.Mission1.4", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.4"));
      yield return BattleTutorial.WaitForUser(BattleTutorialCommand.Move, neophyteTarget, true);
      msg.Close();

      yield return BattleTutorial.SkipUntil(neophyte, BattleTutorialPhase.SelectStart);

      msg = scene.ShowTutorialMessageWaitLocalized(goblinTarget, "Tutorial2.Mission1.5", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.5"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageArrowLocalized(goblinTarget, "Tutorial2.Mission1.6", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.6"));
      yield return BattleTutorial.WaitForUser(BattleTutorialCommand.Action, goblinTarget, true);
      msg.Close();

      // The goblin object may be gone or its stack dead after the player's action; the last two
      // bubbles are anchored on its tile, so they are skipped in that case.
      if (!goblin || goblin.stack.isDead)
        yield break;

      yield return BattleTutorial.SkipUntil(neophyte, BattleTutorialPhase.SelectStart);

      msg = scene.ShowTutorialMessageWaitLocalized(goblin.stack.tile, "Tutorial2.Mission1.7", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.7"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageWaitLocalized(goblin.stack.tile, "Tutorial2.Mission1.8", BattleTutorialLogic.GetMessage("Tutorial2.Mission1.8"));
      yield return msg.WaitTutorial(180);
    }
  }
}
