/*
 * Mirror battle that never prompts when difficult and is never skipped. Its power is the player's
 * army power, and a win with any empty army slot unlocks an achievement.
 */
using System.Collections;
using Braveland.Book2.GameData;
using LitJson;

namespace Braveland.Book2 {
  public class MirrorBattleEvent : BattleEvent {
    public MirrorBattleEvent() {
      _promptIfDifficult = false;
    }
    protected override float GetBattlePower() {
      return Braveland.GameData.Save.Current.Player.ArmyPower;
    }
    protected override bool ShouldSkipBattle() {
      return false;
    }
    public override IEnumerator ProcessNotification(JValue notification) {
      if (notification.Bool("win")) {
        Player player = Player.Current;
        // After a win, the first empty equipped-army slot reports "trickster" once; the base
        // handler runs whether or not the battle was won.
        for (int i = 0; i < player.SlotCount; i++) {
          if (player.GetEquippedArmy(i) == null) {
            AchievementManager.ReportAchievement("trickster");
            break;
          }
        }
      }
      return base.ProcessNotification(notification);
    }
  }
}
