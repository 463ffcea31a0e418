/*
 * Moves the burst transform to the battle scene's rage button on Play, reports itself finished at
 * once, and exposes signalEvent as its event.
 */
using UnityEngine;

public class RageConfigureAnimation : AnimationBase
{
  public Transform burst;
  public string signalEvent;

  public override string currentEvent
  {
    get
    {
      return signalEvent;
    }
  }

  public override bool isFinished
  {
    get
    {
      return true;
    }
  }

  public override void Play()
  {
    BattleScene scene = SingletonBehaviour<BattleScene>.current;
    burst.position = scene.rageButton.transform.position;
  }
}
