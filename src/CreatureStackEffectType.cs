/// <summary>
/// Where an effect comes from. Casted effects (spells, abilities) can be dispelled; NotCasted ones
/// (defending, skipping a turn) come from the creature's own choices; Mechanics are permanent
/// features, items and scene rules. The values are bits, so that a set of types can be asked for
/// at once (CreatureStack.ApplyEffectsToAttributes).
/// </summary>
[System.Flags]
public enum CreatureStackEffectType
{
	Casted = 1,
	NotCasted = 2,
	Mechanics = 4,
}
