using System.Collections.Generic;
using UnityEngine;
using RalteNex;

/// <summary>
/// The battle field: a hex grid of <see cref="FieldTile"/> objects built from tilePrototype.
/// </summary>
/// <remarks>
/// Tiles are laid out in horizontal rows, rows of odd index shifted half a tile to the right, so
/// the field looks like a rectangle of <see cref="columns"/> by <see cref="rows"/> tiles. Row 0 is
/// the bottom row. Indices are axial: x grows to the right and y grows up-left, so the six
/// neighbours of a tile are the offsets of <see cref="Utilities.Directions"/> (right, up-right,
/// up-left, left, down-left, down-right) and the field stores its tiles in a
/// <see cref="tilesWidth"/> by <see cref="tilesHeight"/> array in which the cells outside the
/// rectangle stay null. The tile at row y, column c has the index (c + (y + 1) / 2, y).
/// </remarks>
public class Field : MonoBehaviour
{
	/// <summary>
	/// Depth, in z, between the field plane and the creatures of the top row.
	/// </summary>
	private const float FrontDepth = 2.0f;
	/// <summary>
	/// Depth, in z, between two rows: objects of lower rows are drawn in front of higher ones.
	/// </summary>
	private const float RowDepth = 2.0f;
	/// <summary>
	/// Placeables lie behind the creatures and bodies of their tile.
	/// </summary>
	private const float PlaceableDepth = 1.0f;

	/// <summary>
	/// The tile object; a copy is made for every tile. It shows the tile with a PPSprite, whose
	/// bundle also gives the perimeter dots. A FieldTile component is added when it has none.
	/// </summary>
	public GameObject tilePrototype;
	/// <summary>
	/// Tiles in a row.
	/// </summary>
	public int columns = 9;
	/// <summary>
	/// Rows of tiles.
	/// </summary>
	public int rows = 5;
	/// <summary>
	/// Distance between the centres of two tiles side by side in a row.
	/// </summary>
	public float tileWidth = 100.0f;
	/// <summary>
	/// Distance between two rows. The hexes are squashed to fit: their height is 4/3 of this.
	/// </summary>
	public float rowHeight = 75.0f;

	private FieldTile[,] _tiles;

	/// <summary>
	/// Width of the tile array: the columns plus the shift of the upper rows.
	/// </summary>
	public int tilesWidth
	{
		get { return Mathf.Max(0, columns) + Mathf.Max(0, rows) / 2; }
	}

	public int tilesHeight
	{
		get { return Mathf.Max(0, rows); }
	}

	/// <summary>
	/// The tiles by index, tiles[x, y]; cells outside the field are null. The tiles are built on
	/// first use.
	/// </summary>
	public FieldTile[,] tiles
	{
		get
		{
			BuildTiles();
			return _tiles;
		}
	}

	void Awake()
	{
		BuildTiles();
	}

	public FieldTile GetTileAtIndex(int x, int y)
	{
		BuildTiles();
		if (x < 0 || y < 0 || x >= _tiles.GetLength(0) || y >= _tiles.GetLength(1))
		{
			return null;
		}
		return _tiles[x, y];
	}

	public FieldTile GetTileAtIndex(IntVector2 index)
	{
		return GetTileAtIndex(index.x, index.y);
	}

	/// <summary>
	/// The tile whose hex holds the world point, or null off the field.
	/// </summary>
	public FieldTile GetTileAtPosition(Vector2 position)
	{
		if (tileWidth <= 0.0f || rowHeight <= 0.0f)
		{
			return null;
		}
		var local = transform.InverseTransformPoint(new Vector3(position.x, position.y, transform.position.z));
		var origin = GetOrigin();
		var fy = (local.y - origin.y) / rowHeight;
		var fx = (local.x - origin.x + fy * tileWidth * 0.5f) / tileWidth;
		// Cube coordinates (x, -y, y - x) are rounded to the nearest hex: the coordinate that moved
		// most is recomputed from the other two.
		var q = fx;
		var r = -fy;
		var s = fy - fx;
		var rq = Mathf.Round(q);
		var rr = Mathf.Round(r);
		var rs = Mathf.Round(s);
		var dq = Mathf.Abs(rq - q);
		var dr = Mathf.Abs(rr - r);
		var ds = Mathf.Abs(rs - s);
		if (dq > dr && dq > ds)
		{
			rq = -rr - rs;
		}
		else if (dr > ds)
		{
			rr = -rq - rs;
		}
		return GetTileAtIndex((int)rq, -(int)rr);
	}

	/// <summary>
	/// World position of the centre of the tile at the index (also for indices with no tile).
	/// </summary>
	public Vector3 GetPositionAtIndex(int x, int y)
	{
		return transform.TransformPoint(GetLocalPosition(x, y));
	}

	/// <summary>
	/// The z that puts an object standing at the world height y in front of the field and of the
	/// objects of the rows above it.
	/// </summary>
	public float GetZForY(float y)
	{
		var top = transform.position.y + GetOrigin().y + (tilesHeight - 1) * rowHeight;
		var rowSize = rowHeight > 0.0f ? rowHeight : 1.0f;
		return transform.position.z - FrontDepth - (top - y) / rowSize * RowDepth;
	}

	/// <summary>
	/// Length of the side of a hex that faces the neighbour in the given direction (an index of
	/// Utilities.Directions).
	/// </summary>
	public float GetBorderLength(int direction)
	{
		Vector2 from, to;
		GetBorderLine(direction, out from, out to);
		return Vector2.Distance(from, to);
	}

	/// <summary>
	/// The side of a hex that faces the neighbour in the given direction, as two corners relative
	/// to the tile's centre. Going from `from` to `to` walks round the hex counter-clockwise, so the
	/// side of direction i ends where the side of direction i + 1 starts.
	/// </summary>
	public void GetBorderLine(int direction, out Vector2 from, out Vector2 to)
	{
		direction %= Utilities.DirectionCount;
		if (direction < 0)
		{
			direction += Utilities.DirectionCount;
		}
		from = GetCorner(direction);
		to = GetCorner(direction + 1);
	}

	/// <summary>
	/// Puts every creature stack of the battle on the tile under it.
	/// </summary>
	public void AssignStacks()
	{
		var scene = BattleScene.current;
		if (scene == null || scene.totalCreatures == null)
		{
			return;
		}
		foreach (var stack in scene.totalCreatures)
		{
			if (!stack || stack.isDead)
			{
				continue;
			}
			var tile = FindTileFor(stack, stack.transform.position);
			if (tile == null)
			{
				Debug.LogError("No free tile for " + stack.name);
				continue;
			}
			AssignStackToTile(stack, tile);
		}
	}

	/// <summary>
	/// Puts the stack on the tile and moves it to the tile's centre.
	/// </summary>
	public void AssignStackToTile(CreatureStack stack, FieldTile tile)
	{
		if (!stack || !tile)
		{
			return;
		}
		tile.AttachStack(stack);
		var position = tile.transform.position;
		if (stack.creature)
		{
			stack.SetPosition(position);
		}
		else
		{
			var p = stack.transform.position;
			p.x = position.x;
			p.y = position.y;
			stack.transform.position = p;
		}
	}

	/// <summary>
	/// Puts every active placeable under the root on the tile under it.
	/// </summary>
	public void AssignPlaceables(Transform root)
	{
		if (!root)
		{
			return;
		}
		foreach (var placeable in root.GetComponentsInChildren<Placeable>())
		{
			if (placeable.tile)
			{
				continue;
			}
			var tile = FindTileFor(placeable, placeable.transform.position);
			if (tile == null)
			{
				Debug.LogError("No free tile for " + placeable.name);
				continue;
			}
			AssignPlaceable(placeable, tile);
		}
	}

	/// <summary>
	/// Puts the placeable on the tile and moves it to the tile's centre, behind what stands there.
	/// </summary>
	public void AssignPlaceable(Placeable placeable, FieldTile tile)
	{
		if (!placeable || !tile)
		{
			return;
		}
		if (placeable.tile && placeable.tile != tile)
		{
			placeable.tile.DetachPlaceable(placeable);
		}
		tile.AttachPlaceable(placeable);
		var position = tile.transform.position;
		position.z = GetZForY(position.y) + PlaceableDepth;
		placeable.transform.position = position;
	}

	/// <summary>
	/// The tile under the position when it is free for the object, else the free tile nearest to
	/// the position (with a warning: the scene put the object on a taken tile or off the field).
	/// </summary>
	private FieldTile FindTileFor(FieldObject obj, Vector3 position)
	{
		var tile = GetTileAtPosition(position);
		if (tile && tile.IsFreeFor(obj))
		{
			return tile;
		}
		FieldTile best = null;
		var bestDistance = float.MaxValue;
		foreach (var candidate in tiles)
		{
			if (!candidate || !candidate.IsFreeFor(obj))
			{
				continue;
			}
			var d = ((Vector2)(candidate.transform.position - position)).sqrMagnitude;
			if (d < bestDistance)
			{
				bestDistance = d;
				best = candidate;
			}
		}
		if (best)
		{
			Debug.LogWarning(obj.name + " is not on a free tile; it goes to " + best.index);
		}
		return best;
	}

	/// <summary>
	/// Builds the tiles once. Tiles that this field built before and that are already its children
	/// (in a copy of the field) are kept at their index.
	/// </summary>
	private void BuildTiles()
	{
		if (_tiles != null)
		{
			return;
		}
		var width = tilesWidth;
		var height = tilesHeight;
		_tiles = new FieldTile[width, height];
		foreach (var existing in GetComponentsInChildren<FieldTile>(true))
		{
			if (existing.field != this || (tilePrototype && existing.gameObject == tilePrototype))
			{
				continue;
			}
			var x = existing.tileX;
			var y = existing.tileY;
			if (IsInside(x, y) && _tiles[x, y] == null)
			{
				_tiles[x, y] = existing;
			}
		}
		for (var y = 0; y < height; ++y)
		{
			for (var c = 0; c < columns; ++c)
			{
				var x = c + (y + 1) / 2;
				var tile = _tiles[x, y];
				if (tile == null)
				{
					tile = CreateTile(x, y);
					_tiles[x, y] = tile;
				}
				tile.transform.localPosition = GetLocalPosition(x, y);
				tile.Setup(this, x, y, false);
				if (!tile.gameObject.activeSelf)
				{
					tile.gameObject.SetActive(true);
				}
			}
		}
	}

	private FieldTile CreateTile(int x, int y)
	{
		GameObject go;
		if (tilePrototype)
		{
			go = (GameObject)Instantiate(tilePrototype);
		}
		else
		{
			go = new GameObject();
		}
		go.name = "Tile " + x + "," + y;
		go.transform.parent = transform;
		var tile = go.GetComponent<FieldTile>();
		if (!tile)
		{
			tile = go.AddComponent<FieldTile>();
		}
		return tile;
	}

	/// <summary>
	/// Whether the index lies in the rectangle of the field.
	/// </summary>
	private bool IsInside(int x, int y)
	{
		if (y < 0 || y >= tilesHeight)
		{
			return false;
		}
		var c = x - (y + 1) / 2;
		return c >= 0 && c < columns;
	}

	/// <summary>
	/// Local position of tile (0, 0), chosen so that the field's rectangle is centred on the
	/// field's object.
	/// </summary>
	private Vector2 GetOrigin()
	{
		var span = (Mathf.Max(1, columns) - 1) * tileWidth + (rows > 1 ? tileWidth * 0.5f : 0.0f);
		return new Vector2(-0.5f * span, -0.5f * (Mathf.Max(1, rows) - 1) * rowHeight);
	}

	private Vector3 GetLocalPosition(int x, int y)
	{
		var origin = GetOrigin();
		return new Vector3(origin.x + x * tileWidth - y * tileWidth * 0.5f, origin.y + y * rowHeight, 0.0f);
	}

	/// <summary>
	/// Corner i of a hex, counter-clockwise from the lower right one; side i (facing direction i)
	/// runs from corner i to corner i + 1.
	/// </summary>
	private Vector2 GetCorner(int corner)
	{
		var w = tileWidth * 0.5f;
		var h = rowHeight / 3.0f;
		switch (corner % Utilities.DirectionCount)
		{
			case 0: return new Vector2(w, -h);
			case 1: return new Vector2(w, h);
			case 2: return new Vector2(0.0f, 2.0f * h);
			case 3: return new Vector2(-w, h);
			case 4: return new Vector2(-w, -h);
			default: return new Vector2(0.0f, -2.0f * h);
		}
	}
}
