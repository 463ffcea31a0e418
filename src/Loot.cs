/*
 * A chest that creatures can step on and pass through, without the chest achievement call.
 */
using UnityEngine;

public class Loot : Chest
{
	/// <inheritdoc />
	protected override bool canBePassedThrough {
		get { return true; }
	}

	/// <inheritdoc />
	public override bool isPassable {
		get { return true; }
	}

	/// <inheritdoc />
	protected override void CheckAchievements()
	{
	}
}
