/// <summary>
/// The damage an action deals per attacking creature, before attack, defense and the creature
/// count are applied. Effects adjust it by ref (AffectDealtDamage, AffectTakenDamage).
/// </summary>
public struct DamageInput
{
	public ActionDamageType type;
	public int minValue;
	public int maxValue;
	/// <summary>
	/// Chance of a critical hit, in percent; used only when criticalAllowed is set.
	/// </summary>
	public int criticalPercent;
	public bool criticalAllowed;
	/// <summary>
	/// Multiplies the damage range.
	/// </summary>
	public float damageFactor;
}
