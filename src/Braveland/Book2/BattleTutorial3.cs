/*
 * Teaches the archer's special action. Once the archer's turn starts, bubbles anchored at the
 * special button explain it and wait until the player selects it. An arrow then points at the
 * enemy until the player acts on its tile. A last bubble is shown on the archer's next turn.
 */
using System.Collections.Generic;
using Braveland.GameData;
using PixelPizza;
using UnityEngine;

namespace Braveland.Book2 {
  public class BattleTutorial3 : BattleTutorialLogic {
    public CreatureMetadata archerType;
    public Creature enemy;

    public override IEnumerator<BattleTutorialState> Logic() {
      CreatureStack archer = null;
      for (int i = 0; i < scene.userPlayer.aliveArmy.Count; i++) {
        var creature = scene.userPlayer.aliveArmy[i];
        if (creature.creature.metadata.className == archerType.className) {
          archer = creature;
          break;
        }
      }
      // Also stops when the archer's first special action is locked; this reads specialActions[0],
      // so the archer must have at least one special action.
      if (archer == null || archer.creature.specialActions[0].isLocked)
        yield break;

      yield return BattleTutorial.SkipUntil(archer, BattleTutorialPhase.SelectStart);
      // A one-unit wait follows the start of the archer's turn before the first bubble appears.
      yield return BattleTutorial.Wait(1);
      // Bubbles at the special button use a world position rather than a tile, so the prototype is
      // passed in directly and the result is cast to the corner type.
      BattleTutorialMessageCorner msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageWaitPrototype, scene.specialButton.transform.position, "Tutorial2.Mission3.1", BattleTutorialLogic.GetMessage("Tutorial2.Mission3.1"));
      msg.down = true;
      yield return msg.WaitTutorial(180);
      msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageArrowPrototype, scene.specialButton.transform.position, "Tutorial2.Mission3.2", BattleTutorialLogic.GetMessage("Tutorial2.Mission3.2"));
      msg.down = true;
      yield return BattleTutorial.WaitForUser(BattleTutorialCommand.SelectSpecial);
      msg.Close();

      msg = scene.ShowTutorialMessageArrowLocalized(enemy.stack.tile, "Tutorial2.Mission3.3", BattleTutorialLogic.GetMessage("Tutorial2.Mission3.3"));
      msg.right = true;
      yield return BattleTutorial.WaitForUser(BattleTutorialCommand.Action, enemy.stack.tile, true);
      msg.Close();
      // The last bubble waits for the archer's next selection start, so it appears only after the
      // special action has played out.
      yield return BattleTutorial.WaitUntil(archer, BattleTutorialPhase.SelectStart);

      msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageWaitPrototype, scene.specialButton.transform.position, "Tutorial2.Mission3.4", BattleTutorialLogic.GetMessage("Tutorial2.Mission3.4"));
      msg.down = true;
      yield return msg.WaitTutorial(180);
    }
  }
}
