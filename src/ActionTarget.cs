/// <summary>
/// A creature an action can be used on, as listed by EnumerateCreatureTargets: the creature, and
/// where the owner has to stand to act on it.
/// </summary>
public class ActionTarget
{
	public CreatureStack stack;

	/// <summary>
	/// Steps the owner has to move before it can act; 0 when it can act from where it stands, or
	/// when the action has no owner.
	/// </summary>
	public int distanceToAct;

	/// <summary>
	/// The tile the owner acts from; null when the action has no owner.
	/// </summary>
	public FieldTile positionToAct;
}
