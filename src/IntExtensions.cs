/// <summary>
/// Extensions on int.
/// </summary>
public static class IntExtensions {
	/// <summary>
	/// Picks one of three values by the sign of <paramref name="value"/>: e.g. a bonus of -2 gives
	/// <paramref name="negative"/>, 0 gives <paramref name="zero"/>, 3 gives
	/// <paramref name="positive"/>.
	/// </summary>
	public static T Sign<T>(this int value, T negative, T zero, T positive) {
		if (value < 0) {
			return negative;
		}
		return value > 0 ? positive : zero;
	}
}
