using UnityEngine;

/// <summary>
/// One attribute bonus of an item, shown as the attribute's icon and the bonus (e.g. "+2").
/// </summary>
public class HeroItemsPopupAttribute : MonoBehaviour {
	public PPOpacityController opacityController;
	public PPSprite icon;
	public TextMesh valueText;

	/// <param name="iconSprite">The attribute's icon sprite (e.g. "icon_attack").</param>
	/// <param name="value">The bonus as shown.</param>
	public void Configure(string iconSprite, string value) {
		icon.Play(iconSprite);
		Utilities.SetText(valueText, value);
	}
}
