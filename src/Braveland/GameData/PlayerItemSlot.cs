namespace Braveland.GameData
{
	/// <summary>
	/// Hero equipment slots. HeroPopupSlot indexes its slot sprites by this value, so the order
	/// must match them; the names, lower-cased, are the keys of the saved equipped items.
	/// </summary>
	public enum PlayerItemSlot
	{
		Helmet,
		Weapon,
		Belt,
		Armor
	}
}
