using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The battle's round and turn loop, started by Start once the scene is shown.
/// </summary>
public partial class BattleScene {

	/// <summary>
	/// Runs rounds until one side has no living stacks or the player leaves. Each round rebuilds
	/// the initiative line, gives the players their new turn (mana, spell budget) and lets every
	/// actor of the line take its turn, head first. A stack that waits goes back into the line
	/// behind the stacks that have not acted; the line is empty when the round is over.
	/// </summary>
	private IEnumerator Logic() {
		_logicEndBattle = false;
		zoomIn = true;
		currentRound = 0;
		actionNumber = 0;
		if (helpIconButtons != null) {
			for (var i = 0; i < helpIconButtons.Length; ++i) {
				if (helpIconButtons[i]) {
					helpIconButtons[i].gameObject.SetActive(false);
				}
			}
		}
		DisableBottomButtons();
		while (true) {
			// A battle decided before the first round (scripts, empty armies) ends at once.
			if (CheckWinConditions() != null) {
				break;
			}
			// New round.
			currentRound++;
			MakeInitiativeLine();
			for (var i = 0; i < aliveCreatures.Count; ++i) {
				aliveCreatures[i].NewTurn();
			}
			for (var i = 0; i < players.Count; ++i) {
				var playerTurn = players[i].StartNewTurn();
				if (playerTurn != null) {
					yield return StartCoroutine(playerTurn);
				}
			}
			if (userPlayer != null) {
				userPlayer.RefreshSpecialButton();
			}
			// Turns, until the line is empty.
			while (initiativeLine.Count > 0) {
				var actor = initiativeLine[0];
				if (actor.expired) {
					initiativeLine.RemoveAt(0);
					continue;
				}
				var turn = Turn(actor);
				while (turn.MoveNext()) {
					yield return turn.Current;
				}
				if (_logicEndBattle || CheckWinConditions() != null) {
					break;
				}
			}
			if (_logicEndBattle || CheckWinConditions() != null) {
				break;
			}
		}
		DisableBottomButtons();
		ClearAccents();
		zoomIn = false;
		// The player left the battle: Exit has already run the loss or the way back.
		if (_logicEndBattle) {
			yield break;
		}
		_logicEndBattle = true;
		yield return StartCoroutine(Win(CheckWinConditions()));
	}

	/// <summary>
	/// One turn of the actor at the head of the line: the turn start (effects that act before the
	/// turn, scripts, tutorial), then passes of decide and carry out until the turn is over, then
	/// the turn end. An InstantCreatureActor gives its stack an extra turn that leaves the stack's
	/// own turn in the round as it was.
	/// </summary>
	private IEnumerator Turn(IBattleSceneActor actor) {
		// Every turn takes at least one frame.
		yield return null;
		var instant = actor as InstantCreatureActor;
		var stack = instant != null ? instant.creature : actor as CreatureStack;
		if (!stack || stack.isDead) {
			if (initiativeLine.Remove(actor)) {
				actor.FinishTurn();
			}
			yield break;
		}
		currentActor = actor;
		currentStack = stack;
		currentPlayer = stack.player;
		targetTile = null;
		playerAction = BattleScenePlayerAction.None;
		retaliation = null;
		_logicEndTurn = false;
		_newTurn = true;
		// A stack that waited earlier in the round starts its turn a second time.
		var wasWaiting = instant == null && stack.isWaiting;
		// The extra turn is taken with a fresh turn state, and the stack's own one comes back after.
		var savedPointsSpent = stack.actionPointsSpent;
		var savedWaiting = stack.isWaiting;
		var savedFinished = stack.hasFinishedTurn;
		if (instant != null) {
			stack.ResetTurn();
		}
		actor.StartTurn();
		stack.StartTurn();
		for (var i = 0; i < aliveCreatures.Count; ++i) {
			aliveCreatures[i].NextCreatureTurn(stack);
		}
		// Read before the effects are counted down, so a stun or skip ends on the turn it skips.
		var skipTurn = stack.GetEffectiveAttributes().custom.Bool(CreatureAttributes.SkipTurn);
		if (instant == null && !wasWaiting) {
			stack.InitializeTurn();
			var effects = ProcessTurnEffects(stack, true);
			while (effects.MoveNext()) {
				yield return effects.Current;
			}
		}
		var startScripts = new ScriptRunner2<CreatureStack>(scripts, (s, st) => s ? s.OnStartTurn(st) : null, stack);
		while (startScripts.MoveNext()) {
			yield return startScripts.Current;
		}
		if (CheckWinConditions() != null) {
			yield break;
		}
		currentAction = stack.isDead ? null : stack.creature.GetDefaultAction();
		specialButton.action = GetSpecialAction(stack);
		specialButton.isSelected = false;
		rageButton.Unselect();
		skipPhase = false;
		if (!stack.isDead && tutorial != null) {
			while (tutorial.ProcessPhase(this, BattleTutorialPhase.TurnStart)) {
				yield return null;
			}
		}
		// The stack loses the turn when it died at the turn start, is stunned, or the tutorial
		// skips it.
		if (stack.isDead || skipTurn || skipPhase) {
			_logicEndTurn = true;
		}
		while (!_logicEndTurn) {
			var pass = TurnPass();
			while (pass.MoveNext()) {
				yield return pass.Current;
			}
			if (_logicEndBattle || CheckWinConditions() != null) {
				yield break;
			}
			if (stack.isDead) {
				_logicEndTurn = true;
			}
		}
		// Turn end.
		DisableBottomButtons();
		ClearAccents();
		specialButton.isSelected = false;
		rageButton.Unselect();
		var justWaited = instant == null && !wasWaiting && stack.isWaiting && !stack.hasFinishedTurn && !stack.isDead;
		if (!justWaited) {
			if (initiativeLine.Remove(actor)) {
				actor.FinishTurn();
			}
			if (instant != null) {
				stack.ResetTurn();
				stack.actionPointsSpent = savedPointsSpent;
				stack.isWaiting = savedWaiting;
				if (savedFinished) {
					((IBattleSceneActor)stack).FinishTurn();
				}
			} else if (!stack.isDead) {
				var effects = ProcessTurnEffects(stack, false);
				while (effects.MoveNext()) {
					yield return effects.Current;
				}
			}
		}
		var endScripts = new ScriptRunner2<CreatureStack>(scripts, (s, st) => s ? s.OnEndTurn(st) : null, stack);
		while (endScripts.MoveNext()) {
			yield return endScripts.Current;
		}
		UpdateInitiativeLine();
	}

	/// <summary>
	/// One decision of the current turn: the map of reachable tiles for the points left, the
	/// bottom buttons, the player's input or the AI (unless the tutorial dictates the command),
	/// then the command is carried out by ProcessDecision.
	/// </summary>
	private IEnumerator TurnPass() {
		CalculateActionMap(currentStack.GetActionPoints());
		YieldInstruction yi;
		EnableBottomButtons(out yi);
		if (yi != null) {
			yield return yi;
		}
		if (currentAction == null) {
			currentAction = currentStack.creature.GetDefaultAction();
		}
		if (currentAction != null) {
			currentAction.UpdateState();
		}
		playerAction = BattleScenePlayerAction.None;
		targetTile = null;
		skipPhase = false;
		if (currentPlayer.side == PlayerSide.Player) {
			// The player's input; the tutorial steps in at its SelectStart and SelectEnd.
			yield return ProcessState(WaitingForPlayerActionState.instance, ref _newTurn);
		} else {
			// A scripted tutorial command replaces the AI's decision.
			if (tutorial != null) {
				while (tutorial.ProcessPhase(this, BattleTutorialPhase.Decide)) {
					yield return null;
				}
			}
			if (!skipPhase) {
				yield return ProcessState(AILogicState.instance, ref _newTurn);
				// A computer stack that decides nothing ends its turn rather than deciding forever.
				if (playerAction == BattleScenePlayerAction.None) {
					playerAction = BattleScenePlayerAction.Skip;
				}
			}
		}
		// Debug commands.
		if (killAll) {
			playerAction = BattleScenePlayerAction.KillAll;
		} else if (kill) {
			playerAction = BattleScenePlayerAction.Kill;
			targetTile = kill.tile;
		}
		killAll = false;
		kill = null;
		if (playerAction == BattleScenePlayerAction.None) {
			yield return null;
			yield break;
		}
		actionNumber++;
		var decided = playerAction;
		// The chosen command begins (a selection too: it ends a forced choice that has been made).
		if (tutorial != null) {
			var phase = decided == BattleScenePlayerAction.Defend ? BattleTutorialPhase.DefendStart : BattleTutorialPhase.ActionStart;
			while (tutorial.ProcessPhase(this, phase)) {
				yield return null;
			}
		}
		yield return StartCoroutine(ProcessDecision());
		if (tutorial != null && decided == BattleScenePlayerAction.Action && !_logicEndBattle) {
			while (tutorial.ProcessPhase(this, BattleTutorialPhase.AttackEnd)) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// The action the special button offers: the stack's first special action.
	/// </summary>
	private static CreatureAction GetSpecialAction(CreatureStack stack) {
		var actions = stack.creature.specialActions;
		if (actions == null) {
			return null;
		}
		for (var i = 0; i < actions.Length; ++i) {
			if (actions[i] != null) {
				return actions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Counts down the stack's effects of one kind: those that act before its turn (at the turn
	/// start) or the others (at the turn end). Each effect runs its hook, then every cookie counts
	/// one turn and the ones that are over are removed; an effect left without cookies goes. A
	/// cookie counts at most once a round, whatever extra or second turns the stack gets.
	/// </summary>
	private IEnumerator ProcessTurnEffects(CreatureStack stack, bool beforeTurn) {
		if (stack.effects == null || stack.effects.Count == 0) {
			yield break;
		}
		var sequence = AnimationSequence.Acquire();
		if (speedButton.isSelected) {
			Time.timeScale = 1.7f;
		}
		// A copy, because the hooks and the removals change the stack's list.
		var effects = new List<CreatureStackEffect>(stack.effects);
		for (var i = 0; i < effects.Count; ++i) {
			var effect = effects[i];
			if (stack.isDead) {
				break;
			}
			if (effect.activateBeforeTurn != beforeTurn || stack.effects == null || !stack.effects.Contains(effect)) {
				continue;
			}
			_utilityEffectCookieList.Clear();
			effect.FillCookies(_utilityEffectCookieList);
			var hadCookies = _utilityEffectCookieList.Count > 0;
			var due = !hadCookies;
			for (var j = 0; j < _utilityEffectCookieList.Count; ++j) {
				if (_utilityEffectCookieList[j].roundProcessed != currentRound) {
					due = true;
					break;
				}
			}
			_utilityEffectCookieList.Clear();
			if (!due) {
				continue;
			}
			var hook = beforeTurn ? effect.OnBeforeNewTurn(sequence) : effect.OnNewTurn(sequence);
			if (hook != null) {
				while (hook.MoveNext()) {
					yield return hook.Current;
				}
			}
			if (stack.isDead || stack.effects == null || !stack.effects.Contains(effect)) {
				continue;
			}
			effect.FillCookies(_utilityEffectCookieList);
			for (var j = 0; j < _utilityEffectCookieList.Count; ++j) {
				var cookie = _utilityEffectCookieList[j];
				if (cookie.roundProcessed == currentRound) {
					continue;
				}
				cookie.roundProcessed = currentRound;
				cookie.OnNewTurn();
				if (cookie.IsOver()) {
					effect.RemoveCookie(cookie);
				}
			}
			_utilityEffectCookieList.Clear();
			if (hadCookies) {
				effect.FillCookies(_utilityEffectCookieList);
				var left = _utilityEffectCookieList.Count;
				_utilityEffectCookieList.Clear();
				if (left == 0) {
					RemoveEffect(effect);
				}
			}
		}
		while (!sequence.CheckFinished()) {
			yield return null;
		}
		sequence.Release();
		Time.timeScale = 1.0f;
		if (!stack.isDead) {
			stack.SetAttributesDirty();
			stack.RefreshEffectIndication();
		}
	}
}
