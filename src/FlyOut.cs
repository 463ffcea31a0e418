/*
 * Floats an object upward at a fixed speed on the gameplay clock. Its opacity fades linearly from
 * 1 to 0, and the object is destroyed once its lifetime has elapsed.
 */
using System;
using UnityEngine;

public class FlyOut: MonoBehaviour
{
	public float time;
	public float speed;
	public PPOpacityController opacityController;
	
	Transform _transform;
	TimeController _time;
	
	float _timeElapsed;
	public float travelled { get; set; }
	
	void Start()
	{
		_transform = transform;
		
		_time = TimeManager.current.GetController(TimeManager.Type.Gameplay);
	}
	
	void Update()
	{
		_timeElapsed += _time.dt;
		// Destroying before fading keeps opacity above zero. For example, time 2 and 0.5 elapsed
		// give opacity 0.75.
		if (_timeElapsed >= time)
		{
			Destroy(gameObject);
			return;
		}
		
		if (opacityController != null)
			opacityController.opacity = 1 - _timeElapsed / time;
		
		var positionShift = _time.dt * speed;
		var currentPosition = _transform.position;
		currentPosition.y += positionShift;
		_transform.position = currentPosition;
		
		// Only vertical movement is counted.
		travelled += positionShift;
	}
}
