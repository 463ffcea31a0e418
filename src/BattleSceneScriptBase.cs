/*
 * Base for battle scene scripts. Eight stage entries each return a YieldInstruction, or null when
 * nothing runs. priority sets the run order, and the per-turn hooks do nothing by default.
 */
using System.Collections;
using UnityEngine;

public abstract class BattleSceneScriptBase : MonoBehaviour {

	public abstract YieldInstruction DoConfigure();
	public abstract YieldInstruction DoStart();
	public abstract YieldInstruction DoShow();
	public abstract YieldInstruction DoConfigureBattleResult();
	public abstract YieldInstruction DoWin();
	public abstract YieldInstruction DoLose();
	public abstract YieldInstruction DoReturnToWorldMap();
	public abstract YieldInstruction DoExit();

	/// <summary>
	/// Defaults to 0; BattleSceneBuilder sorts scripts by this value, lower first.
	/// </summary>
	public virtual int priority {
		get {
			return 0;
		}
	}

	public virtual IEnumerator OnStartTurn(CreatureStack stack) {
		return null;
	}

	public virtual IEnumerator OnEndTurn(CreatureStack stack) {
		return null;
	}

	public virtual IEnumerator OnCreatureMoved(CreatureStack stack) {
		return null;
	}

	public virtual void InitializeCreatureStack(CreatureStack stack) {
		
	}
}
