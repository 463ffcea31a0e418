// Stands in for RalteNex.IntVector2 of the RalteNex framework: a pair of ints (battle field tile
// coordinates) with value equality and a hash, usable as a dictionary key.
using System.Collections.Generic;

namespace RalteNex
{
	public struct IntVector2
	{
		public int x;
		public int y;

		public IntVector2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		private static readonly IEqualityComparer<IntVector2> _equalityComparer = new Comparer();

		/// <summary>
		/// Compares without boxing, for dictionaries and sets keyed by tile coordinates.
		/// </summary>
		public static IEqualityComparer<IntVector2> equalityComparer
		{
			get { return _equalityComparer; }
		}

		public static IntVector2 operator +(IntVector2 a, IntVector2 b)
		{
			return new IntVector2(a.x + b.x, a.y + b.y);
		}

		public static IntVector2 operator -(IntVector2 a, IntVector2 b)
		{
			return new IntVector2(a.x - b.x, a.y - b.y);
		}

		public static bool operator ==(IntVector2 a, IntVector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(IntVector2 a, IntVector2 b)
		{
			return a.x != b.x || a.y != b.y;
		}

		public override bool Equals(object obj)
		{
			return obj is IntVector2 && this == (IntVector2)obj;
		}

		public override int GetHashCode()
		{
			return unchecked(x * 73856093 ^ y * 19349663);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}

		private sealed class Comparer : IEqualityComparer<IntVector2>
		{
			public bool Equals(IntVector2 a, IntVector2 b)
			{
				return a == b;
			}

			public int GetHashCode(IntVector2 v)
			{
				return v.GetHashCode();
			}
		}
	}
}
