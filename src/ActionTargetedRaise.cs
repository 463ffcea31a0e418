/*
 * Summoning variant that turns the new stack by the owner player's side and hides the top dead
 * creature on the target tile once the stack exists.
 */
using UnityEngine;
using RalteNex;

public class ActionTargetedRaise : ActionTargetedSpawn
{
	protected override void OnSuccess(FieldTile target)
	{
		_stack.creature.Look(owner.player.onRightSide);
		
		var deadStack = target.GetTopDeadCreature();
		if (deadStack)
			deadStack.creature.MakeInvisible(true);
	}
}
