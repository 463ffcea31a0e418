using UnityEngine;

/// <summary>
/// What a field object is: a creature stack, or any other object standing on a tile.
/// </summary>
public enum FieldObjectType
{
	/// <summary>
	/// A placeable object: obstacle, chest, trap, item.
	/// </summary>
	Object,
	Creature,
}

/// <summary>
/// Something that stands on a tile of the battle field: a creature stack or a placeable.
/// </summary>
public class FieldObject : MonoBehaviour
{
	/// <summary>
	/// The tile the object stands on; null while it is off the field. A dead stack keeps the tile
	/// it died on.
	/// </summary>
	public FieldTile tile { get; set; }

	/// <summary>
	/// If true, a creature may stand on the object's tile together with it.
	/// </summary>
	public virtual bool isPassable
	{
		get { return false; }
	}

	public virtual FieldObjectType type
	{
		get { return FieldObjectType.Object; }
	}
}
