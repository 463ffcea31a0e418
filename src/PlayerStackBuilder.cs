using Braveland.GameData;
using UnityEngine;

/// <summary>
/// A place of the player's army on the battle field (a child of the battle's left army): it builds
/// the stack of the army the save's player has equipped in <see cref="slot"/>, as many creatures as
/// the army holds and the hero's leadership allows. An empty slot builds nothing.
/// </summary>
public class PlayerStackBuilder : CreatureStackBuilderBase
{
	public int slot;

	public override bool Configure()
	{
		return GetCount(Save.Current.Player.GetEquippedArmy(slot)) > 0;
	}

	public override Creature ConfigureStack(CreatureStack stack)
	{
		var army = Save.Current.Player.GetEquippedArmy(slot);
		stack.count = GetCount(army);
		// The creature is a copy of its prototype, so the battle never changes the prototype.
		var creature = (Creature)Instantiate(army.Creature.creature, transform.position, Quaternion.identity);
		creature.name = army.Creature.name;
		creature.gameObject.SetActive(true);
		// The place builds its stack once.
		Destroy(this);
		return creature;
	}

	private static int GetCount(PlayerArmy army)
	{
		if (army == null || army.Creature == null || army.Creature.creature == null)
		{
			return 0;
		}
		return Mathf.Min(army.Count, army.Creature.maxCreatures);
	}
}
