/*
 * Drops a healing item on the target tile. StartAction picks one random sprite variation, shared
 * by the projectile and the placed item. Apply instantiates the item, attaches a HealingApplicator
 * worth the owner's count times healing, and destroys the item if the battle scene refuses to
 * place it.
 */
using UnityEngine;
using System;
using RalteNex;

public class ActionTargetedPlaceHealingItem : TargetedCreatureAction
{
	public int healing;
	public CreatureStackHealing mode;
	public SpriteProjectile spriteProjectile;
	public AnimatedActivatable itemPrototype;
	public string[] variations;
	
	private int _variation = -1;

	protected override void StartAction(FieldTile target)
	{
		base.StartAction(target);
		
		if (variations != null && variations.Length > 0)
		{
			// The integer Random.Range excludes its upper bound, so the index is always valid; -1
			// keeps the default sprites.
			_variation = UnityEngine.Random.Range(0, variations.Length);
		}
		else
		{
			_variation = -1;
		}
		
		if (spriteProjectile && _variation >= 0)
		{
			spriteProjectile.spriteAnimation = variations[_variation];
		}
	}
	
	protected override void Apply(FieldTile target)
	{
		var item = (AnimatedActivatable)UnityEngine.Object.Instantiate(itemPrototype);
		if (_variation >= 0)
		{
			var sprite = item.GetComponentInChildren<PPSprite>();
			if (sprite)
				sprite.Play(variations[_variation]);
		}
		
		var applicator = item.gameObject.AddComponent<HealingApplicator>();
		// Example: an owner count of 12 with healing 5 gives a value of 60.
		applicator.value = owner.count * healing;
		applicator.healingMode = mode;
		
		// When placement fails, the item and its applicator are destroyed.
		if (!SingletonBehaviour<BattleScene>.current.PlaceObject(item, target))
		{
			UnityEngine.Object.Destroy(item.gameObject);
			return;
		}
	}

	public override bool CanRetaliate()
	{
		return false;
	}
	
	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}
}
