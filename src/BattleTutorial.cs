/*
 * Runs a tutorial script alongside the battle's phase notifications. The logic component's Logic
 * enumerator yields BattleTutorialState steps built by the static factories here. ProcessPhase
 * hands each phase to the current step until that step reports done, then advances the enumerator.
 * ProcessPhase returns true when a step returns true or the enumerator yields null. When the
 * enumerator ends, a named tutorial is recorded in completedTutorials and the enumerator is
 * disposed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleTutorial {

	BattleTutorialLogic _logicComponent;

	public BattleTutorial(BattleTutorialLogic logic) {
		_logicComponent = logic;
	}

	IEnumerator<BattleTutorialState> _logic;
	bool _logicStarted;

	/// <summary>
	/// The enumerator is created on first access only. After it finishes and _logic is set to null,
	/// this keeps returning null, so ProcessPhase returns false for the rest of the battle.
	/// </summary>
	IEnumerator<BattleTutorialState> logic {
		get {
			if (!_logicStarted) {
				_logicStarted = true;
				_logic = _logicComponent.Logic();
			}
			return _logic;
		}
	}

	public static BattleTutorialState SkipUntil(CreatureStack creatureStack) {
		return SkipUntil(creatureStack, BattleTutorialPhase.TurnStart);
	}

	/// <summary>
	/// The one-argument overload targets TurnStart.
	/// </summary>
	public static BattleTutorialState SkipUntil(CreatureStack creatureStack, BattleTutorialPhase phase) {
		var state = new SkipUntilState ();
		state.targetStack = creatureStack;
		state.targetPhase = phase;
		return state;
	}

	public static BattleTutorialState WaitUntil(CreatureStack creatureStack, BattleTutorialPhase phase) {
		var state = new WaitUntilState ();
		state.targetStack = creatureStack;
		state.targetPhase = phase;
		return state;
	}

	public static BattleTutorialState Wait(float time) {
		var state = new WaitState ();
		state.timeLeft = time;
		return state;
	}

	public static BattleTutorialState Command(BattleTutorialCommand command) {
		return Command (command, null);
	}

	public static BattleTutorialState Command(BattleTutorialCommand command, FieldTile target) {
		// Action and Move carry target, while Defense, SelectSpecial and EndTurn ignore it. Any
		// other command returns null, which ProcessPhase treats as a yielded null and returns
		// true.
		switch (command) {
		case BattleTutorialCommand.Action: return new CommandState { action = BattleScenePlayerAction.Action, target = target };
		case BattleTutorialCommand.Move: return new CommandState { action = BattleScenePlayerAction.Move, target = target };
		case BattleTutorialCommand.Defense: return new CommandState { action = BattleScenePlayerAction.Defend };
		case BattleTutorialCommand.SelectSpecial: return new CommandState { action = BattleScenePlayerAction.SelectSpecialAction };
		case BattleTutorialCommand.EndTurn: return new CommandState { action = BattleScenePlayerAction.Skip };
		default: return null;
		}
	}

	public static BattleTutorialState WaitForUser(BattleTutorialCommand command, FieldTile target = null) {
		return WaitForUser (command, target, false);
	}

	public static BattleTutorialState WaitForUser(BattleTutorialCommand command, FieldTile target, bool releaseImmediately) {
		// There is no EndTurn case here, so that command returns null.
		switch (command) {
		case BattleTutorialCommand.Action: return new WaitForUserState {
				action = BattleScenePlayerAction.Action,
				target = target,
				releaseImmediately = releaseImmediately
		};
		case BattleTutorialCommand.Move: return new WaitForUserState {
				action = BattleScenePlayerAction.Move,
				target = target,
				releaseImmediately = releaseImmediately
		};
		case BattleTutorialCommand.Defense: return new WaitForUserState {
				action = BattleScenePlayerAction.Defend,
				releaseImmediately = releaseImmediately
		};
		case BattleTutorialCommand.SelectSpecial: return new WaitForUserState {
				action = BattleScenePlayerAction.SelectSpecialAction,
				releaseImmediately = releaseImmediately
		};
		default: return null;
		}
	}

	public bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase) {

		// The current step sees the phase first. A true result is passed straight back. If the
		// step is not done, false is returned and the step stays for the next phase. If it is
		// done, it is cleared and the same phase falls through to the next steps.
		if (_state != null) {
			bool done;
			if (_state.ProcessPhase(scene, phase, out done)) {
				return true;
			}
			if (!done) {
				return false;
			}
			_state = null;
		}

		if (logic == null) {
			return false;
		}

		// The loop lets several steps that finish at once consume the same phase. A null yield
		// returns true, and the enumerator resumes on the next call.
		while (_logic.MoveNext()) {
			if (_logic.Current == null) {
				return true;
			}
			_state = _logic.Current;
			bool done;
			if (_state.ProcessPhase(scene, phase, out done)) {
				return true;
			}
			if (!done) {
				return false;
			}
			_state = null;
		}

		// Only named tutorials are recorded, matching the check in BattleSceneBuilder.
		if (!string.IsNullOrEmpty(_logicComponent.className)) {
			Braveland.GameData.Save.Current.Progress.completedTutorials.Add(_logicComponent.className);
		}

		_logic.Dispose();
		_logic = null;

		return false;
	}

	BattleTutorialState _state;

	class SkipUntilState : BattleTutorialState {
		public CreatureStack targetStack;
		public BattleTutorialPhase targetPhase;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {

			done = false;

			// At every TurnStart of another stack, skipPhase is set. The step is done once the
			// target stack reaches targetPhase. Example: SkipUntil(archer) sets skipPhase on a
			// knight's TurnStart and is done on the archer's TurnStart.
			if (phase == BattleTutorialPhase.TurnStart) {
				if (scene.currentStack != targetStack) {
					scene.skipPhase = true;
				}
			}

			if (phase == targetPhase && scene.currentStack == targetStack) {
				done = true;
			}
			return false;
		}
	}

	class WaitUntilState : BattleTutorialState {
		public CreatureStack targetStack;
		public BattleTutorialPhase targetPhase;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {
			// Passive: nothing is skipped, and the step ends when the target stack reaches
			// targetPhase.
			done = phase == targetPhase && scene.currentStack == targetStack;
			return false;
		}
	}

	class WaitState : BattleTutorialState {
		public float timeLeft;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {
			// Each call subtracts Time.deltaTime and returns true while time remains. Example:
			// with Wait(0.05) and a delta of 0.02, the calls leave 0.03 (true), then 0.01 (true),
			// then -0.01 (done).
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				done = true;
				return false;
			}
			done = false;
			return true;
		}
	}

	class CommandState : BattleTutorialState {
		public BattleScenePlayerAction action;
		public FieldTile target;
		bool _set;
		bool _skipTurnStart;

		public override bool ProcessPhase (BattleScene scene, BattleTutorialPhase phase, out bool done) {

			// A special popup seen before the command is injected sets _skipTurnStart, so a later
			// TurnStart ends this step instead of being waited through.
			if (phase >= BattleTutorialPhase.SpecialPopupStart && phase < BattleTutorialPhase.SpecialPopupEnd && !_set) {
				_skipTurnStart = true;
				done = false;
				return false;
			}

			// Before injection, TurnStart is waited through; after injection, ActionStart is
			// waited through.
			if (phase == BattleTutorialPhase.TurnStart && !_skipTurnStart || phase == BattleTutorialPhase.ActionStart && _set) {
				done = false;
				return false;
			}

			// The first Decide, SelectStart or SelectEnd injects the action and target and sets
			// skipPhase. After that, these phases end the step.
			if (phase == BattleTutorialPhase.Decide || phase == BattleTutorialPhase.SelectStart || phase == BattleTutorialPhase.SelectEnd) {
				if (!_set) {
					_set = true;
					scene.playerAction = action;
					scene.targetTile = target;
					scene.skipPhase = true;
					done = false;
					return false;
				}
			}

			done = true;
			return false;
		}
	}

	class WaitForUserState : BattleTutorialState {
		public BattleScenePlayerAction action;
		public FieldTile target;
		public bool releaseImmediately;
		bool _set;
		bool _skipTurnStart;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done) {

			// Phases between AttackEnd and SpecialPopupEnd that arrive before the choice is
			// accepted set _skipTurnStart, as in CommandState.
			if (phase > BattleTutorialPhase.AttackEnd && phase < BattleTutorialPhase.SpecialPopupEnd && !_set) {
				_skipTurnStart = true;
				done = false;
				return false;
			}

			// Phases strictly between DefendStart and AttackEnd are always waited through. Phases
			// between AttackEnd and SpecialPopupStart are waited through only after acceptance.
			if (phase == BattleTutorialPhase.TurnStart && !_skipTurnStart ||
				(phase > BattleTutorialPhase.DefendStart && phase < BattleTutorialPhase.AttackEnd ||
					phase > BattleTutorialPhase.AttackEnd && phase < BattleTutorialPhase.SpecialPopupStart && _set)) {
				done = false;
				return false;
			}

			if (phase == BattleTutorialPhase.SpecialPopupStart) {
				scene.skipPhase = true;
				done = false;
				return false;
			}

			// At SelectEnd the player's choice is checked. A different action, or a non-null
			// target that differs from targetTile, resets playerAction to None and keeps waiting.
			// A match is accepted, and the step ends at once only when releaseImmediately is set.
			if (phase == BattleTutorialPhase.SelectEnd) {
				if (scene.playerAction != action || (target && target != scene.targetTile)) {
					scene.playerAction = BattleScenePlayerAction.None;
					done = false;
					return false;
				}
				_set = true;
				done = releaseImmediately;
				return false;
			}

			// Any other phase ends the step, such as the first later phase outside the waiting
			// ranges after acceptance.
			done = true;
			return false;
		}
	}
}
