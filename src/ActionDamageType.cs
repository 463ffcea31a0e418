/// <summary>
/// How damage is resisted. None deals no damage; Raw ignores attack, defense and effects;
/// Physical and Magical are reduced by the matching defense.
/// </summary>
public enum ActionDamageType
{
	None,
	Raw,
	Physical,
	Magical,
}
