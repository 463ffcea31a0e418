/*
 * Holds a creature's base stats plus runtime-only damage and defense multipliers and a JSON bag of
 * custom flags. Assign copies all of it from another instance, and effectiveSpeed turns the flags
 * into a usable movement speed.
 */
using System;
using LitJson;
using UnityEngine;

[Serializable]
public sealed class CreatureAttributes
{
	public const string SkipTurn = "skipTurn";
	public const string CantMove = "cantMove";
	public const string NoEnemyRetaliation = "noEnemyRetaliation";
	public const string AlwaysRetaliate = "alwaysRetaliate";
	public const string Silence = "silence";
	public const string CantRetaliate = "cantRetaliate";

	public int maxHitPoints;
	public int initiative;
	public int speed;
	public int physicalDefense;
	public int magicalDefense;

	[NonSerialized]
	public float damageFactor = 1.0f;
	[NonSerialized]
	public float defenseFactor = 1.0f;
	[NonSerialized]
	public readonly JObject custom = new JObject();

	public int effectiveSpeed
	{
		get
		{
			// Zero when cantMove or skipTurn is set; otherwise at least 1, so a speed of 0 gives
			// 1.
			return custom.Bool(CantMove) || custom.Bool(SkipTurn) ? 0 : Mathf.Max(1, speed);
		}
	}

	public void Assign(CreatureAttributes source)
	{
		maxHitPoints = source.maxHitPoints;
		speed = source.speed;
		initiative = source.initiative;
		physicalDefense = source.physicalDefense;
		magicalDefense = source.magicalDefense;
		damageFactor = source.damageFactor;
		defenseFactor = source.defenseFactor;
		
		// Cleared first, so keys missing from the source do not remain.
		custom.Clear();
		foreach (var kv in source.custom)
		{
			custom[kv.Key] = kv.Value;
		}
	}
}
