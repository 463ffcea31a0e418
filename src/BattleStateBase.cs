/*
 * Base for battle states, with empty Enter, Leave and NewCreature hooks and a Logic coroutine that
 * ends at once.
 */
using UnityEngine;
using System.Collections;

// http://en.wikipedia.org/wiki/Finite-state_machine

public class BattleStateBase {
	public BattleScene scene;

	public virtual void NewCreature() {
		
	}

	public virtual void Enter() {
		
	}

	public virtual void Leave() {

	}

	public virtual IEnumerator Logic() {
		yield break;
	}
}
