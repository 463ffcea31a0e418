using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

/// <summary>
/// How a tile is highlighted while a player chooses what to do.
/// </summary>
public enum FieldTileAccent
{
	None,
	Move,
	MoveForAction,
	MoveLast,
	Selected,
	Obstacle,
	Ally,
	Enemy,
	EnemyHalf,
	Neutral,
	InfernalPoint,
	TargetTile,
}

/// <summary>
/// The outline of a tile: Hover marks the tile under the finger or pointer.
/// </summary>
public enum FieldTileBorder
{
	None,
	Hover,
}

/// <summary>
/// One hex of the battle <see cref="Field"/>: what stands on it (a living creature stack, the
/// bodies of dead ones, placeables), its highlight, and the indicators and fly-outs shown above it.
/// Enumerating a tile gives its neighbours on the field, in the order of Utilities.Directions.
/// </summary>
public class FieldTile : MonoBehaviour, IEnumerable<FieldTile>
{
	/// <summary>
	/// Indicators are drawn this much in front of the creature of their tile.
	/// </summary>
	private const float IndicatorDepth = 15.0f;
	/// <summary>
	/// Least vertical distance between two indicators, or two fly-outs, shown on one tile at once.
	/// </summary>
	private const float IndicatorSpacing = 30.0f;
	/// <summary>
	/// Bodies lie behind the living creature of their tile, the newest in front.
	/// </summary>
	private const float BodyDepth = 0.5f;
	private const float BodyStep = 0.05f;

	private static readonly string[] AccentSprites = {
		null,
		"move",
		"move_action",
		"move_last",
		"selected",
		"obstacle",
		"ally",
		"enemy",
		"enemy_half",
		"neutral",
		"infernal_point",
		"target",
	};

	/// <summary>
	/// The tile's look; the one on the tile's object when not set. Its start sprite is the plain
	/// tile, and an accent plays accentSpritePrefix followed by the accent's name (tile_move,
	/// tile_enemy_half, ...).
	/// </summary>
	public PPSprite sprite;
	public string accentSpritePrefix = "tile_";
	/// <summary>
	/// Optional outline, shown for <see cref="FieldTileBorder.Hover"/>.
	/// </summary>
	public PPSprite borderSprite;

	[SerializeField, HideInInspector]
	private Field _field;
	[SerializeField, HideInInspector]
	private int _tileX;
	[SerializeField, HideInInspector]
	private int _tileY;
	[SerializeField, HideInInspector]
	private bool _isHidden;

	private readonly List<Placeable> _placeables = new List<Placeable>(2);
	private readonly List<CreatureStack> _deadCreatures = new List<CreatureStack>(2);
	private readonly List<FieldTileIndicator> _indicators = new List<FieldTileIndicator>(2);
	private readonly List<FlyOut> _flyOuts = new List<FlyOut>(2);
	private FieldTileAccent _accent;
	private FieldTileBorder _border;
	private string _shownSprite;

	public Field field
	{
		get { return _field; }
	}

	public IntVector2 index
	{
		get { return new IntVector2(_tileX, _tileY); }
	}

	public int tileX
	{
		get { return _tileX; }
	}

	public int tileY
	{
		get { return _tileY; }
	}

	/// <summary>
	/// The living creature stack on the tile, or null.
	/// </summary>
	public CreatureStack creature { get; set; }

	/// <summary>
	/// Placeables on the tile, in the order they were put there.
	/// </summary>
	public List<Placeable> placeables
	{
		get { return _placeables; }
	}

	/// <summary>
	/// A tile of the grid that is not part of the play area: not drawn, never free, never passable,
	/// and touches on it count as touches off the field.
	/// </summary>
	public bool isHidden
	{
		get { return _isHidden; }
	}

	/// <summary>
	/// If true, a moving creature may cross the tile: no living creature blocks it and every
	/// placeable on it can be passed through.
	/// </summary>
	public bool isPassableThrough
	{
		get
		{
			if (_isHidden)
			{
				return false;
			}
			if (creature && !creature.isPassable)
			{
				return false;
			}
			for (var i = 0; i < _placeables.Count; ++i)
			{
				if (_placeables[i] && !_placeables[i].isPassableThrough)
				{
					return false;
				}
			}
			return true;
		}
	}

	public FieldTileAccent accent
	{
		get { return _accent; }
		set
		{
			_accent = value;
			ShowAccent();
		}
	}

	public FieldTileBorder border
	{
		get { return _border; }
		set
		{
			_border = value;
			ShowBorder();
		}
	}

	/// <summary>
	/// Whether the object could stand on the tile: no living creature other than the object is on
	/// it, and every other placeable lets creatures stand with it. A placeable also needs the tile
	/// to hold no other placeable. Null asks for a creature that is not on the field yet; bodies
	/// never take room.
	/// </summary>
	public bool IsFreeFor(FieldObject obj)
	{
		if (_isHidden)
		{
			return false;
		}
		if (creature && creature != obj && !creature.isPassable)
		{
			return false;
		}
		var isPlaceable = obj is Placeable;
		for (var i = 0; i < _placeables.Count; ++i)
		{
			var placeable = _placeables[i];
			if (!placeable || placeable == obj)
			{
				continue;
			}
			if (isPlaceable || !placeable.isPassable)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Whether the creature's stack could stand on the tile (any creature when it has no stack
	/// yet, as a prototype to summon).
	/// </summary>
	public bool IsFreeForCreature(Creature creature)
	{
		return IsFreeFor(creature ? creature.stack : null);
	}

	/// <summary>
	/// Makes the stack the tile's creature and takes it off the tile it stood on. The stack is not
	/// moved.
	/// </summary>
	public void AttachStack(CreatureStack stack)
	{
		if (!stack)
		{
			return;
		}
		var previous = stack.tile;
		if (previous && previous != this && previous.creature == stack)
		{
			previous.creature = null;
		}
		creature = stack;
		stack.tile = this;
	}

	/// <summary>
	/// Adds the body of a stack that died here; the stack keeps this tile.
	/// </summary>
	public void AddDeadCreature(CreatureStack stack)
	{
		if (!stack || _deadCreatures.Contains(stack))
		{
			return;
		}
		_deadCreatures.Add(stack);
		LayerBodies();
	}

	public void RemoveDeadCreature(CreatureStack stack)
	{
		if (_deadCreatures.Remove(stack))
		{
			LayerBodies();
		}
	}

	/// <summary>
	/// The body that died last on the tile, or null.
	/// </summary>
	public CreatureStack GetTopDeadCreature()
	{
		for (var i = _deadCreatures.Count - 1; i >= 0; --i)
		{
			if (_deadCreatures[i])
			{
				return _deadCreatures[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the placeable off the tile (its tile becomes null).
	/// </summary>
	public void DetachPlaceable(Placeable placeable)
	{
		if (_placeables.Remove(placeable) && placeable && placeable.tile == this)
		{
			placeable.tile = null;
		}
	}

	/// <summary>
	/// The first activatable object on the tile, or null.
	/// </summary>
	public Activatable GetActivatable()
	{
		for (var i = 0; i < _placeables.Count; ++i)
		{
			var activatable = _placeables[i] as Activatable;
			if (activatable)
			{
				return activatable;
			}
		}
		return null;
	}

	/// <summary>
	/// Shows the indicator (a damage number, a miss, coins...) at the given height above the tile,
	/// in front of what stands there. Indicators still shown are lifted to make room. The indicator
	/// goes away by itself.
	/// </summary>
	public void AddIndicator(FieldTileIndicator indicator, float height)
	{
		if (!indicator)
		{
			return;
		}
		_indicators.RemoveAll(i => !i);
		var t = indicator.transform;
		t.parent = transform;
		var position = transform.position;
		position.y += height;
		position.z = GetFrontZ() - IndicatorDepth;
		t.position = position;
		// Each older indicator is kept at least IndicatorSpacing above the next newer one.
		var below = position.y;
		for (var i = _indicators.Count - 1; i >= 0; --i)
		{
			var other = _indicators[i].transform;
			var p = other.position;
			if (p.y < below + IndicatorSpacing)
			{
				p.y = below + IndicatorSpacing;
				other.position = p;
			}
			below = p.y;
		}
		_indicators.Add(indicator);
	}

	/// <summary>
	/// Shows an effect indicator (an attribute going up or down) like any other indicator.
	/// </summary>
	public void AddIndicator(EffectFieldTileIndicator indicator, float height)
	{
		AddIndicator((FieldTileIndicator)indicator, height);
	}

	/// <summary>
	/// Starts the fly-out above the tile's creature (or the tile). Fly-outs still rising are pushed
	/// up to make room.
	/// </summary>
	public void AddFlyOut(FlyOut flyOut)
	{
		if (!flyOut)
		{
			return;
		}
		_flyOuts.RemoveAll(f => !f);
		var t = flyOut.transform;
		t.parent = transform;
		var position = transform.position;
		if (creature && creature.creature)
		{
			position.y += creature.creature.visualHeight;
		}
		position.z = GetFrontZ() - IndicatorDepth;
		t.position = position;
		var below = position.y;
		for (var i = _flyOuts.Count - 1; i >= 0; --i)
		{
			var other = _flyOuts[i];
			var p = other.transform.position;
			if (p.y < below + IndicatorSpacing)
			{
				var shift = below + IndicatorSpacing - p.y;
				p.y += shift;
				other.transform.position = p;
				other.travelled += shift;
			}
			below = p.y;
		}
		_flyOuts.Add(flyOut);
	}

	/// <summary>
	/// The neighbouring tiles on the field, in the order of Utilities.Directions.
	/// </summary>
	public IEnumerator<FieldTile> GetEnumerator()
	{
		if (!_field)
		{
			yield break;
		}
		var center = index;
		for (var i = 0; i < Utilities.DirectionCount; ++i)
		{
			var neighbour = _field.GetTileAtIndex(center + Utilities.Directions[i]);
			if (neighbour)
			{
				yield return neighbour;
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	/// <summary>
	/// Called by the field that owns the tile when it builds its grid.
	/// </summary>
	internal void Setup(Field owner, int x, int y, bool hidden)
	{
		_field = owner;
		_tileX = x;
		_tileY = y;
		_isHidden = hidden;
		ShowAccent();
		ShowBorder();
	}

	/// <summary>
	/// Puts the placeable on the tile (Field.AssignPlaceable moves it there).
	/// </summary>
	internal void AttachPlaceable(Placeable placeable)
	{
		if (!_placeables.Contains(placeable))
		{
			_placeables.Add(placeable);
		}
		placeable.tile = this;
	}

	private float GetFrontZ()
	{
		return _field ? _field.GetZForY(transform.position.y) : transform.position.z;
	}

	private void LayerBodies()
	{
		var z = GetFrontZ() + BodyDepth;
		var count = _deadCreatures.Count;
		for (var i = 0; i < count; ++i)
		{
			var body = _deadCreatures[i];
			if (body && body.creature)
			{
				body.creature.SetZ(z + (count - 1 - i) * BodyStep);
			}
		}
	}

	private PPSprite GetSprite()
	{
		if (!sprite)
		{
			sprite = GetComponent<PPSprite>();
		}
		return sprite;
	}

	private void ShowAccent()
	{
		var s = GetSprite();
		if (!s)
		{
			return;
		}
		if (_isHidden)
		{
			s.opacity = 0.0f;
			return;
		}
		var a = (int)_accent;
		var name = a > 0 && a < AccentSprites.Length ? accentSpritePrefix + AccentSprites[a] : s.startSprite;
		if (!string.IsNullOrEmpty(name) && name != _shownSprite)
		{
			_shownSprite = name;
			s.Play(name);
		}
	}

	private void ShowBorder()
	{
		if (borderSprite)
		{
			borderSprite.opacity = _border == FieldTileBorder.Hover && !_isHidden ? 1.0f : 0.0f;
		}
	}
}
