/// <summary>
/// The mark a creature's effects show on its indicator: none, good, bad, or Both when good and bad
/// effects are on it together.
/// </summary>
public enum CreatureStackEffectIndication
{
	None,
	Positive,
	Negative,
	Both,
}
