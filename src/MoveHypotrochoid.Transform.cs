using UnityEngine;

public partial class MoveHypotrochoid
{
	/// <summary>
	/// Position on the curve and facing angle in degrees, elapsed radians past Phase; z stays the
	/// object's own.
	/// </summary>
	void GetTransform(float elapsed, out Vector3 position, out float angle)
	{
		var t = Phase + elapsed;
		position = GetPositionAt(t, r1r2, r1r2r2, transform.position.z);
		angle = GetRotationAt(t, r1r2, r1r2r2).eulerAngles.z;
	}
}
