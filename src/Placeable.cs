/// <summary>
/// An object put on a field tile by the scene or during the battle (obstacle, chest, trap, item).
/// The field assigns it to the tile under it (Field.AssignPlaceables) or to a given tile
/// (BattleScene.PlaceObject).
/// </summary>
public class Placeable : FieldObject
{
	/// <summary>
	/// If true, a moving creature may cross the tile. By default only what a creature may stand on
	/// can be crossed.
	/// </summary>
	protected virtual bool canBePassedThrough
	{
		get { return isPassable; }
	}

	/// <summary>
	/// If true, a creature that moves onto the tile stops there, as on a trap.
	/// </summary>
	public virtual bool stopMovement
	{
		get { return false; }
	}

	/// <summary>
	/// canBePassedThrough for the tile that holds the object.
	/// </summary>
	internal bool isPassableThrough
	{
		get { return canBePassedThrough; }
	}
}
