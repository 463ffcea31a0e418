using System.Collections.Generic;
using UnityEngine;
using RalteNex;

/// <summary>
/// The tiles of a battle where summoned creatures may appear (the orc shaman's summon). Put on the
/// battle scene object; the points are tile indices of the field.
/// </summary>
public class InfernalPoints : MonoBehaviour
{
	public IntVector2[] points;

	/// <summary>
	/// Adds to `tiles`, in the order of the points, the point tiles the creature could stand on,
	/// until `tiles` holds maxPoints tiles.
	/// </summary>
	public void FillTilesFor(Creature creature, int maxPoints, List<FieldTile> tiles)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		if (points == null || !scene || scene.field == null)
		{
			return;
		}
		for (var i = 0; i < points.Length && tiles.Count < maxPoints; ++i)
		{
			var tile = scene.field.GetTileAtIndex(points[i]);
			if (tile && tile.IsFreeForCreature(creature) && !tiles.Contains(tile))
			{
				tiles.Add(tile);
			}
		}
	}
}
