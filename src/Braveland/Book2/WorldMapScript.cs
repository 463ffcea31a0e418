/*
 * Book 2 world-map story scenes, each written as a coroutine (IEnumerator). Most scenes open a
 * chat through the inherited map, yield their spoken lines one after another and close the chat
 * before applying any effect, so the player sees the dialog first and the reward afterwards.
 * Effects go through shared state. The current player and Save.Current are changed and then Store
 * is called, while items, spells and followers are granted by yielding the inherited AddItem,
 * AddSpell and JoinCommon coroutines. Some scenes also switch node scripts or whole nodes on,
 * report achievements, set save variables such as the branch flags, or call Cancel on the event
 * when the player declines or cannot pay. The final boss outro records game completion and loads
 * an ending screen chosen by the player's answer.
 */
namespace Braveland.Book2
{
  using System;
  using System.Collections.Generic;
  using System.Collections;
  using UnityEngine;
  using RalteNex;
  using RalteNex.IRate;
  using Braveland.GameData;

  /// <summary>
  /// Derives from the global-namespace WorldMapScript. map, JoinCommon, AddItem, AddSpell and
  /// attributeRewardsBundle are used without being declared here, so they are members of that base
  /// class. Every scene below relies on them.
  /// </summary>
  public class WorldMapScript : global::WorldMapScript
  {
    /// <summary>
    /// Sprite bundle that this class passes to map.ShowReward for its "book" and
    /// "good_spirit_powerup_big" reward images. Nothing in this class assigns it, so it must be set
    /// from outside before those rewards are shown.
    /// </summary>
    public PPSpriteBundle imagesBundle;

    /// <summary>
    /// Opening scene. It makes sure the player owns and wields the starting staff, plays the
    /// opening dialog, and then turns on the tutorial arrow of node "10_0_1" to start the arrow
    /// hand-off that later scenes continue.
    /// </summary>
    IEnumerator ChatIntro()
    {
      var player = GameData.Player.Current;
      // Item.Find may return nothing, and the first operand of the condition below guards against
      // that. With no staff found, the grant is skipped entirely and only the dialog runs.
      var staff = Item.Find("WeaponWStaffSimple");
      // The staff is granted only when all three tests pass: it was found, no non-null inventory
      // entry already holds it, and its equipment slot is empty. Example: a save whose inventory
      // already lists the staff, or whose weapon slot holds any other item, gets nothing, so
      // running the intro again cannot duplicate the staff or replace a chosen weapon.
      if (staff && !player.Items.Exists(x => x != null && x.Item == staff) && !player.GetEquippedItem(staff.slot))
      {
        // The item is added, equipped and stored before the first yield. The grant is therefore
        // saved before any line of dialog is spoken.
        player.Items.Add(new PlayerItem { Item = staff });
        player.SetEquippedItem(staff.slot, staff);
        Save.Current.Store();
      }
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.Intro.1"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH1.Intro.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.Intro.3"));
      yield return chat.Close();

      // The arrow is enabled only after the chat has closed. FindScript can come back empty, so
      // the result is tested before isEnabled is set.
      var arrow = map.FindScript("10_0_1", "TutorialArrow");
      if (arrow)
        arrow.isEnabled = true;
    }

    /// <summary>
    /// Follower-join scene that also moves the tutorial arrow. This node's own arrow is turned off
    /// first, the dialog and join run, and only then is the arrow on node "10_1" turned on. At most
    /// one of these two arrows is enabled at any moment of the scene.
    /// </summary>
    IEnumerator ChatH1JoinNeophyte(NodeEvent e)
    {
      NodeScript arrow;
      // scripts is looked up by key with TryGetValue, so a node without a "TutorialArrow" entry
      // skips the step instead of failing.
      if (e.node.scripts.TryGetValue("TutorialArrow", out arrow))
        arrow.isEnabled = false;

      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.JoinNeophyte.1"));
      yield return chat.SpeakRight("face_neophyte2", Localization.GetMessage("B2ChatH1.JoinNeophyte.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.JoinNeophyte.3"));
      yield return chat.SpeakRight("face_neophyte", Localization.GetMessage("B2ChatH1.JoinNeophyte.4"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.JoinNeophyte.5"));
      yield return chat.Close();

      // The first-follower achievement is reported after the chat closes and before JoinCommon is
      // yielded, so it does not depend on anything JoinCommon does.
      AchievementManager.ReportAchievement("first_follower");
      // JoinCommon receives the creature id "Neophyte", the number 3 and the localized closing
      // line. The join itself is inherited behaviour, and this scene waits on it before touching
      // the next arrow.
      yield return JoinCommon("Neophyte", 3, Localization.GetMessage("B2ChatH1.JoinNeophyte.6"));

      // The same local is reused for the next node's arrow. map.FindScript is used here because
      // the target is another node, while the lookup above used the event's own node.
      arrow = map.FindScript("10_1", "TutorialArrow");
      if (arrow)
        arrow.isEnabled = true;
    }

    /// <summary>
    /// Pre-battle scene for the first fight. It switches off the arrow on its own node the same way
    /// as the join scene, but it does not enable any further arrow.
    /// </summary>
    IEnumerator ChatH1FirstBattle(NodeEvent e)
    {
      NodeScript arrow;
      if (e.node.scripts.TryGetValue("TutorialArrow", out arrow))
        arrow.isEnabled = false;

      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FirstBattle.1"));
      yield return chat.SpeakRight("face_goblin_young", Localization.GetMessage("B2ChatH1.FirstBattle.2"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.FirstBattle.3"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.FirstBattle.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// Post-battle dialog with no side effects. The chat is closed before the coroutine ends.
    /// </summary>
    IEnumerator ChatH1FirstBattleOutro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.FirstBattleOutro.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FirstBattleOutro.2"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.FirstBattleOutro.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog and then a follower join. JoinCommon is yielded only after Close, so the join starts
    /// with no chat open.
    /// </summary>
    IEnumerator ChatH1JoinArcherIce(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer_ice", Localization.GetMessage("B2ChatH1.JoinArcherIce.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.JoinArcherIce.2"));

      yield return chat.SpeakRight("face_archer_ice", Localization.GetMessage("B2ChatH1.JoinArcherIce.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.JoinArcherIce.4"));
      yield return chat.SpeakRight("face_archer_ice", Localization.GetMessage("B2ChatH1.JoinArcherIce.5"));
      yield return chat.Close();

      // Same JoinCommon call shape as the other join scenes: creature id, the number 3 and a
      // localized line.
      yield return JoinCommon("ArcherIce", 3, Localization.GetMessage("B2ChatH1.JoinArcherIce.6"));
    }

    /// <summary>
    /// Pre-battle dialog only. It changes no state and grants nothing.
    /// </summary>
    IEnumerator ChatH1FirstArcherBattle(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("B2ChatH1.FirstArcherBattle.1"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatH1.FirstArcherBattle.2"));
      yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("B2ChatH1.FirstArcherBattle.3"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.FirstArcherBattle.4"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FirstArcherBattle.5"));
      yield return chat.Close();
    }

    /// <summary>
    /// Unlocks three map nodes by setting isEnabled on each one. FindNode's result is dereferenced
    /// directly, so each of the three ids must resolve to a node on the loaded map.
    /// </summary>
    void ActionH1FirstHire(ShopItem item)
    {
      map.FindNode("10_4_2").isEnabled = true;
      map.FindNode("10_4_3").isEnabled = true;
      map.FindNode("10_5").isEnabled = true;
    }

    /// <summary>
    /// Reward scene. After the dialog it enables the ice archer's special ability through a save
    /// variable, stores, re-checks achievements and finally shows the ability's icon as a reward.
    /// </summary>
    IEnumerator ChatH1FoundIceArrows(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatH1.FoundIceArrows.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FoundIceArrows.2"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatH1.FoundIceArrows.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FoundIceArrows.4"));
      yield return chat.Close();

      // The flag is written into the save's variable table and stored before
      // AchievementHelper.CheckVariables runs, so the new value is already in place for that
      // check. Swapping these steps would run the check against the old variables.
      Save.Current.Variables.Data["ArcherIceSpecialEnabled"] = true;
      Save.Current.Store();
      AchievementHelper.CheckVariables();

      // The first special action of the ArcherIce creature is read only for its icon bundle and
      // sprite. The metadata must exist and list at least one special action, or this indexing
      // fails before the reward appears.
      var ability = CreatureMetadata.Find("ArcherIce").creature.specialActions[0];
      // string.Empty is passed as the reward's text argument, while the ability's icon supplies
      // the picture.
      yield return map.ShowReward(Localization.GetMessage("B2ChatH1.FoundIceArrows.5"), ability.iconSpriteBundle, ability.iconSprite, string.Empty);
    }

    /// <summary>
    /// Pre-battle dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH1FirstGhosts(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_ghost", Localization.GetMessage("B2ChatH1.FirstGhosts.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.FirstGhosts.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FirstGhosts.3"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatH1.FirstGhosts.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// Post-battle dialog only. Nothing is granted here.
    /// </summary>
    IEnumerator ChatH1FirstGhostsOutro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FirstGhostsOutro.1"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatH1.FirstGhostsOutro.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.FirstGhostsOutro.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog followed by the smith joining through JoinCommon with the number 3, the same as the
    /// other follower scenes.
    /// </summary>
    IEnumerator ChatH1JoinSmith(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_smith", Localization.GetMessage("B2ChatH1.JoinSmith.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.JoinSmith.2"));

      yield return chat.SpeakRight("face_smith", Localization.GetMessage("B2ChatH1.JoinSmith.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.JoinSmith.4"));
      yield return chat.SpeakRight("face_smith", Localization.GetMessage("B2ChatH1.JoinSmith.5"));
      yield return chat.Close();

      yield return JoinCommon("Smith", 3, Localization.GetMessage("B2ChatH1.JoinSmith.6"));
    }

    /// <summary>
    /// Dialog only. The bandit and the hero alternate sides, and no reward or state change follows.
    /// </summary>
    IEnumerator ChatH1ArcherBandit(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("B2ChatH1.ArcherBandit.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.ArcherBandit.2"));

      yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("B2ChatH1.ArcherBandit.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.ArcherBandit.4"));
      yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("B2ChatH1.ArcherBandit.5"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.ArcherBandit.6"));
      yield return chat.Close();
    }

    /// <summary>
    /// Short two-line dialog with no side effects.
    /// </summary>
    IEnumerator ChatH1InIceCamp(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatH1.InIceCamp.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.InIceCamp.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Takes no event argument, unlike most scenes above. It only plays two lines before the
    /// winter-road choice.
    /// </summary>
    IEnumerator ChatH1ChooseWinterRoad()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.ChooseWinterRoad.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatH1.ChooseWinterRoad.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Runs when the winter-road fork is chosen. It stages a timed avalanche by playing a sound,
    /// shaking the view, triggering the fork's effect part-way through, and then playing one
    /// closing line.
    /// </summary>
    IEnumerator ChatH1ChooseWinterRoadSelect(ForkEvent e)
    {
      // showEffectManual is set before the first yield. The fork's effect is then triggered by the
      // explicit e.ShowEffect call below, at the chosen moment of the shake.
      e.showEffectManual = true;
      // The sound is requested, and the loop below waits one frame at a time while the sound
      // manager reports that it is still loading. PlaySound is therefore only reached once loading
      // has finished.
      var sound = PPSoundManager.current.RequestSound("map2_avalanche");
      while (PPSoundManager.current.isLoading)
        yield return null;
      PPSoundManager.current.PlaySound(sound);
      // Timeline: the shake starts together with the sound, the fork's effect shows 0.5 s in, and
      // the shake stops at 1.5 s, before the chat opens. Changing either wait shifts the effect
      // relative to the shake.
      map.view.Shake(8, 8);
      yield return new WaitForSeconds(.5f);
      e.ShowEffect();
      yield return new WaitForSeconds(1f);
      map.view.StopShake();

      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.ChooseWinterRoadSelect.1"));
      yield return chat.Close();
      // Releases the sound obtained by RequestSound above. The release comes after the closing
      // chat, so the sound stays held for the whole scene.
      PPSoundManager.current.ReleaseSound(sound);
    }

    /// <summary>
    /// Pre-battle dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH1Golem(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_golem", Localization.GetMessage("B2ChatH1.Golem.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.Golem.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// After the dialog closes, the WeaponWStaffEvilfighter item is granted by yielding the
    /// inherited AddItem with a localized line.
    /// </summary>
    IEnumerator ChatH1GolemOutro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.GolemOutro.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.GolemOutro.2"));
      yield return chat.Close();

      yield return AddItem("WeaponWStaffEvilfighter", Localization.GetMessage("B2ChatH1.GolemOutro.3"));
    }

    /// <summary>
    /// Pre-battle dialog only. Three companions answer the wolf in turn, and nothing else changes.
    /// </summary>
    IEnumerator ChatH1WolfBlack(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_wolf_snow", Localization.GetMessage("B2ChatH1.WolfBlack.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.WolfBlack.2"));

      yield return chat.SpeakLeft("face_neophyte2", Localization.GetMessage("B2ChatH1.WolfBlack.3"));

      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatH1.WolfBlack.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// The dialog closes before AddItem grants ArmorWHood, so the item step always follows the
    /// chat.
    /// </summary>
    IEnumerator ChatH1WolfBlackOutro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.WolfBlackOutro.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.WolfBlackOutro.2"));
      yield return chat.Close();

      yield return AddItem("ArmorWHood", Localization.GetMessage("B2ChatH1.WolfBlackOutro.3"));
    }

    /// <summary>
    /// Dialog only. No event data is read and no state is changed.
    /// </summary>
    IEnumerator ChatH1Assasin(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_assasin", Localization.GetMessage("B2ChatH1.Assasin.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.Assasin.2"));

      yield return chat.SpeakRight("face_assasin", Localization.GetMessage("B2ChatH1.Assasin.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.Assasin.4"));
      yield return chat.SpeakRight("face_assasin", Localization.GetMessage("B2ChatH1.Assasin.5"));
      yield return chat.Close();
    }

    /// <summary>
    /// Pre-boss dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH1Boss(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_yeti", Localization.GetMessage("B2ChatH1.Boss.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH1.Boss.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.Boss.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Ice boss outro. The order is: report the achievement at once, play the librarian dialog,
    /// grant the IceArrow spell, set and store the enableIceBranch flag, and finally ask
    /// IRateManager to try showing its prompt.
    /// </summary>
    IEnumerator ChatH1BossOutro(NodeEvent e)
    {
      // The achievement is reported before any yield, so it goes out on the very first step of the
      // scene, ahead of the dialog.
      AchievementManager.ReportAchievement("yeti_dead");

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH1.BossOutro.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.BossOutro.2"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH1.BossOutro.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH1.BossOutro.4"));

      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH1.BossOutro.5"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH1.BossOutro.6"));
      yield return chat.Close();

      yield return AddSpell("Wizard.IceArrow", Localization.GetMessage("B2ChatH1.BossOutro.7"));
      // The branch flag is set only after AddSpell has been yielded, and it is stored straight
      // away. The TryShow call that follows therefore comes after the save is written.
      Save.Current.Variables.Data["enableIceBranch"] = true;
      Save.Current.Store();
      IRateManager.current.TryShow();
    }

    /// <summary>
    /// Dialog only. It uses the B2ChatS1 message keys, and all three lines come from the same
    /// speaker.
    /// </summary>
    IEnumerator ChatH1ZZZAcademyMage()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatS1.AcademyMage.1"));
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatS1.AcademyMage.2"));
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatS1.AcademyMage.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Optional event with a yes/no prompt. Declining cancels the event; otherwise the chest visual
    /// opens, a short dialog plays and a follower joins.
    /// </summary>
    IEnumerator ChatH1ZZZChestWithQuestion(CustomEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS1.ChestWithQuestion.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS1.ChestWithQuestion.2"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS1.ChestWithQuestion.3"));
      yield return chat.Close();

      // The prompt is created with 20f and a localized question, and its result is read only after
      // WaitForResult completes. Only PromptPopupResult.No cancels the event and ends the
      // coroutine. Any other result continues into the reward path.
      var popup = PromptPopup.Create(20f, Localization.GetMessage("B2ChatS1.ChestWithQuestion.4"));
      yield return popup.WaitForResult();
      if (popup.result == PromptPopupResult.No)
      {
        e.Cancel();
        yield break;
      }
      // FindScript can return nothing, so ChestVisual is enabled only when the node has one.
      var chest = e.node.FindScript("ChestVisual");
      if (chest)
        chest.isEnabled = true;

      // A second chat is opened because the first one was closed before the prompt. SpeakEmpty
      // shows a line with no portrait.
      chat = map.OpenChat();
      yield return chat.SpeakEmpty(Localization.GetMessage("B2ChatS1.ChestWithQuestion.5"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS1.ChestWithQuestion.6"));
      yield return chat.SpeakRight("face_neophyte3", Localization.GetMessage("B2ChatS1.ChestWithQuestion.7"));
      yield return chat.Close();

      // JoinCommon is called with the number 1 here, where the main join scenes pass 3.
      yield return JoinCommon("Neophyte", 1, Localization.GetMessage("B2ChatS1.ChestWithQuestion.8"));
    }

    /// <summary>
    /// Single-line dialog with no side effects.
    /// </summary>
    IEnumerator ChatH1ZZZDungeon()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatS1.Dungeon.1"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, using the B2ChatS1 message keys.
    /// </summary>
    IEnumerator ChatH1ZZZFirstBookShop()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_healer", Localization.GetMessage("B2ChatS1.FirstBookShop.1"));
      yield return chat.SpeakRight("face_healer", Localization.GetMessage("B2ChatS1.FirstBookShop.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS1.FirstBookShop.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no rewards or state changes.
    /// </summary>
    IEnumerator ChatH1ZZZGoblinBeginning()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_ice", Localization.GetMessage("B2ChatS1.GoblinBeginning.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS1.GoblinBeginning.2"));
      yield return chat.SpeakRight("face_goblin_ice", Localization.GetMessage("B2ChatS1.GoblinBeginning.3"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatS1.GoblinBeginning.4"));
      yield return chat.SpeakRight("face_goblin_ice", Localization.GetMessage("B2ChatS1.GoblinBeginning.5"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. The smith and the ice archer alternate lines.
    /// </summary>
    IEnumerator ChatH1ZZZAnotherGhosts()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS1.AnotherGhosts.1"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatS1.AnotherGhosts.2"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS1.AnotherGhosts.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Two lines from the smith, and nothing else happens.
    /// </summary>
    IEnumerator ChatH1ZZZShopSmith()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_smith", Localization.GetMessage("B2ChatS1.ShopSmith.1"));
      yield return chat.SpeakRight("face_smith", Localization.GetMessage("B2ChatS1.ShopSmith.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH1ZZZGuardianIce()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("B2ChatS1.GuardianIce.1"));
      yield return chat.SpeakRight("face_guardian_snow", Localization.GetMessage("B2ChatS1.GuardianIce.2"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS1.GuardianIce.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Grants WeaponWSphere and then switches on the node's ChestVisual. FindScript's result is
    /// used directly here, so the node must carry a ChestVisual script.
    /// </summary>
    IEnumerator ChatH1ZZZGuardedStatue(CustomEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS1.GuardedStatue.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS1.GuardedStatue.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS1.GuardedStatue.3"));
      yield return chat.Close();

      yield return AddItem("WeaponWSphere", Localization.GetMessage("B2ChatS1.GuardedStatue.4"));
      e.node.FindScript("ChestVisual").isEnabled = true;

      // A fresh chat is needed because the first was closed before AddItem ran.
      chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS1.GuardedStatue.5"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. Only right-side speakers appear.
    /// </summary>
    IEnumerator ChatH1ZZZBanditsOnShop()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_bandit", Localization.GetMessage("B2ChatS1.BanditsOnShop.1"));
      yield return chat.SpeakRight("face_bandit", Localization.GetMessage("B2ChatS1.BanditsOnShop.2"));
      yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("B2ChatS1.BanditsOnShop.3"));
      yield return chat.SpeakRight("face_bandit", Localization.GetMessage("B2ChatS1.BanditsOnShop.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH1ZZZShopMagicItems()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_peasant_2", Localization.GetMessage("B2ChatS1.ShopMagicItems.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS1.ShopMagicItems.2"));
      yield return chat.SpeakRight("face_peasant_2", Localization.GetMessage("B2ChatS1.ShopMagicItems.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. It opens the B2ChatH2 set of message keys.
    /// </summary>
    IEnumerator ChatH2EvilBandit()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatH2.EvilBandit.1"));
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatH2.EvilBandit.2"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatH2.EvilBandit.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog followed by JoinCommon for "Monk" with the number 3.
    /// </summary>
    IEnumerator ChatH2JoinMonk()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatH2.JoinMonk.1"));
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatH2.JoinMonk.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.JoinMonk.3"));
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatH2.JoinMonk.4"));
      yield return chat.Close();

      yield return JoinCommon("Monk", 3, Localization.GetMessage("B2ChatH2.JoinMonk.5"));
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH2NatureTempleIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_monk", Localization.GetMessage("B2ChatH2.NatureTempleIntro.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.NatureTempleIntro.2"));
      yield return chat.SpeakLeft("face_monk", Localization.GetMessage("B2ChatH2.NatureTempleIntro.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Nature temple outro. It plays the spirit dialog, reveals the forest visual, pauses, and then
    /// grants the NatureConcentration spell and stores the enableNatureBranch flag.
    /// </summary>
    IEnumerator ChatH2NatureTempleOutro(BattleEvent e)
    {
      // processManual is set before the first yield, so it is already in effect the first time the
      // coroutine suspends.
      e.processManual = true;

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_good_spirit", Localization.GetMessage("B2ChatH2.NatureTempleOutro.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatH2.NatureTempleOutro.2"));
      yield return chat.SpeakRight("face_good_spirit", Localization.GetMessage("B2ChatH2.NatureTempleOutro.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.NatureTempleOutro.4"));
      yield return chat.SpeakRight("face_good_spirit", Localization.GetMessage("B2ChatH2.NatureTempleOutro.5"));
      yield return chat.SpeakRight("face_good_spirit", Localization.GetMessage("B2ChatH2.NatureTempleOutro.6"));
      yield return chat.Close();

      // ForestVisual is enabled right after the first chat closes, and the one-second wait follows
      // it before the next chat. The node must carry this script, since the result is used without
      // a check.
      e.node.FindScript("ForestVisual").isEnabled = true;
      yield return new WaitForSeconds(1f);

      chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.NatureTempleOutro.7"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.NatureTempleOutro.8"));
      yield return chat.Close();

      yield return AddSpell("Wizard.NatureConcentration", Localization.GetMessage("B2ChatH2.NatureTempleOutro.9"));
      // The branch flag is set and stored only after the spell has been granted.
      Save.Current.Variables.Data["enableNatureBranch"] = true;
      Save.Current.Store();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH2GoblinBeerGuard()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_beer", Localization.GetMessage("B2ChatH2.GoblinBeerGuard.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.GoblinBeerGuard.2"));
      yield return chat.SpeakRight("face_goblin_beer", Localization.GetMessage("B2ChatH2.GoblinBeerGuard.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Optional offer with a yes/no prompt. On No the goblin speaks once more and an achievement is
    /// reported. On any other result BeltWObstinancy is granted and two more lines follow.
    /// </summary>
    IEnumerator ChatH2GoblinShopPromoter(CustomEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.1"));
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.2"));
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.3"));
      yield return chat.Close();

      var popup = PromptPopup.Create(20f, Localization.GetMessage("B2ChatH2.GoblinShopPromoter.4"));
      yield return popup.WaitForResult();
      // This No path ends with yield break and, unlike the chest and fortune-teller scenes, does
      // not call e.Cancel. The achievement is reported only on this path, after its chat closes.
      if (popup.result == PromptPopupResult.No)
      {
        chat = map.OpenChat();
        yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.5"));
        yield return chat.Close();
        AchievementManager.ReportAchievement("law_abiding_citizen");
        yield break;
      }

      // The item is granted before the goblin's closing lines, so it is already in place when that
      // dialog plays.
      yield return AddItem("BeltWObstinancy", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.6"));

      chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.7"));
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatH2.GoblinShopPromoter.8"));
      yield return chat.Close();
    }

    /// <summary>
    /// Single-line dialog with no side effects.
    /// </summary>
    IEnumerator ChatH2GoblinsAndTraps()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_shooter", Localization.GetMessage("B2ChatH2.GoblinsAndTraps.1"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog followed by JoinCommon for "Elementalist" with the number 3.
    /// </summary>
    IEnumerator ChatH2JoinElementalist()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatH2.JoinElementalist.1"));
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatH2.JoinElementalist.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.JoinElementalist.3"));
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatH2.JoinElementalist.4"));
      yield return chat.Close();

      yield return JoinCommon("Elementalist", 3, Localization.GetMessage("B2ChatH2.JoinElementalist.5"));
    }

    /// <summary>
    /// Dialog only. The orc alternates with two companions.
    /// </summary>
    IEnumerator ChatH2OrcZagZag()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_orc", Localization.GetMessage("B2ChatH2.OrcZagZag.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH2.OrcZagZag.2"));
      yield return chat.SpeakRight("face_orc", Localization.GetMessage("B2ChatH2.OrcZagZag.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.OrcZagZag.4"));
      yield return chat.SpeakRight("face_orc", Localization.GetMessage("B2ChatH2.OrcZagZag.5"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH2WoundedMage()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH2.WoundedMage.1"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH2.WoundedMage.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.WoundedMage.3"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatH2.WoundedMage.4"));
      yield return chat.Close();
    }

    IEnumerator ChatH2WoundedMageSelect(ForkEvent e)
    {
      yield return new WaitForSeconds(1f);
      var chat = map.OpenChat();
      yield return chat.Close();
    }

    /// <summary>
    /// Single-line dialog with no side effects.
    /// </summary>
    IEnumerator ChatH2CriminalOneIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatH2.CriminalOneIntro.1"));
      yield return chat.Close();
    }

    /// <summary>
    /// Has no dialog; the only step is yielding AddSpell for Wizard.NatureSpeed with a localized
    /// line.
    /// </summary>
    IEnumerator ChatH2CriminalOneOutro()
    {
      yield return AddSpell("Wizard.NatureSpeed", Localization.GetMessage("B2ChatH2.CriminalOneOutro.1"));
    }

    /// <summary>
    /// Dialog only, using two assassin lines.
    /// </summary>
    IEnumerator ChatH2CriminalTwoIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_assasin", Localization.GetMessage("B2ChatH2.CriminalTwoIntro.1"));
      yield return chat.SpeakRight("face_assasin", Localization.GetMessage("B2ChatH2.CriminalTwoIntro.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Like the first criminal outro, it only yields AddSpell, here for Wizard.NatureDispell.
    /// </summary>
    IEnumerator ChatH2CriminalTwoOutro()
    {
      yield return AddSpell("Wizard.NatureDispell", Localization.GetMessage("B2ChatH2.CriminalTwoOutro.1"));
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH2PreBossEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin", Localization.GetMessage("B2ChatH2.PreBossEnemy.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.PreBossEnemy.2"));
      yield return chat.SpeakRight("face_goblin", Localization.GetMessage("B2ChatH2.PreBossEnemy.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Pre-boss dialog only.
    /// </summary>
    IEnumerator ChatH2ShamanBossIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_shaman", Localization.GetMessage("B2ChatH2.ShamanBossIntro.1"));
      yield return chat.SpeakRight("face_shaman", Localization.GetMessage("B2ChatH2.ShamanBossIntro.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.ShamanBossIntro.3"));
      yield return chat.SpeakRight("face_shaman", Localization.GetMessage("B2ChatH2.ShamanBossIntro.4"));
      yield return chat.SpeakRight("face_shaman", Localization.GetMessage("B2ChatH2.ShamanBossIntro.5"));
      yield return chat.Close();
    }

    /// <summary>
    /// Shaman boss outro. It reports the achievement first, plays the dialog, grants
    /// Wizard.FireArmorBreak, and then sets and stores the enableFireBranch flag.
    /// </summary>
    IEnumerator ChatH2ShamanBossOutro()
    {
      AchievementManager.ReportAchievement("shaman_dead");

      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.ShamanBossOutro.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.ShamanBossOutro.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH2.ShamanBossOutro.3"));
      yield return chat.SpeakLeft("face_elementalist", Localization.GetMessage("B2ChatH2.ShamanBossOutro.4"));
      yield return chat.Close();

      yield return AddSpell("Wizard.FireArmorBreak", Localization.GetMessage("B2ChatH2.ShamanBossOutro.5"));
      // As in the other boss outros, the branch flag is written after the spell has been granted,
      // and it is stored at once.
      Save.Current.Variables.Data["enableFireBranch"] = true;
      Save.Current.Store();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH2ZZZMonkTempleEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("B2ChatS2.MonkTempleEnemy.1"));
      yield return chat.SpeakRight("face_archer_bandit", Localization.GetMessage("B2ChatS2.MonkTempleEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Three monk lines, and nothing else happens.
    /// </summary>
    IEnumerator ChatH2ZZZMonkTemple()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatS2.MonkTemple.1"));
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatS2.MonkTemple.2"));
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatS2.MonkTemple.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH2ZZZDungeon()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS2.Dungeon.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS2.Dungeon.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. It uses the B2ChatS2 message keys.
    /// </summary>
    IEnumerator ChatH2ZZZFortunetellerEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("B2ChatS2.FortunetellerEnemy.1"));
      yield return chat.SpeakRight("face_archer_vagabond", Localization.GetMessage("B2ChatS2.FortunetellerEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Paid service costing 200 gold. Declining or lacking the gold cancels the event. Paying plays
    /// the dialog and adds one skill point.
    /// </summary>
    IEnumerator ChatH2ZZZFortuneteller(CustomEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.Fortuneteller.1"));
      yield return chat.Close();

      var popup = PromptPopup.Create(20f, Localization.GetMessage("B2ChatS2.Fortuneteller.2"));
      yield return popup.WaitForResult();
      // Only No cancels here. The gold check runs next, so declining never touches the player's
      // gold.
      if (popup.result == PromptPopupResult.No)
      {
        e.Cancel();
        yield break;
      }

      var player = GameData.Player.Current;
      // SpendGold's boolean result decides the outcome. On false the message is shown first and
      // the event is cancelled after it. Example: with 150 gold the call returns false and the
      // scene ends with no reward.
      if (!player.SpendGold(200))
      {
        yield return map.ShowMessage(Localization.GetMessage("B2ChatS2.Fortuneteller.3"));
        e.Cancel();
        yield break;
      }

      chat = map.OpenChat();
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.Fortuneteller.4"));
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.Fortuneteller.5"));
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.Fortuneteller.6"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS2.Fortuneteller.7"));
      yield return chat.Close();

      // The point is added and stored before the reward screen, and the reward shows the "book"
      // image from imagesBundle with the text "+1".
      player.AvailableSkillPoints += 1;
      Save.Current.Store();
      yield return map.ShowReward(Localization.GetMessage("B2ChatS2.Fortuneteller.8"), imagesBundle, "book", "+1");
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH2ZZZGoblinShopEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_ghost", Localization.GetMessage("B2ChatS2.GoblinShopEnemy.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS2.GoblinShopEnemy.2"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS2.GoblinShopEnemy.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Three goblin lines, and nothing else happens.
    /// </summary>
    IEnumerator ChatH2ZZZGoblinShop()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatS2.GoblinShop.1"));
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatS2.GoblinShop.2"));
      yield return chat.SpeakRight("face_goblin_shop", Localization.GetMessage("B2ChatS2.GoblinShop.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. It uses three right-side speakers.
    /// </summary>
    IEnumerator ChatH2ZZZDefenceStatueEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_peon", Localization.GetMessage("B2ChatS2.DefenceStatueEnemy.1"));
      yield return chat.SpeakRight("face_bandit", Localization.GetMessage("B2ChatS2.DefenceStatueEnemy.2"));
      yield return chat.SpeakRight("face_peon", Localization.GetMessage("B2ChatS2.DefenceStatueEnemy.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Statue reward. After one line it adds 1 to the Resistance bonus in the save's player data,
    /// stores, and shows the altar reward from the inherited attributeRewardsBundle.
    /// </summary>
    IEnumerator ChatH2ZZZDefenceStatue()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS2.DefenceStatue.1"));
      yield return chat.Close();

      // The += assumes AttributeBonuses already holds an entry for Resistance. Each run of this
      // scene raises the bonus by 1.
      Save.Current.Player.AttributeBonuses[PlayerAttribute.Resistance] += 1;
      Save.Current.Store();
      yield return map.ShowReward(Localization.GetMessage("B2ChatS2.DefenceStatue.2"), attributeRewardsBundle, "altar_endurance", string.Empty);
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH2ZZZElementalistBaseEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_golem", Localization.GetMessage("B2ChatS2.ElementalistBaseEnemy.1"));
      yield return chat.SpeakLeft("face_elementalist", Localization.GetMessage("B2ChatS2.ElementalistBaseEnemy.2"));
      yield return chat.SpeakRight("face_golem", Localization.GetMessage("B2ChatS2.ElementalistBaseEnemy.3"));
      yield return chat.SpeakLeft("face_elementalist", Localization.GetMessage("B2ChatS2.ElementalistBaseEnemy.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// Two lines from the elementalist, with no side effects.
    /// </summary>
    IEnumerator ChatH2ZZZElementalistBase()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatS2.ElementalistBase.1"));
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatS2.ElementalistBase.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Single-line dialog, and nothing else happens.
    /// </summary>
    IEnumerator ChatH2ZZZWitchHutEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS2.WitchHutEnemy.1"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH2ZZZWitchHut()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.WitchHut.1"));
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.WitchHut.2"));
      yield return chat.SpeakRight("face_witch", Localization.GetMessage("B2ChatS2.WitchHut.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH2ZZZForestCampEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_goblin_young", Localization.GetMessage("B2ChatS2.ForestCampEnemy.1"));
      yield return chat.SpeakRight("face_goblin_young", Localization.GetMessage("B2ChatS2.ForestCampEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. Three companion portraits speak from the right side.
    /// </summary>
    IEnumerator ChatH2ZZZForestCamp()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_smith", Localization.GetMessage("B2ChatS2.ForestCamp.1"));
      yield return chat.SpeakRight("face_archer_ice", Localization.GetMessage("B2ChatS2.ForestCamp.2"));
      yield return chat.SpeakRight("face_neophyte3", Localization.GetMessage("B2ChatS2.ForestCamp.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Two archer lines, and nothing else happens.
    /// </summary>
    IEnumerator ChatH2ZZZRobinHoodShopEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer", Localization.GetMessage("B2ChatS2.RobinHoodShopEnemy.1"));
      yield return chat.SpeakRight("face_archer", Localization.GetMessage("B2ChatS2.RobinHoodShopEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH2ZZZRobinHoodShop()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_archer", Localization.GetMessage("B2ChatS2.RobinHoodShop.1"));
      yield return chat.SpeakRight("face_archer", Localization.GetMessage("B2ChatS2.RobinHoodShop.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH2ZZZGoodGreedySpiritEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_monk", Localization.GetMessage("B2ChatS2.GoodGreedySpiritEnemy.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS2.GoodGreedySpiritEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Paid blessing costing 400 gold. It is refused early if the player is already blessed.
    /// Declining or lacking the gold cancels the event. Paying sets HasGodBlessing, stores, shows
    /// the reward and steps the map back.
    /// </summary>
    IEnumerator ChatH2ZZZGoodGreedySpirit(CustomEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_good_spirit", Localization.GetMessage("B2ChatS2.GoodGreedySpirit.1"));
      yield return chat.Close();

      var player = GameData.Player.Current;
      // The blessing check comes before the prompt, so an already-blessed player is never asked
      // and never charged. This path shows message 3 before message 2 would ever appear.
      if (player.HasGodBlessing)
      {
        yield return map.ShowMessage(Localization.GetMessage("B2ChatS2.GoodGreedySpirit.3"));
        e.Cancel();
        yield break;
      }

      var popup = PromptPopup.Create(20f, Localization.GetMessage("B2ChatS2.GoodGreedySpirit.2"));
      yield return popup.WaitForResult();
      if (popup.result == PromptPopupResult.No)
      {
        e.Cancel();
        yield break;
      }
      // Gold is spent only after the player has accepted. A false result shows a message and
      // cancels the event, leaving HasGodBlessing unchanged.
      if (!player.SpendGold(400))
      {
        yield return map.ShowMessage(Localization.GetMessage("B2ChatS2.GoodGreedySpirit.4"));
        e.Cancel();
        yield break;
      }

      player.HasGodBlessing = true;
      Save.Current.Store();
      // The reward passes null as its text where other rewards pass string.Empty. map.StepBack is
      // reached only on this success path, after the reward.
      yield return map.ShowReward(Localization.GetMessage("B2ChatS2.GoodGreedySpirit.5"), imagesBundle, "good_spirit_powerup_big", null);
      map.StepBack();
    }

    /// <summary>
    /// Dialog only. The B2ChatH3 message keys start here.
    /// </summary>
    IEnumerator ChatH3EntIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_ent", Localization.GetMessage("B2ChatH3.EntIntro.1"));
      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatH3.EntIntro.2"));
      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatH3.EntIntro.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.EntIntro.4"));

      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatH3.EntIntro.5"));
      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatH3.EntIntro.6"));
      yield return chat.SpeakRight("face_ent", Localization.GetMessage("B2ChatH3.EntIntro.7"));
      yield return chat.Close();
    }

    /// <summary>
    /// Ent battle outro. It plays one line, enables three desert visuals at once, pauses for one
    /// second, and then plays the second dialog before the Ent joins.
    /// </summary>
    IEnumerator ChatH3EntOutro(BattleEvent e)
    {
      // processManual is set before the first yield, the same way as in the nature temple outro.
      e.processManual = true;

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatH3.EntOutro.1"));
      yield return chat.Close();

      // All three scripts are enabled in the same step with no wait between them. Each one must
      // exist on the node, because FindScript's result is used directly.
      e.node.FindScript("DesertVisualHide").isEnabled = true;
      e.node.FindScript("DesertVisualShow").isEnabled = true;
      e.node.FindScript("DesertVisualFire").isEnabled = true;
      yield return new WaitForSeconds(1f);

      chat = map.OpenChat();
      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatH3.EntOutro.2"));
      yield return chat.SpeakRight("face_ent", Localization.GetMessage("B2ChatH3.EntOutro.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.EntOutro.4"));

      yield return chat.SpeakRight("face_ent", Localization.GetMessage("B2ChatH3.EntOutro.5"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH3.EntOutro.6"));
      yield return chat.Close();

      // JoinCommon is passed the number 4 here, where the chapter 1 and 2 joins pass 3.
      yield return JoinCommon("Ent", 4, Localization.GetMessage("B2ChatH3.EntOutro.7"));
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3FirstNomads()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_scout", Localization.GetMessage("B2ChatH3.FirstNomads.1"));
      yield return chat.SpeakRight("face_schoolar", Localization.GetMessage("B2ChatH3.FirstNomads.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH3GateDefenders()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_footman", Localization.GetMessage("B2ChatH3.GateDefenders.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.GateDefenders.2"));
      yield return chat.SpeakRight("face_footman", Localization.GetMessage("B2ChatH3.GateDefenders.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. Two scholars speak before the elementalist answers.
    /// </summary>
    IEnumerator ChatH3ExperimentMages()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_schoolar", Localization.GetMessage("B2ChatH3.ExperimentMages.1"));
      yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("B2ChatH3.ExperimentMages.2"));
      yield return chat.SpeakLeft("face_elementalist", Localization.GetMessage("B2ChatH3.ExperimentMages.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Four lines from the mage, then JoinCommon for "Mage" with the number 4.
    /// </summary>
    IEnumerator ChatH3FireMageJoin()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatH3.FireMageJoin.1"));
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatH3.FireMageJoin.2"));
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatH3.FireMageJoin.3"));
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatH3.FireMageJoin.4"));
      yield return chat.Close();

      yield return JoinCommon("Mage", 4, Localization.GetMessage("B2ChatH3.FireMageJoin.5"));
    }

    /// <summary>
    /// Enables the node's BulbVisual before the chat opens, so it is visible during the dialog. The
    /// script must exist on the node.
    /// </summary>
    IEnumerator ChatH3GenieOne(NodeEvent e)
    {
      e.node.FindScript("BulbVisual").isEnabled = true;

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieOne.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.GenieOne.2"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieOne.3"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieOne.4"));
      yield return chat.Close();
    }

    IEnumerator ChatH3GenieOneOutro(NodeEvent e)
    {
      return null;
    }

    /// <summary>
    /// Same pattern as the first genie scene: the BulbVisual goes on first, then three jinn lines
    /// play.
    /// </summary>
    IEnumerator ChatH3GenieTwoChoose(NodeEvent e)
    {
      e.node.FindScript("BulbVisual").isEnabled = true;

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieTwoChoose.1"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieTwoChoose.2"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieTwoChoose.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Only waits one second before finishing. It shows no dialog and applies no effect.
    /// </summary>
    IEnumerator ChatH3GenieTwoSelect(ForkEvent e)
    {
      yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3ChooseOneIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_ghost_shooter", Localization.GetMessage("B2ChatH3.ChooseOneIntro.1"));
      yield return chat.SpeakRight("face_ghost_shooter", Localization.GetMessage("B2ChatH3.ChooseOneIntro.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// After the dialog, WeaponWStaffDesert is granted through AddItem.
    /// </summary>
    IEnumerator ChatH3ChooseOneOutro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH3.ChooseOneOutro.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatH3.ChooseOneOutro.2"));
      yield return chat.Close();

      yield return AddItem("WeaponWStaffDesert", Localization.GetMessage("B2ChatH3.ChooseOneOutro.3"));
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH3ChooseTwoIntro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_scout", Localization.GetMessage("B2ChatH3.ChooseTwoIntro.1"));
      yield return chat.SpeakRight("face_scout", Localization.GetMessage("B2ChatH3.ChooseTwoIntro.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Grants 2 skill points, stores, and then shows the "book" reward with the text "+ 2".
    /// </summary>
    IEnumerator ChatH3ChooseTwoOutro(NodeEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.ChooseTwoOutro.1"));
      yield return chat.Close();

      var player = GameData.Player.Current;
      player.AvailableSkillPoints += 2;
      Save.Current.Store();
      yield return map.ShowReward(Localization.GetMessage("B2ChatH3.ChooseTwoOutro.2"), imagesBundle, "book", "+ 2");
    }

    /// <summary>
    /// Same pattern as the other genie scenes: BulbVisual first, then the jinn's lines.
    /// </summary>
    IEnumerator ChatH3GenieThree(NodeEvent e)
    {
      e.node.FindScript("BulbVisual").isEnabled = true;

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieThree.1"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieThree.2"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.GenieThree.3"));
      yield return chat.Close();
    }

    IEnumerator ChatH3GenieThreeOutro(NodeEvent e)
    {
      return null;
    }

    /// <summary>
    /// The golem's first line is the literal "..." rather than a localized message, so it reads the
    /// same in every language.
    /// </summary>
    IEnumerator ChatH3SandKingGuardians()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_golem_fire", "...");
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatH3.SandKingGuardians.1"));
      yield return chat.SpeakRight("face_golem_fire", Localization.GetMessage("B2ChatH3.SandKingGuardians.2"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.SandKingGuardians.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. It has six lines and no side effects.
    /// </summary>
    IEnumerator ChatH3SandKingIntro()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("B2ChatH3.SandKingIntro.1"));
      yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("B2ChatH3.SandKingIntro.2"));
      yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("B2ChatH3.SandKingIntro.3"));
      yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("B2ChatH3.SandKingIntro.4"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatH3.SandKingIntro.5"));
      yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("B2ChatH3.SandKingIntro.6"));
      yield return chat.Close();
    }

    /// <summary>
    /// Final boss outro. It reports the boss achievements, plays the jinn dialog with a closing
    /// choice, records game completion in PlayerPrefs and the save, shows the chosen ending and
    /// loads the matching comic scene.
    /// </summary>
    IEnumerator ChatH3SandKingOutro()
    {
      AchievementManager.ReportAchievement("sand_king_dead");
      // Both tests run independently. minDifficulty 0 reports only sand_king_dead, 1 adds
      // champion, and 2 adds both champion and legend.
      if (Save.Current.Progress.minDifficulty > 0)
        AchievementManager.ReportAchievement("champion");
      if (Save.Current.Progress.minDifficulty == 2)
        AchievementManager.ReportAchievement("legend");

      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.SandKingOutro.1"));
      yield return chat.SpeakRight("face_thief_king", Localization.GetMessage("B2ChatH3.SandKingOutro.2"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.SandKingOutro.3"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.SandKingOutro.4"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.SandKingOutro.5"));
      yield return chat.SpeakRight("face_jinn", Localization.GetMessage("B2ChatH3.SandKingOutro.6"));
      // The choice is asked while the chat is still open, and lastAnswer is read right after it,
      // before Close.
      yield return chat.QuestionShuffle(
        Localization.GetMessage("B2ChatH3.SandKingOutro.7"),
        Localization.GetMessage("B2ChatH3.SandKingOutro.8"),
        Localization.GetMessage("B2ChatH3.SandKingOutro.9"));
      // Both the scene and the ending entry use the same test. lastAnswer 1 gives comics_end_2 and
      // WizardEndings[1]; any other value gives comics_end_1 and WizardEndings[0]. WizardEndings
      // therefore needs at least two entries.
      var endScene = chat.lastAnswer != 1 ? "comics_end_1" : "comics_end_2";
      var ending = chat.lastAnswer != 1 ? AchievementHelper.WizardEndings[0] : AchievementHelper.WizardEndings[1];
      yield return chat.Close();

      // PlayerPrefs.SetInt writes 1 under the current product's GameCompletedPrefsKey, and
      // PlayerPrefs.Save writes the prefs to disk at once, separately from the game's own save.
      UnityEngine.PlayerPrefs.SetInt(Braveland.GameData.ProductsManager.CurrentProduct.GameCompletedPrefsKey, 1);
      UnityEngine.PlayerPrefs.Save();
      AchievementHelper.ShowEnding(ending);
      // storeEnabled is switched on before Save.Current.Store is called, so that call runs with
      // the flag already set.
      GlobalSingletonBehaviour<Braveland.GameData.SaveManager>.current.storeEnabled = true;
      Save.Current.Store();
      // Yielding null waits one frame in a Unity coroutine. The stores and ShowEffect-free ending
      // call above therefore complete a frame before map.LoadScreen replaces the scene.
      yield return null;

      map.LoadScreen(endScene);
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3ZZZEntBaseEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_orc", Localization.GetMessage("B2ChatS3.EntBaseEnemy.1"));
      yield return chat.SpeakRight("face_orc", Localization.GetMessage("B2ChatS3.EntBaseEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Two Ent lines, and nothing else happens.
    /// </summary>
    IEnumerator ChatH3ZZZEntBase()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_ent", Localization.GetMessage("B2ChatS3.EntBase.1"));
      yield return chat.SpeakRight("face_ent", Localization.GetMessage("B2ChatS3.EntBase.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH3ZZZAttackTotemEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatS3.AttackTotemEnemy.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS3.AttackTotemEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Totem reward. After two lines it adds 1 to the Power bonus, stores, and shows the
    /// "altar_attack" image from attributeRewardsBundle, following the same steps as the Resistance
    /// statue.
    /// </summary>
    IEnumerator ChatH3ZZZAttackTotem()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.AttackTotem.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS3.AttackTotem.2"));
      yield return chat.Close();

      Save.Current.Player.AttributeBonuses[PlayerAttribute.Power] += 1;
      Save.Current.Store();
      yield return map.ShowReward(Localization.GetMessage("B2ChatS3.AttackTotem.3"), attributeRewardsBundle, "altar_attack", string.Empty);
    }

    /// <summary>
    /// Dialog only. All three speakers are companions on the left.
    /// </summary>
    IEnumerator ChatH3ZZZEvilfighterBaseEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS3.EvilfighterBaseEnemy.1"));
      yield return chat.SpeakLeft("face_archer_ice", Localization.GetMessage("B2ChatS3.EvilfighterBaseEnemy.2"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS3.EvilfighterBaseEnemy.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3ZZZEvilfighterBase()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatS3.EvilfighterBase.1"));
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatS3.EvilfighterBase.2"));
      yield return chat.SpeakRight("face_elementalist", Localization.GetMessage("B2ChatS3.EvilfighterBase.3"));
      yield return chat.SpeakRight("face_monk", Localization.GetMessage("B2ChatS3.EvilfighterBase.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// Single-line dialog, and nothing else happens.
    /// </summary>
    IEnumerator ChatH3ZZZArenaChat()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_elementalist", Localization.GetMessage("B2ChatS3.ArenaChat.1"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH3ZZZWisdomTotemEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_golem", Localization.GetMessage("B2ChatS3.WisdomTotemEnemy.1"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS3.WisdomTotemEnemy.2"));
      yield return chat.SpeakRight("face_golem", Localization.GetMessage("B2ChatS3.WisdomTotemEnemy.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Totem reward for Wisdom. It adds 1 to that bonus, stores, and then shows the "altar_wisdom"
    /// reward.
    /// </summary>
    IEnumerator ChatH3ZZZWisdomTotem()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.WisdomTotem.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.WisdomTotem.2"));
      yield return chat.Close();

      Save.Current.Player.AttributeBonuses[PlayerAttribute.Wisdom] += 1;
      Save.Current.Store();
      yield return map.ShowReward(Localization.GetMessage("B2ChatS3.WisdomTotem.3"), attributeRewardsBundle, "altar_wisdom", string.Empty);
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3ZZZBazarEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS3.BazarEnemy.1"));
      yield return chat.SpeakRight("face_bandit", Localization.GetMessage("B2ChatS3.BazarEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Single-line dialog.
    /// </summary>
    IEnumerator ChatH3ZZZBazar()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_peasant_2", Localization.GetMessage("B2ChatS3.Bazar.1"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH3ZZZFireMageBaseEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_guard", Localization.GetMessage("B2ChatS3.FireMageBaseEnemy.1"));
      yield return chat.SpeakLeft("face_mage", Localization.GetMessage("B2ChatS3.FireMageBaseEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only. The mage and the hero alternate lines.
    /// </summary>
    IEnumerator ChatH3ZZZFireMageBase()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatS3.FireMageBase.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.FireMageBase.2"));
      yield return chat.SpeakRight("face_mage", Localization.GetMessage("B2ChatS3.FireMageBase.3"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.FireMageBase.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3ZZZFireRainShopEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_infernal", Localization.GetMessage("B2ChatS3.FireRainShopEnemy.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.FireRainShopEnemy.2"));
      yield return chat.Close();
    }

    /// <summary>
    /// Three scholar lines, and nothing else happens.
    /// </summary>
    IEnumerator ChatH3ZZZFireRainShop()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("B2ChatS3.FireRainShop.1"));
      yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("B2ChatS3.FireRainShop.2"));
      yield return chat.SpeakRight("face_schoolar2", Localization.GetMessage("B2ChatS3.FireRainShop.3"));
      yield return chat.Close();
    }

    /// <summary>
    /// Dialog only, with no state changes.
    /// </summary>
    IEnumerator ChatH3ZZZKingCloackEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatS3.KingCloackEnemy.1"));
      yield return chat.SpeakLeft("face_smith", Localization.GetMessage("B2ChatS3.KingCloackEnemy.2"));
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatS3.KingCloackEnemy.3"));
      yield return chat.SpeakRight("face_mercenary", Localization.GetMessage("B2ChatS3.KingCloackEnemy.4"));
      yield return chat.Close();
    }

    /// <summary>
    /// One line, then ArmorWKingHood is granted through AddItem.
    /// </summary>
    IEnumerator ChatH3ZZZKingCloack()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.KingCloack.1"));
      yield return chat.Close();

      yield return AddItem("ArmorWKingHood", Localization.GetMessage("B2ChatS3.KingCloack.2"));
    }

    /// <summary>
    /// Dialog only, with no side effects.
    /// </summary>
    IEnumerator ChatH3ZZZWiseMenEnemy()
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_knight", Localization.GetMessage("B2ChatS3.WiseMenEnemy.1"));
      yield return chat.SpeakLeft("face_hero_wizard", Localization.GetMessage("B2ChatS3.WiseMenEnemy.2"));
      yield return chat.SpeakRight("face_knight", Localization.GetMessage("B2ChatS3.WiseMenEnemy.3"));
      yield return chat.SpeakLeft("face_neophyte", Localization.GetMessage("B2ChatS3.WiseMenEnemy.4"));
      yield return chat.SpeakRight("face_knight", Localization.GetMessage("B2ChatS3.WiseMenEnemy.5"));
      yield return chat.SpeakRight("face_knight", Localization.GetMessage("B2ChatS3.WiseMenEnemy.6"));
      yield return chat.Close();
    }

    /// <summary>
    /// Three-question quiz. The chat stays open across all questions, and a tally of right answers
    /// picks one of three endings: an achievement and a helm for all right, a counted message for
    /// some right, or a plain line for none. Each branch closes the chat itself.
    /// </summary>
    IEnumerator ChatH3ZZZWiseMen(CustomEvent e)
    {
      var chat = map.OpenChat();
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.1"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.2"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.3"));
      yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.4"));

      // correct counts right answers. Each of the three questions can add at most one, so it ends
      // between 0 and 3.
      var correct = 0;

      yield return chat.QuestionShuffle(
        Localization.GetMessage("B2ChatS3.WiseMen.5"),
        Localization.GetMessage("B2ChatS3.WiseMen.6"),
        Localization.GetMessage("B2ChatS3.WiseMen.7"),
        Localization.GetMessage("B2ChatS3.WiseMen.8"));
      // Each check reads lastAnswer directly after its own QuestionShuffle. The expected values
      // are 1, 2 and 1 for the three questions. Example: answers 1, 1, 1 make the second check
      // fail, giving correct = 2.
      if (chat.lastAnswer == 1) ++correct;

      yield return chat.QuestionShuffle(
        Localization.GetMessage("B2ChatS3.WiseMen.9"),
        Localization.GetMessage("B2ChatS3.WiseMen.10"),
        Localization.GetMessage("B2ChatS3.WiseMen.11"),
        Localization.GetMessage("B2ChatS3.WiseMen.12"));
      if (chat.lastAnswer == 2) ++correct;

      yield return chat.QuestionShuffle(
        Localization.GetMessage("B2ChatS3.WiseMen.13"),
        Localization.GetMessage("B2ChatS3.WiseMen.14"),
        Localization.GetMessage("B2ChatS3.WiseMen.15"),
        Localization.GetMessage("B2ChatS3.WiseMen.16"));
      if (chat.lastAnswer == 1) ++correct;

      // Since correct cannot exceed 3, this branch is reached only when all three answers match.
      // Here the achievement is reported after the chat closes and before the helm is granted.
      if (correct >= 3)
      {
        yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.17"));
        yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.18"));
        yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.19"));
        yield return chat.Close();
        AchievementManager.ReportAchievement("chronicler");
        yield return AddItem("HelmWDervish", Localization.GetMessage("B2ChatS3.WiseMen.20"));
      }
      else if (correct > 0)
      {
        // Example: correct = 2 puts "2" into the first placeholder of message 21 and the result of
        // PPText.Decline for 2, built from messages 22 and 23 and an empty string, into the second
        // placeholder.
        yield return chat.SpeakRight("face_librarian", string.Format(
          Localization.GetMessage("B2ChatS3.WiseMen.21"),
          correct.ToString(),
          PPText.Decline(correct, Localization.GetMessage("B2ChatS3.WiseMen.22"), Localization.GetMessage("B2ChatS3.WiseMen.23"), string.Empty)));
        yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.24"));
        yield return chat.Close();
      }
      else
      {
        // Reached only when correct is 0. Nothing is granted and the chat is closed.
        yield return chat.SpeakRight("face_librarian", Localization.GetMessage("B2ChatS3.WiseMen.25"));
        yield return chat.Close();
      }
    }
  }
}
