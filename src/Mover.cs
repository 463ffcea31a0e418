/*
 * Lazily resolves the time controller for its time group from TimeManager on first read, unless
 * one was assigned through the setter first.
 */
using UnityEngine;

public class Mover : TimeControlledBehaviour {

  public TimeGroupEnum timeGroup;
  public float speed = 0;
  public float totalElapsed = 0f;
  private TimeController _time;
  public bool setRotation = true;

  public override TimeController time {
    get {
      if (_time == null)
        _time = TimeManager.current.GetController((int)timeGroup);
      return _time;
    }
    set {
      _time = value;
    }
  }
}
