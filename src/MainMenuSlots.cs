/*
 * Shows save slots: each slot peeks at its save and, when a dated save exists, shows continue info
 * with level and gold and enables delete. Otherwise the slot keeps the new-game look.
 * MainMenuSlots only groups the slots with a back button.
 */
using UnityEngine;

public class MainMenuSlot : MonoBehaviour
{
    public int index;
    public PPSpriteButton button;
    public PPSpriteButton deleteButton;
    public PPTextMesh newGame;
    public PPOpacityController continueGame;
    public PPTextMesh level;
    public PPTextMesh gold;

    void Start()
    {
        var data = Braveland.GameData.Save.PeekSaveAtSlot(index);

        // A save whose date equals DateTime.MinValue counts as empty.
        if (data != null && data.Player.DateSaved != System.DateTime.MinValue)
        {
            deleteButton.IsEnabled = true;
            newGame.opacity = 0f;
            continueGame.opacity = 1f;
            gold.text = data.Player.Gold.ToString();
            level.text = data.Player.Level.ToString();
        }
    }

    /// <summary>
    /// Returns the slot to the new-game look and disables delete.
    /// </summary>
    public void ClearSlot()
    {
        newGame.opacity = 1f;
        continueGame.opacity = 0f;
        deleteButton.IsEnabled = false;
    }
}

public class MainMenuSlots : MonoBehaviour
{
    public PPOpacityController opacityController;
    public PPSpriteButton backButton;
    public MainMenuSlot[] slots;
}
