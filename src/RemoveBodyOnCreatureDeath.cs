/*
 * Makes a dying creature's body disappear by hiding it and taking it off its tile, with no
 * coroutine to run.
 */
using UnityEngine;
using System.Collections;
using UVector3 = UnityEngine.Vector3;

public class RemoveBodyOnCreatureDeath : CreatureScript {
	public override IEnumerator OnDeath(CreatureStack killer, BattlePlayer killerPlayer) {
		stack.creature.isVisible = false;
		stack.tile.RemoveDeadCreature(stack);
		return null;
	}
}
