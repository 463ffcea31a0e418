/*
 * Runs the battle AI for the creature stack whose turn it is: it picks one move and then issues it
 * to the scene as a series of orders. Decide collects weighted candidate actions (attacks, waits,
 * defends, escapes and at most one special ability), using target scores from
 * CalculateTargetPriority, and GetRandomAction draws one in proportion to those weights.
 * ProcessAction turns the chosen action into scene.playerAction orders and yields after each one
 * so the scene can carry it out. Logic steps that coroutine across calls. The Decide helpers read
 * the per-turn fields that Decide fills first, and NewCreature resets the per-creature state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using RalteNex;
using UnityEngine;
using Random = UnityEngine.Random;

public class AILogicState : BattleStateBase
{
	/// <summary>
	/// Key in a stack's scriptData. Its presence makes the next Decide remove it and return a
	/// Defend at priority 1000, skipping all other evaluation for that turn.
	/// </summary>
	public const string DefendOnceKey = "defendOnce";

	public static readonly AILogicState instance = new AILogicState();

	/// <summary>
	/// When set, each decision logs its candidates and choice, and per-tile score labels are drawn
	/// through PPDebug.
	/// </summary>
	public static bool debugAI;

	/// <summary>
	/// Candidates for the main attack target, drawn by GetRandomTarget. Logic clears this list
	/// before every new decision.
	/// </summary>
	private readonly List<PossibleTarget> _possibleTargets = new List<PossibleTarget>();

	/// <summary>
	/// Weighted candidate actions gathered by Decide and its helpers. Logic clears this list before
	/// every new decision.
	/// </summary>
	private readonly List<PossibleAction> _possibleActions = new List<PossibleAction>();

	/// <summary>
	/// Per-decision cache of the acting stack, its action points and its effective attributes.
	/// Decide fills these before any helper that reads them runs.
	/// </summary>
	private CreatureStack _mover;

	private int _moverActionPoints;

	private CreatureAttributes _moverAttributes;

	/// <summary>
	/// Living stacks of every player other than the current one. The list is reused and refilled by
	/// each Decide.
	/// </summary>
	private List<CreatureStack> _enemies;

	private ActionBase _defaultAction;

	/// <summary>
	/// Decide sets this once per decision. DecideOffensive reads it to weight its Wait candidate
	/// above zero.
	/// </summary>
	private bool _wait;

	/// <summary>
	/// ProcessAction coroutine in progress. It survives between Logic calls so that an order
	/// yielded with null can be resumed after the scene has applied it.
	/// </summary>
	private IEnumerator _logic;

	/// <summary>
	/// Set once an Escape action is processed. It stays true until NewCreature, which stops a
	/// second escape candidate and enables the wait-instead-of-chase branch in ProcessAction.
	/// </summary>
	private bool _escaped;

	/// <summary>
	/// Cleared by DecidePirateGirlJump when it plans a jump, so that Decide adds no separate Escape
	/// move in the same decision.
	/// </summary>
	private bool _decideEscape;

	/// <summary>
	/// Score vectors used by DecideRangedEscape, with one slot per component it compares (attack,
	/// melee, move, accurate, range, distance).
	/// </summary>
	private readonly int[] _v = new int[6];

	private readonly int[] _bestV = new int[6];

	private readonly List<FieldTile> _utilityList = new List<FieldTile>(10);

	/// <summary>
	/// Sentinel yielded by ProcessAction after a move-only action. Logic treats it as "decide again
	/// now" rather than "wait for the scene".
	/// </summary>
	private static readonly object marker = new object();

	/// <summary>
	/// Called when a new creature's turn begins. It drops any unfinished coroutine and clears the
	/// escape flag so both start fresh for that stack.
	/// </summary>
	public override void NewCreature()
	{
		_logic = null;
		_escaped = false;

		if (debugAI)
			PPDebug.ClearLabels();
	}

	/// <summary>
	/// Runs synchronously and yields nothing itself. Each call advances the current ProcessAction
	/// by one step: a null yield ends the call so the scene can apply the order, while the marker
	/// discards the coroutine and loops to decide again within the same call. The coroutine
	/// finishing also ends the call.
	/// </summary>
	public override IEnumerator Logic()
	{
		for (;;)
		{
			if (_logic == null)
			{
				_possibleTargets.Clear();
				_possibleActions.Clear();

				if (debugAI)
					PPDebug.AppendLabel("me", scene.currentStack.tile.transform, Color.clear);
				_logic = ProcessAction(Decide());
			}

			if (!_logic.MoveNext())
			{
				_logic = null;
				break;
			}

			var value = _logic.Current;
			if (value == null)
				break;

			// Reached only for the marker: the move has been done, so a fresh Decide picks what to
			// do next from the new position.
			_logic = null;
		}

		yield break;
	}

	/// <summary>
	/// Fallback order when a plan cannot be carried out. A stack that has already waited this round
	/// defends, and any other stack waits.
	/// </summary>
	private void Skip()
	{
		if (scene.currentStack.isWaiting)
			scene.playerAction = BattleScenePlayerAction.Defend;
		else
			scene.playerAction = BattleScenePlayerAction.Wait;
	}

	/// <summary>
	/// Issues orders in sequence: a Wait or Defend order ends at once; otherwise the stack
	/// optionally moves to moveTo, then may approach or act on the target. Each order that the
	/// scene must carry out is followed by yield return null, and any impossible step ends in Skip.
	/// </summary>
	private IEnumerator ProcessAction(PossibleAction action)
	{
		if (debugAI)
			Debug.Log($"Action: {action}");

		if (action.special == PossibleActionSpecial.Escape)
			_escaped = true;

		if (action.special == PossibleActionSpecial.Wait)
		{
			scene.playerAction = BattleScenePlayerAction.Wait;
			yield break;
		}

		if (action.special == PossibleActionSpecial.Defend)
		{
			scene.playerAction = BattleScenePlayerAction.Defend;
			yield break;
		}

		// Recorded before moveTo is cleared, so an action that named the current tile still counts
		// as a move and ends in the marker instead of Skip.
		var move = action.moveTo != null;
		if (action.moveTo == scene.currentStack.tile)
			action.moveTo = null;

		if (action.moveTo != null)
		{
			var x = action.moveTo.tileX;
			var y = action.moveTo.tileY;
			// TrimPath shortens the destination in place to what the stack's action points reach.
			// A false result means no usable path, and the turn falls back to Skip.
			if (scene.TrimPath(ref x, ref y, scene.currentStack.GetActionPoints()))
			{
				action.moveTo = scene.field.GetTileAtIndex(x, y);
			}
			else
			{
				if (debugAI)
				{
					Debug.Log("trim failed");
					scene.DebugMap();
				}

				Skip();
				yield break;
			}
		}

		if (action.moveTo != null)
		{
			if (action.moveTo.IsFreeFor(scene.currentStack))
			{
				scene.targetTile = action.moveTo;
				scene.playerAction = BattleScenePlayerAction.Move;
				yield return null;
			}
			else
			{
				Skip();
				yield break;
			}
		}

		if (action.target == null)
		{
			// With no target, a pure move re-decides through the marker, while an action that does
			// nothing at all skips.
			if (!move)
				Skip();
			else
				yield return marker;
			yield break;
		}

		var spec = scene.currentStack.creature.specialActions;
		ActionBase act;
		bool special;
		// The requested action is used only if it is one of this creature's special actions;
		// otherwise the default action is used. This choice also decides which Select order is
		// issued further down.
		if (action.action != null && spec != null && Array.IndexOf(spec, action.action) >= 0)
		{
			act = action.action;
			special = true;
		}
		else
		{
			act = scene.currentStack.creature.GetDefaultAction();
			special = false;
		}

		// An empty target tile with the default action means "go there": the destination is
		// trimmed to reach and ordered as a plain move.
		if (action.target.creature == null && !special)
		{
			if (action.target.IsFreeFor(scene.currentStack))
			{
				var moveTo = action.target;
				var x = moveTo.tileX;
				var y = moveTo.tileY;
				if (scene.TrimPath(ref x, ref y, scene.currentStack.GetActionPoints()))
					moveTo = scene.field.GetTileAtIndex(x, y);
				if (moveTo != null)
				{
					scene.targetTile = moveTo;
					scene.playerAction = BattleScenePlayerAction.Move;
					yield break;
				}
			}

			Skip();
			yield break;
		}

		if (act == null)
		{
			Skip();
			yield break;
		}

		act.UpdateState();
		FieldTile from;
		// dist is how far the stack must travel before it can act, and from is the tile it would
		// act from. A negative value means the target cannot be acted on.
		var dist = act.GetDistanceToAct(action.target, out from);
		if (dist < 0)
		{
			Skip();
			yield break;
		}

		// After an escape earlier this turn, when the target cannot be reached this turn and its
		// creature appears later in the initiative line (index 0 is skipped), the stack waits for
		// it to come closer instead of chasing. This does not happen if the action can already hit
		// the target.
		if (
			action.special == PossibleActionSpecial.None && _escaped && !scene.currentStack.isWaiting &&
				dist >= scene.currentStack.GetActionPoints())
		{
			var found = false;
			var creature = action.target.creature;
			if (!creature.isWaitingOrder)
			{
				for (var i = 1; i < scene.initiativeLine.Count; i++)
				{
					if (ReferenceEquals(scene.initiativeLine[i], creature))
					{
						found = true;
						break;
					}
				}
			}

			if (found && act.IsAvailable() && act.CanTarget(action.target))
				found = false;

			if (found)
			{
				scene.playerAction = BattleScenePlayerAction.Wait;
				yield break;
			}
		}

		// Moves toward the acting tile only when the action cannot be used from here or the
		// approach fits within action points. For example, with 4 points and dist 6, an action
		// that is available and can target already is used without moving.
		if (dist > 0)
		{
			if (dist < scene.currentStack.GetActionPoints() || !act.IsAvailable() || !act.CanTarget(action.target))
			{
				var x = from.tileX;
				var y = from.tileY;
				if (scene.TrimPath(ref x, ref y, scene.currentStack.GetActionPoints()))
					from = scene.field.GetTileAtIndex(x, y);
				scene.targetTile = from;
				scene.playerAction = BattleScenePlayerAction.Move;
				yield return null;
			}
		}

		// The Select order makes the scene set currentAction. After resuming, the code checks it
		// again against the target, because the move above may have changed what is possible.
		if (special)
		{
			scene.playerAction = BattleScenePlayerAction.SelectSpecialAction;
			yield return null;
		}
		else
		{
			scene.playerAction = BattleScenePlayerAction.SelectDefaultAction;
			yield return null;
		}

		if (scene.currentAction.IsAvailable() && scene.currentAction.CanTarget(action.target))
		{
			scene.targetTile = action.target;
			scene.playerAction = BattleScenePlayerAction.Action;
			yield break;
		}

		Skip();
	}

	/// <summary>
	/// Ally and enemy are decided only by whether the stack's player is the scene's current player.
	/// </summary>
	private bool IsAlly(CreatureStack stack)
	{
		return stack.player == scene.currentPlayer;
	}

	private bool IsEnemy(CreatureStack stack)
	{
		return stack.player != scene.currentPlayer;
	}

	private bool IsPlayerEnemy(BattlePlayer player)
	{
		return player != scene.currentPlayer;
	}

	/// <summary>
	/// Fraction of living stacks that pass enemyCheck, weighted by count × leadership, whose
	/// default action can reach a stack that passes allyCheck. Only shooters add to the
	/// numerator. Example: enemies worth 100 and 300, where only the 100 one is a shooter that can
	/// reach an ally, give 0.25. Returns 1 when no stack qualifies.
	/// </summary>
	private float ComputeRelativeStrength(Func<CreatureStack, bool> enemyCheck, Func<CreatureStack, bool> allyCheck)
	{
		var sumAllies = 0f;
		var sumTotal = 0f;

		foreach (var forStack in scene.totalCreatures)
		{
			if (forStack.isDead)
				continue;
			if (!enemyCheck(forStack))
				continue;

			var unitlDefaultActions = forStack.creature.GetDefaultAction();
			if (unitlDefaultActions == null)
				continue;

			if (forStack.creature.isShooter)
			{
				foreach (var target in unitlDefaultActions.EnumerateCreatureTargets())
				{
					if (allyCheck(target.stack))
					{
						sumAllies += forStack.count * forStack.creature.metadata.leadership;
						break;
					}
				}
			}

			sumTotal += forStack.count * forStack.creature.metadata.leadership;
		}

		if (sumTotal > 0f)
			return sumAllies / sumTotal;

		return 1f;
	}

	/// <summary>
	/// Returns true when some living enemy melee stack can currently reach one of our shooters, or
	/// when more than 20% of enemy leadership-weighted strength is shooters reaching our stacks. It
	/// returns false only when more than 80% of our own weight is shooters reaching enemies. For
	/// example, with enemy shooters at 0.1 and our shooters at 0.9 it returns false, so the stack
	/// defends.
	/// </summary>
	private bool IsOffensive()
	{
		foreach (var enemy in scene.totalCreatures)
		{
			if (enemy.isDead)
				continue;

			if (!IsEnemy(enemy))
				continue;

			if (enemy.creature.isShooter)
				continue;

			var action = enemy.creature.GetDefaultAction();
			if (action == null)
				continue;

			action.UpdateState();
			foreach (var target in action.EnumerateCreatureTargets())
			{
				if (IsAlly(target.stack) && target.stack.creature.isShooter)
					return true;
			}
		}

		var alliesToEnemies = ComputeRelativeStrength(IsEnemy, IsAlly);
		if (alliesToEnemies > 0.2f)
			return true;

		var enemiesToAllies = ComputeRelativeStrength(IsAlly, IsEnemy);
		if (enemiesToAllies > 0.8f)
			return false;

		return true;
	}

	/// <summary>
	/// Fills _possibleActions from the offensive plan or a Defend, the special-ability evaluation
	/// and a possible ranged escape. It then drops candidates an immobile stack cannot carry out,
	/// draws one by weight, and stores its memorize tile in scriptData for the next turn.
	/// </summary>
	private PossibleAction Decide()
	{
		_decideEscape = true;

		// Special case - Defend Once
		var mover = _mover = scene.currentStack;
		// Returns before the per-turn fields are refreshed and before memorizedTarget is touched,
		// so the memorized target survives a forced defend.
		if (mover.scriptData.ContainsKey(DefendOnceKey))
		{
			mover.scriptData.Remove(DefendOnceKey);
			return new PossibleAction {special = PossibleActionSpecial.Defend, priority = 1000};
		}

		var creature = mover.creature;
		_defaultAction = creature.GetDefaultAction();
		_moverAttributes = mover.GetEffectiveAttributes();
		_moverActionPoints = mover.GetActionPoints();

		// Pre-sized to the number of living creatures on the first call, then reused by clearing
		// it.
		if (_enemies == null)
			_enemies = new List<CreatureStack>(scene.aliveCreatures.Count);
		else
			_enemies.Clear();
		foreach (var player in scene.players)
		{
			if (!IsPlayerEnemy(player))
				continue;
			_enemies.AddRange(player.aliveArmy);
		}

		if (debugAI)
			Debug.Log($"<color=cyan>--- {mover.name} ---</color>");

		var offensive = IsOffensive();
		if (debugAI && !offensive)
			Debug.Log("<color=red>Defensive</color>");

		// Strength here sums count plus leadership, not their product as in
		// ComputeRelativeStrength. For example, 20 units with leadership 5 add 25.
		var ally = 0;
		var enemy = 0;
		foreach (var target in scene.totalCreatures)
		{
			if (target.isDead)
				continue;

			if (IsAlly(target))
				ally += target.count + target.creature.metadata.leadership;

			if (IsEnemy(target))
				enemy += target.count + target.creature.metadata.leadership;
		}
		// An enemy side more than twice our strength forces offensive play even when IsOffensive
		// chose to defend.
		if (enemy > 2*ally)
			offensive = true;

		// Wait becomes possible only when enemies are at least 0.8 of our strength and a 40% roll
		// succeeds. For example, ally 100 and enemy 90 gives 90 ≥ 80, so the chance is 40%.
		_wait = true;
		if (
			enemy < 0.8f*ally ||
			Random.value < 0.6f
			)
			_wait = false;

		FieldTile mainTarget = null;
		if (offensive)
		{
			mainTarget = DecideOffensive();

			if (debugAI)
			{
				if (mainTarget != null && mainTarget.creature != null)
					Debug.Log($"Target: {mainTarget.creature.name}", mainTarget.creature.gameObject);
				else
					Debug.Log($"Target: none");
			}
		}
		else
		{
			// The defensive branch offers only this Defend at priority 100, and mainTarget stays
			// null for the special and escape logic below.
			_possibleActions.Add(new PossibleAction {special = PossibleActionSpecial.Defend, priority = 100});
		}

		DecideSpecial(mainTarget);

		string debugString;
		var ranged = _defaultAction as ActionRanged;
		// An escape is considered only for a ranged default action, only once per creature turn,
		// and only if no jump was planned. The weapon must also care about distance, either
		// through a proximity rule or an accurate range.
		if (_decideEscape && !_escaped && ranged != null)
		{
			if (ranged.proximity != ActionRangedProximity.None || ranged.rangeAccurate > 0)
			{
				var escapeTile = DecideRangedEscape(mainTarget, ranged, _moverActionPoints, out debugString);
				// The Unity bool test on escapeTile rejects a null tile, and staying put is not
				// treated as an escape.
				if (escapeTile && escapeTile != _mover.tile)
				{
					if (debugAI)
						PPDebug.AppendLabel("escape", escapeTile.transform, Color.clear);

					var x = escapeTile.tileX;
					var y = escapeTile.tileY;
					if (scene.TrimPath(ref x, ref y, _moverActionPoints))
					{
						_possibleActions.Add(new PossibleAction
						{
							special = PossibleActionSpecial.Escape,
							moveTo = scene.field.GetTileAtIndex(x, y),
							priority = 500,
							memorize = mainTarget,
							debug = debugString
						});
					}
				}
			}
		}

		// An immobile stack can carry out only actions that need no movement. Moves elsewhere and
		// Escape are removed, Wait and Defend stay, and targeted actions stay only when
		// GetDistanceToAct reports 0.
		if (_moverAttributes.effectiveSpeed == 0)
		{
			for (var i = _possibleActions.Count - 1; i >= 0; i--)
			{
				var action = _possibleActions[i];
				if (action.moveTo != null && action.moveTo != _mover.tile)
				{
					_possibleActions.RemoveAt(i);
					continue;
				}

				if (action.special != PossibleActionSpecial.None)
				{
					if (action.special == PossibleActionSpecial.Escape)
						_possibleActions.RemoveAt(i);
					continue;
				}

				if (action.target == null)
					continue;

				var act = action.action;
				if (act == null)
					act = _mover.creature.GetDefaultAction();

				if (act == null)
					continue;

				FieldTile moveTo;
				if (act.GetDistanceToAct(action.target, out moveTo) != 0)
					_possibleActions.RemoveAt(i);
			}
		}

		if (debugAI)
		{
			var strings = new string[_possibleActions.Count];
			for (var i = 0; i < _possibleActions.Count; i++)
				strings[i] = _possibleActions[i].ToString();
			Debug.Log("Possible: " + string.Join("; ", strings));
		}

		// On an empty list this returns a default PossibleAction, which ProcessAction turns into
		// Skip.
		var result = GetRandomAction();
		_mover.scriptData.Remove("memorizedTarget");
		if (result.memorize)
		{
			_mover.scriptData["memorizedTarget"] = result.memorize;
			if (debugAI)
				Debug.Log($"Memorized: {result.memorize.creature.name}", result.memorize.creature.gameObject);
		}

		return result;
	}

	/// <summary>
	/// Scans every tile the stack can reach that is free for it and keeps the one whose score
	/// vector is largest in lexicographic order. The first differing component decides, and on a
	/// full tie the tile scanned first (by x, then y) is kept. actionPoints sets which tiles count
	/// as reachable this turn.
	/// </summary>
	private FieldTile DecideRangedEscape(FieldTile target, ActionRanged ranged, int actionPoints, out string debugString)
	{
		// Preferred distance is the accurate range when one is set, otherwise the full range, but
		// never below rangeMin.
		var range = Mathf.Max(ranged.rangeMin, ranged.rangeAccurate <= 0 ? ranged.range : ranged.rangeAccurate);
		FieldTile best = null;

		var util = scene.AcquireUtilityMap();
		// MarkDistance fills util.map with path costs from the mover. Only marked tiles are
		// treated as reachable.
		scene.MarkDistance(util, _mover.tile.tileX, _mover.tile.tileY, false);
		var standingNearEnemy = false;
		// Starts as true if an enemy is next to the mover now.
		foreach (var forTile in _mover.tile)
		{
			if (forTile.creature != null && IsEnemy(forTile.creature))
			{
				standingNearEnemy = true;
				break;
			}
		}

		var field = scene.field;
		for (var x = 0; x < scene.mapWidth; x++)
		{
			for (var y = 0; y < scene.mapHeight; y++)
			{
				if (!util.map[x, y].marked || !field.GetTileAtIndex(x, y).IsFreeFor(_mover))
					continue;

				_v[0] = 1; // Attack
				_v[1] = 1; // Melee
				_v[2] = 1; // Move
				_v[3] = 0; // Accurate
				_v[4] = 0; // Range
				_v[5] = 0; // Distance to enemies

				var inMelee = false;
				var fromTile = field.GetTileAtIndex(x, y);

				foreach (var forTile in fromTile)
				{
					if (forTile.creature != null && ranged.proximity != ActionRangedProximity.None && IsEnemy(forTile.creature))
					{
						// Also set here when the mover's own tile is found in melee, and from then
						// on it changes the attack rule for every tile scanned afterwards.
						if (fromTile == _mover.tile)
							standingNearEnemy = true;
						inMelee = true;
						break;
					}
				}

				// Attack
				if (standingNearEnemy)
				{
					// When already next to an enemy, a tile keeps the attack point only if it is
					// both clear of enemies and costs less than the action points. Otherwise only
					// melee contact removes it.
					if (inMelee || util.map[x, y].value >= actionPoints)
						_v[0] = 0;
				}
				else if (inMelee)
				{
					_v[0] = 0;
				}

				// Move
				if (util.map[x, y].value >= actionPoints)
					_v[2] = 0;

				// Both terms are 0 at the preferred distance and negative off it. With range 5, a
				// tile at 3 gives (-2, 0) and one at 7 gives (0, -2). Because the "too close" term
				// is compared first, being too close counts as worse than being equally too far.
				if (target != null && range > 1)
				{
					int rangeToTarget;
					rangeToTarget = scene.GetDistance(x, y, target.tileX, target.tileY, true);
					_v[3] = Mathf.Min(0, rangeToTarget - range);
					_v[4] = Mathf.Min(0, range - rangeToTarget);
				}

				// The last component rewards distance from enemy melee stacks, summed over all of
				// them. Enemy shooters are ignored.
				foreach (var enemy in scene.aliveCreatures)
				{
					if (enemy.creature.isShooter)
						continue;
					if (!IsEnemy(enemy))
						continue;
					_v[5] += scene.GetDistance(x, y, enemy.tile.tileX, enemy.tile.tileY, true);
				}

				if (debugAI)
				{
					PPDebug.AppendLabel(_v.Select(i => i.ToString()).Aggregate((a, b) => a + "," + b) + " - " + util.map[x, y].value,
						fromTile.transform, standingNearEnemy ? Color.magenta : Color.cyan);
				}

				if (best == null)
				{
					best = fromTile;
					Array.Copy(_v, _bestV, _v.Length);
					continue;
				}

				for (var i = 0; i < _v.Length; i++)
				{
					if (_v[i] == _bestV[i])
						continue;
					if (_v[i] > _bestV[i])
					{
						best = fromTile;
						Array.Copy(_v, _bestV, _v.Length);
					}
					break;
				}
			}
		}

		// The utility map is pooled by the scene and must be released on every path that acquired
		// it.
		scene.ReleaseUtilityMap(util);

		debugString = debugAI ? _bestV.Select(x => x.ToString()).Aggregate((a, b) => a + "," + b) : null;
		return best;
	}

	/// <summary>
	/// Evaluates only the first special action. It is skipped while specialsAIDelay is at or past
	/// the current round and when the action is not available now. Each branch may set a target, a
	/// priority and an optional approach tile. Name checks come before the type checks, so a named
	/// ability uses its own rule even when it is also, for example, an ActionRanged.
	/// </summary>
	private void DecideSpecial(FieldTile mainTarget)
	{
		if (_mover.specialsAIDelay >= scene.currentRound)
			return;

		ActionBase special = null;
		if (_mover.creature.specialActions != null && _mover.creature.specialActions.Length > 0)
			special = _mover.creature.specialActions[0];
		if (special == null)
			return;

		if (special is ActionDummy)
			return; // No AI yet for this case

		special.UpdateState();
		if (!special.IsAvailable())
			return;

		var actionPriority = 0;
		FieldTile target = null;
		FieldTile from = null;
		FieldTile memorize = null; // Special case!
		string debugString = null;

		// SPECIAL CASES
		if (special.className == "MageMeteor")
		{
			var sp = (ActionWaveSplash) special;
			// Splash is valued as a share of main damage, taken from the maxima. For example, a 20
			// main and 10 splash maximum gives 0.5 per neighbouring enemy.
			var splashRatio = (float) sp.splashDamage.maxValue/sp.damage.maxValue;
			var bestPotential = 0f;
			foreach (var forTarget in special.EnumerateCreatureTargets())
			{
				// Damage is capped at the stack's total hit points, so overkill adds nothing.
				var potential = Mathf.Min(special.GetAverageDamage(forTarget.stack),
					forTarget.stack.totalHitPoints);

				var splash = false;
				foreach (var tile in forTarget.stack.tile)
				{
					var enemy = tile.creature;
					if (enemy == null || !IsEnemy(enemy))
						continue;
					splash = true;
					potential += splashRatio*Mathf.Min(special.GetAverageDamage(enemy),
						enemy.totalHitPoints);
				}
				// Skips targets the default action can hit harder by itself.
				if (_defaultAction.CanTarget(forTarget.stack.tile) &&
					potential < _defaultAction.GetAverageDamage(forTarget.stack))
					continue;

				if (potential > bestPotential)
				{
					bestPotential = potential;
					// Priority is 500 when at least one neighbouring enemy takes splash, and 100
					// for a single-target hit.
					actionPriority = splash ? 500 : 100;
					target = forTarget.stack.tile;
					from = null;
				}
			}
		}
		else if (special.className == "OrcShamanSummon")
		{
			var ta = (ActionTargetedSpawn) special;
			var tra = (ActionTargetingInfernalPoints) ta.targeting;
			var targets = tra.currentTargets;
			var bestPotential = 0f;
			for (var i = 0; i < targets.Count; i++)
			{
				var potential = 0f;
				for (var j = 0; j < _enemies.Count; j++)
				{
					var enemy = _enemies[j];

					// Each infernal point is scored by enemy proximity, with shooters counted
					// double. For example, an enemy 6 tiles away with summon speed 3 adds 1/(1+2),
					// or 0.67 for a shooter.
					var dist = scene.GetDistance(targets[i].index, enemy.tile.index, false);
					if (dist < 0)
						continue;

					potential += (enemy.creature.isShooter ? 2f : 1f)/(1 + dist/ta.creature.attributes.speed);
				}

				if (potential > 0f && potential > bestPotential)
				{
					bestPotential = potential;
					actionPriority = 500;
					target = targets[i];
					from = null;
				}
			}
		}
		else if (special.className == "ChargeShot")
		{
			var def = _defaultAction as ActionRangedCharged;
			if (def != null)
			{
				for (var i = 0; i < _enemies.Count; i++)
				{
					var enemy = _enemies[i];
					if (!enemy || enemy.isDead)
						continue;

					// Charging is chosen when some living enemy has at least six times the floored
					// average charged damage in total hit points. For example, an average of 12.7
					// gives 72, so an 80 HP stack qualifies.
					var value = 6*Mathf.FloorToInt(CreatureStack.CalculateDamageData(enemy, _mover, def, def.chargedDamage, 1)
						.average);
					if (enemy.totalHitPoints >= value)
					{
						actionPriority = 500;
						target = _mover.tile;
						from = null;
						break;
					}
				}
			}
		}
		else if (special.className == "NeophyteBuff")
		{
			const int k = 300;

			var army = scene.currentPlayer.aliveArmy;
			var list = new List<KeyValuePair<FieldTile, float>>(army.Count);
			var sum = 0f;
			for (var i = 0; i < army.Count; i++)
			{
				var stack = army[i];
				if (!special.CanTarget(stack.tile))
					continue;

				// Allies whose count/startCount ratio is near 0.75 weigh up to 1, and the caster
				// itself weighs a fixed 0.25. For example, a full-strength ally weighs 1/(1+0.25)
				// = 0.8.
				var value = stack == _mover
					? 0.25f
					: 1f/(1f + Mathf.Abs((float) stack.count/stack.startCount - 0.75f));

				sum += value;
				list.Add(new KeyValuePair<FieldTile, float>(stack.tile, value));
			}

			if (list.Count > 0 && sum > float.Epsilon)
			{
				// Weighted pick: r falls in [0, sum], and the first entry whose weight still
				// covers the remaining r is chosen.
				var r = sum*Random.value;
				for (var i = 0; i < list.Count; i++)
				{
					if (r <= list[i].Value)
					{
						// For example, self at 0.25 and one full ally at 0.8 give sum 1.05 and
						// priority floor(300·2/1.05) = 571.
						actionPriority = Mathf.FloorToInt(k*list.Count/sum);
						target = list[i].Key;
						from = null;
						break;
					}
					r -= list[i].Value;
				}
			}
		}
		else if (special.className == "MonkTeleport" || special.className == "GhostDreadfulTeleport")
		{
			DecideTeleport(mainTarget, special, ref actionPriority, ref target, ref from);
		}
		else if (special.className == "PirateGirlJump")
		{
			DecidePirateGirlJump(mainTarget, special, ref actionPriority, ref target, ref from, ref memorize, ref debugString);
		}
		else if (special.className == "HolyWave" || special.className == "ToughGuyCry")
		{
			var baseDamage = 0f;
			// Damage the default action would do to the main target, used to scale this ability's
			// priority against a plain attack.
			if (_defaultAction && mainTarget && mainTarget.creature && !mainTarget.creature.isDead)
				baseDamage = _defaultAction.GetAverageDamage(mainTarget.creature);

			var field = scene.field;
			var util = scene.AcquireUtilityMap();

			var actionPoints = _moverActionPoints;
			var index = _mover.tile.index;
			// Breadth-first walk from the mover over free tiles. Neighbours are marked on first
			// sight, but only those that cost less than the action points are queued and scored as
			// casting spots.
			util.map[index.x, index.y].value = 0;
			util.map[index.x, index.y].marked = true;
			util.queue.Enqueue(index);

			var bestDamage = 0f;
			while (util.queue.Count > 0)
			{
				index = util.queue.Dequeue();
				var value = util.map[index.x, index.y].value + 1;

				var totalDamage = 0f;

				// Sums expected damage to enemies on unmarked neighbours. Enemy tiles are never
				// marked because they are not free, so every adjacent enemy counts.
				for (var i = 0; i < 6; i++)
				{
					var oriented = index + Utilities.Directions[i];
					var tile = field.GetTileAtIndex(oriented);
					if (tile == null)
						continue;
					if (util.map[oriented.x, oriented.y].marked)
						continue;
					if (tile.creature && IsEnemy(tile.creature))
						totalDamage += special.GetAverageDamage(tile.creature);
					if (!tile.IsFreeFor(_mover))
						continue;

					util.map[oriented.x, oriented.y].marked = true;
					if (actionPoints > value)
					{
						util.map[oriented.x, oriented.y].value = value;
						util.queue.Enqueue(oriented);
					}
				}

				if (totalDamage > bestDamage)
				{
					// For example, a base of 40 and a total of 60 give round(300·60/40) = 450.
					actionPriority = (baseDamage > float.Epsilon)
						? Mathf.RoundToInt(300f * totalDamage / baseDamage)
						: 1000; // Use area spells in the first turn or when targeted enemy is dead
					target = field.GetTileAtIndex(index);
					// Both the target and the approach tile are the casting spot, so ProcessAction
					// walks there before casting.
					from = target;
					bestDamage = totalDamage;
				}
			}

			scene.ReleaseUtilityMap(util);
		}
		else if (special.className == "ThiefKingControl" || special.className == "PossessedControl")
		{
			List<CreatureStack> enemies = null;
			for (var j = 0; j < _enemies.Count; j++)
			{
				if (special.CanTarget(_enemies[j].tile))
				{
					if (enemies == null)
						enemies = new List<CreatureStack>(3);
					enemies.Add(_enemies[j]);
				}
			}
			if (enemies != null)
			{
				actionPriority = 500;
				target = enemies[Random.Range(0, enemies.Count)].tile;
				from = null;
				enemies.Clear();
			}
		}
		else if (special.className == "ShipboyShot")
		{
			DecideShipboyShot(special, ref actionPriority, ref target, ref from);
		}
		else if (special is ActionHeal)
		{
			var actionHeal = (ActionHeal) special;
			var bestValue = 0f;
			// Total healing available: the per-unit value times the unit count. Zero means nothing
			// can be healed.
			var healLeft = actionHeal.value*_mover.count;
			if (healLeft == 0)
				return;

			foreach (var forTarget in actionHeal.EnumerateCreatureTargets())
			{
				if (!actionHeal.CanTarget(forTarget.stack.tile))
					continue;
				float effectiveValue = 1;
				if (actionHeal.mode == CreatureStackHealing.Heal)
				{
					// Share of the heal that would be used, from 0 to 1. For example, 40 missing
					// hit points with 100 healing gives 0.4.
					effectiveValue = (float) Mathf.Min(
						forTarget.stack.GetEffectiveAttributes().maxHitPoints - forTarget.stack.hitPoints,
						healLeft)/healLeft;
				}
				else if (actionHeal.mode == CreatureStackHealing.Resurrect)
				{
					// Resurrection can restore lost units plus the damage on the top unit, capped
					// by the available healing.
					effectiveValue = (float) Mathf.Min(
						(forTarget.stack.startCount - forTarget.stack.count + 1)
						*forTarget.stack.GetEffectiveAttributes().maxHitPoints - forTarget.stack.hitPoints,
						healLeft)/healLeft;
				}

				if (effectiveValue > bestValue)
				{
					bestValue = effectiveValue;
					target = forTarget.stack.tile;
					from = forTarget.distanceToAct <= 0 ? null : forTarget.positionToAct;
				}

				// Recomputed on each target from the best share so far. Near-full use (above 0.95)
				// jumps to 300, otherwise the share is scaled to 50. For example, 0.4 gives 20.
				actionPriority = bestValue > 0.95f ? 300 : Mathf.FloorToInt(50f*bestValue);
			}
		}
		else if (special.className == "SeaDevilSilence")
		{
			DecideSeaDevilSilence(special, ref actionPriority, ref target, ref from);
		}
		else if (special.className == "SeaDevilBossSilence")
		{
			DecideSeaDevilBossSilence(special, ref actionPriority, ref target, ref from);
		}
		else if (special.className == "SkeletonHardRaise")
		{
			DecideSkeletonHardRaise(special, ref actionPriority, ref target, ref from);
		}
		else if (special.className == "JarlCall")
		{
			DecideJarlCall(mainTarget, special, ref actionPriority, ref target, ref from);
		}
		else if (special is ActionBuff)
		{
			var actionBuff = (ActionBuff) special;
			if (actionBuff.className == "PyroBurn")
			{
				var bestValue = -1f;
				foreach (var forTarget in actionBuff.EnumerateCreatureTargets())
				{
					var priority = CalculateTargetPriority(special, forTarget.stack, null);
					if (priority.value > bestValue)
					{
						bestValue = priority.value;
						// k is the squared hit-point-to-damage ratio from CalculateTargetPriority,
						// capped at 1. For example, 50 HP against 100 damage gives 0.25 and
						// priority 250.
						actionPriority = Mathf.FloorToInt(1000*priority.k);
						target = forTarget.stack.tile;
						from = forTarget.distanceToAct <= 0 ? null : forTarget.positionToAct;
					}
				}
			}
			else if (actionBuff.className == "MercenaryBurst")
			{
				var defaultAction = _mover.creature.GetDefaultAction();
				// The burst is used if the speed bonus leaves at least one enemy within reach of
				// the default action.
				var actionPoints = _moverActionPoints + ((BurstEffect) actionBuff.effect).speedBonus;
				foreach (var enemy in _enemies)
				{
					FieldTile from1;
					var range = defaultAction.GetDistanceToAct(enemy.tile, out from1);
					if (range >= 0 && range < actionPoints)
					{
						actionPriority = 500;
						target = _mover.tile;
						from = null;
					}
				}
			}
			else if (actionBuff.className == "OgreRage")
			{
				var defaultAction = _mover.creature.GetDefaultAction();

				if (mainTarget)
				{
					FieldTile from1;
					// The rage is used only when the main target is within reach this turn. The
					// target is memorized so the next turn attacks it.
					var range = defaultAction.GetDistanceToAct(mainTarget, out from1);
					if (range >= 0 && range < _moverActionPoints)
					{
						actionPriority = 500;
						target = _mover.tile;
						from = null;
						memorize = mainTarget;
					}
				}
			}
			else if (actionBuff.className == "GoblinBoot")
			{
				var defaultAction = _mover.creature.GetDefaultAction();
				var actionPoints = _moverActionPoints + ((SpeedEffect) actionBuff.effect).bonus;
				foreach (var enemy in _enemies)
				{
					FieldTile from1;
					var range = defaultAction.GetDistanceToAct(enemy.tile, out from1);
					if (range >= 0 && range < actionPoints)
					{
						actionPriority = 500;
						target = _mover.tile;
						from = null;
					}
				}
			}
			else if (actionBuff.className == "GolemSnowFrozenSkin")
			{
				// After two consecutive damage hits the skin is used unconditionally. Otherwise it
				// is used only if an enemy stays reachable with the speed penalty applied, which
				// never goes below 1 point. An enemy shooter exactly at the reduced reach also
				// counts.
				if (_mover.consequentDamagesTaken >= 2)
				{
					actionPriority = 500;
					target = _mover.tile;
					from = null;
				}
				else if (_moverAttributes.effectiveSpeed > 0)
				{
					var defaultAction = _mover.creature.GetDefaultAction();
					var actionPoints = Mathf.Max(1,
						_moverActionPoints - ((GolemDefenseEffect) actionBuff.effect).speedPenalty);
					foreach (var enemy in _enemies)
					{
						FieldTile from1;
						var range = defaultAction.GetDistanceToAct(enemy.tile, out from1);
						if (range < 0)
							continue;
						if (range < actionPoints ||
							enemy.tile.creature != null && enemy.tile.creature.creature.isShooter && range == actionPoints)
						{
							actionPriority = 500;
							target = _mover.tile;
							from = null;
						}
					}
				}
			}
			else if (actionBuff.className == "Freeze" || actionBuff.className == "ElementalistRoots")
			{
				var bestWeight = 0;
				var bestPower = 0;
				foreach (var forTarget in actionBuff.EnumerateCreatureTargets())
				{
					if (forTarget.stack.GetEffectiveAttributes().effectiveSpeed == 0)
						continue;

					var weight = 0;
					// Contact score: an enemy shooter next to one of our melee stacks adds 1, and
					// an enemy melee stack next to one of our shooters adds 2.
					foreach (var tile in forTarget.stack.tile)
					{
						if (tile.creature == null || IsEnemy(tile.creature))
							continue;
						if (forTarget.stack.creature.isShooter && !tile.creature.creature.isShooter)
							weight += 1;
						if (!forTarget.stack.creature.isShooter && tile.creature.creature.isShooter)
							weight += 2;
					}

					if (!forTarget.stack.creature.isShooter)
					{
						var defaultAction = forTarget.stack.creature.GetDefaultAction();
						// An enemy melee stack without a default action ends the whole evaluation,
						// so no special is offered.
						if (defaultAction == null)
							return;
						defaultAction.UpdateState();
						foreach (var defaultTarget in defaultAction.EnumerateCreatureTargets())
						{
							if (defaultTarget.distanceToAct <= 0)
								continue;

							var isAfterMe = false;

							// A target still counts if it acts after the enemy, either because
							// only the enemy has yet to move or because initiative order puts the
							// target at or after it.
							if (forTarget.stack.hasFinishedTurn != defaultTarget.stack.hasFinishedTurn)
							{
								isAfterMe = !forTarget.stack.hasFinishedTurn;
							}
							else
							{
								isAfterMe = BattleScene.CompareCreatureInitiative(forTarget.stack, defaultTarget.stack) <= 0;
							}

							if (!isAfterMe)
								continue;

							weight += defaultTarget.stack.creature.isShooter ? 2 : 1;
						}
					}

					if (weight == 0)
						continue;

					// Highest weight wins, and higher power breaks ties. Priority is 100 per
					// weight point.
					if (weight > bestWeight || (weight == bestWeight && forTarget.stack.power > bestPower))
					{
						bestWeight = weight;
						bestPower = forTarget.stack.power;

						actionPriority = 100*weight;
						target = forTarget.stack.tile;
						from = forTarget.positionToAct;
					}
				}
			}
			else if (actionBuff.className == "JinnSlash")
			{
				var bestPriority = -1f;
				var bestRatio = 0f;
				foreach (var forTarget in actionBuff.EnumerateCreatureTargets())
				{
					var damage = actionBuff.GetAverageDamage(forTarget.stack);
					// Ratio of target hit points to expected damage. A zero-damage estimate is
					// treated as 1.
					var ratio = damage <= float.Epsilon ? 1 : forTarget.stack.totalHitPoints/damage;
					if (ratio < 0.5f && ratio < bestRatio)
						continue;
					var attr = forTarget.stack.GetEffectiveAttributes();
					// Prefers the target with the highest combined defenses scaled by
					// defenseFactor.
					var value = (attr.magicalDefense + attr.physicalDefense)*attr.defenseFactor;
					if (value > bestPriority)
					{
						actionPriority = 500;
						target = forTarget.stack.tile;
						from = forTarget.positionToAct;
						bestPriority = value;
						bestRatio = ratio;
					}
				}
			}
		}
		else if (special is ActionBuffMass)
		{
			var actionBuffMass = (ActionBuffMass) special;
			if (_mover.creature.metadata.className == "ArcherBandit" && actionBuffMass.className == "Whistle")
			{
				var a = (ActionBuffAll) actionBuffMass;
				var amount = FindMassBuffTargets(a, 2);
				if (amount >= 2)
				{
					actionPriority = 500;
					target = _mover.tile;
					from = null;
				}
			}
			else if (_mover.creature.metadata.className == "WulfLeader" && actionBuffMass.className == "Howl")
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
			}
			else if (actionBuffMass.className == "YetiSnowball")
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
			}
			else if (_mover.creature.metadata.className == "Orc" && actionBuffMass.className == "OrcCry")
			{
				var a = (ActionBuffAll) actionBuffMass;
				var min = FindMassBuffTargets(a, 2);
				if (min > 0)
				{
					// The cry is used only when at least one eligible stack lacks the buff.
					// Priority is 10 when only one is found and 500 when two or more are found.
					actionPriority = min <= 1 ? 10 : 500;
					target = _mover.tile;
					from = null;
				}
			}
		}
		else if (special is ActionRanged)
		{
			var bestValue = -1f;
			foreach (var forTarget in special.EnumerateCreatureTargets())
			{
				var priority = CalculateTargetPriority(special, forTarget.stack, null);
				if (priority.value > bestValue)
				{
					bestValue = priority.value;
					actionPriority = Mathf.FloorToInt(1000*priority.k);
					target = forTarget.stack.tile;
					from = forTarget.distanceToAct <= 0 ? null : forTarget.positionToAct;
				}
			}
		}
		else if (special is ActionMelee)
		{
			var bestValue = -1f;
			foreach (var forTarget in special.EnumerateCreatureTargets())
			{
				// A shooter does not walk into melee for this action. Only targets reachable
				// without movement are kept for it.
				if (forTarget.distanceToAct > 0)
				{
					if (_mover.creature.isShooter)
						continue;
				}

				var priority = CalculateTargetPriority(special, forTarget.stack, null);
				if (priority.value > bestValue)
				{
					bestValue = priority.value;
					actionPriority = Mathf.FloorToInt(1000*priority.k);
					target = forTarget.stack.tile;
					from = forTarget.distanceToAct <= 0 ? null : forTarget.positionToAct;
				}
			}
		}

		// The special action is stored on the candidate so ProcessAction selects it instead of the
		// default action.
		if (target != null)
			_possibleActions.Add(new PossibleAction {action = special, target = target, moveTo = from, priority = actionPriority, memorize = memorize});
	}

	/// <summary>
	/// Picks the ally to call that hits hardest with its default action. Immobile, turn-skipping
	/// and self targets are excluded, and so is any ally whose best hit is at most 40% of the
	/// mover's damage on the main target. For example, with a main damage of 100, a 35 is dropped
	/// and a 50 stays.
	/// </summary>
	private void DecideJarlCall(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var mainEnemy = !mainTarget ? null : mainTarget.creature;
		var mainDamage = !mainEnemy ? 0f : _defaultAction.GetAverageDamage(mainEnemy);

		var bestDamage = 0f;
		foreach (var forTarget in special.EnumerateCreatureTargets())
		{
			var victim = forTarget.stack;
			if (victim == _mover)
				continue;

			if (!special.CanTarget(victim.tile))
				continue;

			if (victim.GetEffectiveAttributes().effectiveSpeed == 0)
				continue;

			if (victim.GetEffectiveAttributes().custom.Bool("skipTurn"))
				continue;

			var defaultAction = victim.creature.defaultAction;
			defaultAction.UpdateState();

			var damage = 0f;
			foreach (var target2 in defaultAction.EnumerateCreatureTargets())
			{
				var averageDamage = defaultAction.GetAverageDamage(target2.stack);
				if (averageDamage > damage)
					damage = averageDamage;
			}

			if (mainDamage >= float.Epsilon && damage <= mainDamage && damage/mainDamage <= 0.4f)
				continue;

			if (damage <= bestDamage)
				continue;

			actionPriority = 500;
			target = victim.tile;
			from = null;
			bestDamage = damage;
		}
	}

	/// <summary>
	/// Collects every tile where the targeting check reports a valid action and picks one at
	/// random.
	/// </summary>
	private void DecideSkeletonHardRaise(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var targeting = ((TargetedCreatureAction) special).targeting;
		var field = scene.field;
		for (int x = 0, xm = field.tilesWidth; x < xm; x++)
		{
			for (int y = 0, ym = field.tilesHeight; y < ym; y++)
			{
				var tile = field.GetTileAtIndex(x, y);
				if (!tile)
					continue;
				if (targeting.CheckTarget(tile) != ActionTargetCheckInfo.Action)
					continue;
				_utilityList.Add(tile);
			}
		}

		if (_utilityList.Count <= 0)
			return;

		target = _utilityList[Random.Range(0, _utilityList.Count)];
		actionPriority = 500;
		from = null;

		// The shared list is cleared after picking so later helpers start empty.
		_utilityList.Clear();
	}

	/// <summary>
	/// Cast on the mover's own tile as soon as any enemy without silence has a special action that
	/// will be ready on its turn.
	/// </summary>
	private void DecideSeaDevilBossSilence(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		foreach (var enemy in _enemies)
		{
			if (enemy.GetEffectiveAttributes().custom.Bool("silence"))
				continue;

			var creature = enemy.creature;
			if (creature.specialActions != null && creature.specialActions.Length > 0)
			{
				for (var i = 0; i < creature.specialActions.Length; i++)
				{
					if (!creature.specialActions[i])
						continue;

					creature.specialActions[i].UpdateState();
					if (!creature.specialActions[i].WillBeAvailableOnCreatureTurn())
						continue;

					target = _mover.tile;
					actionPriority = 500;
					from = null;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Collects targetable stacks without silence that will have a special action ready on their
	/// turn, and picks one of them at random.
	/// </summary>
	private void DecideSeaDevilSilence(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var targeting = ((TargetedCreatureAction) special).targeting;
		foreach (var forTarget in targeting.EnumerateCreatureTargets())
		{
			var victim = forTarget.stack;
			if (victim.GetEffectiveAttributes().custom.Bool("silence"))
				continue;

			var willCast = false;
			var creature = victim.creature;
			if (creature.specialActions != null && creature.specialActions.Length > 0)
			{
				for (var i = 0; i < creature.specialActions.Length; i++)
				{
					if (!creature.specialActions[i])
						continue;

					creature.specialActions[i].UpdateState();
					if (!creature.specialActions[i].WillBeAvailableOnCreatureTurn())
						continue;

					willCast = true;
					break;
				}
			}

			if (!willCast)
				continue;

			_utilityList.Add(forTarget.stack.tile);
		}

		if (_utilityList.Count <= 0)
			return;

		target = _utilityList[Random.Range(0, _utilityList.Count)];
		actionPriority = 500;
		from = null;

		_utilityList.Clear();
	}

	/// <summary>
	/// Only stacks not already carrying the ShipboyShot effect and able to shoot on their turn (a
	/// ranged default or a ready ranged special) are considered. The highest-scoring one is chosen.
	/// </summary>
	private void DecideShipboyShot(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var bestValue = -1f;
		foreach (var forTarget in special.EnumerateCreatureTargets())
		{
			var victim = forTarget.stack;
			var cancancastspecial = true;
			if (victim.effects != null)
			{
				for (var i = 0; i < victim.effects.Count; i++)
				{
					if (victim.effects[i].id == "ShipboyShot")
					{
						cancancastspecial = false;
						break;
					}
				}
			}
			if (!cancancastspecial)
				continue;

			var canShootAtUs = false;
			var creature = victim.creature;
			if (creature.defaultAction)
			{
				creature.defaultAction.UpdateState();
				if (creature.defaultAction.WillBeAvailableOnCreatureTurn() && creature.defaultAction is ActionRanged)
					canShootAtUs = true;
			}

			if (!canShootAtUs && creature.specialActions != null && creature.specialActions.Length > 0)
			{
				for (var i = 0; i < creature.specialActions.Length; i++)
				{
					if (!creature.specialActions[i])
						continue;

					creature.specialActions[i].UpdateState();
					if (!creature.specialActions[i].WillBeAvailableOnCreatureTurn())
						continue;
					if (!(creature.specialActions[i] is ActionRanged))
						continue;

					canShootAtUs = true;
					break;
				}
			}

			if (!canShootAtUs)
				continue;

			var priority = CalculateTargetPriority(special, victim, null);
			if (priority.value > bestValue)
			{
				bestValue = priority.value;
				actionPriority = Mathf.FloorToInt(1000*priority.k);
				target = victim.tile;
				from = forTarget.distanceToAct <= 0 ? null : forTarget.positionToAct;
			}
		}
	}

	/// <summary>
	/// First flood: from the main target over free tiles, flag bit 1 marks tiles within the mover's
	/// action points, and value holds the distance to the target. If the mover is outside that
	/// area, a second flood from the mover, up to the teleport range, picks the bit-1 tile the
	/// teleport can target that lies nearest the main target.
	/// </summary>
	private void DecideTeleport(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		if (!mainTarget || _moverActionPoints <= 0)
			return;

		var field = scene.field;
		var util = scene.AcquireUtilityMap();

		var mainIndex = mainTarget.index;
		util.map[mainIndex.x, mainIndex.y].value = 0;
		util.map[mainIndex.x, mainIndex.y].flags = 1;
		if (_moverActionPoints > 0)
			util.queue.Enqueue(mainIndex);

		while (util.queue.Count > 0)
		{
			var current = util.queue.Dequeue();
			var value = util.map[current.x, current.y].value + 1;

			for (var i = 0; i < 6; i++)
			{
				var oriented = current + Utilities.Directions[i];
				var tile = field.GetTileAtIndex(oriented);
				if (tile == null)
					continue;
				if (util.map[oriented.x, oriented.y].flags == 1)
					continue;
				if (!tile.IsFreeFor(_mover))
					continue;

				util.map[oriented.x, oriented.y].flags = 1;
				util.map[oriented.x, oriented.y].value = value;
				if (_moverActionPoints > value)
					util.queue.Enqueue(oriented);
			}
		}

		var moverIndex = _mover.tile.index;
		if (util.map[moverIndex.x, moverIndex.y].flags == 0)
		{
			var teleport = (ActionTeleport) special;
			var targeting = (ActionTargetingPlaceCreature) teleport.targeting;
			var range = targeting.range;
			// A negative range is treated as unlimited.
			if (range < 0)
				range = int.MaxValue;

			util.map[moverIndex.x, moverIndex.y].value = 0;
			util.map[moverIndex.x, moverIndex.y].flags |= 2;
			if (range > 0)
				util.queue.Enqueue(moverIndex);

			var bestDistance = int.MaxValue;
			while (util.queue.Count > 0)
			{
				var current = util.queue.Dequeue();
				var value = util.map[current.x, current.y].value + 1;

				for (var i = 0; i < 6; i++)
				{
					var oriented = current + Utilities.Directions[i];
					var tile = field.GetTileAtIndex(oriented);
					if (tile == null)
						continue;

					if ((util.map[oriented.x, oriented.y].flags & 2) != 0)
						continue;

					if ((util.map[oriented.x, oriented.y].flags & 1) != 0)
					{
						// value still holds the distance from the first flood here, because it is
						// overwritten with the mover distance only after this check.
						if (teleport.CanTarget(tile) && util.map[oriented.x, oriented.y].value < bestDistance)
						{
							actionPriority = 1000;
							target = tile;
							from = null;
							bestDistance = util.map[oriented.x, oriented.y].value;
						}
					}

					util.map[oriented.x, oriented.y].flags |= 2;
					util.map[oriented.x, oriented.y].value = value;
					if (range > value)
						util.queue.Enqueue(oriented);
				}
			}
		}

		scene.ReleaseUtilityMap(util);
	}

	/// <summary>
	/// Plans a jump to a ranged escape spot, searched with reach = jump range + action points. No
	/// jump is planned when the distance returned for that spot is below the action points, which
	/// leaves the ordinary escape path in Decide.
	/// </summary>
	private void DecidePirateGirlJump(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from, ref FieldTile memorize, ref string debugString)
	{
		if (!mainTarget || _moverActionPoints <= 0)
			return;

		var targeting = (ActionTargetingMove) ((ActionTeleport) special).targeting;
		var escapeTile = DecideRangedEscape(mainTarget, (ActionRanged) _defaultAction,
			targeting.range + _moverActionPoints, out debugString);
		if (!escapeTile)
			return;

		if (debugAI)
			PPDebug.AppendLabel("jump", escapeTile.transform, Color.clear);

		var escapeX = escapeTile.tileX;
		var escapeY = escapeTile.tileY;
		// This overload also writes, through escapeX and escapeY, the tile that becomes the jump
		// target.
		var escapeDistance = scene.GetDistance(_mover.tile.index.x, _mover.tile.index.y, escapeX, escapeY,
			targeting.range, out escapeX, out escapeY, false);
		if (escapeDistance < _moverActionPoints)
			return;
		
		// Suppresses the separate Escape candidate in Decide, since this jump already serves that
		// purpose.
		_decideEscape = false;
		actionPriority = 1000;
		target = scene.field.GetTileAtIndex(escapeX, escapeY);
		from = null;
		memorize = mainTarget;
	}

	/// <summary>
	/// Counts the player's living stacks the buff would affect, and stops once minUnitsRequired is
	/// reached, so the result never exceeds it. With no target types, every stack counts. Otherwise
	/// a stack counts when its class is listed and it lacks the effect whose id matches the first
	/// buff effect's class name.
	/// </summary>
	private int FindMassBuffTargets(ActionBuffAll buff, int minUnitsRequired)
	{
		var amount = 0;
		for (var i = 0; i < _mover.player.aliveArmy.Count; i++)
		{
			var stack = _mover.player.aliveArmy[i];
			var check = buff.targetTypes.Length == 0;
			for (var j = 0; j < buff.targetTypes.Length; j++)
			{
				var t = buff.targetTypes[j];
				if (t.className == stack.creature.metadata.className)
				{
					var exists = false;
					if (stack.effects != null)
					{
						foreach (var effect in stack.effects)
						{
							if (effect.id == buff.effects[0].effect.className)
							{
								exists = true;
								break;
							}
						}
					}
					if (!exists)
						check = true;
					break;
				}
			}

			if (check)
				amount++;

			if (amount == minUnitsRequired)
				break;
		}
		return amount;
	}

	/// <summary>
	/// Weighted roulette over the possible targets. For example, with priorities 100, 50 and 0, r
	/// in [0,150) picks the first below 100 and the second from 100 to 149, and the zero entry is
	/// never chosen. With a sum of 0, Random.Range(0,0) returns 0 and the first entry is used.
	/// </summary>
	private FieldTile GetRandomTarget()
	{
		var sum = 0;
		foreach (var target in _possibleTargets)
			sum += target.priority;

		var r = Random.Range(0, sum);
		foreach (var target in _possibleTargets)
		{
			if (r < target.priority)
				return target.target;
			r -= target.priority;
		}

		return _possibleTargets.Count > 0 ? _possibleTargets[0].target : null;
	}

	/// <summary>
	/// The same weighted roulette over actions. Entries with priority 0 are reached only when every
	/// priority is 0 and the first one is returned.
	/// </summary>
	private PossibleAction GetRandomAction()
	{
		var sum = 0;
		foreach (var target in _possibleActions)
			sum += target.priority;

		var r = Random.Range(0, sum);
		foreach (var target in _possibleActions)
		{
			if (r < target.priority)
				return target;
			r -= target.priority;
		}
		return _possibleActions.Count > 0 ? _possibleActions[0] : default(PossibleAction);
	}

	/// <summary>
	/// A tile is usable if it is free for the mover and is either its own tile or reachable with
	/// fewer steps than its action points.
	/// </summary>
	private bool CanGoToAct(FieldTile tile)
	{
		return tile != null && tile.IsFreeFor(_mover) && (tile == _mover.tile || scene.GetDistance(_mover.tile.index, tile.index, false) < _moverActionPoints);
	}

	/// <summary>
	/// Chooses the main attack target. A still-alive memorized target wins outright; otherwise a
	/// weighted draw is made over enemies the default action can target. It adds the attack
	/// candidate, or, with nothing reachable, a wait and an approach toward the best enemy, then a
	/// final Wait or Defend. It returns the chosen tile.
	/// </summary>
	private FieldTile DecideOffensive()
	{
		if (_defaultAction == null)
			return null;

		// Caches target scores by tile index for this call only, since every lookup here uses
		// _defaultAction.
		var priorityCache = new Dictionary<IntVector2, PriorityPair>(IntVector2.equalityComparer);

		FieldTile mainTarget = null;
		FieldTile memorized = null;
		{
			object o;
			if (_mover.scriptData.TryGetValue("memorizedTarget", out o) && o != null)
			{
				var memorizedTile = (FieldTile) o;
				if (memorizedTile.creature != null && !memorizedTile.creature.isDead)
					memorized = memorizedTile;
			}
		}

		// Weight
		foreach (var defaultTarget in _defaultAction.EnumerateCreatureTargets())
		{
			if (!IsEnemy(defaultTarget.stack))
				continue;

			if (memorized && defaultTarget.stack.tile == memorized)
			{
				if (debugAI)
					Debug.Log($"Remembered: {memorized.creature.name}", memorized.creature.gameObject);
				mainTarget = memorized;
				// Stops scoring as soon as the memorized target is met, so _possibleTargets may
				// hold only part of the candidates.
				break;
			}

			var priority = CalculateTargetPriority(_defaultAction, defaultTarget.stack, priorityCache);

			// Scores become integer weights in tenths, rounded up, so any positive score gets at
			// least weight 1.
			var weight = Mathf.CeilToInt(priority.value*10f);
			_possibleTargets.Add(new PossibleTarget
			{
				target = defaultTarget.stack.tile,
				priority = weight
			});
		}

		if (mainTarget == null && _possibleTargets.Count > 0)
		{
			mainTarget = GetRandomTarget();
		}

		if (mainTarget != null)
		{
			FieldTile moveTo = null;
			// A slow melee stack facing a single weaker reachable target attacks it from the
			// neighbouring tile closest to the nearest other enemy. That enemy must be able to
			// strike one of our stacks, ignoring the mover itself for enemy melee. This is offered
			// at priority 2000.
			if (!_mover.creature.isShooter && _moverActionPoints > 1 && _moverAttributes.effectiveSpeed < 5 && _possibleTargets.Count == 1 &&
				mainTarget.creature.power < _mover.power)
			{
				var closestDist = int.MaxValue;
				CreatureStack closestEnemy = null;
				foreach (var enemy in _enemies)
				{
					if (enemy.tile == mainTarget)
						continue;
					var defaultAction = enemy.creature.GetDefaultAction();
					if (defaultAction == null)
						continue;
					defaultAction.UpdateState();
					var distance = scene.GetDistance(_mover.tile.index, enemy.tile.index, false);
					if (distance >= closestDist)
						continue;
					foreach (var t in defaultAction.EnumerateCreatureTargets())
					{
						if (!enemy.creature.isShooter && t.stack.tile == _mover.tile)
							continue;
						if (!IsAlly(t.stack))
							continue;
						closestDist = distance;
						closestEnemy = enemy;
						break;
					}
				}
				if (closestEnemy != null)
				{
					if (debugAI)
						Debug.Log("Nearest: " + closestEnemy.name);
					closestDist = int.MaxValue;
					foreach (var tile in mainTarget)
					{
						if (!CanGoToAct(tile))
							continue;

						var dist = scene.GetDistance(tile.index, closestEnemy.tile.index, false);
						if (dist >= closestDist)
							continue;

						moveTo = tile == _mover.tile ? null : tile;
						closestDist = dist;
					}
				}
			}

			if (moveTo != null)
			{
				_possibleActions.Add(new PossibleAction
				{
					moveTo = moveTo,
					target = mainTarget,
					priority = 2000
				});
			}
			else
			{
				_possibleActions.Add(new PossibleAction
				{
					target = mainTarget,
					priority = 100
				});
			}
		}
		else
		{
			// Nothing is reachable, so waiting is offered. For example, 1 faster enemy with action
			// points out of 4 gives 50 + 200·1/4 = 100 when _wait is set, and 0 otherwise.
			if (!_mover.isWaiting && scene.currentActor.type == BattleSceneActorType.Object)
			{
				var total = 0;
				var total2 = 0;
				foreach (var stack in scene.aliveCreatures)
				{
					if (!IsEnemy(stack))
						continue;

					if (stack.GetActionPoints() > 0 && stack.GetEffectiveAttributes().initiative > _moverAttributes.initiative)
						total2++;

					total++;
				}

				if (total2 > 0)
				{
					_possibleActions.Add(new PossibleAction
					{
						special = PossibleActionSpecial.Wait,
						priority = _wait ? 50 + 200*total2/total : 0
					});
				}
			}

			// The first reachable enemy becomes the target regardless of score, and later
			// reachable ones replace it only with a score above the running best. Unreachable
			// enemies can only become the fallback, and they share that running best, which starts
			// at 1.
			var others = 1f;
			FieldTile otherTarget = null;
			foreach (var defaultTarget in _enemies)
			{
				var priority = CalculateTargetPriority(_defaultAction, defaultTarget, priorityCache);

				var weight = priority.value;
				var reachable = scene.GetDistance(_mover.tile.index, defaultTarget.tile.index, false) < int.MaxValue;

				if (mainTarget != null)
				{
					if (reachable && weight > others)
					{
						others = weight;
						mainTarget = defaultTarget.tile;
					}
				}
				else
				{
					if (reachable)
					{
						others = weight;
						mainTarget = defaultTarget.tile;
					}
					else if (weight > others)
					{
						others = weight;
						otherTarget = defaultTarget.tile;
					}
				}
			}

			if (mainTarget != null)
			{
				_possibleActions.Add(new PossibleAction
				{
					target = mainTarget,
					priority = 50
				});
			}
			else if (otherTarget != null)
			{
				_possibleActions.Add(new PossibleAction
				{
					target = otherTarget,
					priority = 50
				});
			}
		}

		// Priority 0 unless the stack is a shooter beyond its range whose target acts no earlier
		// than it and currently threatens none of our stacks. In that case waiting gets 1000, so
		// the target can come into range first.
		if (!_mover.isWaiting && mainTarget != null)
		{
			var wait = 0;
			if (_mover.creature.isShooter)
			{
				var ranged = _defaultAction as ActionRanged;
				if (ranged != null && ranged.range >= 0)
				{
					var distance = scene.GetDistance(_mover.tile.index, mainTarget.index, true);
					if (distance > ranged.range && ranged.proximityDamageFactor < 1 && !ranged.inProximity)
					{
						if (mainTarget.creature.GetActionPoints() > 0 && mainTarget.creature.GetEffectiveAttributes().initiative >= _moverAttributes.initiative)
						{
							var found = false;
							foreach (var available in mainTarget.creature.creature.EnumerateAvailableActions())
							{
								foreach (var t in available.EnumerateCreatureTargets())
								{
									if (IsAlly(t.stack))
									{
										found = true;
										break;
									}
								}
								if (found)
									break;
							}
							if (!found)
							{
								wait = 1000;
							}
						}
					}
				}
			}
			_possibleActions.Add(new PossibleAction {special = PossibleActionSpecial.Wait, priority = wait});
		}
		else
		{
			_possibleActions.Add(new PossibleAction { special = PossibleActionSpecial.Defend });
		}

		return mainTarget;
	}

	/// <summary>
	/// value ranks targets, and k is the squared, capped hit-point-to-damage ratio used to scale
	/// special-action priorities.
	/// </summary>
	private struct PriorityPair
	{
		public float value;
		public float k;
	}

	/// <summary>
	/// Scores a target: damage that counts (capped at its hit points), divided by a distance
	/// factor, then scaled up for shooters, stacks yet to act and stacks that will not retaliate.
	/// It is further multiplied by how soon the target can hit our stacks, and reduced for
	/// immobile, turn-skipping and neutral stacks.
	/// </summary>
	private PriorityPair CalculateTargetPriority(ActionBase action, CreatureStack target, Dictionary<IntVector2, PriorityPair> priorityCache)
	{
		var tileIndex = target.tile.index;
		PriorityPair cachedValue;
		if (priorityCache != null && priorityCache.TryGetValue(tileIndex, out cachedValue))
			return cachedValue;

		var baseline = action.GetAverageDamage(target);
		var hp = target.totalHitPoints;

		// For example, 30 HP against 50 expected damage gives k = 0.6² = 0.36, and any HP at or
		// above the damage gives k = 1.
		var k = Mathf.Min(1, hp/baseline);
		k *= k;

		var moveRange = scene.GetDistance(_mover.tile.index, tileIndex, false);

		var enemyAction = target.creature.GetDefaultAction();
		if (enemyAction != null)
			enemyAction.UpdateState();
		// An unreachable target counts as factor 4, and otherwise the factor is 1 + 0.3 per step.
		// For example, 5 steps gives 2.5, so 30 capped damage scores 12, or 24 for a shooter.
		var range = moveRange == int.MaxValue ? 4f : (1f + moveRange*0.3f);
		var value = Mathf.Min(hp, baseline)/range;
		if (target.creature.isShooter)
			value *= 2;

		if (scene.initiativeLine.Contains(target))
			value *= 1.5f;

		// A target that would not retaliate against the mover is worth double.
		if (target.CheckRetaliate(_mover, false) == null)
			value *= 2;

		if (debugAI)
		{
			var d = value/Mathf.Min(hp, baseline)*range;
			PPDebug.AppendLabel(d.ToString("#.##"), target.transform, Color.gray);
		}

		var unitWeight = 0f;

		var af = target.GetEffectiveAttributes();

		if (enemyAction != null)
		{
			var actions = new List<int>(_mover.player.aliveArmy.Count);
			var points = target.GetActionPoints();

			foreach (var stack in _mover.player.aliveArmy)
			{
				if (!enemyAction.CanTarget(stack.tile))
					continue;

				var num = 100;

				FieldTile tile;
				var moveEnemy = enemyAction.GetDistanceToAct(stack.tile, out tile);
				// Turns the target needs to reach each of our stacks: 0 if within its current
				// points, otherwise computed with integer division by speed. For example, 6 steps
				// (7 with the +1), 3 points and speed 3 give (7−3−1)/3+1 = 2.
				if (moveEnemy >= 0 && af.speed > 0)
				{
					var distanceEnemy = moveEnemy + 1;
					if (distanceEnemy <= points)
					{
						num = 0;
					}
					else
					{
						num = (distanceEnemy - points - 1)/af.speed + 1;
					}

					actions.Add(num);
				}
			}

			// Sorted soonest first, each threatened stack adds (1 + 1/(1+turns))/rank. For
			// example, [0,2] gives 2 + 0.67 = 2.67. If the target has a default action but can
			// target none of our stacks, the sum stays 0 and the score drops to 0.
			actions.Sort();

			for (var i = 0; i < actions.Count; i++)
				unitWeight += (1f + 1f/(1 + actions[i]))/(i + 1);

			value *= unitWeight;
		}

		if (debugAI)
			PPDebug.AppendLabel(unitWeight.ToString("#.##"), target.transform, Color.red);

		if (!target.creature.isShooter && af.effectiveSpeed == 0)
		{
			// Ignore out-of-battle units
			value *= 0.3f;
		}

		if (af.custom.Bool("skipTurn"))
			value *= 0.1f;

		// Neutral stacks not on our side are worth half.
		if (target.player.side != _mover.player.side && target.player.side == PlayerSide.Neutral)
			value *= 0.5f;

		var result = new PriorityPair {value = value, k = k};
		if (priorityCache != null)
			priorityCache[tileIndex] = result;

		if (debugAI)
			PPDebug.AppendLabel(((int) (10f*value)).ToString(), target.transform, Color.yellow);

		return result;
	}

	/// <summary>
	/// None marks an ordinary move or act order. The other values map directly to Wait, Defend or
	/// an escape move in ProcessAction.
	/// </summary>
	private enum PossibleActionSpecial
	{
		None,
		Wait,
		Defend,
		Escape
	}

	/// <summary>
	/// One weighted candidate. priority is its roulette weight, moveTo is an optional tile to move
	/// to first, target is the tile to act on, and memorize is stored in scriptData as the next
	/// turn's preferred target. debug only feeds ToString.
	/// </summary>
	private struct PossibleAction
	{
		public PossibleActionSpecial special;
		public FieldTile target;
		public FieldTile moveTo;
		public ActionBase action;
		public FieldTile memorize;
		public int priority;
		public string debug;

		public override string ToString()
		{
			if (special != PossibleActionSpecial.None)
				return special + ",  " + priority + "(" + debug + ")";
			if (target != null)
				return (action != null && !PPText.IsNullOrWhiteSpace(action.className) ? action.className + " -> " : string.Empty) + (target.creature != null ? target.creature.name : target.name) + ",  " + priority + "(" + debug + ")";
			if (moveTo != null)
				return moveTo.name + ",  " + priority + "(" + debug + ")";
			return "nothing";
		}
	}

	/// <summary>
	/// Candidate main target with its integer roulette weight from DecideOffensive.
	/// </summary>
	private struct PossibleTarget
	{
		public FieldTile target;
		public int priority;
	}
}
