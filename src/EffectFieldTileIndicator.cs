using UnityEngine;

/// <summary>
/// The attribute that an <see cref="EffectFieldTileIndicator"/> shows going up or down.
/// </summary>
public enum EffectFieldTileIndicatorType
{
	Attack,
	Defense,
	Speed,
}

/// <summary>
/// A tile indicator showing that an effect raised or lowered an attribute of the tile's creature:
/// the attribute's icon and an up or down arrow.
/// </summary>
public class EffectFieldTileIndicator : FieldTileIndicator
{
	public PPSprite icon;
	public PPSprite arrow;
	/// <summary>
	/// Icon sprite of each <see cref="EffectFieldTileIndicatorType"/>, by value.
	/// </summary>
	[PPSpriteProperty("@icon")]
	public string[] typeSprites;
	[PPSpriteProperty("@arrow")]
	public string upSprite;
	[PPSpriteProperty("@arrow")]
	public string downSprite;

	/// <summary>
	/// Sets what the indicator shows: the attribute goes up (true) or down.
	/// </summary>
	public void Configure(bool up, EffectFieldTileIndicatorType type)
	{
		var i = (int)type;
		if (icon && typeSprites != null && i < typeSprites.Length)
		{
			icon.Play(typeSprites[i]);
		}
		if (arrow)
		{
			arrow.Play(up ? upSprite : downSprite);
		}
	}
}
