/*
 * References for one start panel; credits, purchase and logoComponent may be empty, and the logo
 * sprite is used when logoComponent is.
 */
using UnityEngine;


public class MainMenuPanel : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSprite logo;
	public PPButtonBase startButton;
    public PPButtonBase creditsButton;
	public PPButtonBase arenaButton;
    public PPButtonBase exitButton;
    public PPButtonBase purchaseButton;

    public MainMenuLogo logoComponent;
}
