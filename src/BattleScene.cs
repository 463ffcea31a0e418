/*
 * Runs one battle scene as a singleton. The Start coroutine preloads sounds and sprite bundles,
 * builds the map, runs the scene scripts, spawns and initializes every army's stacks, shows the
 * loading-screen exit and any unit introductions, and then starts the Logic coroutine. Player
 * commands arrive in playerAction and are carried out by ProcessDecision. Creature actions and any
 * follow-up moves or retaliations run in order through _actionQueue. The path and distance helpers
 * run breadth-first searches over pooled UtilityMaps or the shared map grid. At the end of a
 * battle, Win writes gold and experience to the save, notifies the world map and returns to the
 * previous scene. The current* fields describe the acting stack, and helpers that act for another
 * stack save and restore them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Braveland;
using Braveland.GameData;
using LitJson;
using RalteNex.GooglePlay;

/// <summary>
/// Manages a battle scene.
/// </summary>
public partial class BattleScene : SingletonBehaviour<BattleScene> {

	/// <summary>
	/// PlayerPrefs keys for the eye and speed toggles. Start reads them with a default of 0, so
	/// both toggles start unselected when nothing has been stored.
	/// </summary>
	public const string EyeModeActiveKey = "EyeModeActive";
	public const string SpeedModeActiveKey = "SpeedModeActive";

	public const int HelpSpecialAction = 0;
	public const int HelpWait = 1;
	public const int HelpDefense = 2;
	public const int HelpRage = 3;
	public const int HelpMana = 4;
	public const int HelpCourage = 5;

	/// <summary>
	/// Factors passed to CalculateXP by ConfigureBattleResultDefault. For the same enemy losses, a
	/// loss earns 0.3 of what a win earns, floored and at least 1.
	/// </summary>
	public const float WinXPFactor = 1.0f;
	public const float LoseXPFactor = 0.3f;

	/// <summary>
	/// These are static, so they survive the level load. StartBattle records previousScene before
	/// loading the mission. Win and Exit notify the world map only when both missionNode and
	/// missionEvent are non-empty.
	/// </summary>
	static public string previousScene;
	static public string missionNode;
	static public string missionEvent;
	static public string checkpoint;

	/// <summary>
	/// One spell object serves every Defend command and every defense stance. Its owner is reset
	/// before each use, and its actionAnimation is swapped out for the duration of the action when
	/// the creature has hideWaitAndDefend.
	/// </summary>
	public Spell defenseSpell;
	public GameObject damageIndicatorPrototype;
	public GameObject criticalDamageIndicatorPrototype;
	public GameObject healingIndicatorPrototype;
	public GameObject missIndicatorPrototype;
	public GameObject evasionIndicatorPrototype;
	public GameObject creatureStackIndicationPrototype;
	public AnimationBase waitAnimation;
	public CreatureCountAnimation creatureCountAnimationPrototype;
	public CreatureHitAnimation creatureHitAnimationPrototype;
	public BattleEndPopup winPopup;
	public UnitInfoShortPopup unitInfoPopupPrototype;
	public UnitInfoFullPopup unitInfoFullPopupPrototype;
	public InfoPopup infoPopupPrototype;
	public Chat chatPrototype;
	public BattleTutorialMessage tutorialMessagePrototype;
	public BattleTutorialMessageArrow tutorialMessageArrowPrototype;
	public BattleTutorialMessageCorner tutorialMessageWaitPrototype;
	public BattleTutorialMessageCorner tutorialMessageCenterPrototype;
	public PPSpriteBundle uiSpriteBundle;
	public PPSpriteBundle abilitiesSpriteBundle;
	public ActionButton specialButton;
	public PPButtonBase waitButton;
	public PPButtonBase defenseButton;
	public RageButton rageButton;
	public HelpButton helpButton;
	public HelpButton eyeButton;
	public HelpButton speedButton;
	public PPButtonBase exitButton;
	public PPButtonBase[] helpIconButtons;
	/// <summary>
	/// Start calls Preload on each non-null bundle, walking the array from the end.
	/// </summary>
	public PPSpriteBundle[] preloadSpriteBundles;
	/// <summary>
	/// Start requests each non-empty sound name and keeps the handle in _preloadedSounds, and
	/// DoDestroy releases every handle.
	/// </summary>
	public string[] preloadSounds;

	/// <summary>
	/// Requested once in Start, played by both ShowMiss and ShowEvasion, and released in DoDestroy.
	/// </summary>
	private const string MissSound = "ui_miss";
	/////////////////////
	//	preloaded data //
	///////////////////////
	private List<PPSound> _preloadedSounds;
	///////////////////////
	//	utility maps	 //
	///////////////////////
	private Stack<UtilityMap> _utilityMaps = new Stack<UtilityMap>();
	//////////////////////
	//	battle field	//
	//////////////////////
	[System.NonSerialized]
	internal Field field;
	/// <summary>
	/// When it is not null, Start hands it to field.AssignPlaceables after the DoConfigure scripts
	/// have run.
	/// </summary>
	[System.NonSerialized]
	internal Transform placeables;
	/// <summary>
	/// When set, Win lets it process the BattleEnd phase, one frame at a time, before the result is
	/// shown.
	/// </summary>
	[System.NonSerialized]
	public BattleTutorial tutorial;
	//////////////////////
	//	help indications//
	//////////////////////
	private bool _indicationVisible = true;
	//////////////////////
	//	battle state	//
	//////////////////////
	[System.NonSerialized]
	internal readonly List<BattlePlayer>	players = new List<BattlePlayer>(3);
	/// <summary>
	/// Start assigns userPlayer and cpuPlayer by scanning players for the Player and Enemy sides.
	/// If several players share a side, the last one wins.
	/// </summary>
	[System.NonSerialized]
	public BattlePlayer						userPlayer;
	[System.NonSerialized]
	public BattlePlayer						cpuPlayer;
	/// <summary>
	/// Filled through AddReward, which drops nulls. GetRewardGold adds only the positive gold
	/// values.
	/// </summary>
	private List<BattleReward>				_rewards = new List<BattleReward>(3);
	/// <summary>
	/// Scratch copy of a stack's effect list, so that RemoveCastedEffects and RemoveEffects can
	/// remove from the real list while iterating. It is emptied after every use.
	/// </summary>
	private List<CreatureStackEffect>		_utilityEffectList = new List<CreatureStackEffect>(3);
	private List<CreatureStackEffectCookie>	_utilityEffectCookieList = new List<CreatureStackEffectCookie>(3);
	/// <summary>
	/// First-in, first-out queue of action coroutines drained by the Action command. Running
	/// actions may append to it through AddMoveStackAction, AddDefenseStanceAction, or the
	/// retaliation step that ActionCreatureAction adds.
	/// </summary>
	private List<System.Collections.IEnumerator> _actionQueue = new List<System.Collections.IEnumerator>(3);
	///////////////////////
	//	script responders//
	///////////////////////
	[System.NonSerialized]
	internal BattleSceneScriptBase[] scripts;
	///////////////////
	//	battle map	 //
	///////////////////
	[System.NonSerialized]
	internal BattleTile[,] map;
	/// <summary>
	/// Copied from field in Start. These sizes are used for new UtilityMaps and as the bounds of
	/// the reset loops.
	/// </summary>
	[System.NonSerialized]
	internal int mapWidth;
	[System.NonSerialized]
	internal int mapHeight;
	[System.NonSerialized]
	internal PPTouchLayer touchLayer;
	///////////////////////
	//	current actor	 //
	///////////////////////
	[System.NonSerialized]
	internal IBattleSceneActor currentActor;
	/// <summary>
	/// The stack whose turn it is. ActionMoveStack and ActionDefenseStance swap it out temporarily,
	/// together with targetTile, currentPlayer and currentActor, and then restore it.
	/// </summary>
	[System.NonSerialized]
	internal CreatureStack currentStack;
	/// <summary>
	/// The action the next Action command will perform. SelectSpecialAction, SelectDefaultAction
	/// and Defend replace it, and it falls back to the creature's default action after an action
	/// that does not end the turn.
	/// </summary>
	[System.NonSerialized]
	internal ActionBase currentAction;
	/////////////////////////
	//	current command	   //
	/////////////////////////
	[System.NonSerialized]
	public BattlePlayer currentPlayer;
	/// <summary>
	/// Tile chosen by the latest command. Kill clears it before killing the creature on it, and
	/// ActionRetaliate rechecks that the attacked creature still stands there.
	/// </summary>
	[System.NonSerialized]
	internal FieldTile targetTile;
	/// <summary>
	/// Command read by ProcessDecision. Each value selects one branch, and Wait can turn itself
	/// into Defend.
	/// </summary>
	[System.NonSerialized]
	public BattleScenePlayerAction playerAction;
	////////////////////////
	//	battle round	  //
	////////////////////////
	[System.NonSerialized]
	internal List<CreatureStack> totalCreatures;
	/// <summary>
	/// Starts as a copy of totalCreatures. SetCreatureDead removes entries, and SetCreatureAlive
	/// and InstantiateCreature add them. totalCreatures keeps dead stacks, so it is the list used
	/// for indicators and win checks.
	/// </summary>
	[System.NonSerialized]
	internal List<CreatureStack> aliveCreatures;
	/// <summary>
	/// Turn order, kept sorted by CompareCreatureInitiative. Start creates it empty.
	/// MakeInitiativeLine rebuilds it, and UpdateInitiativeLine drops expired actors and re-sorts
	/// it after each action.
	/// </summary>
	[System.NonSerialized]
	internal List<IBattleSceneActor> initiativeLine;
	////////////////////////
	//	tutorial		  //
	////////////////////////
	[System.NonSerialized]
	internal bool disableHover;
	[System.NonSerialized]
	public bool skipPhase;
	////////////////////////
	//	rendering		  //
	////////////////////////
	[System.NonSerialized]
	internal Camera worldCamera;
	/// <summary>
	/// Start sets this to the first camera that renders the special button's layer. worldCamera is
	/// the first camera that renders layer 0. The tutorial messages convert positions between the
	/// two.
	/// </summary>
	[System.NonSerialized]
	internal Camera uiCamera;
	////////////////////////////
	//	logic yey!			  //
	////////////////////////////
	private bool _newTurn;
	/// <summary>
	/// Set by ProcessDecision when the current actor's turn is over, either by Skip, Wait, Defend,
	/// Activate, an action whose Consume returned true, or a move that used every point.
	/// </summary>
	private bool _logicEndTurn;
	/// <summary>
	/// Set by the Exit command.
	/// </summary>
	private bool _logicEndBattle;
	[System.NonSerialized]
	internal bool killAll;
	[System.NonSerialized]
	internal CreatureStack kill;
	private BattlePlayer _winner;
	////////////////////////////
	//	technical			  //
	////////////////////////////
	private PPSound _missSound;
	///////////////////////
	//	battle properties//
	///////////////////////
	public bool zoomIn { get; private set; }
	public int actionNumber { get; private set; }
	public int currentRound { get; private set; }
	/// <summary>
	/// First choice in LoadPreviousScene, ahead of previousScene and the "worldmap" level.
	/// </summary>
	public string sceneToReturn { get; set; }
	/// <summary>
	/// Passed to winPopup.noHealing when the result popup is shown.
	/// </summary>
	public bool hideHealing { get; set; }
	/// <summary>
	/// When true, Win skips the result popup. It waits for the first instruction yielded by
	/// DoReturnToWorldMap and then loads the previous scene directly.
	/// </summary>
	public bool hideWinPopup { get; set; }
	/// <summary>
	/// Non-null only while a retaliation's Logic runs inside ActionRetaliate, so other code can
	/// tell a retaliation from a normal action.
	/// </summary>
	public ActionBase retaliation { get; private set; }

	/// <summary>
	/// Remembers the current level so LoadPreviousScene can return to it when sceneToReturn is
	/// empty.
	/// </summary>
	public static void StartBattle(string missionName) {
		previousScene = Application.loadedLevelName;
		Loader.LoadLevel(missionName);
	}

	/// <summary>
	/// Spawns the chat at z 20, the depth also used for the info popup and the result popup. The
	/// caller owns the returned object.
	/// </summary>
	public Chat OpenChat() {
		return (Chat)Instantiate(chatPrototype, new Vector3(0.0f, 0.0f, 20.0f), Quaternion.identity);
	}

	/// <summary>
	/// Returns null when the stack's tile has nothing to activate, so callers must check before
	/// iterating. Otherwise it returns an enumerator that has not started yet.
	/// </summary>
	public IEnumerator CheckTileActions(CreatureStack stack, AnimationSequence animationSequence) {
		Activatable activatable = stack.tile.GetActivatable();
		if (activatable == null) {
			return null;
		}
		return ActivateFirstObject(activatable, stack, animationSequence);
	}

	/// <summary>
	/// Same chain as CheckTileActions, but started here as a coroutine. It is wrapped in an
	/// EnumeratorAnimation registered with the sequence, so the sequence's CheckFinished covers it.
	/// </summary>
	public void AnimateTileActions(CreatureStack stack, AnimationSequence animationSequence) {
		Activatable activatable = stack.tile.GetActivatable();
		if (activatable == null) {
			return;
		}
		var en = EnumeratorAnimation.Acquire(ActivateFirstObject(activatable, stack, animationSequence));
		animationSequence.Monitor(en);
		en.Release();
		StartCoroutine(en);
	}

	/// <summary>
	/// Activates the object under the stack, then looks at the stack's tile again. If that tile now
	/// offers a different Activatable, for example because the activation moved the stack, it
	/// activates that one too. The loop stops when the tile has no activatable or the same one is
	/// found again.
	/// </summary>
	private IEnumerator ActivateFirstObject(Activatable activatable, CreatureStack stack, AnimationSequence animationSequence) {
		while (true) {
			var en = activatable.Activate(animationSequence, stack);
			if (en != null) while (en.MoveNext()) {
				yield return en.Current;
			}
			var next = stack.tile.GetActivatable();
			if (next && next != activatable) {
				activatable = next;
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Pooled grids sized from mapWidth and mapHeight. ReleaseUtilityMap clears each map before
	/// returning it to the pool, so an acquired map starts clean. GetDistance relies on this,
	/// because it never resets the grid itself.
	/// </summary>
	public UtilityMap AcquireUtilityMap() {
		if (_utilityMaps.Count > 0) {
			return _utilityMaps.Pop();
		}
		return new UtilityMap(mapWidth, mapHeight);
	}

	public void ReleaseUtilityMap(UtilityMap map) {
		map.Clear();
		_utilityMaps.Push(map);
	}

	/// <summary>
	/// Breadth-first fill from (x0, y0). Each reachable cell ends with its step count from the
	/// origin, and unreachable cells keep -1. Without passThroughImpassable, tiles that are not
	/// isPassableThrough are neither marked nor expanded.
	/// </summary>
	public void MarkDistance(UtilityMap utilityMap, int x0, int y0, bool passThroughImpassable) {
		var map = utilityMap.map;
		// Reset
		for (var x = 0; x < mapWidth; ++x) {
			for (var y = 0; y < mapHeight; ++y) {
				map[x, y].marked = false;
				map[x, y].value = -1;
			}
		}
		// Initialize queue
		map[x0, y0].marked = true;
		map[x0, y0].value = 0;
		utilityMap.queue.Clear();
		utilityMap.queue.Enqueue(new RalteNex.IntVector2(x0, y0));
		while (utilityMap.queue.Count > 0) {
			var current = utilityMap.queue.Dequeue();
			// Every neighbor found from this cell lies one step further out than the cell.
			var newValue = map[current.x, current.y].value + 1;
			foreach (var direction in Utilities.Directions) {
				var neighbor = current + direction;
				var tile = field.GetTileAtIndex(neighbor);
				if (tile == null) {
					continue;
				}
				if (map[neighbor.x, neighbor.y].marked) {
					continue;
				}
				if (!passThroughImpassable && !tile.isPassableThrough) {
					continue;
				}
				map[neighbor.x, neighbor.y].marked = true;
				map[neighbor.x, neighbor.y].value = newValue;
				utilityMap.queue.Enqueue(neighbor);
			}
		}
	}

	/// <summary>
	/// Note the defaults differ between overloads. The int-coordinate overload without out
	/// parameters passes through impassable tiles by default, while the overload with prev does
	/// not.
	/// </summary>
	public int GetDistance(RalteNex.IntVector2 a, RalteNex.IntVector2 b, bool passThroughImpassable) {
		return GetDistance(a.x, a.y, b.x, b.y, passThroughImpassable);
	}

	public int GetDistance(RalteNex.IntVector2 a, RalteNex.IntVector2 b, List<RalteNex.IntVector2> path, bool passThroughImpassable) {
		// Placeholders for the out parameters this overload does not expose.
		int _dummy0, _dummy1;
		return GetDistance(a.x, a.y, b.x, b.y, out _dummy0, out _dummy1, path, passThroughImpassable);
	}

	public int GetDistance(RalteNex.IntVector2 a, RalteNex.IntVector2 b, out RalteNex.IntVector2 prev, bool passThroughImpassable = false) {
		return GetDistance(a.x, a.y, b.x, b.y, out prev.x, out prev.y, null, passThroughImpassable);
	}

	public int GetDistance(int x0, int y0, int x1, int y1, bool passThroughImpassable = true) {
		int _dummy0, _dummy1;
		return GetDistance(x0, y0, x1, y1, out _dummy0, out _dummy1, null, passThroughImpassable);
	}

	/// <summary>
	/// Breadth-first search from (x0, y0) over the six entries of Utilities.Directions. It stops as
	/// soon as the target is reached and returns the step count, 0 when start and target coincide,
	/// or int.MaxValue when the target cannot be reached. xBefore and yBefore receive the last tile
	/// before the target, and they stay at the start when nothing is found.
	/// </summary>
	public int GetDistance(int x0, int y0, int x1, int y1, out int xBefore, out int yBefore, List<RalteNex.IntVector2> path, bool passThroughImpassable) {
		xBefore = x0;
		yBefore = y0;
		if (x0 == x1 && y0 == y1) {
			return 0;
		}
		var utilMap = AcquireUtilityMap();
		var map = utilMap.map;
		map[x0, y0].marked = true;
		map[x0, y0].value = 0;
		utilMap.queue.Clear();
		utilMap.queue.Enqueue(new RalteNex.IntVector2(x0, y0));
		// int.MaxValue serves both as the "not found yet" marker and as the result for an
		// unreachable target.
		int value = int.MaxValue;
		while (utilMap.queue.Count > 0) {
			var current = utilMap.queue.Dequeue();
			var newValue = map[current.x, current.y].value + 1;
			for (var i = 0; i < 6; ++i) {
				var neighbor = current + Utilities.Directions[i];
				var tile = field.GetTileAtIndex(neighbor);
				if (tile == null) {
					continue;
				}
				// The target check comes before the marked and passability tests, so an occupied
				// or impassable target can still be reached. Stepping into it needs a tile that
				// IsFreeFor(null) accepts, unless the target is adjacent to the start (newValue 1)
				// or passThroughImpassable is set.
				if (neighbor.x == x1 && neighbor.y == y1) {
					if (passThroughImpassable || field.GetTileAtIndex(current).IsFreeFor(null) || newValue == 1) {
						value = newValue;
						xBefore = current.x;
						yBefore = current.y;
						break;
					}
				}
				if (map[neighbor.x, neighbor.y].marked) {
					continue;
				}
				if (!passThroughImpassable && !tile.isPassableThrough) {
					continue;
				}
				map[neighbor.x, neighbor.y].marked = true;
				map[neighbor.x, neighbor.y].value = newValue;
				utilMap.queue.Enqueue(neighbor);
			}
			if (value != int.MaxValue) {
				break;
			}
		}
		// Walks back from the target along cells whose value drops by one each step, appending to
		// whatever path already holds. For a distance of 3, the list gains the target, the tile at
		// distance 2 and the tile at distance 1, in that order; the start is not added.
		if (value > 0 && path != null) {
			// Grows the capacity once up front so the appends below do not reallocate.
			if (path.Capacity < path.Count + value) {
				path.Capacity = path.Count + value;
			}
			var remaining = value;
			var current = new RalteNex.IntVector2(x1, y1);
			while (remaining > 0) {
				path.Add(current);
				remaining--;
				for (var i = 0; i < 6; ++i) {
					var neighbor = current + Utilities.Directions[i];
					var tile = field.GetTileAtIndex(neighbor);
					if (tile == null) {
						continue;
					}
					if (map[neighbor.x, neighbor.y].marked && map[neighbor.x, neighbor.y].value == remaining) {
						current = neighbor;
						break;
					}
				}
			}
		}
		ReleaseUtilityMap(utilMap);
		return value;
	}

	/// <summary>
	/// Same search as the path overload, but it reports a point along the path instead. xTrimmed
	/// and yTrimmed receive the path tile at distance trimDistance from the start, or the target
	/// itself when the path is no longer than that. They stay at the start when trimDistance ends
	/// up 0 or less.
	/// </summary>
	public int GetDistance(int x0, int y0, int x1, int y1, int trimDistance, out int xTrimmed, out int yTrimmed, bool passThroughImpassable) {
		xTrimmed = x0;
		yTrimmed = y0;
		if (x0 == x1 && y0 == y1) {
			return 0;
		}
		var utilMap = AcquireUtilityMap();
		var map = utilMap.map;
		map[x0, y0].marked = true;
		map[x0, y0].value = 0;
		utilMap.queue.Clear();
		utilMap.queue.Enqueue(new RalteNex.IntVector2(x0, y0));
		int value = int.MaxValue;
		while (utilMap.queue.Count > 0) {
			var current = utilMap.queue.Dequeue();
			var newValue = map[current.x, current.y].value + 1;
			for (var i = 0; i < 6; ++i) {
				var neighbor = current + Utilities.Directions[i];
				var tile = field.GetTileAtIndex(neighbor);
				if (tile == null) {
					continue;
				}
				if (neighbor.x == x1 && neighbor.y == y1) {
					if (passThroughImpassable || field.GetTileAtIndex(current).IsFreeFor(null) || newValue == 1) {
						value = newValue;
						break;
					}
				}
				if (map[neighbor.x, neighbor.y].marked) {
					continue;
				}
				if (!passThroughImpassable && !tile.isPassableThrough) {
					continue;
				}
				map[neighbor.x, neighbor.y].marked = true;
				map[neighbor.x, neighbor.y].value = newValue;
				utilMap.queue.Enqueue(neighbor);
			}
			if (value != int.MaxValue) {
				break;
			}
		}
		// A negative trim counts back from the target. For example, with a distance of 5 and a
		// trim of -1, the result is the tile at distance 4, one step short of the target.
		if (trimDistance < 0) {
			trimDistance = value + trimDistance;
		}
		if (trimDistance > 0) {
			if (value > trimDistance) {
				var remaining = value;
				var current = new RalteNex.IntVector2(x1, y1);
				// Example: with a distance of 5 and a trim of 3, the loop steps from the target to
				// a cell of value 4, then to one of value 3, and stops. That cell is reported.
				while (remaining > trimDistance) {
					remaining--;
					for (var i = 0; i < 6; ++i) {
						var neighbor = current + Utilities.Directions[i];
						var tile = field.GetTileAtIndex(neighbor);
						if (tile == null) {
							continue;
						}
						if (map[neighbor.x, neighbor.y].marked && map[neighbor.x, neighbor.y].value == remaining) {
							current = neighbor;
							break;
						}
					}
				}
				xTrimmed = current.x;
				yTrimmed = current.y;
			} else if (value > 0) {
				xTrimmed = x1;
				yTrimmed = y1;
			}
		}
		ReleaseUtilityMap(utilMap);
		return value;
	}

	/// <summary>
	/// Labels every existing tile with its value from the shared map grid, for visual inspection.
	/// </summary>
	public void DebugMap() {
		for (var x = 0; x < mapWidth; ++x) {
			for (var y = 0; y < mapHeight; ++y) {
				var tile = field.GetTileAtIndex(x, y);
				if (tile != null) {
					PPDebug.AppendLabel(map[x, y].value.ToString(), tile.transform, Color.yellow);
				}
			}
		}
	}

	/// <summary>
	/// Uses the shared map grid filled by CalculateActionMap. Starting at (x, y), it walks back
	/// toward the acting stack along values that drop by one, until it reaches a tile that
	/// IsFreeFor(null) accepts and whose value fits within pointsLeft. It returns true with x and y
	/// moved there. It returns false when the walk reaches the start (value 0) or finds no
	/// predecessor.
	/// </summary>
	public bool TrimPath(ref int x, ref int y, int pointsLeft) {
		var tile = map[x, y];
		var currentX = x;
		var currentY = y;
		while (true) {
			if (tile.value == 0) {
				x = currentX;
				y = currentY;
				return false;
			}
			// The first tile that is both free and affordable is the farthest stop along this
			// path.
			if (field.GetTileAtIndex(currentX, currentY).IsFreeFor(null) && tile.value <= pointsLeft) {
				x = currentX;
				y = currentY;
				return true;
			}
			var found = false;
			foreach (var dir in Utilities.Directions) {
				var xn = currentX + dir.x;
				var yn = currentY + dir.y;
				var t = field.GetTileAtIndex(xn, yn);
				if (t == null) {
					continue;
				}
				if (map[xn, yn].value == tile.value - 1) {
					currentX = xn;
					currentY = yn;
					tile = map[xn, yn];
					found = true;
					break;
				}
			}
			if (!found) {
				return false;
			}
		}
	}

	/// <summary>
	/// Clamps both ends to the range 0 to maxHitPoints, so the number shown is the healing that
	/// actually fits. Example: with a max of 100, from 90 and value 30 give to 100 and a shown
	/// value of 10. The health bar animation plays only for a positive value, but the number
	/// indicator is always added, even when it shows 0.
	/// </summary>
	public void ShowHealing(CreatureStack stack, int from, int value, AnimationSequence animations) {
		int max = stack.GetEffectiveAttributes().maxHitPoints;
		from = Mathf.Clamp(from, 0, max);
		int to = Mathf.Clamp(from + value, 0, max);
		value = to - from;
		if (value > 0) {
			var animation = (CreatureHitAnimation)Instantiate(creatureHitAnimationPrototype);
			animation.Configure(stack, (float)from / (float)max, (float)to / (float)max, false);
			animations.Monitor(animation);
			animation.Play();
		}
		GameObject go = (GameObject)Instantiate(healingIndicatorPrototype);
		go.transform.GetChild(0).GetComponent<PPTextLabel>().text = value.ToString();
		stack.tile.AddIndicator(go.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
	}

	/// <summary>
	/// Used when healing changes the number of creatures in the stack. It animates the count from
	/// `from` to `to`, and shows value unchanged.
	/// </summary>
	public void ShowHealingStack(CreatureStack stack, int from, int to, int value, AnimationSequence animations) {
		ShowStackCountChange(stack, from, to, animations);
		GameObject go = (GameObject)Instantiate(healingIndicatorPrototype);
		go.transform.GetChild(0).GetComponent<PPTextLabel>().text = value.ToString();
		stack.tile.AddIndicator(go.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
	}

	public void ShowDamageNumber(CreatureStack stack, int value, bool critical) {
		ShowDamageNumber(stack, value, !critical ? damageIndicatorPrototype : criticalDamageIndicatorPrototype);
	}

	/// <summary>
	/// A prototype without a FieldTileIndicator is destroyed right away, and no number appears. The
	/// text is set only when the indicator has a value label.
	/// </summary>
	public static void ShowDamageNumber(CreatureStack stack, int value, GameObject indicatorPrototype) {
		var go = (GameObject)Instantiate(indicatorPrototype);
		var indicator = go.GetComponent<FieldTileIndicator>();
		if (!indicator) {
			Destroy(go);
			return;
		}
		if (indicator.value) {
			indicator.value.text = value.ToString();
		}
		stack.tile.AddIndicator(indicator, stack.creature.visualHeight);
	}

	/// <summary>
	/// No animation when, after clamping, health did not drop. critical does not affect the
	/// animation here.
	/// </summary>
	public void ShowDamage(CreatureStack stack, int from, int to, bool critical, AnimationSequence animations) {
		int max = stack.GetEffectiveAttributes().maxHitPoints;
		from = Mathf.Clamp(from, 0, max);
		to = Mathf.Clamp(to, 0, max);
		if (from <= to) {
			return;
		}
		var animation = (CreatureHitAnimation)Instantiate(creatureHitAnimationPrototype);
		animation.Configure(stack, (float)from / (float)max, (float)to / (float)max, false);
		animations.Monitor(animation);
		animation.Play();
	}

	/// <summary>
	/// Both miss and evasion add their own indicator and play the same cached miss sound. The
	/// animations argument is not used.
	/// </summary>
	public void ShowMiss(CreatureStack stack, AnimationSequence animations) {
		GameObject go = (GameObject)Instantiate(missIndicatorPrototype);
		stack.tile.AddIndicator(go.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
		GlobalSingleton<PPSoundManager>.current.PlaySound(_missSound);
	}

	public void ShowEvasion(CreatureStack stack, AnimationSequence animations) {
		GameObject go = (GameObject)Instantiate(evasionIndicatorPrototype);
		stack.tile.AddIndicator(go.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
		GlobalSingleton<PPSoundManager>.current.PlaySound(_missSound);
	}

	public void ShowDamageAndDead(CreatureStack stack, int from, int to, int deadFrom, int deadTo, bool critical, AnimationSequence animations) {
		ShowStackCountChange(stack, deadFrom, deadTo, animations);
	}

	/// <summary>
	/// Animates the stack's creature count from `from` to `to`, and registers the animation with
	/// the sequence so that waiting on the sequence includes it.
	/// </summary>
	public void ShowStackCountChange(CreatureStack stack, int from, int to, AnimationSequence animations) {
		var animation = (CreatureCountAnimation)Instantiate(creatureCountAnimationPrototype);
		animation.Configure(stack, from, to);
		animations.Monitor(animation);
		animation.Play();
	}

	/// <summary>
	/// The flag is remembered so that InitializeCreature hides the indication of stacks added
	/// later, and ShowBars does nothing while it is false.
	/// </summary>
	public void ShowIndication() {
		_indicationVisible = true;
		foreach (var stack in totalCreatures) {
			stack.ShowIndication();
		}
	}

	public void HideIndication() {
		_indicationVisible = false;
		foreach (var stack in totalCreatures) {
			stack.HideIndication();
		}
	}

	/// <summary>
	/// Refreshes the order numbers before showing the bars, so they match the current initiative
	/// line.
	/// </summary>
	public void ShowBars() {
		if (!_indicationVisible) {
			return;
		}
		SetOrderIndication();
		foreach (var stack in totalCreatures) {
			stack.ShowBar();
		}
	}

	public void HideBars() {
		foreach (var stack in totalCreatures) {
			stack.HideBar();
		}
	}

	public void ClearDamageBars() {
		foreach (var stack in totalCreatures) {
			stack.indication.damageIndicator.Clear();
		}
	}

	/// <summary>
	/// Shows each stack's 1-based place in initiativeLine, or "-" when it is not in the line (dead,
	/// expired, or already finished this round).
	/// </summary>
	public void SetOrderIndication() {
		foreach (var stack in totalCreatures) {
			var order = initiativeLine.IndexOf(stack);
			stack.SetOrder(order >= 0 ? (order + 1).ToString() : "-");
		}
	}

	/// <summary>
	/// Cleans and drops all effects of the dead stack. Because the list is emptied here, a later
	/// SetCreatureAlive, which reruns InitializeCreature, rebuilds the intrinsic, player and
	/// equipment effects instead of adding them twice.
	/// </summary>
	public void SetCreatureDead(CreatureStack creatureStack) {
		aliveCreatures.Remove(creatureStack);
		if (creatureStack.effects != null) {
			foreach (var effect in creatureStack.effects) {
				effect.Clean();
			}
			creatureStack.effects.Clear();
			creatureStack.RefreshEffectIndication();
		}
	}

	/// <summary>
	/// Restores a revived stack. It re-adds the effects and joins the alive list and the initiative
	/// line, but only if it is not already there, so calling it twice creates no duplicates.
	/// </summary>
	public void SetCreatureAlive(CreatureStack creatureStack) {
		InitializeCreature(creatureStack);
		if (!aliveCreatures.Contains(creatureStack)) {
			aliveCreatures.Add(creatureStack);
		}
		if (!initiativeLine.Contains(creatureStack)) {
			PlaceInLine(creatureStack);
		}
	}

	/// <summary>
	/// The cookie records the count and the casting player. When the target already has an effect
	/// with the same non-empty id, the cookie is added to that effect, and the newest match is
	/// chosen first. Otherwise a new effect is created. It returns null for a null builder, a
	/// missing or dead target, or a target the builder cannot affect.
	/// </summary>
	public CreatureStackEffect AddEffect(ICreatureStackEffectBuilder builder, BattlePlayer player, CreatureStack target, int count) {
		if (builder == null) {
			return null;
		}
		// The cookie is built before the target is validated, so the builder's CreateEffectCookie
		// runs even when the effect is then refused.
		var cookie = builder.CreateEffectCookie();
		if (cookie != null) {
			cookie.count = count;
			cookie.player = player;
		}
		if (target == null || target.isDead || !builder.CanAffect(target)) {
			return null;
		}
		CreatureStackEffect effect = null;
		// Without a cookie there is no id to match, so a fresh effect is always created.
		if (cookie != null && target.effects != null) {
			// Find the effect with the same id.
			for (int i = target.effects.Count - 1; i >= 0; --i) {
				if (!string.IsNullOrEmpty(target.effects[i].id) && target.effects[i].id == cookie.id) {
					effect = target.effects[i];
					break;
				}
			}
		}
		if (effect == null) {
			target.AddEffectToList(effect = builder.CreateEffect());
		}
		effect.AddCookie(cookie);
		target.RefreshEffectIndication();
		return effect;
	}

	/// <summary>
	/// Returns false when the effect is not in its target's list. Clean runs before the entry is
	/// removed.
	/// </summary>
	public bool RemoveEffect(CreatureStackEffect effect) {
		var stack = effect.target;
		if (stack.effects == null) {
			return false;
		}
		var index = stack.effects.IndexOf(effect);
		if (index < 0) {
			return false;
		}
		effect.Clean();
		stack.effects.RemoveAt(index);
		stack.RefreshEffectIndication();
		return true;
	}

	/// <summary>
	/// Removes only effects of type Casted, and refreshes the indicator only when something was
	/// removed. It returns false for a null stack or an empty effect list.
	/// </summary>
	public bool RemoveCastedEffects(CreatureStack stack) {
		if (!stack || stack.effects == null || stack.effects.Count == 0) {
			return false;
		}
		bool result = false;
		_utilityEffectList.AddRange(stack.effects);
		for (var i = 0; i < _utilityEffectList.Count; ++i) {
			var effect = _utilityEffectList[i];
			if (effect.type != CreatureStackEffectType.Casted) {
				continue;
			}
			result = true;
			effect.Clean();
			stack.effects.Remove(effect);
		}
		_utilityEffectList.Clear();
		if (result) {
			stack.RefreshEffectIndication();
		}
		return result;
	}

	/// <summary>
	/// Same scheme as RemoveCastedEffects, with the caller's predicate choosing which effects to
	/// clean and remove.
	/// </summary>
	public bool RemoveEffects(CreatureStack stack, System.Predicate<CreatureStackEffect> filter) {
		if (!stack || stack.effects == null || stack.effects.Count == 0) {
			return false;
		}
		bool result = false;
		_utilityEffectList.AddRange(stack.effects);
		for (var i = 0; i < _utilityEffectList.Count; ++i) {
			var effect = _utilityEffectList[i];
			if (!filter(effect)) {
				continue;
			}
			result = true;
			effect.Clean();
			stack.effects.Remove(effect);
		}
		_utilityEffectList.Clear();
		if (result) {
			stack.RefreshEffectIndication();
		}
		return result;
	}

	/// <summary>
	/// Notifies the dealer's player first and the receiver's player second. Either stack may be
	/// null, as with the Kill commands, which pass no dealer.
	/// </summary>
	public void OnCreatureDamage(CreatureStack receiver, ActionBase action, CreatureStack dealer, bool critical, AnimationSequence animationSequence) {
		if (dealer && dealer.player) {
			dealer.player.OnCreatureDamageDealt(dealer, action, receiver, critical, animationSequence);
		}
		if (receiver && receiver.player) {
			receiver.player.OnCreatureDamageTaken(receiver, action, dealer, critical, animationSequence);
		}
	}

	/// <summary>
	/// Builds a new stack at runtime. It rejects a null creature or player, or a tile the creature
	/// cannot occupy, logging an error and returning null. count is raised to at least 1.
	/// </summary>
	public CreatureStack InstantiateCreature(Creature creature, BattlePlayer player, FieldTile tile, int count) {
		if (creature == null) {
			Debug.LogError("Invalid creature");
			return null;
		}
		if (player == null) {
			Debug.LogError("Invalid player");
			return null;
		}
		if (tile == null || !tile.IsFreeForCreature(creature)) {
			Debug.LogError("Invalid target tile");
			return null;
		}
		count = Mathf.Max(1, count);
		// We have to create a copy of the prototype in order to preserve its pristine state.
		var creatureCopy = (Creature)Instantiate(creature);
		// The copy drops its CreatureStackBuilderBase, so only the stack created below controls
		// it.
		var builder = creatureCopy.GetComponent<CreatureStackBuilderBase>();
		if (builder != null) {
			Destroy(builder);
		}
		// The new GameObject carries the CreatureStack and adopts the creature copy as a child,
		// matching the copy's position and class name.
		var stackObject = new GameObject();
		var stack = stackObject.AddComponent<CreatureStack>();
		stackObject.transform.position = creatureCopy.transform.position;
		stackObject.name = creatureCopy.metadata.className;
		creatureCopy.transform.parent = stackObject.transform;
		stack.count = count;
		player.AddCreature(stack);
		totalCreatures.Add(stack);
		aliveCreatures.Add(stack);
		field.AssignStackToTile(stack, tile);
		InitializeCreature(stack);
		PlaceInLine(stack);
		return stack;
	}

	/// <summary>
	/// Places an object on the battle field.
	/// </summary>
	/// <param name="placeable">Placeable</param>
	/// <param name="tile">Target tile</param>
	public bool PlaceObject(Placeable placeable, FieldTile tile) {
		// Logs an error and returns false for a null placeable or for a tile that does not accept
		// it.
		if (placeable == null) {
			Debug.LogError("Invalid placeable");
			return false;
		}
		if (tile == null || !tile.IsFreeFor(placeable)) {
			Debug.LogError("Invalid target tile");
			return false;
		}
		field.AssignPlaceable(placeable, tile);
		return true;
	}

	public void AddReward(BattleReward reward) {
		if (reward != null) {
			_rewards.Add(reward);
		}
	}

	/// <summary>
	/// Read by CheckWinConditions only while both sides still have living stacks.
	/// </summary>
	public void SetWinner(BattlePlayer player) {
		_winner = player;
	}

	/// <summary>
	/// Resets the time scale, which speed mode may have left at 1.7. It releases the preloaded and
	/// miss sounds, removes the ad, and re-enables the save store that Start turned off.
	/// </summary>
	protected override void DoDestroy() {
		Time.timeScale = 1.0f;
		if (_preloadedSounds != null) {
			for (var i = _preloadedSounds.Count - 1; i >= 0; --i) {
				GlobalSingleton<PPSoundManager>.current.ReleaseSound(_preloadedSounds[i]);
			}
			_preloadedSounds.Clear();
		}
		GlobalSingleton<PPTextureManager>.current.IncrementBatch();
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_missSound);
		Singleton<GooglePlayAdsManager>.current.DestroyAd();
		GlobalSingletonBehaviour<SaveManager>.current.storeEnabled = true;
		base.DoDestroy();
	}

	/// <summary>
	/// Inserts the stack before the first actor it should follow, or appends it at the end. Nothing
	/// is inserted when the line is empty, or when the line's first entry is the acting stack, is
	/// of type Object, and compares after the new stack.
	/// </summary>
	private void PlaceInLine(IBattleSceneActor stack) {
		if (initiativeLine.Count == 0 || initiativeLine[0].type == BattleSceneActorType.Object && (CreatureStack)initiativeLine[0] == currentStack && CompareCreatureInitiative(initiativeLine[0], stack) > 0) {
			return;
		}
		// Example: for a line with initiatives 9, 6 and 4 and a new stack with initiative 7 (none
		// waiting), index 1 is the first that compares after it, so the result is 9, 7, 6, 4.
		for (var i = 0; i < initiativeLine.Count; i++) {
			if (CompareCreatureInitiative(initiativeLine[i], stack) > 0) {
				initiativeLine.Insert(i, stack);
				return;
			}
		}
		initiativeLine.Add(stack);
	}

	/// <summary>
	/// Battle setup as a coroutine. The order matters: scripts configure the scene before
	/// placeables and armies exist, creatures are initialized before DoStart scripts run, and
	/// DoShow runs only after loading, unit introductions and the loading screen are done.
	/// </summary>
	private IEnumerator Start() {
		// An ad is shown only to an unlicensed user whose AdManager allows ads.
		if (!GlobalSingletonBehaviour<GooglePlayLicensingManager>.current.isLicensed && GlobalSingletonBehaviour<AdManager>.current.showAds) {
			Singleton<GooglePlayAdsManager>.current.ShowAd();
		}
		// Pending saves are cleared and saving is disabled for the whole battle. DoDestroy turns
		// saving back on.
		GlobalSingletonBehaviour<SaveManager>.current.ClearPending();
		GlobalSingletonBehaviour<SaveManager>.current.storeEnabled = false;
		// I don't like this...
		var cameras = Camera.allCameras;
		int uiLayer = specialButton.gameObject.layer;
		for (var i = 0; i < cameras.Length; ++i) {
			var cam = cameras[i];
			// Layer 0 is Unity's Default layer. The world camera is the first camera that draws
			// it, and the UI camera is the first that draws the special button's layer. One camera
			// can fill both roles.
			if (worldCamera == null && (cam.cullingMask & (1 << 0)) != 0) {
				worldCamera = cam;
			}
			if (uiCamera == null && (cam.cullingMask & (1 << uiLayer)) != 0) {
				uiCamera = cam;
			}
		}
		// Hide loading screen.
		var loader = Loader.FinishLoading();
		// Initialize the state.
		current = this;
		// Cache the sound
		if (!string.IsNullOrEmpty(MissSound)) {
			// Handle kept for the scene's lifetime and released in DoDestroy.
			_missSound = GlobalSingleton<PPSoundManager>.current.RequestSound(MissSound);
		}
		// Preload requested sounds
		if (preloadSounds != null && preloadSounds.Length > 0) {
			// Capacity is the full array length, though empty names are skipped.
			_preloadedSounds = new List<PPSound>(preloadSounds.Length);
			for (var i = preloadSounds.Length - 1; i >= 0; --i) {
				if (string.IsNullOrEmpty(preloadSounds[i])) {
					continue;
				}
				_preloadedSounds.Add(GlobalSingleton<PPSoundManager>.current.RequestSound(preloadSounds[i]));
			}
		}
		// Preload requested sprite bundles
		if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0) {
			for (var i = preloadSpriteBundles.Length - 1; i >= 0; --i) {
				if (preloadSpriteBundles[i] == null) {
					continue;
				}
				preloadSpriteBundles[i].Preload();
			}
		}
		// Start battle music.
		GlobalSingleton<PPSoundManager>.current.PlayMusic("Music/Battle", true);
		//Initialze the map.
		mapWidth = field.tilesWidth;
		mapHeight = field.tilesHeight;
		map = new BattleTile[field.tilesWidth, field.tilesHeight];
		touchLayer = AutoSingletonBehaviour<PPTouchManager>.current.groundLayer;
		// Allow scripts to configure the battle state.
		var scriptRunner = new ScriptRunner(scripts, x => x.DoConfigure());
		while (scriptRunner.MoveNext()) {
			yield return scriptRunner.Current;
		}
		// Initialize placeables.
		if (placeables != null) {
			field.AssignPlaceables(placeables);
		}
		// Spawn creatures.
		int count = 0;
		// Each player's army is loaded before totalCreatures is built, so the total count gives
		// the capacity of the lists below.
		foreach (var p in players) {
			if (p.side == PlayerSide.Enemy) {
				cpuPlayer = p;
			} else if (p.side == PlayerSide.Player) {
				userPlayer = p;
			}
			p.Initialize(rageButton);
			p.LoadArmy();
			count += p.totalArmy.Count;
		}
		totalCreatures = new List<CreatureStack>(count);
		foreach (var p in players) {
			totalCreatures.AddRange(p.totalArmy);
		}
		// At the start everyone is alive, so aliveCreatures begins as a copy of totalCreatures.
		aliveCreatures = new List<CreatureStack>(totalCreatures);
		field.AssignStacks();
		// initialize creatures
		foreach (var c in totalCreatures) {
			InitializeCreature(c);
		}
		// The line starts empty here. InitializeCreature has already run, so initiative values
		// include the effects.
		initiativeLine = new List<IBattleSceneActor>(count);
		// Allow scripts to apply their changes.
		scriptRunner = new ScriptRunner(scripts, x => x.DoStart());
		while (scriptRunner.MoveNext()) {
			yield return scriptRunner.Current;
		}
		// Toggle buttons.
		eyeButton.isSelected = PlayerPrefs.GetInt(EyeModeActiveKey, 0) != 0;
		// Restores the eye and speed toggles saved in PlayerPrefs.
		speedButton.isSelected = PlayerPrefs.GetInt(SpeedModeActiveKey, 0) != 0;
		// Wait one frame.
		yield return null;
		// Unload unused textures.
		GlobalSingleton<PPTextureManager>.current.UnloadUnusedTextures();
		// Wait until all textures are loaded.
		while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading) {
			yield return null;
		}
		// Hide indication.
		HideIndication();
		// Hide loading screen.
		yield return loader.Hide();
		// Unit info
		if (Game.IsStoryMode) {
			foreach (var infoStack in cpuPlayer.totalArmy) {
				var creatureMeta = infoStack.creature.metadata;
				var player = Save.Current.Player;
				var found = false;
				for (int i = 0, n = player.AvailableArmy.Count; i < n; ++i) {
					var item = player.AvailableArmy[i];
					if (item != null && item.Creature != null && item.Creature.className == creatureMeta.className) {
						found = true;
						break;
					}
				}
				if (found)
					continue;
				if (Save.Current.Progress.encounteredCreatures.Contains(creatureMeta.className))
					continue;
				Save.Current.Progress.encounteredCreatures.Add(creatureMeta.className);
				var popup = ShowUnitInfo(creatureMeta);
				while (popup) {
					yield return null;
				}
			}
		}
		// Start gameplay.
		scriptRunner = new ScriptRunner(scripts, x => x.DoShow());
		while (scriptRunner.MoveNext()) {
			yield return scriptRunner.Current;
		}
		StartCoroutine(Logic());
	}

	/// <summary>
	/// Time.deltaTime is scaled, so play time advances 1.7 times faster while speed mode has raised
	/// Time.timeScale.
	/// </summary>
	private void Update() {
		Save.Current.Player.AdvancePlayTime(Time.deltaTime);
	}

	/// <summary>
	/// Places the message above the tile: 10 units above the creature's visual height when a
	/// creature stands there, or 50 units above an empty tile. It then clamps the message
	/// horizontally on the UI camera.
	/// </summary>
	public BattleTutorialMessage ShowTutorialMessageLocalized(FieldTile tile, string key, string text, bool follow = true) {
		var position = tile.transform.position;
		if (tile.creature != null) {
			position.y += tile.creature.creature.visualHeight + 10.0f;
		} else {
			position.y += 50.0f;
		}
		// Converts world space to screen to UI world space, so the message lines up with the tile
		// even though two cameras render the scene.
		position = uiCamera.ScreenToWorldPoint(worldCamera.WorldToScreenPoint(position));
		// Half of the UI camera's visible width. The message center is kept 200 units inside each
		// edge. Example: with aspect 1.5 and orthographic size 320, the width is 480, so an x of
		// 400 becomes 280.
		var width = uiCamera.aspect * uiCamera.orthographicSize;
		if (position.x - 200.0f < -width) {
			position.x = -width + 200.0f;
		} else if (position.x + 200.0f > width) {
			position.x = width - 200.0f;
		}
		// The message follows the creature only when follow is set and a creature stands on the
		// tile. Otherwise it stays where it was placed.
		return ShowTutorialMessageLocalized(tutorialMessagePrototype, position, key, text, !follow || tile.creature == null ? null : tile.creature.transform);
	}

	public BattleTutorialMessageArrow ShowTutorialMessageArrowLocalized(FieldTile tile, string key, string text, bool follow = true) {
		var position = uiCamera.ScreenToWorldPoint(worldCamera.WorldToScreenPoint(tile.transform.position));
		return (BattleTutorialMessageArrow)ShowTutorialMessageLocalized(tutorialMessageArrowPrototype, position, key, text, !follow || tile.creature == null ? null : tile.creature.transform);
	}

	public BattleTutorialMessageCorner ShowTutorialMessageWaitLocalized(FieldTile tile, string key, string text, bool follow = true) {
		var position = uiCamera.ScreenToWorldPoint(worldCamera.WorldToScreenPoint(tile.transform.position));
		return (BattleTutorialMessageCorner)ShowTutorialMessageLocalized(tutorialMessageWaitPrototype, position, key, text, !follow || tile.creature == null ? null : tile.creature.transform);
	}

	public BattleTutorialMessageCorner ShowTutorialMessageCenterLocalized(FieldTile tile, string key, string text, bool follow = true) {
		var position = uiCamera.ScreenToWorldPoint(worldCamera.WorldToScreenPoint(tile.transform.position));
		return (BattleTutorialMessageCorner)ShowTutorialMessageLocalized(tutorialMessageCenterPrototype, position, key, text, !follow || tile.creature == null ? null : tile.creature.transform);
	}

	/// <summary>
	/// Every tutorial message is forced to z 10. When follow is given, the message is parented to
	/// it and moves with it.
	/// </summary>
	public BattleTutorialMessage ShowTutorialMessageLocalized(BattleTutorialMessage prototype, Vector3 pos, string key, string text, Transform follow = null) {
		pos.z = 10.0f;
		var go = (BattleTutorialMessage)Instantiate(prototype, pos, Quaternion.identity);
		go.SetLocalizedText(key, text);
		go.gameObject.SetActive(true);
		if (follow) {
			go.transform.parent = follow;
		}
		return go;
	}

	/// <summary>
	/// Both unit info variants are instantiated from a prototype, given the creature metadata, and
	/// activated. The caller owns the instance, and Start waits until it is destroyed.
	/// </summary>
	public UnitInfoShortPopup ShowUnitInfo(CreatureMetadata creature) {
		var inst = (UnitInfoShortPopup)Instantiate(unitInfoPopupPrototype);
		inst.creature = creature;
		inst.gameObject.SetActive(true);
		return inst;
	}

	public UnitInfoFullPopup ShowUnitInfoFull(CreatureMetadata creature) {
		var inst = (UnitInfoFullPopup)Instantiate(unitInfoFullPopupPrototype);
		inst.creature = creature;
		inst.gameObject.SetActive(true);
		return inst;
	}

	public InfoPopup ShowInfo(string title, string text, PPSpriteBundle iconSpriteBundle, string iconSprite) {
		var inst = (InfoPopup)Instantiate(infoPopupPrototype, new Vector3(0.0f, 0.0f, 20.0f), Quaternion.identity);
		inst.title = title;
		inst.description = text;
		inst.iconSpriteBundle = iconSpriteBundle;
		inst.iconSprite = iconSprite;
		inst.gameObject.SetActive(true);
		return inst;
	}

	/// <summary>
	/// Rebuilds the turn order from every living stack of every player, resetting each stack's turn
	/// first. List.Sort is not stable, so actors that compare equal may come out in any order.
	/// </summary>
	private void MakeInitiativeLine() {
		initiativeLine.Clear();
		foreach (var player in players) {
			foreach (var creature in player.totalArmy) {
				if (!creature.isDead) {
					creature.ResetTurn();
					initiativeLine.Add(creature);
				}
			}
		}
		// Uses the same comparison as UpdateInitiativeLine and PlaceInLine, so all three agree on
		// the order.
		initiativeLine.Sort(CompareCreatureInitiative);
	}

	/// <summary>
	/// Drops expired actors, then re-sorts in place with a bubble sort that stops after a pass with
	/// no swap. Only strict "less than" comparisons swap, so ties keep their current order, unlike
	/// in MakeInitiativeLine.
	/// </summary>
	private void UpdateInitiativeLine() {
		// Remove stacks.
		for (var i = initiativeLine.Count - 1; i >= 0; i--) {
			var creature = initiativeLine[i];
			if (creature.expired) {
				initiativeLine.RemoveAt(i);
			}
		}
		// Update order.
		// Note: Only bubble sort can support such behaviour. We don't return
		// until we've done shuffling. When a creature is moved from bottom
		// to the top we have to do all the shuffling again. Taking into
		// account that the list is already almost sorted it's not that bad.
		for (var i = 0; i < initiativeLine.Count - 1; ++i) {
			// Each pass bubbles the smallest remaining actor from the end up to position i.
			var swapped = false;
			for (var j = initiativeLine.Count - 1; j > i; --j) {
				if (CompareCreatureInitiative(initiativeLine[j], initiativeLine[j - 1]) < 0) {
					var tmp = initiativeLine[j];
					initiativeLine[j] = initiativeLine[j - 1];
					initiativeLine[j - 1] = tmp;
					swapped = true;
				}
			}
			if (!swapped) {
				break;
			}
		}
	}

	/// <summary>
	/// Orders the initiative line, with a negative result meaning a goes first. Actors that are not
	/// waiting come before waiting ones. Among actors not waiting, higher initiative goes first;
	/// among waiting ones, lower initiative goes first. Example: a with initiative 8 and b with 5,
	/// neither waiting: 5 - 8 = -3, so a goes first.
	/// </summary>
	public static int CompareCreatureInitiative(IBattleSceneActor a, IBattleSceneActor b) {
		if (a.isWaitingOrder != b.isWaitingOrder) {
			return !a.isWaitingOrder ? -1 : 1;
		}
		int initDiff = b.initiative - a.initiative;
		if (initDiff != 0) {
			return !a.isWaitingOrder ? initDiff : -initDiff;
		}
		// Among actors not waiting, a larger order goes first; among waiting actors, a smaller
		// one.
		if (b.order < a.order) {
			return !a.isWaitingOrder ? -1 : 1;
		}
		if (b.order > a.order) {
			return !a.isWaitingOrder ? 1 : -1;
		}
		// Two nonzero extraOrder values sort ascending. When only one is nonzero, the result is
		// b.extraOrder - a.extraOrder, so a positive extraOrder goes ahead of a zero one.
		if (a.extraOrder == 0 && b.extraOrder == 0) {
			return 0;
		} else if (a.extraOrder != 0 && b.extraOrder != 0) {
			return a.extraOrder - b.extraOrder;
		} else {
			return b.extraOrder - a.extraOrder;
		}
	}

	/// <summary>
	/// Defense is available only to the local player. Wait additionally needs an Object-type actor
	/// that is not already waiting. The rage button is enabled only on the local player's turn, but
	/// it always tracks the current player when the user has a special button.
	/// </summary>
	private void EnableBottomButtons(out YieldInstruction yi) {
		yi = null;
		bool localPlayer = currentPlayer.side == PlayerSide.Player;
		defenseButton.IsEnabled = localPlayer;
		waitButton.IsEnabled = (currentActor.type == BattleSceneActorType.Object && localPlayer && !currentStack.isWaiting);
		specialButton.isDisabled = false;
		specialButton.Refresh(out yi);
		if (userPlayer.hasSpecialButton) {
			if (localPlayer) {
				rageButton.Enable();
			}
			rageButton.UpdatePlayer(currentPlayer);
		}
	}

	/// <summary>
	/// The special button is refreshed with isDisabled set, and the YieldInstruction it returns is
	/// ignored.
	/// </summary>
	private void DisableBottomButtons() {
		// Disable the SPECIAL button.
		specialButton.isDisabled = true;
		YieldInstruction yi;
		specialButton.Refresh(out yi);
		defenseButton.IsEnabled = false;
		waitButton.IsEnabled = false;
		rageButton.Disable();
	}

	/// <summary>
	/// Carries out playerAction. The commands that only change the selection (KillAll, Kill, None,
	/// Skip, HintMode, and the select commands) return early and leave the bottom buttons alone.
	/// All later commands disable the buttons first.
	/// </summary>
	private IEnumerator ProcessDecision() {
		// Kill all
		if (playerAction == BattleScenePlayerAction.KillAll) {
			// Tile highlights are cleared before the command changes the field.
			ClearAccents();
			yield return StartCoroutine(KillAll());
			yield break;
		}
		// Kill
		if (playerAction == BattleScenePlayerAction.Kill) {
			ClearAccents();
			// The target is read before targetTile is cleared, and the kill only happens if the
			// stack is still alive.
			var stack = targetTile.creature;
			targetTile = null;
			if (stack && !stack.isDead) {
				yield return StartCoroutine(Kill(stack));
			}
			yield break;
		}
		// Default
		if (playerAction == BattleScenePlayerAction.None) {
			yield break;
		}
		// End turn
		if (playerAction == BattleScenePlayerAction.Skip) {
			// Skip ends the turn without any action and without changing the initiative line.
			_logicEndTurn = true;
			yield break;
		}
		// HintMode
		if (playerAction == BattleScenePlayerAction.HintMode) {
			ClearAccents();
			helpButton.isSelected = true;
			yield return ProcessState(HelpState.instance, ref _newTurn);
			yield break;
		}
		// Special action
		if (playerAction == BattleScenePlayerAction.SelectSpecialAction) {
			// The special action is selected only when it exists and is available, but the rage
			// button is unselected either way.
			var specialAction = specialButton.action;
			if (specialAction != null && specialAction.IsAvailable()) {
				specialButton.isSelected = true;
				currentAction = specialAction;
			}
			rageButton.Unselect();
			yield break;
		}
		// Default action
		if (playerAction == BattleScenePlayerAction.SelectDefaultAction) {
			specialButton.isSelected = false;
			rageButton.Unselect();
			// Reverts to the creature's own default action and drops both the special and rage
			// selections.
			currentAction = currentStack.creature.GetDefaultAction();
			yield break;
		}
		// Spell action
		if (playerAction == BattleScenePlayerAction.SelectSpell) {
			specialButton.isSelected = false;
			rageButton.Select();
			// currentAction already holds the chosen spell. It is bound to the current player and
			// updated before it can be aimed.
			currentAction.SetPlayer(currentPlayer);
			currentAction.UpdateState();
			yield break;
		}
		// Resolve a command
		DisableBottomButtons();
		// Exit the battle
		if (playerAction == BattleScenePlayerAction.Exit) {
			// Exiting flags the battle as ended. Exit decides whether it counts as a loss.
			Exit();
			_logicEndBattle = true;
			yield break;
		}
		// Wait.
		if (playerAction == BattleScenePlayerAction.Wait) {
			// Only an Object-type actor that has not waited yet can wait. Waiting ends the turn
			// without removing the actor from the line, so isWaiting moves it behind the actors
			// that are not waiting. Any other case falls through to Defend.
			if (currentActor.type == BattleSceneActorType.Object && !currentStack.isWaiting) {
				ClearAccents();
				_logicEndTurn = true;
				currentStack.isWaiting = true;
				if (!currentStack.creature.hideWaitAndDefend) {
					if (speedButton.isSelected) {
						Time.timeScale = 1.7f;
					}
					// One frame passes after the time scale is raised, before the animation
					// starts. The time scale is restored once the animation finishes.
					yield return null;
					AnimationBase animation = AnimationBase.GetAnimation(waitAnimation);
					animation.SetTarget(currentStack.tile);
					animation.Play();
					while (!animation.isFinished) {
						yield return null;
					}
					Time.timeScale = 1.0f;
				}
				yield break;
			}
			playerAction = BattleScenePlayerAction.Defend;
		}
		// Defend.
		if (playerAction == BattleScenePlayerAction.Defend) {
			// Defending casts defenseSpell on the stack's own tile and spends all of its speed as
			// action points.
			currentAction = defenseSpell;
			targetTile = currentStack.tile;
			currentAction.SetOwner(currentStack);
			currentAction.UpdateState();
			currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
			ClearAccents();
			// The spell's animation is saved and restored around the cast, because the spell is
			// shared by every stack.
			var old = defenseSpell.actionAnimation;
			if (currentStack.creature.hideWaitAndDefend) {
				defenseSpell.actionAnimation = null;
			}
			if (speedButton.isSelected) {
				Time.timeScale = 1.7f;
			}
			yield return null;
			yield return StartCoroutine(currentAction.Logic(targetTile));
			Time.timeScale = 1.0f;
			defenseSpell.actionAnimation = old;
			// The actor leaves the line and finishes its turn only after the spell's logic has
			// completed.
			initiativeLine.Remove(currentActor);
			currentActor.FinishTurn();
			_logicEndTurn = true;
			yield break;
		}
		// Move creature
		if (playerAction == BattleScenePlayerAction.Move) {
			if (speedButton.isSelected) {
				Time.timeScale = 1.7f;
			}
			yield return null;
			// Moves always spend action points here. ActionMoveStack may switch this off for
			// scripted moves and resets it afterwards.
			MoveToTileState.instance.useActionPoints = true;
			yield return ProcessState(MoveToTileState.instance);
			// A move ends the turn only when it used up the stack's whole effective speed, so a
			// stack with points left can still act afterwards.
			if (currentStack.actionPointsSpent >= currentStack.GetEffectiveAttributes().effectiveSpeed) {
				initiativeLine.Remove(currentActor);
				currentActor.FinishTurn();
				_logicEndTurn = true;
			}
			Time.timeScale = 1.0f;
			yield break;
		}
		// Activate an object.
		if (playerAction == BattleScenePlayerAction.Activate) {
			Activatable activatable = null;
			// Uses the first Activatable among the target tile's placeables. If there is none,
			// nothing happens and the turn goes on.
			for (var i = 0; i < targetTile.placeables.Count; i++) {
				activatable = targetTile.placeables[i] as Activatable;
				if (activatable != null) {
					break;
				}
			}
			if (activatable == null) {
				yield break;
			}
			ClearAccents();
			// The turn is closed before activation starts, with all points spent.
			initiativeLine.Remove(currentActor);
			currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
			currentActor.FinishTurn();
			if (speedButton.isSelected) {
				Time.timeScale = 1.7f;
			}
			yield return null;
			// The sequence collects every animation the activation starts. The loop waits for all
			// of them before the sequence is released.
			var ans = AnimationSequence.Acquire();
			var en = activatable.Activate(ans, currentStack);
			if (en != null) {
				yield return StartCoroutine(en);
			}
			while (!ans.CheckFinished()) {
				yield return null;
			}
			ans.Release();
			Time.timeScale = 1.0f;
			_logicEndTurn = true;
			yield break;
		}
		// Perform an action
		if (playerAction == BattleScenePlayerAction.Action) {
			ClearAccents();
			// Start performing an action
			_logicEndTurn |= currentAction.Consume();
			userPlayer.RefreshSpecialButton();
			if (_logicEndTurn) {
				initiativeLine.Remove(currentActor);
				currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
				currentActor.FinishTurn();
			}
			if (speedButton.isSelected) {
				Time.timeScale = 1.7f;
			}
			yield return null;
			// Drains the queue in order. ActionCreatureAction adds the retaliation step, and
			// running actions may append scripted moves or defense stances.
			_actionQueue.Clear();
			_actionQueue.Add(ActionCreatureAction());
			while (_actionQueue.Count > 0) {
				var action = _actionQueue[0];
				_actionQueue.RemoveAt(0);
				if (action != null) {
					while (action.MoveNext()) {
						yield return action.Current;
					}
				}
			}
			Time.timeScale = 1.0f;
			// Initiative may have changed during the action, so the line is re-sorted before the
			// next decision.
			UpdateInitiativeLine();
			// Default action
			if (!_logicEndTurn || currentAction.owner == null) {
				currentAction = currentStack.creature.GetDefaultAction();
				specialButton.isSelected = false;
				rageButton.Unselect();
			}
			yield break;
		}
	}

	/// <summary>
	/// The target creature is captured before the action runs. The retaliation step then checks
	/// that the same creature is still alive and on that tile.
	/// </summary>
	private IEnumerator ActionCreatureAction() {
		var target = targetTile ? targetTile.creature : null;
		yield return StartCoroutine(currentAction.Logic(targetTile));
		_actionQueue.Add(ActionRetaliate(target));
	}

	private IEnumerator ActionRetaliate(CreatureStack targetCreature) {
		// No retaliation when the target died, moved, or was replaced on the tile.
		if (!targetCreature || targetCreature.isDead || !targetTile || targetTile.creature != targetCreature) {
			yield break;
		}
		// Only a living target that lacks the custom "cantRetaliate" attribute retaliates, and
		// only against the acting stack, while it is still alive and lacks "noEnemyRetaliation".
		// The action must be owned by the current stack and must allow retaliation for that
		// target.
		if (currentAction.owner && currentAction.owner == currentStack && targetCreature && !targetCreature.isDead && !targetCreature.GetEffectiveAttributes().custom.Bool("cantRetaliate") && currentAction.CanProvokeRetaliation(targetCreature) && !currentStack.isDead && !currentStack.GetEffectiveAttributes().custom.Bool("noEnemyRetaliation")) {
			var retaliation = targetCreature.Retaliate(currentStack);
			if (retaliation != null) {
				retaliation.Consume();
				// Exposed through the retaliation property only while its logic runs, aimed at the
				// attacker's tile.
				this.retaliation = retaliation;
				yield return StartCoroutine(retaliation.Logic(currentStack.tile));
				this.retaliation = null;
			}
		}
	}

	/// <summary>
	/// Moves another stack through MoveToTileState, which reads the current* fields. Those fields
	/// are pointed at the moved stack and restored afterwards. It does nothing for a missing or
	/// dead stack, or a target tile the creature cannot occupy.
	/// </summary>
	private IEnumerator ActionMoveStack(CreatureStack stack, FieldTile target, bool useAP) {
		if (!stack || stack.isDead || !target.IsFreeForCreature(stack.creature)) {
			yield break;
		}
		// Save state.
		var oldStack = currentStack;
		// currentAction is not saved because a move does not replace it.
		var oldTarget = targetTile;
		var oldPlayer = currentPlayer;
		var oldActor = currentActor;
		// Setup state.
		currentStack = stack;
		targetTile = target;
		currentPlayer = stack.player;
		currentActor = stack;
		MoveToTileState.instance.useActionPoints = useAP;
		// Perform movement.
		yield return ProcessState(MoveToTileState.instance);
		// Restored so normal player moves keep spending action points.
		MoveToTileState.instance.useActionPoints = true;
		// Restore state.
		currentStack = oldStack;
		targetTile = oldTarget;
		currentPlayer = oldPlayer;
		currentActor = oldActor;
	}

	/// <summary>
	/// Puts a stack into the defense stance outside its own turn, using the same shared
	/// defenseSpell. Without force, a stack that already carries a "StandardDefense" effect is left
	/// alone. The stance spends the stack's points and removes it from the initiative line.
	/// </summary>
	private IEnumerator ActionDefenseStance(CreatureStack stack, bool force) {
		if (!stack || stack.isDead) {
			yield break;
		}
		if (!force && stack.effects != null) {
			if (stack.effects.Exists(x => x.id == "StandardDefense")) {
				yield break;
			}
		}
		// Save state.
		var oldStack = currentStack;
		var oldTarget = targetTile;
		var oldPlayer = currentPlayer;
		var oldAction = currentAction;
		var oldActor = currentActor;
		// Setup state.
		currentStack = stack;
		targetTile = stack.tile;
		currentPlayer = stack.player;
		currentAction = defenseSpell;
		currentActor = stack;
		currentAction.SetOwner(currentStack);
		currentAction.UpdateState();
		// All of the stack's speed is spent, as in the Defend command.
		currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
		var old = defenseSpell.actionAnimation;
		if (currentStack.creature.hideWaitAndDefend) {
			defenseSpell.actionAnimation = null;
		}
		// Perform defense stance.
		yield return StartCoroutine(currentAction.Logic(targetTile));
		defenseSpell.actionAnimation = old;
		initiativeLine.Remove(currentActor);
		currentActor.FinishTurn();
		// Restore state.
		currentStack = oldStack;
		targetTile = oldTarget;
		currentPlayer = oldPlayer;
		currentAction = oldAction;
		currentActor = oldActor;
	}

	/// <summary>
	/// Both Add methods only queue the coroutine. It runs when the Action command drains
	/// _actionQueue, after the actions already queued.
	/// </summary>
	public void AddMoveStackAction(CreatureStack stack, FieldTile target, bool useAP) {
		_actionQueue.Add(ActionMoveStack(stack, target, useAP));
	}

	public void AddDefenseStanceAction(CreatureStack stack, bool force) {
		_actionQueue.Add(ActionDefenseStance(stack, force));
	}

	/// <summary>
	/// Turns every living stack to its default facing.
	/// </summary>
	public void RealignStacks() {
		for (int i = totalCreatures.Count - 1; i >= 0; --i) {
			CreatureStack stack = totalCreatures[i];
			if (stack != null && !stack.isDead) {
				stack.creature.LookDefault();
			}
		}
	}

	#region Commands

	/// <summary>
	/// Applies 10000 raw damage, with a critical percent of 100, to the enemy's first living stack,
	/// over and over while the enemy still has living stacks. All hits share one animation
	/// sequence, and the coroutine waits for it before restoring the time scale.
	/// </summary>
	private IEnumerator KillAll() {
		if (speedButton.isSelected) {
			Time.timeScale = 1.7f;
		}
		yield return null;
		var s = AnimationSequence.Acquire();
		while (cpuPlayer.aliveArmy.Count > 0) {
			var stack = cpuPlayer.aliveArmy[0];
			var damage = new ActionDamage {
				minValue = 10000,
				maxValue = 10000,
				criticalPercent = 100,
				type = ActionDamageType.Raw
			};
			// No action and no dealer are passed, so OnCreatureDamage notifies only the receiver's
			// player.
			stack.TakeActionDamage(null, null, damage, 1.0f, s);
		}
		while (!s.CheckFinished()) {
			yield return null;
		}
		s.Release();
		Time.timeScale = 1.0f;
	}

	/// <summary>
	/// Same as KillAll, but the hits repeat on one stack until it is dead.
	/// </summary>
	private IEnumerator Kill(CreatureStack stack) {
		if (speedButton.isSelected) {
			Time.timeScale = 1.7f;
		}
		yield return null;
		var s = AnimationSequence.Acquire();
		while (!stack.isDead) {
			var damage = new ActionDamage {
				minValue = 10000,
				maxValue = 10000,
				criticalPercent = 100,
				type = ActionDamageType.Raw
			};
			stack.TakeActionDamage(null, null, damage, 1.0f, s);
		}
		while (!s.CheckFinished()) {
			yield return null;
		}
		s.Release();
		Time.timeScale = 1.0f;
	}

	#endregion

	/// <summary>
	/// Counts living stacks by the player they started with, so stacks that changed sides still
	/// count for their original player. If the user has none left, the CPU wins, even when both
	/// sides are empty. Otherwise the winner set through SetWinner is returned, or null.
	/// </summary>
	private BattlePlayer CheckWinConditions() {
		int user = 0;
		int cpu = 0;
		for (int i = 0, n = totalCreatures.Count; i < n; ++i) {
			if (!totalCreatures[i] || totalCreatures[i].isDead) {
				continue;
			}
			if (totalCreatures[i].startPlayer == userPlayer) {
				user++;
			} else if (totalCreatures[i].startPlayer == cpuPlayer) {
				cpu++;
			}
		}
		if (user == 0) {
			return cpuPlayer;
		} else if (cpu == 0) {
			return userPlayer;
		}
		return _winner;
	}

	/// <summary>
	/// Settles the battle result. Scripts may fill BattleResult in DoConfigureBattleResult, and the
	/// defaults apply only if none did. Gold and experience are then added to the save, the world
	/// map is notified, DoWin or DoLose runs, and the result popup or direct return follows.
	/// </summary>
	private IEnumerator Win(BattlePlayer player) {
		Singleton<GooglePlayAdsManager>.current.DestroyAd();
		// Cleared before the scripts run, so isConfigured shows whether any script configured the
		// result.
		BattleResult.isConfigured = false;
		if (player.side == PlayerSide.Player) {
			Save.Current.Progress.UpdateMinDifficulty();
			BattleResult.win = true;
			var scriptRunner = new ScriptRunner(scripts, x => x.DoConfigureBattleResult());
			while (scriptRunner.MoveNext()) {
				yield return scriptRunner.Current;
			}

			bool logStatistics = false;
			// Level statistics are logged only when the default result was used.
			if (!BattleResult.isConfigured) {
				ConfigureBattleResultDefault();
				logStatistics = true;
			}
			var minGold = Tables.GetMinBattleGold(Save.Current.Player);
			// Caps goldMinus so the net gain does not drop below the table's minimum battle gold.
			// Example: goldPlus 100, minimum 30, goldMinus 90: the cap is 70, so goldMinus becomes
			// 70. When goldPlus is under the minimum, the cap is 0.
			var maxMinus = Mathf.Max(0, BattleResult.goldPlus - minGold);
			BattleResult.goldMinus = Mathf.Min(maxMinus, BattleResult.goldMinus);
			Save.Current.Player.AddGold(BattleResult.gold);
			Save.Current.Player.AddXP(BattleResult.xp);

			if (!string.IsNullOrEmpty(missionNode) && !string.IsNullOrEmpty(missionEvent)) {
				Save.Current.WorldMap.NotifyEvent(missionNode, missionEvent, new JObject { { "win", true } });
			}

			if (logStatistics) {
				GlobalSingletonBehaviour<StatisticsManager>.current.LogLevel(Application.loadedLevelName, Save.Current.Progress.difficulty);
			}
			AchievementHelper.WinBattle();

			scriptRunner = new ScriptRunner(scripts, x => x.DoWin());
			while (scriptRunner.MoveNext()) {
				yield return scriptRunner.Current;
			}
		} else {
			BattleResult.win = false;
			var scriptRunner = new ScriptRunner(scripts, x => x.DoConfigureBattleResult());
			while (scriptRunner.MoveNext()) {
				yield return scriptRunner.Current;
			}
			if (!BattleResult.isConfigured) {
				ConfigureBattleResultDefault();
			}
			var minGold = Tables.GetMinBattleGold(Save.Current.Player);
			var maxMinus = Mathf.Max(0, BattleResult.goldPlus - minGold);
			BattleResult.goldMinus = Mathf.Min(maxMinus, BattleResult.goldMinus);
			Save.Current.Player.AddGold(BattleResult.gold);
			Save.Current.Player.AddXP(BattleResult.xp);
			
			if (!string.IsNullOrEmpty(missionNode) && !string.IsNullOrEmpty(missionEvent)) {
				// On a loss, the world map receives compensation gold based on enemy losses (step
				// 10, minimum 10) and the round number.
				Save.Current.WorldMap.NotifyEvent(missionNode, missionEvent, new JObject { { "win", false }, { "gold", CalculateKillCost(cpuPlayer, Save.Current.Player.DifficultyTable[Save.Current.Progress.difficulty].compensationFactor, 10, 10) }, { "round", currentRound } });
			}

			scriptRunner = new ScriptRunner(scripts, x => x.DoLose());
			while (scriptRunner.MoveNext()) {
				yield return scriptRunner.Current;
			}
		}
		// Give a chance to say something.
		if (tutorial != null) {
			// The tutorial keeps control each frame until its BattleEnd phase reports it is done.
			while (tutorial.ProcessPhase(this, BattleTutorialPhase.BattleEnd)) {
				yield return null;
			}
		}
		// Skip dramatic win scene.
		if (hideWinPopup) {
			{
				// Only the first instruction yielded by DoReturnToWorldMap is awaited before the
				// scene changes.
				var scriptRunner = new ScriptRunner(scripts, x => x.DoReturnToWorldMap());
				if (scriptRunner.MoveNext()) {
					yield return scriptRunner.Current;
				}
			}
			LoadPreviousScene();
			yield break;
		}
		// Show resume screen.
		winPopup.transform.position = new Vector3(0.0f, 0.0f, 20.0f);
		winPopup.noHealing = hideHealing;
		// On OK, DoReturnToWorldMap runs. If a script yields, WaitAndExitCoroutine drains the rest
		// before loading; if none yields, the scene loads at once.
		winPopup.OK = () => {
			var scriptRunner = new ScriptRunner(scripts, x => x.DoReturnToWorldMap());
			if (scriptRunner.MoveNext()) {
				StartCoroutine(WaitAndExitCoroutine(scriptRunner));
				return;
			}
			LoadPreviousScene();
		};
		winPopup.gameObject.SetActive(true);
	}

	/// <summary>
	/// Default result. A loss gives no gold and experience at the lose factor. A win gives gold
	/// from enemy losses at the difficulty's income factor (step 10), plus reward gold. The cost is
	/// the user's own losses at the healing cost factor (step 2). Experience uses the win factor.
	/// </summary>
	public void ConfigureBattleResultDefault() {
		BattleResult.isConfigured = true;
		if (!BattleResult.win) {
			BattleResult.goldPlus = 0;
			BattleResult.goldMinus = 0;
			BattleResult.xp = CalculateXP(LoseXPFactor);
		} else {
			BattleResult.goldPlus = CalculateKillCost(cpuPlayer, Save.Current.Player.DifficultyTable[Save.Current.Progress.difficulty].goldIncomeFactor, 10, 0);
			// Credit rewards from capturing/block a town.
			BattleResult.goldPlus += GetRewardGold();
			// Spent for salary, healing and reviving
			BattleResult.goldMinus = CalculateKillCost(userPlayer, Save.Current.Player.DifficultyTable[Save.Current.Progress.difficulty].healingCostFactor, 2, 0);
			// In story mode, the "flawless" achievement is reported when every stack of the user
			// that was not summoned is alive and at its starting count.
			if (Game.IsStoryMode) {
				var flawless = true;
				foreach (CreatureStack stack in userPlayer.totalArmy) {
					if (stack.isSummoned) {
						continue;
					}
					if (stack.isDead || stack.count < stack.startCount) {
						flawless = false;
						break;
					}
				}
				if (flawless) {
					AchievementManager.ReportAchievement("flawless");
				}
			}
			BattleResult.xp = CalculateXP(WinXPFactor);
		}
	}

	/// <summary>
	/// Only positive reward gold counts; zero or negative entries are ignored.
	/// </summary>
	public int GetRewardGold() {
		if (_rewards == null) {
			return 0;
		}
		var result = 0;
		for (var i = 0; i < _rewards.Count; ++i) {
			if (_rewards[i].gold > 0) {
				result += _rewards[i].gold;
			}
		}
		return result;
	}

	/// <summary>
	/// Drains each runner in turn, then loads the previous scene. A runner whose Current is already
	/// set was advanced once by the caller, so that instruction is yielded first instead of calling
	/// MoveNext and skipping it.
	/// </summary>
	private IEnumerator WaitAndExitCoroutine(params ScriptRunner[] wait) {
		if (wait != null) for (var i = 0; i < wait.Length; ++i) {
			if (wait[i].Current != null || wait[i].MoveNext()) do {
				yield return wait[i].Current;
			} while (wait[i].MoveNext());
		}
		LoadPreviousScene();
	}

	/// <summary>
	/// The fallback order is the explicit sceneToReturn, then the scene recorded by StartBattle,
	/// then the "worldmap" level.
	/// </summary>
	public void LoadPreviousScene() {
		if (!string.IsNullOrEmpty(sceneToReturn)) {
			Loader.LoadLevel(sceneToReturn);
		} else if (!string.IsNullOrEmpty(previousScene)) {
			Loader.LoadLevel(previousScene);
		} else {
			Loader.LoadLevel("worldmap");
		}
	}

	/// <summary>
	/// Battle power is the sum, over stacks that were not summoned and have CreatureMetadata, of
	/// creatures lost times leadership times coolness. Stacks that lost nothing add nothing.
	/// CalculateGoldReward turns the power into gold.
	/// </summary>
	public int CalculateKillCost(BattlePlayer player, float factor, int step, int minGold) {
		float battlePower = 0.0f;
		foreach (CreatureStack s in player.totalArmy) {
			if (s.isSummoned) {
				continue;
			}
			CreatureMetadata meta = s.creature.GetComponent<CreatureMetadata>();
			if (meta == null) {
				continue;
			}
			// Calculate the strength of infantry/cavalry stacks regarding only the number of units
			int killCount = s.startCount - s.count;
			if (killCount <= 0) {
				continue;
			}
			battlePower += killCount * meta.leadership * meta.coolness;
		}
		return CalculateGoldReward(battlePower, factor, step, minGold);
	}

	/// <summary>
	/// Example: with a power of 100 and factor 0.3, floor(100 * 0.7 * 0.3) = 21. The result is at
	/// least 1, even when nothing was killed.
	/// </summary>
	public static int CalculateXPReward(float battlePowerLight, float factor) {
		return Mathf.Max(1, Mathf.FloorToInt(battlePowerLight * 0.7f * factor));
	}

	/// <summary>
	/// The scaled power is rounded down to a multiple of step, but never below step, and a scaled
	/// power under minGold gives 0. Example: 57 with step 10 gives 50. A power of 4 with step 10
	/// gives 10 when minGold is 0, and 0 when minGold is 10.
	/// </summary>
	public static int CalculateGoldReward(float battlePower, float factor, int step, int minGold) {
		if (battlePower > 0.0f) {
			battlePower *= factor;
			if (battlePower < minGold) {
				return 0;
			}
			return Mathf.Max(step, Mathf.FloorToInt(battlePower / step) * step);
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Experience counts enemy losses times leadership, without coolness, and unlike
	/// CalculateKillCost it includes summoned stacks.
	/// </summary>
	private int CalculateXP(float factor) {
		float battlePower = 0.0f;
		foreach (CreatureStack s in cpuPlayer.totalArmy) {
			CreatureMetadata meta = s.creature.GetComponent<CreatureMetadata>();
			if (meta == null) {
				continue;
			}
			// Calculate the strength of infantry/cavalry stacks regarding only the number of units
			int killCount = s.startCount - s.count;
			if (killCount <= 0) {
				continue;
			}
			battlePower += killCount * meta.leadership;
		}
		return CalculateXPReward(battlePower, factor);
	}

	/// <summary>
	/// Resets the accent and border of every tile that exists.
	/// </summary>
	private void ClearAccents() {
		for (int y = 0; y < field.tilesWidth; ++y) {
			for (int x = 0; x < field.tilesHeight; ++x) {
				var tile = field.tiles[y, x];
				if (tile != null) {
					tile.accent = FieldTileAccent.None;
					tile.border = FieldTileBorder.None;
				}
			}
		}
	}

	/// <summary>
	/// Fills the shared map grid by breadth-first search from the acting stack's tile. Each cell
	/// gets its step count and a type: Move when it can be reached with points to spare, MoveLast
	/// at exactly pointsLeft, or an Activatable type within reach. TrimPath and DebugMap read the
	/// result.
	/// </summary>
	private void CalculateActionMap(int pointsLeft) {
		int currentX = currentStack.tile.tileX;
		int currentY = currentStack.tile.tileY;
		var map = this.map;
		// Reset
		for (int y = 0; y < mapWidth; ++y) {
			for (int x = 0; x < mapHeight; ++x) {
				map[y, x].type = BattleTileType.None;
				map[y, x].hint = false;
				map[y, x].marked = false;
				map[y, x].value = -1;
			}
		}
		// Initialize queue
		map[currentX, currentY].marked = true;
		// The stack's own tile is the search origin, with distance 0 and type Self.
		map[currentX, currentY].value = 0;
		map[currentX, currentY].type = BattleTileType.Self;
		// Uses the shared static queue from Utilities, so it is cleared before use.
		Utilities.BreadthQueue.Clear();
		Utilities.BreadthQueue.Enqueue(new RalteNex.IntVector2(currentX, currentY));
		while (Utilities.BreadthQueue.Count > 0) {
			var current = Utilities.BreadthQueue.Dequeue();
			var newValue = map[current.x, current.y].value + 1;
			foreach (var direction in Utilities.Directions) {
				var neighbor = current + direction;
				var tile = field.GetTileAtIndex(neighbor);
				// Each tile is marked when first seen, including impassable ones, so each is
				// classified at most once.
				if (tile == null || map[neighbor.x, neighbor.y].marked) {
					continue;
				}
				map[neighbor.x, neighbor.y].marked = true;
				// Set tile type.
				var special = false;
				// Activatable check
				if (newValue <= pointsLeft) {
					// Within reach, the first Activatable found decides the tile's type. A
					// passable activatable that is not flagged markAsTarget is skipped, so the
					// tile can still be an ordinary move tile.
					for (var i = 0; i < tile.placeables.Count; i++) {
						var act = tile.placeables[i] as Activatable;
						if (act != null) {
							if (act.isPassable && !act.markAsTarget) {
								continue;
							}
							special = true;
							map[neighbor.x, neighbor.y].type = act.isPassable ? BattleTileType.ActivatablePassable : BattleTileType.ActivatableNonPassable;
							break;
						}
					}
				}
				// Impassable tiles keep their Activatable type but get no distance, and the search
				// does not expand from them.
				if (!tile.isPassableThrough) {
					continue;
				}
				map[neighbor.x, neighbor.y].value = newValue;
				// Only tiles that are not special and that the stack may occupy become move tiles.
				// Tiles beyond pointsLeft keep type None but are still expanded.
				if (!special && tile.IsFreeFor(currentStack)) {
					if (newValue < pointsLeft) {
						map[neighbor.x, neighbor.y].type = BattleTileType.Move;
					} else if (newValue == pointsLeft) {
						map[neighbor.x, neighbor.y].type = BattleTileType.MoveLast;
					}
				}
				Utilities.BreadthQueue.Enqueue(neighbor);
			}
		}
	}

	/// <summary>
	/// Applies player modifiers, equipment effects, intrinsic features and script changes, then
	/// recomputes attributes. Damage already taken carries over. Example: 80 of 100 hit points
	/// gives diff -20, so if the effects raise the max to 120, the stack has 100. The result is at
	/// least 1 hit point.
	/// </summary>
	private void InitializeCreature(CreatureStack stack) {
		// The difference is taken before any effect is added, against the attributes at that
		// moment.
		int diff = stack.hitPoints - stack.GetEffectiveAttributes().maxHitPoints;
		// Initialize player modifiers.
		if (stack.startPlayer.side == PlayerSide.Player) {
			// Only stacks that started on the user's side get the player attributes effect and the
			// player's creature effects.
			if (stack.effects == null) {
				stack.effects = new List<CreatureStackEffect>(3);
			}
			stack.effects.Add(new PlayerAttributesEffect());
			stack.startPlayer.AddCreatureEffects(stack);
		}
		// Initialize equipment.
		Player player = Save.Current.Player;
		// Every equipped item of the saved player is offered to every stack. Each effect builder's
		// CanAffect decides which stacks receive the effect.
		for (int i = 0; i < player.ItemSlots.Length; i++) {
			var item = player.GetEquippedItem(player.ItemSlots[i]);
			if (item == null) {
				continue;
			}
			foreach (var builder in item.GetEffects()) {
				if (!builder.CanAffect(stack)) {
					continue;
				}
				stack.AddEffectToList(builder.CreateEffect());
			}
		}
		// Initialize creature's intrinsic features.
		var features = stack.creature.GetComponentsInChildren<CreatureFeature>();
		// Intrinsic features are CreatureFeature components anywhere under the creature, each used
		// as an effect builder.
		for (int i = 0; i < features.Length; i++) {
			var builder = (ICreatureStackEffectBuilder)features[i];
			if (!builder.CanAffect(stack)) {
				continue;
			}
			stack.AddEffectToList(builder.CreateEffect());
		}
		// Let scripts apply their changes to the stack.
		ScriptRunner.Run(scripts, (s, arg) => s.InitializeCreatureStack(arg), stack);
		// Setup stats.
		stack.SetAttributesDirty();
		// Attributes were marked dirty first, so this maximum includes all the effects added
		// above.
		stack.hitPoints = Mathf.Max(1, diff + stack.GetEffectiveAttributes().maxHitPoints);
		// A stack added while indicators are hidden starts hidden too.
		if (!_indicationVisible) {
			stack.HideIndication();
		}
		stack.RefreshEffectIndication();
	}

	/// <summary>
	/// Binds the state to this scene and starts its logic as a coroutine that callers can yield on.
	/// </summary>
	private Coroutine ProcessState(BattleStateBase state) {
		state.scene = this;
		return StartCoroutine(state.Logic());
	}

	private Coroutine ProcessState(BattleStateBase state, ref bool newTurn) {
		state.scene = this;
		// NewCreature runs once for the first state entered after a turn starts, and then the flag
		// is cleared.
		if (newTurn) {
			state.NewCreature();
			newTurn = false;
		}
		return StartCoroutine(state.Logic());
	}

	/// <summary>
	/// Leaving after the first round counts as a loss through Win. Leaving in the first round skips
	/// the result. The world map still gets a loss notice with compensation gold, and DoExit
	/// scripts run, then DoReturnToWorldMap scripts, before the previous scene loads.
	/// </summary>
	private void Exit() {
		if (currentRound > 1) {
			StartCoroutine(Win(cpuPlayer));
		} else {
			if (!string.IsNullOrEmpty(missionNode) && !string.IsNullOrEmpty(missionEvent)) {
				Save.Current.WorldMap.NotifyEvent(missionNode, missionEvent, new JObject { { "win", false }, { "gold", CalculateKillCost(cpuPlayer, Save.Current.Player.DifficultyTable[Save.Current.Progress.difficulty].compensationFactor, 10, 10) }, { "round", currentRound } });
			}
			var first = new ScriptRunner(scripts, x => x.DoExit());
			var second = new ScriptRunner(scripts, x => x.DoReturnToWorldMap());
			// When DoExit yields, the DoReturnToWorldMap runner is passed on unstarted, and
			// WaitAndExitCoroutine starts it after DoExit finishes. When DoExit does not yield,
			// every script's DoExit has already run inside this first MoveNext.
			if (first.MoveNext()) {
				StartCoroutine(WaitAndExitCoroutine(first, second));
			} else if (second.MoveNext()) {
				StartCoroutine(WaitAndExitCoroutine(second));
			} else {
				LoadPreviousScene();
			}
		}
	}

	private void OnButtonSettingsTap() {
		var popup = SettingsPopup.Create(20.0f);
		popup.disableDifficulty = true;
		popup.gameObject.SetActive(true);
	}

	#region ScriptRunner

	/// <summary>
	/// Enumerator-like struct that calls the applicator on each script in array order and stops at
	/// each non-null YieldInstruction so the caller can yield it. Scripts returning null run back
	/// to back within one MoveNext. Being a struct, a copy keeps its own position.
	/// </summary>
	private struct ScriptRunner {

		private BattleSceneScriptBase[] scripts;
		private System.Func<BattleSceneScriptBase, YieldInstruction> applicator;
		private int index;
		private YieldInstruction current;

		public ScriptRunner(BattleSceneScriptBase[] scripts, System.Func<BattleSceneScriptBase, YieldInstruction> applicator) {
			this.scripts = scripts;
			this.applicator = applicator;
			this.index = 0;
			this.current = null;
		}

		public YieldInstruction Current { get { return current; } }

		/// <summary>
		/// Calls the action on every script that is still alive, with no waiting. Null or destroyed
		/// entries are skipped, and a null array or applicator does nothing.
		/// </summary>
		public static void Run<T>(BattleSceneScriptBase[] scripts, System.Action<BattleSceneScriptBase, T> applicator, T arg) {
			if (applicator == null || scripts == null || scripts.Length == 0) {
				return;
			}
			for (var i = 0; i < scripts.Length; ++i) {
				if (scripts[i]) {
					applicator(scripts[i], arg);
				}
			}
		}

		/// <summary>
		/// Once the scripts run out, the fields are cleared, so later calls keep returning false. A
		/// runner built from a null array finishes at once.
		/// </summary>
		public bool MoveNext() {
			if (scripts == null) {
				applicator = null;
				return false;
			}
			while (true) {
				if (scripts == null || index >= scripts.Length) {
					current = null;
					scripts = null;
					applicator = null;
					return false;
				}
				var script = scripts[index];
				index++;
				// The index advances before the call, so the next MoveNext resumes with the
				// following script.
				var yi = applicator(script);
				if (yi != null) {
					current = yi;
					return true;
				}
			}
		}
	}

	/// <summary>
	/// Like ScriptRunner, but each script yields a whole IEnumerator given the stored argument.
	/// Each enumerator is run to its end, one item per MoveNext, before the next script's
	/// enumerator is created. A script that returns null is skipped.
	/// </summary>
	internal struct ScriptRunner2<T> {

		private BattleSceneScriptBase[] scripts;
		private System.Func<BattleSceneScriptBase, T, IEnumerator> applicator;
		private int index;
		private IEnumerator script;
		private object current;
		private T argument;

		public ScriptRunner2(BattleSceneScriptBase[] scripts, System.Func<BattleSceneScriptBase, T, IEnumerator> applicator, T arg) {
			this.scripts = scripts;
			this.applicator = applicator;
			this.index = 0;
			this.current = null;
			this.script = null;
			this.argument = arg;
		}

		public object Current { get { return current; } }

		public bool MoveNext() {
			if (scripts == null) {
				applicator = null;
				return false;
			}
			while (true) {
				// The running enumerator is drained first. Only when it ends does the loop fetch
				// the next script.
				if (script != null) {
					var result = script.MoveNext();
					if (result) {
						current = script.Current;
						return true;
					}
				}
				if (scripts == null || index >= scripts.Length) {
					current = null;
					script = null;
					scripts = null;
					applicator = null;
					return false;
				}
				var s = scripts[index];
				index++;
				script = applicator.Invoke(s, argument);
			}
		}
	}

	#endregion
}
