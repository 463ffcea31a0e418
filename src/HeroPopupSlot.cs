/*
 * Equipment slot button on the hero screen. It shows the equipped item's icon over a glass button,
 * or the slot's empty button sprite when nothing is equipped. A marker appears when the player
 * owns new items for that slot, but it is only updated once Activate has run.
 */
using Braveland.GameData;
using UnityEngine;

public class HeroPopupSlot
    : MonoBehaviour
{
    public PPOpacityController opacityController;
    public PPSprite buttonImage;
    public PPSpriteButton button;
    public ParticleReference isNewImage;
    public PPSprite itemImage;

    [System.NonSerialized]
    public PlayerItemSlot slot;

    /// <summary>
    /// Indexed by the PlayerItemSlot value, so the order must follow that enum and cover every slot
    /// used.
    /// </summary>
    static readonly string[] itemSprites = new string[] {
        "button_hat", "button_sword", "button_belt", "button_armour", "hero_shoes_button", "hero_medal_button"
    };

    private bool _active;

    public void Configure( PlayerItemSlot slot, PPOpacityController controller )
    {
        opacityController.opacityController = controller;
        this.slot = slot;
    }

    public void Refresh()
    {
        var player = Save.Current.Player;

        // Before Activate, the new-item marker is left untouched.
        if( _active ) RefreshNew( player );

        var item = player.GetEquippedItem( slot );

        string state;
        if( item != null ) // equipped
        {
            itemImage.ChangeBundle( item.iconBundle );
            itemImage.Play( item.iconSprite );
            state = "button_glass";
        }
        else // not equipped
        {
            itemImage.Play( (string)null );
            state = itemSprites[(int)slot];
        }

        buttonImage.Play( state );
        button.NormalState = state;
        // Button states are derived from the base sprite name, for example button_glass,
        // button_glass_tap and button_glass_hover.
        button.PressedState = state + "_tap";
        button.HoverState = state + "_hover";
    }

    public void Activate()
    {
        _active = true;
        RefreshNew( Save.Current.Player );
    }

    private void RefreshNew( Player player )
    {
        var hasNew = false;
        foreach( var i in player.Items )
            if( i != null && i.IsNew && i.Item != null && i.Item.slot == slot )
            {
                hasNew = true;
                break;
            }

        if( hasNew ) isNewImage.Play();
        else isNewImage.Stop();
    }
}
