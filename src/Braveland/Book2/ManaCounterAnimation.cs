/*
 * Animation step that shifts the rage button's displayed value by delta and finishes immediately,
 * reporting signalEvent as its current event.
 */
using Braveland.GameData;
using UnityEngine;

namespace Braveland.Book2 {
  public class ManaCounterAnimation : AnimationBase {
    public string signalEvent;
    public int delta;
    
    public override void Play() {
      BattlePlayer player = SingletonBehaviour<BattleScene>.current.userPlayer as BattlePlayer;
      if (!player)
        return;
      // The new value is clamped to the range 0 to the player's mana; for example value 3, delta
      // −5 gives 0.
      SingletonBehaviour<BattleScene>.current.rageButton.value = Mathf.Clamp(SingletonBehaviour<BattleScene>.current.rageButton.value + delta, 0, player.mana);
    }
    
    public override string currentEvent {
      get { return signalEvent; }
    }
    
    public override bool isFinished {
      get { return true; }
    }
  }
}
