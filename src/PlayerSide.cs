/// <summary>
/// Which side of the battle a player is on: the human player on the left, the enemy on the right,
/// and the neutral owner of the field's placeables.
/// </summary>
public enum PlayerSide
{
	Player,
	Enemy,
	Neutral,
	/// <summary>
	/// Another name of <see cref="Player"/>: the side the person at the device plays. Book 2 code
	/// tests for it (blessing, mana animation) on the player that the builder sets to Player.
	/// </summary>
	Human = Player,
}
