/*
 * A ranged action that can miss when no enemy is adjacent and plays applySound on a hit. The sound
 * is requested in Awake and released in OnDestroy. Expected damage is reduced by the miss chance.
 */
using UnityEngine;

public class ActionRangedMiss : ActionRanged
{
	public float missChance;
	
	[PPSoundAlias]
	public string applySound;
	
	PPSound _applySound;

	void Awake()
	{
		_applySound = GlobalSingleton<PPSoundManager>.current.RequestSound(applySound);
	}

	void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_applySound);
	}

	protected override void BeforeAction(FieldTile target, ref ActionState state)
	{
		// A chance of 1 or more always misses without rolling; otherwise Random.value is compared
		// with the chance.
		if (!inProximity && missChance > 0)
		if (missChance >= 1 || Random.value < missChance)
		{
			state.result = ActionResult.Miss;
		}
		
		if (state.result == ActionResult.Apply && !inProximity)
			GlobalSingleton<PPSoundManager>.current.PlaySound(_applySound);
	}
	
	public override float GetAverageDamage(CreatureStack enemy)
	{
		// The chance is clamped to 0..1; example: 0.25 leaves 75% of the base average.
		return (1.0f - Mathf.Clamp01(missChance)) * base.GetAverageDamage(enemy);
	}
}
