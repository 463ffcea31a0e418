/// <summary>
/// A conditional animation that chooses its branch by whether the target tile holds a creature
/// marked as a shooter.
/// </summary>
public class TargetIsShooterConditionalAnimation : ConditionalAnimation
{
	#region implemented abstract members of ConditionalAnimation

	protected override bool ResolveCondition()
	{
		return target && target.creature && target.creature.creature.isShooter;
	}

	#endregion
}
