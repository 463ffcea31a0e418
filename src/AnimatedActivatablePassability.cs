/// <summary>
/// How an <see cref="AnimatedActivatable"/> lets creatures onto and through its tile: None blocks
/// the tile, Partial and Full let a creature step on it and walk through it.
/// </summary>
public enum AnimatedActivatablePassability
{
	None,
	Partial,
	Full,
}
