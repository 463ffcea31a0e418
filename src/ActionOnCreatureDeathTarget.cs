/// <summary>
/// Where ActionOnCreatureDeath uses its action: on the dying creature's tile, or on its killer.
/// </summary>
public enum ActionOnCreatureDeathTarget
{
	Target,
	Killer,
}
