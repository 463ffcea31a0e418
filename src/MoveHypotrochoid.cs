/*
 * Moves an object along a hypotrochoid: a circle of radius R1 / R2Scale rolls inside radius R1,
 * and a point at distance D traces the curve. The x axis is stretched by Eccentricity. The
 * parameter advances by speed times the frame delta, and rotation can follow the curve's tangent.
 */
using UnityEngine;

public partial class MoveHypotrochoid: Mover
{
	public float R1 = 100;
	public int R2Scale = 3;
	public float D = 0;
	public float Phase;
	public Vector2 Center;
	public float Eccentricity = 1;
	public int GizmoSteps = 500;
	public float GizmoStep = 0.25f;

	public bool ScaleWithScreen;
	
	float r2;
	float r1r2;
	float r1r2r2;
	
	void Start()
	{
		if (ScaleWithScreen)
			Eccentricity *= 0.75f * Screen.width / Screen.height;
		
		// R1 is a float, so this is float division. R1 100 and R2Scale 3 give r2 33.3, r1r2 66.7
		// and r1r2r2 2.
		r2 = R1 / R2Scale;
		r1r2 = R1 - r2;
		r1r2r2 = r1r2 / r2;
		
		UpdateTransform();
	}
	
	void Update()
	{
		totalElapsed += speed * time.dt;
		
		UpdateTransform();
	}

	void UpdateTransform()
	{
		Vector3 position;
		float angle;
		
		GetTransform(totalElapsed, out position, out angle);
		
		var t = transform;
		t.position = position;
		if (setRotation)
			t.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
	}

	Vector3 GetPositionAt(float t, float r1r2, float r1r2r2, float z)
	{
		var x1 = r1r2 * Mathf.Cos(t);
		var y1 = r1r2 * Mathf.Sin(t);
		var x2 = D * Mathf.Cos(r1r2r2 * t);
		var y2 = D * Mathf.Sin(r1r2r2 * t);
		
		// Only x is stretched by Eccentricity. The rolling point's y is subtracted, as in the
		// usual hypotrochoid form.
		return new Vector3(Center.x + Eccentricity *(x1 + x2), Center.y + (y1 - y2), z);
	}
	
	Quaternion GetRotationAt(float t, float r1r2, float r1r2r2)
	{
		var x1 = r1r2 * Mathf.Cos(t);
		var y1 = r1r2 * Mathf.Sin(t);
		var x2 = D * Mathf.Cos(r1r2r2 * t);
		var y2 = D * Mathf.Sin(r1r2r2 * t);
		
		// The arguments are the curve's derivative: dy/dt = x1 - k·x2 and dx/dt = -y1 - k·y2,
		// where k is r1r2r2. The x part is scaled by Eccentricity, so the heading matches the
		// stretched path.
		return Quaternion.AngleAxis(Mathf.Atan2(x1 - r1r2r2 * x2, Eccentricity * (-y1 - r1r2r2 * y2)) * Mathf.Rad2Deg, Vector3.forward); 
	}
	
	void OnDrawGizmos()
	{
		// The ratios are recomputed locally so the path can be drawn without Start having run.
		var r2 = R1 / R2Scale;
		var r1r2 = R1 - r2;
		var r1r2r2 = r1r2 / r2;
		
		var z = transform.position.z;

		var p = GetPositionAt(Phase, r1r2, r1r2r2, z);
		
		Gizmos.color = Color.green;
		Vector3 prev = p, current = p;
		// Draws GizmoSteps - 1 segments, GizmoStep radians apart, starting at Phase. A red sphere
		// marks the start point, and a blue line shows its heading.
		for (var i = 1; i < GizmoSteps; i++)
		{
			current = GetPositionAt(Phase + i * GizmoStep, r1r2, r1r2r2, z);
			Gizmos.DrawLine(prev, current);
			prev = current;
		}
		
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(p, 20);
		
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(p, p + 50 * (GetRotationAt(Phase, r1r2, r1r2r2) * Vector3.right));
	}
}
