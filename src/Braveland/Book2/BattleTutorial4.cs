/*
 * Teaches casting a spell from the rage button. It runs only if the saved player owns a spell
 * whose class name matches `spell` and the user player is a BattlePlayer. It waits for the
 * player's turn, points at the rage button until the spell popup opens, then points at the spell's
 * slot until that spell is chosen. If the target is still alive, an arrow then waits for the cast
 * on its tile. The three nested states decide when each wait ends by inspecting the scene and the
 * current phase.
 */
using System.Collections.Generic;
using Braveland.GameData;
using PixelPizza;
using UnityEngine;

namespace Braveland.Book2 {
  public class BattleTutorial4 : BattleTutorialLogic {
    public Spell spell;
    public Creature target;

    public override IEnumerator<BattleTutorialState> Logic() {
      bool found = false;
      // Null entries and entries without a spell are skipped; the search stops at the first
      // matching class name.
      foreach (PlayerSpell p in Save.Current.Player.Spells) {
        if (p == null || p.Spell == null) {
          continue;
        }
        if (p.Spell.className == spell.className) {
          found = true;
          break;
        }
      }
      if (!found)
        yield break;
      
      BattlePlayer player = scene.userPlayer as BattlePlayer;
      if (!player)
        yield break;
      
      // Blocks until a stack on the player's side reaches SelectStart, so the bubbles never show
      // during an enemy turn.
      yield return new WaitForUserState();
      yield return BattleTutorial.Wait(0.5F);
      
      Vector3 pos = scene.rageButton.transform.position;
      BattleTutorialMessageCorner msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageWaitPrototype, pos, "Tutorial2.Mission4.1", BattleTutorialLogic.GetMessage("Tutorial2.Mission4.1"));
      msg.down = true;
      msg.right = true;
      yield return msg.WaitTutorial(180);
      msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageWaitPrototype, pos, "Tutorial2.Mission4.2", BattleTutorialLogic.GetMessage("Tutorial2.Mission4.2"));
      msg.down = true;
      msg.right = true;
      yield return msg.WaitTutorial(180);
      msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageArrowPrototype, pos, "Tutorial2.Mission4.3", BattleTutorialLogic.GetMessage("Tutorial2.Mission4.3"));
      msg.down = true;
      msg.right = true;
      // The arrow stays open until the spells popup opens; during this wait each SelectEnd clears
      // the scene's player action.
      yield return new WaitForOpenSpellsState();
      msg.Close();
      
      yield return BattleTutorial.Wait(0.5F);
      // pos is overwritten with the position of the spell's slot in the open popup, so the next
      // bubbles point at the spell rather than at the button.
      player.currentSpellsPopup.GetSpellPosition(spell, out pos);
      msg = (BattleTutorialMessageCorner) scene.ShowTutorialMessageLocalized(scene.tutorialMessageWaitPrototype, pos, "Tutorial2.Mission4.4", BattleTutorialLogic.GetMessage("Tutorial2.Mission4.4"));
      yield return msg.WaitTutorial(180);
      // The arrow result is stored in a corner-typed variable, which compiles only because the
      // arrow type is assignable to it.
      msg = (BattleTutorialMessageArrow) scene.ShowTutorialMessageLocalized(scene.tutorialMessageArrowPrototype, pos, "Tutorial2.Mission4.5", BattleTutorialLogic.GetMessage("Tutorial2.Mission4.5"));
      yield return new WaitForSpellSelectState {spell = spell};
      msg.Close();

      // The cast prompt is skipped if the target stack has already died.
      if (!target.stack.isDead) {
        msg = scene.ShowTutorialMessageArrowLocalized(target.stack.tile, "Tutorial2.Mission4.6", BattleTutorialLogic.GetMessage("Tutorial2.Mission4.6"), true);
        msg.right = true;
        yield return BattleTutorial.WaitUntil(scene.currentStack, BattleTutorialPhase.SelectStart);
        yield return BattleTutorial.WaitForUser(BattleTutorialCommand.Action, target.stack.tile, true);
        msg.Close();
      }
    }

    private class WaitForUserState : BattleTutorialState {
      public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {
        // Done only when there is a current stack, it belongs to PlayerSide.Player, and the phase
        // is SelectStart; the method itself always returns false.
        done = scene.currentStack != null && scene.currentStack.player.side == PlayerSide.Player && phase == BattleTutorialPhase.SelectStart;
        return false;
      }
    }

    private class WaitForOpenSpellsState : BattleTutorialState {
      public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {
        // Resets the scene's player action to None at each SelectEnd while waiting; the wait
        // finishes at SpecialPopupStart.
        if (phase == BattleTutorialPhase.SelectEnd)
          scene.playerAction = BattleScenePlayerAction.None;
        if (phase == BattleTutorialPhase.SpecialPopupStart) {
          done = true;
          return false;
        }
        done = false;
        return false;
      }
    }

    private class WaitForSpellSelectState : BattleTutorialState {
      public Spell spell;
      public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {
        BattlePlayer player = scene.userPlayer as BattlePlayer;
        if (player && phase == BattleTutorialPhase.SpecialPopupEnd) {
          // The check is a prefix match, so a selected class name such as "FooX" counts for a
          // tutorial spell "Foo"; any other choice, or none, sets skipPhase and keeps the state
          // waiting.
          if (player.currentSpellsPopup.selectedSpell == null || !player.currentSpellsPopup.selectedSpell.className.StartsWith(spell.className)) {
            scene.skipPhase = true;
            done = false;
            return false;
          }
          
          done = true;
          return false;
        }
        done = false;
        return false;
      }
    }
  }
}
