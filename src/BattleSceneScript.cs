/*
 * Lets a battle scene script override plain IEnumerator hooks instead of the YieldInstruction
 * entries of BattleSceneScriptBase. Each sealed Do* method calls its matching On* hook. When the
 * hook returns an enumerator, it runs as a coroutine on this component, and the Coroutine is
 * returned so the caller can wait on it. Every hook returns null by default, which makes the Do*
 * call return null and start nothing. Subclasses override only the stages they need.
 */
using System.Collections;

public abstract class BattleSceneScript : BattleSceneScriptBase {

	/// <summary>
	/// Sealed, so subclasses hook in through OnConfigure. A null enumerator gives a null result
	/// rather than an empty coroutine.
	/// </summary>
	public sealed override UnityEngine.YieldInstruction DoConfigure() {
		var enumerator = OnConfigure ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoStart() {
		var enumerator = OnStart ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoShow() {
		var enumerator = OnShow ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoConfigureBattleResult() {
		var enumerator = OnConfigureBattleResult ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoWin() {
		var enumerator = OnWin ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoLose() {
		var enumerator = OnLose ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoReturnToWorldMap() {
		var enumerator = OnReturnToWorldMap ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	public sealed override UnityEngine.YieldInstruction DoExit() {
		var enumerator = OnExit ();
		return enumerator == null ? null : StartCoroutine (enumerator);
	}

	protected virtual IEnumerator OnConfigure() {
		return null;
	}

	protected virtual IEnumerator OnStart() {
		return null;
	}

	protected virtual IEnumerator OnShow() {
		return null;
	}

	protected virtual IEnumerator OnConfigureBattleResult() {
		return null;
	}

	protected virtual IEnumerator OnWin() {
		return null;
	}

	protected virtual IEnumerator OnLose() {
		return null;
	}

	protected virtual IEnumerator OnReturnToWorldMap() {
		return null;
	}

	protected virtual IEnumerator OnExit() {
		return null;
	}
}
