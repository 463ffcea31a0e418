/// <summary>
/// What an action can do with a tile, as answered by CheckTarget.
/// </summary>
public enum ActionTargetCheckInfo
{
	/// <summary>The tile cannot be used.</summary>
	None,
	/// <summary>The target is in reach, but the owner has to move next to it before acting.</summary>
	Move,
	/// <summary>The action can be used on the tile.</summary>
	Action,
	/// <summary>The action can be used on the tile at reduced effect (e.g. half damage).</summary>
	ActionHalf,
	/// <summary>Not a target, but shown as a hint (e.g. a free tile below the minimum range).</summary>
	Hint,
	/// <summary>The name the player's state reads for Move: a target only for melee actions, which move before they act.</summary>
	MoveAndAction = Move,
}
