// Stand-in for the 2D framework's time groups (TimeManager, TimeController): clocks that follow
// UnityEngine.Time, each with its own scale and pause. Sprites, movers and projectiles read their
// frame time (dt) from them.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TimeGroupEnum
{
	Default = 0,
	Gameplay = 1,
	Battle = 2,
	Interface = 3,
}

public enum TimerType
{
	DEFAULT = 0,
	GAMEPLAY = 1,
	BATTLE = 2,
	INTERFACE = 3,
}

/// <summary>A clock: the engine's frame time times its scale, or 0 while paused.</summary>
public class TimeController
{
	public float timeScale = 1f;

	public bool IsPaused { get; set; }

	public float dt {
		get { return IsPaused ? 0f : Time.deltaTime * timeScale; }
	}
}

/// <summary>Hands out one clock per time group.</summary>
public class TimeManager : AutoSingletonBehaviour<TimeManager>
{
	public enum Type
	{
		Default = 0,
		Gameplay = 1,
		Battle = 2,
		Interface = 3,
	}

	[NonSerialized] readonly Dictionary<int, TimeController> _controllers = new Dictionary<int, TimeController>();

	public TimeController GetController(int group)
	{
		TimeController controller;
		if (!_controllers.TryGetValue(group, out controller)) {
			controller = new TimeController();
			_controllers[group] = controller;
		}
		return controller;
	}

	public TimeController GetController(TimerType type)
	{
		return GetController((int)type);
	}

	public TimeController GetController(Type type)
	{
		return GetController((int)type);
	}
}

/// <summary>A behaviour that runs on a time group's clock.</summary>
public class TimeControlledBehaviour : MonoBehaviour
{
	[NonSerialized] TimeController _time;

	public virtual TimeController time {
		get {
			if (_time == null) {
				_time = TimeManager.current.GetController(0);
			}
			return _time;
		}
		set { _time = value; }
	}
}
