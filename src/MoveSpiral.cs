/*
 * Moves an object upward from its start point at speed while swinging it sideways. The swing is a
 * sine whose radius grows by radiusSpeed over time, giving a widening zig-zag.
 */
using UnityEngine;

public class MoveSpiral: Mover
{
	public float rotationSpeed;
	public float startRadius;
	public float radiusSpeed;
	
	Transform _t;
	Vector3 _origin;
	float _r;
	
	void Start()
	{
		totalElapsed = 0;
		
		_t = transform;
		_origin = transform.position;
		_r = startRadius;
	}
	
	void Update()
    {
		totalElapsed += time.dt;
		_r += time.dt * radiusSpeed;
		
		var phase = Mathf.Deg2Rad * totalElapsed * rotationSpeed;
		var position = _origin;
		position.x += _r * Mathf.Sin(phase);
		position.y += totalElapsed * speed;
		
		// Faces right while the sideways swing is moving toward positive x (cosine of the phase
		// non-negative), otherwise faces left.
		_t.rotation = Quaternion.LookRotation(Vector3.forward, Mathf.Cos(phase) >= 0.0f ? Vector3.right : Vector3.left);
		_t.position = position;
    }
}
