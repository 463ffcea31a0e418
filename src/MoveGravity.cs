/*
 * Launches the object along its right axis at speed, then adds constant gravity into its velocity
 * on each unpaused frame.
 */
using UnityEngine;

public class MoveGravity: Mover
{
	public Vector3 Gravity;
	public Vector3 Velocity;
	
	void Start()
	{
		Velocity = speed * transform.right;
	}
	
	void Update()
	{
		if (time.IsPaused)
			return;
	
		totalElapsed = time.dt;
		
		Velocity += time.dt * Gravity;

		transform.position += time.dt * Velocity;
	}
}
