/*
 * Moves the object along its local right axis at speed times the controller's frame delta.
 */
using UnityEngine;

public class MoveForward: Mover
{
	void Start()
	{
		totalElapsed = 0;
	}
	
	void Update()
	{
		totalElapsed += time.dt;

		transform.position += speed * time.dt * transform.right;
	}
}
