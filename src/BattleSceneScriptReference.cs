/*
 * Routes battle stages to named coroutine methods on a separate Script component. Each ScriptEvent
 * field holds a method name, and the matching Do* starts that coroutine on script by name. A stage
 * returns null without starting anything when script is missing or its name is empty.
 */
using UnityEngine;

public class BattleSceneScriptReference : BattleSceneScriptBase {

	public Script script;

	[ScriptEvent]
	public string onConfigure;
	[ScriptEvent]
	public string onStart;
	[ScriptEvent]
	public string onConfigureBattleResult;
	[ScriptEvent]
	public string onWin;
	[ScriptEvent]
	public string onLose;
	[ScriptEvent]
	public string onReturnToWorldMap;
	[ScriptEvent]
	public string onExit;

	public override YieldInstruction DoConfigure() {
		// The coroutine is started on script, not on this component, so it belongs to script and
		// stops with it.
		return script != null && !string.IsNullOrEmpty (onConfigure) ? script.StartCoroutine (onConfigure) : null;
	}

	public override YieldInstruction DoStart() {
		return script != null && !string.IsNullOrEmpty (onStart) ? script.StartCoroutine (onStart) : null;
	}

	public override YieldInstruction DoConfigureBattleResult() {
		return script != null && !string.IsNullOrEmpty (onConfigureBattleResult) ? script.StartCoroutine (onConfigureBattleResult) : null;
	}

	public override YieldInstruction DoWin() {
		return script != null && !string.IsNullOrEmpty (onWin) ? script.StartCoroutine (onWin) : null;
	}

	public override YieldInstruction DoLose() {
		return script != null && !string.IsNullOrEmpty (onLose) ? script.StartCoroutine (onLose) : null;
	}

	public override YieldInstruction DoReturnToWorldMap() {
		return script != null && !string.IsNullOrEmpty (onReturnToWorldMap) ? script.StartCoroutine (onReturnToWorldMap) : null;
	}

	public override YieldInstruction DoExit() {
		return script != null && !string.IsNullOrEmpty (onExit) ? script.StartCoroutine (onExit) : null;
	}

	/// <summary>
	/// There is no event field for the show stage, so DoShow returns null.
	/// </summary>
	public override UnityEngine.YieldInstruction DoShow() {
		return null;
	}
}
