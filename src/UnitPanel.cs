using UnityEngine;

/// <summary>
/// Field holder for one unit entry; it has no behaviour of its own.
/// </summary>
public class UnitPanel : MonoBehaviour {

	/**
	 * opacity
	 */
	public PPOpacityController opacity;

	public PPOpacityController emptyOpacity;

	/**
	 * icon's shade
	 */
	public PPSprite shade;

	/**
	 * unit count text
	 */
	public TextMesh count;

	/**
	 * unit difficulty text
	 */
	public TextMesh difficulty;

	/**
	 * spawn button
	 */
	public PPSpriteButton button;

	/**
	 * unit icon
	 */
	public PPSprite icon;

	/**
	 * unit star image
	 */
	public PPSprite star;

	/**
	 * unit help button
	 */
	public PPButtonBase helpButton;
}
