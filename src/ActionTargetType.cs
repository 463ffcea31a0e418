/// <summary>
/// The kinds of tiles an action can target. Ally and Enemy are judged by the action's player.
/// </summary>
[System.Flags]
public enum ActionTargetType
{
	None = 0,
	FreeTile = 1,
	Ally = 2,
	Enemy = 4,
	AnyCreature = Ally | Enemy,
	AnyTile = FreeTile | AnyCreature,
}
