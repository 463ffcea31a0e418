/// <summary>
/// How far healing may go: Heal has no cap, Max stops at the full health of the creatures still
/// alive, Resurrect may bring dead creatures back up to the stack's start count.
/// </summary>
public enum CreatureStackHealing
{
	Heal,
	Max,
	Resurrect,
}
