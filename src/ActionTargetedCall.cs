/*
 * Gives the target stack an immediate extra turn by adding an InstantCreatureActor for it, paired
 * with the current stack, to the initiative line. It never retaliates or provokes retaliation, and
 * an empty target tile does nothing.
 */
using UnityEngine;

public class ActionTargetedCall : TargetedCreatureAction
{
	public override bool CanRetaliate()
	{
		return false;
	}
	
	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = targetTile.creature;
		if (creature == null)
			return;
		
		SingletonBehaviour<BattleScene>.current.initiativeLine.Add(new InstantCreatureActor(creature, SingletonBehaviour<BattleScene>.current.currentStack));
	}
}
