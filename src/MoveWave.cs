/*
 * Moves an object along its starting heading at speed and offsets it sideways with a sine wave of
 * amplitude Ampliphy. It also tilts the object to follow the wave. The heading and its
 * perpendicular are captured once in Start.
 */
using UnityEngine;

public class MoveWave: Mover
{
	public float Phase;
	public float Ampliphy = 10;
	public float WaveLength = 30;
	
	Vector2 basePosition;
	float baseAngle;
	Vector2 direction;
	Vector2 ortogonal;
	
	void Start()
	{
		basePosition = new Vector2(transform.position.x, transform.position.y);
		baseAngle = transform.eulerAngles.z;
		direction.x = Mathf.Cos(baseAngle * Mathf.Deg2Rad);
		direction.y = Mathf.Sin(baseAngle * Mathf.Deg2Rad);
		ortogonal = new Vector2(-direction.y, direction.x);
	}
	
	void Update()
	{
		basePosition.x += speed * direction.x * time.dt;
		basePosition.y += speed * direction.y * time.dt;
		totalElapsed += speed * time.dt;
		
		// totalElapsed measures the distance travelled, so one wave spans 2π·WaveLength units.
		// WaveLength 30 repeats about every 188.5 units.
		var shift = totalElapsed + Phase;
		
		var position = new Vector2(basePosition.x, basePosition.y);
		position.x += Ampliphy * Mathf.Sin(shift / WaveLength) * ortogonal.x;
		position.y += Ampliphy * Mathf.Sin(shift / WaveLength) * ortogonal.y;
		
		transform.position = new Vector3(position.x, position.y, transform.position.z);
		
		var angle = baseAngle;
		// The tilt follows the wave's slope term cos(shift / WaveLength), converted to degrees and
		// damped by 0.7 times amplitude over wavelength.
		angle += 0.7f * Ampliphy / WaveLength * (Mathf.Cos(shift / WaveLength) * Mathf.Rad2Deg);
		transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
	}
}
