namespace Braveland.GameData
{
	/// <summary>
	/// Hero attributes. The first six are indexes into Tables.Attributes (Morale is the "Spirit"
	/// row), so that order must stay; the names, lower-cased, are the keys of the saved bonuses.
	/// </summary>
	public enum PlayerAttribute
	{
		Leadership,
		Attack,
		Endurance,
		Morale,
		Knowledge,
		Wisdom,
		Power,
		Resistance
	}
}
