/// <summary>
/// Extra facts about an effect; no flag is set by default.
/// </summary>
[System.Flags]
public enum CreatureStackEffectFlags
{
	/// <summary>The creature cannot move while the effect is on it.</summary>
	CantMove = 1,
}
