/// <summary>
/// Where an animation is put on a creature's tile. The default (0) keeps it at the creature's
/// position; Top lifts it by the creature's visual height.
/// </summary>
public enum CreatureStackAnimationLocation {
	Top = 1,
}
