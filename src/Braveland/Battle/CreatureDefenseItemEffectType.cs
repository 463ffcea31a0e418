namespace Braveland.Battle
{
	/// <summary>
	/// Which defense an item raises: Enemy raises defense against all enemy damage (physical and
	/// magical), the others only the one they name.
	/// </summary>
	public enum CreatureDefenseItemEffectType
	{
		Enemy,
		Physical,
		Magical,
	}
}
