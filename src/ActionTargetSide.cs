/// <summary>
/// The side whose creatures a mass or random action hits, judged by the action's player side.
/// None disables the action.
/// </summary>
public enum ActionTargetSide
{
	None,
	Enemy,
	Ally,
}
