/*
 * Runs the level selection screen: Awake initializes products, and Start waits for loading, wires
 * every level button and then hides the loader. A button with a negative Index loads a level by
 * its Tag; any other starts a battle named from the button's name.
 */
using UnityEngine;
using System.Collections;
using Braveland.GameData;

public class MainMenuSoundScreen : MonoBehaviour
{
    public PPBackground background;
    public Transform levels;

    void Awake()
    {
        ProductsManager.Initialize();
    }

    IEnumerator Start()
    {
        // The loader is hidden only after textures and sounds have loaded and the buttons are
        // wired.
        var loader = Loader.FinishLoading();
        while (GlobalSingleton<PPTextureManager>.current.isLoading ||
            GlobalSingleton<PPSoundManager>.current.isLoading)
            yield return null;

        var levels = this.levels.GetComponentsInChildren<PPSpriteButton>();
        foreach (var l in levels)
            l.Tap = OnLevelTap;

        yield return loader.Hide();
    }

    void OnLevelTap(PPButtonBase button)
    {
        if (button.Index < 0)
            ProductsManager.LoadLevel(button.Tag);
        else
            BattleScene.StartBattle("b3_movie_" + button.name);
    }
}
