/*
 * Moves an object forward along its heading at Mover speed. Its heading reflects off a square with
 * half-size BounceBound around the world origin, which keeps it roughly inside.
 */
using UnityEngine;

public class MoveBounce: Mover
{
	public float BounceBound;
	
	float left;
	float right;
	float top;
	float bottom;
	
	void Start()
	{
		totalElapsed = 0;
		left = -BounceBound;
		right = BounceBound;
		top = -BounceBound;
		bottom = BounceBound;
	}
	
	void Update()
	{
		totalElapsed += time.dt;
		
		Vector2 direction;
		direction.x = Mathf.Cos(transform.eulerAngles.z * Mathf.Deg2Rad);
		direction.y = Mathf.Sin(transform.eulerAngles.z * Mathf.Deg2Rad);
		
		var currentPosition = new Vector2(transform.position.x, transform.position.y);
		
		// An axis flips only when the object is past a bound and still heading outward. This stops
		// an object that is just outside from flipping back and forth every frame.
		if (currentPosition.x < left && direction.x < 0)
			direction.x = -direction.x;
		if (currentPosition.x > right && direction.x > 0)
			direction.x = -direction.x;
		if (currentPosition.y < top && direction.y < 0)
			direction.y = -direction.y;
		if (currentPosition.y > bottom && direction.y > 0)
			direction.y = -direction.y;
		// The reflected direction is written back as the z rotation, so the forward step below
		// uses it through transform.right.
		transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);

		transform.position += speed * time.dt * transform.right;
	}
}
