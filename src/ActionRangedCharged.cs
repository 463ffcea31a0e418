/*
 * A ranged action that, while it holds a charge effect and no enemy is adjacent, swaps in charged
 * damage, effects and animation, then removes the charge from the battle when the action finishes.
 * The _charged flag is latched in StartAction so that animation, Apply and FinishAction agree for
 * the whole action. GetDamageInput and GetAverageDamage read charge and inProximity at call time
 * instead.
 */
using UnityEngine;

public class ActionRangedCharged : ActionRanged
{
	public AnimationBase chargedAnimation;
	public int chargedApplyCount = 1;
	public ActionDamage chargedDamage;
	public ActionEffect[] chargedEffects;
	public CreatureStackEffect charge;

	private bool _charged;

	protected override void StartAction(FieldTile target)
	{
		// Latched before the base start runs, so anything it triggers already sees the chosen
		// mode.
		_charged = !inProximity && charge != null;
		base.StartAction (target);
	}

	protected override IAnimation ResolveAnimation()
	{
		if (_charged && chargedAnimation != null)
		{
			AnimationBase animation = AnimationBase.GetAnimation(chargedAnimation);
			if (animation != null)
				return animation;
		}
		return base.ResolveAnimation();
	}

	protected override void Apply(FieldTile target)
	{
		// Effects are applied one by one here after damage, without the pre-animation step used by
		// ActionRanged.
		ActionDamage toApply = !_charged ? damage : chargedDamage;
		ActionEffect[] effectsToApply = !_charged ? effects : chargedEffects;
		
		if (toApply.maxValue > 0 && targetTile != null && targetTile.creature != null)
		{
			float factor = 1.0f;
			if (owner != null && rangeAccurate > 0)
			{
				int dist = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, targetTile.tileX, targetTile.tileY, true);
				if (dist > rangeAccurate)
					factor = 0.5f;
			}
			
			if (inProximity)
				factor = proximityDamageFactor;
			
			targetTile.creature.TakeActionDamage(owner, this, toApply, factor, animationSequence);
		}
		
		if (effectsToApply != null && effectsToApply.Length > 0)
		{
			// Each effect is scaled by the owner's count, or by 1 when there is no owner.
			foreach (var effect in effectsToApply)
				effect.Apply(player, targetTile.creature, owner == null ? 1 : owner.count, animationSequence);
		}
	}
	
	protected override void FinishAction()
	{
		if (_charged)
		{
			// Clearing charge makes later uses, previews and averages fall back to the normal
			// damage.
			SingletonBehaviour<BattleScene>.current.RemoveEffect(charge);
			charge = null;
		}
		base.FinishAction();
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		var data = CreatureStack.CalculateDamageData(enemy, owner, this, charge == null ? damage : chargedDamage);
		float avgDamage = 0.5f * (data.minValue + data.maxValue);
		// Charged averages are multiplied by chargedApplyCount; example: charged 10 to 20 with a
		// count of 2 gives 30 before the critical bonus, which always uses the normal damage's
		// percent.
		if (charge != null)
			avgDamage *= chargedApplyCount;
		return (1.0f + damage.criticalPercent * 0.01f * 0.5f) * avgDamage;
	}
	
	public override DamageInput GetDamageInput(FieldTile target)
	{
		bool dmgCharged = !inProximity && charge != null;
		var dmgAction = !dmgCharged ? damage : chargedDamage;
		if (dmgCharged)
		{
			// The preview scales both bounds; example: 5 to 8 with chargedApplyCount 3 gives 15 to
			// 24.
			dmgAction.minValue = dmgAction.minValue * chargedApplyCount;
			dmgAction.maxValue = dmgAction.maxValue * chargedApplyCount;
		}
		float damageMultiplier = 1.0f;
		if (dmgAction.maxValue > 0 && target && target.creature)
		{
			if (owner != null && rangeAccurate > 0)
			{
				int dist = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, target.tileX, target.tileY, true);
				if (dist > rangeAccurate)
					damageMultiplier = 0.5f;
			}
			
			if (inProximity)
				damageMultiplier = proximityDamageFactor;
		}
		return dmgAction.CreateDamageInput(damageMultiplier);
	}
}
