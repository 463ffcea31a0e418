/*
 * Holds the difficulty chooser's references; MainMenuScreen wires its buttons and toggles it.
 */
using UnityEngine;


public class MainMenuDifficulties : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSpriteButton[] buttons;
	public PPSpriteButton hardButton;
	public PPTextMesh hardText;
	public PPSprite hardIcon;
}
