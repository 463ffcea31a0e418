/// <summary>
/// Where a shop card places the item's icon: Center as drawn, Bottom for unit figures whose pivot
/// is at their feet, Top raised above the card's middle.
/// </summary>
public enum ShopItemIconPosition {
	Center,
	Bottom,
	Top
}

/// <summary>
/// The icon a ShopItem shows on its card: a sprite of a bundle, placed and scaled.
/// </summary>
public class ShopItemIconInfo {
	public PPSpriteBundle bundle;
	public string sprite;
	public ShopItemIconPosition position;
	public float scale;
}
