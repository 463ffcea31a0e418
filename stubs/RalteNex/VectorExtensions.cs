// Stands in for the vector extension methods of the RalteNex framework (the class name is not
// known from the game's code): lengths, directions and rotations in the x-y plane.
using UnityEngine;

namespace RalteNex
{
	public static class VectorExtensions
	{
		private const double RadToDeg = 180.0 / System.Math.PI;

		/// <summary>
		/// Length of the x-y part.
		/// </summary>
		public static float LengthV2(this Vector3 v)
		{
			return (float)System.Math.Sqrt(v.x * v.x + v.y * v.y);
		}

		/// <summary>
		/// Sets direction to the unit x-y direction of v (z = 0; zero when v has no length) and
		/// returns the x-y length.
		/// </summary>
		public static float NormalizeV2(this Vector3 v, ref Vector3 direction)
		{
			float length = v.LengthV2();
			if (length > 0f)
			{
				direction = new Vector3(v.x / length, v.y / length, 0f);
			}
			else
			{
				direction = new Vector3(0f, 0f, 0f);
			}
			return length;
		}

		/// <summary>
		/// The rotation about z that turns the right direction (1, 0) into the direction of v.
		/// </summary>
		public static Quaternion RotationRight(this Vector2 v)
		{
			return Quaternion.Euler(0f, 0f, (float)(System.Math.Atan2(v.y, v.x) * RadToDeg));
		}

		/// <summary>
		/// RotationRight of the x-y part.
		/// </summary>
		public static Quaternion RotationRightV2(this Vector3 v)
		{
			return Quaternion.Euler(0f, 0f, (float)(System.Math.Atan2(v.y, v.x) * RadToDeg));
		}
	}
}
