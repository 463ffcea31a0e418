/*
 * Drives an object around an ellipse with semi-axes A and B about Center. The parameter is an
 * angle in degrees, advanced by speed times the frame delta. Positions can be offset by the
 * parent's position, and rotation can follow the tangent. Awake caches the transform before Start
 * reads its parent.
 */
using UnityEngine;

public class MoveElliptic: Mover
{
	public float A;
	public float B;
	public float Phase = 0;
	public Vector2 Center = Vector2.zero;
	public bool RelativeToParent;
	public bool SetZ;
	
	Transform _t;
	Transform _pt;
	
	void Start()
	{
		if (RelativeToParent)
			_pt = _t.parent;
		// Places the object at its current angle right away, before the first Update.
		UpdatePosition(totalElapsed);
	}
	
	void Awake()
	{
		_t = transform;
	}
	
	void Update()
	{
		Move(time.dt);
	}
	
	public static Vector2 GetPosition(float time, float a, float b, float phase, Vector2 center)
	{
		// Time and phase are both in degrees. For example, time 90, a 2 and b 1 put the point 1
		// above the center.
		var angle = time + phase;
		
		var x = a * Mathf.Cos(angle * Mathf.Deg2Rad) + center.x;
		var y = b * Mathf.Sin(angle * Mathf.Deg2Rad) + center.y;
		
		return new Vector2(x, y);
	}
	
	public static float GetAngle(float time, float a, float b, float phase, Vector2 center, float speed)
	{
		var position = GetPosition(time, a, b, phase, center);
		
		// This is the angle of the vector opposite the counter-clockwise tangent. Adding 180 for
		// positive speed turns the object toward its direction of travel.
		var result = Mathf.Rad2Deg * Mathf.Atan2(-b * b * (position.x - center.x), a * a * (position.y - center.y));
		
		result += speed > 0 ? 180 : 0;
		
		return result;
	}
	
	public void UpdatePosition(float time)
	{
		var position = GetPosition(time, A, B, Phase, Center);
		
		if (_pt != null)
		{
			var parentPosition = _pt.position;
			
			parentPosition.x += position.x;
			parentPosition.y += position.y;
			// With SetZ, z becomes the parent's z plus the elliptic y offset. Otherwise the
			// current z is kept.
			parentPosition.z = !SetZ ? _t.position.z : parentPosition.z + position.y;
			
			_t.position = parentPosition;
		}
		else
		{
			_t.position = new Vector3(position.x, position.y, _t.position.z);
		}
		
		if (setRotation)
		{
			var rotation = GetAngle(time, A, B, Phase, Center, speed);
			_t.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);
		}
	}
	
	void Move(float dt)
	{
		// Speed scales the angle step, so its sign sets the direction around the ellipse.
		totalElapsed += speed * dt;
		UpdatePosition(totalElapsed);
	}
	
	void OnDrawGizmos()
	{
		var center = Center;
		if (RelativeToParent)
			center += (Vector2)(transform.parent != null ? transform.parent.position : transform.position);
		
		const int segments = 32;
		// 32 segments of 11.25 degrees each trace the whole ellipse in the editor.
		for (var i = 0; i < segments; i++)
			Gizmos.DrawLine(GetPosition(i * 360.0f / segments, A, B, Phase, center), GetPosition((i + 1) * 360.0f / segments, A, B, Phase, center));
	}
}
