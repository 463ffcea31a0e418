/// <summary>
/// Which way an animation is mirrored. The default (0) leaves it as made; AsOwner faces it the way
/// the owner looks, AsTarget faces it back at the target's attacker.
/// </summary>
public enum CreatureStackAnimationOrientation {
	AsOwner = 1,
	AsTarget = 2,
}
