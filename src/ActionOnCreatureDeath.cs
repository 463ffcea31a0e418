/*
 * Runs a configured action when the owning creature dies, aimed at either the dying stack's tile
 * or the killer's tile. Configure binds the action to the stack, and OnDeath then refreshes it,
 * checks it, consumes it and returns its Logic coroutine.
 */
using UnityEngine;
using System.Collections;
using UVector3 = UnityEngine.Vector3;

public class ActionOnCreatureDeath : CreatureScript {
	public ActionBase action;
	public ActionOnCreatureDeathTarget target;
	public bool removeBody = false;
	
	public override void Configure(CreatureStack stack) {
		base.Configure(stack);

		action.SetOwner(stack);
	}
	
	public override IEnumerator OnDeath(CreatureStack killer, BattlePlayer killerPlayer) {
		action.UpdateState();

		if (!action.IsAvailable()) {
			return null;
		}

		FieldTile target = null;

		// Killer and any unlisted enum value both use the killer's tile; with no killer the target
		// stays null, and CanTarget decides whether that is acceptable.
		switch (this.target) {
		case ActionOnCreatureDeathTarget.Target:
			target = stack.tile;
			break;
		
		case ActionOnCreatureDeathTarget.Killer:
		default:
			if (killer != null) {
				target = killer.tile;
			}
			break;
		}
		
		if (!action.CanTarget(target)) {
			return null;
		}

		if (removeBody) {
			stack.creature.isVisible = false;
			stack.tile.RemoveDeadCreature(stack);
			// Re-derives the depth from the field for the body's current height once it is off the
			// tile.
			stack.creature.SetZ(SingletonBehaviour<BattleScene>.current.field.GetZForY(creature.transform.position.y));
		}

		// Consume runs before Logic, so the action is already spent while its coroutine plays.
		action.Consume();

		return action.Logic(target);
	}
}
