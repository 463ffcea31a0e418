/// <summary>
/// What the current stack can do on a tile this turn, as CalculateActionMap and the targeting
/// classes mark it in <see cref="BattleScene.map"/>.
/// </summary>
public enum BattleTileType
{
	None,
	Self,
	Move,
	MoveLast,
	/// <summary>An object the stack activates by moving onto it (CalculateActionMap's name).</summary>
	ActivatablePassable,
	/// <summary>An object the stack activates from beside it (CalculateActionMap's name).</summary>
	ActivatableNonPassable,
	Action,
	/// <summary>The name the player's state reads for ActivatablePassable.</summary>
	MoveActivate = ActivatablePassable,
	/// <summary>The name the player's state reads for ActivatableNonPassable.</summary>
	Activate = ActivatableNonPassable,
}

/// <summary>
/// One cell of <see cref="BattleScene.map"/>, indexed like the field's tiles. A struct, so a new
/// map array is usable at once and map[x, y].value can be written in place.
/// </summary>
public struct BattleTile
{
	public BattleTileType type;
	/// <summary>
	/// Step count from the current stack's tile; -1 when the tile cannot be reached.
	/// </summary>
	public int value;
	/// <summary>
	/// Visited by the breadth-first search that fills the map.
	/// </summary>
	public bool marked;
	/// <summary>
	/// The current action can target the tile only after a move (drawn as MoveLast).
	/// </summary>
	public bool hint;
}
