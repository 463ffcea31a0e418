/*
 * Language picker: marks the current locale's button, and picking a different locale switches the
 * locale and reloads the current scene so all text is rebuilt.
 */
using UnityEngine;
using RalteNex;

using Loc = RalteNex.Localization;


public class MainMenuLanguages : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSpriteButton[] buttons;
	public PPSpriteButton close;
	public PPSprite select;
	
	
	void Start()
	{
		close.Tap = OnCloseTap;
		foreach (var button in buttons)
		{
			button.Tap = OnTap;
			
			// Button Tag holds a locale code; the current one is disabled, with the select sprite
			// shown one unit further along z.
			if (button.Tag == Loc.GetLocaleCode(Loc.currentLocale))
			{
				button.IsEnabled = false;
				Vector3 pos = button.transform.position;
				pos.z += 1;
				select.transform.position = pos;
				select.opacity = 1;
			}// if
		}// foreach
	}
	
	
	void OnCloseTap(PPButtonBase button)
	{
		opacityController.opacity = 0;
	}
	
	
	void OnTap(PPButtonBase button)
	{
		if (Loc.GetLocaleCode(Loc.currentLocale) != button.Tag)
		{
            Loc.currentLocale = Loc.ResolveCode(button.Tag);
			Loader.LoadLevel(Application.loadedLevelName);
		}// if
	}
}
