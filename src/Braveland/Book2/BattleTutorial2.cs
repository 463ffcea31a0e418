/*
 * Runs the second battle tutorial: it finds the player's archer stack, makes the wolf move to
 * wolfTarget and end its turn, explains ranged play with bubbles at the archer and at centerTile,
 * then waits until the player acts on the wolf's tile.
 */
using System.Collections.Generic;
using Braveland.GameData;
using PixelPizza;
using UnityEngine;

namespace Braveland.Book2 {
  public class BattleTutorial2 : BattleTutorialLogic {
    public CreatureMetadata archerType;
    public Creature wolf;
    public Creature bandit;
    public FieldTile wolfTarget;
    public FieldTile centerTile;

    public override IEnumerator<BattleTutorialState> Logic() {
      CreatureStack archer = null;
      for (int i = 0; i < scene.userPlayer.aliveArmy.Count; i++) {
        var creature = scene.userPlayer.aliveArmy[i];
        // Takes the first alive stack whose class name matches archerType; if none is found the
        // tutorial stops at once.
        if (creature.creature.metadata.className == archerType.className) {
          archer = creature;
          break;
        }
      }
      if (archer == null)
        yield break;
      
      // The wolf moves before any message appears, so later bubbles point at the tile it ended on.
      yield return BattleTutorial.SkipUntil(wolf.stack);
      yield return BattleTutorial.Command(BattleTutorialCommand.Move, wolfTarget);
      yield return BattleTutorial.Command(BattleTutorialCommand.EndTurn);
      yield return BattleTutorial.SkipUntil(archer, BattleTutorialPhase.SelectStart);
      
      BattleTutorialMessageCorner msg = scene.ShowTutorialMessageWaitLocalized(archer.tile, "Tutorial2.Mission2.1", BattleTutorialLogic.GetMessage("Tutorial2.Mission2.1"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageCenterLocalized(centerTile, "Tutorial2.Mission2.2", BattleTutorialLogic.GetMessage("Tutorial2.Mission2.2"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageCenterLocalized(centerTile, "Tutorial2.Mission2.3", BattleTutorialLogic.GetMessage("Tutorial2.Mission2.3"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageCenterLocalized(centerTile, "Tutorial2.Mission2.4", BattleTutorialLogic.GetMessage("Tutorial2.Mission2.4"));
      yield return msg.WaitTutorial(180);
      msg = scene.ShowTutorialMessageArrowLocalized(wolf.stack.tile, "Tutorial2.Mission2.5", BattleTutorialLogic.GetMessage("Tutorial2.Mission2.5"));
      // The arrow is flipped to the right side before the wait, and it stays open until the player
      // acts on the wolf's tile.
      msg.right = true;
      yield return BattleTutorial.WaitForUser(BattleTutorialCommand.Action, wolf.stack.tile, true);
      msg.Close();
    }
  }
}
