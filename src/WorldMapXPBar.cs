/*
 * Shows the player's level, XP over the table entry at Level, and a fill bar cropped from the
 * right by the XP still missing within the level. It redraws on Start and on each XPChanged while
 * enabled.
 */
using UnityEngine;
using RalteNex;
using Braveland.GameData;
using Braveland.ArmyData;
using System;

public class WorldMapXPBar : MonoBehaviour
{
    public TextMesh levelText;
    public TextMesh xpText;
    public PPCroppedSprite xpFill;

    private void Start()
    {
        HandleXPChanged(null, null);
    }

    private void OnEnable()
    {
        Save.Current.Player.XPChanged += HandleXPChanged;
    }

    private void OnDisable()
    {
        Save.Current.Player.XPChanged -= HandleXPChanged;
    }

    private void HandleXPChanged(object sender, EventArgs e)
    {
        var player = Save.Current.Player;
        levelText.text = player.Level.ToString();
        xpText.text = player.XP.ToString() + "/" + player.LevelTable[player.Level].XP;

        var totalXp = player.LevelTable[player.Level].XP - player.LevelTable[player.Level - 1].XP;
        // Clamped to 0..totalXp so the crop stays within the sprite.
        var partXp = Mathf.Max(0, Mathf.Min(totalXp, player.XP - player.LevelTable[player.Level - 1].XP));
        var rect = xpFill.GetSpriteArea();
        // E.g. entries 100 and 300, XP 250, width 200: partXp 150 of 200, so the crop is 200 * 50
        // / 200 = 50 px.
        xpFill.crop.right = Mathf.FloorToInt(rect.width * (totalXp - partXp) / totalXp);
        xpFill.UpdateCrop();
    }
}
