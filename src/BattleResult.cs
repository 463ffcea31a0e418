/*
 * Holds the last battle's outcome; gold is the net gain, floored at zero, so 300 earned and 450
 * spent gives 0.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public static class BattleResult
{
	public static bool isConfigured;
	public static bool win;
	public static int goldPlus;
	public static int goldMinus;
	public static int xp;

	public static int gold
	{
		get
		{
			return Mathf.Max(0, goldPlus - goldMinus);
		}
	}
}

[Serializable]
public class BattleReward
{
	public int gold;
}
