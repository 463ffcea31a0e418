/*
 * Fills one row of the hero item list from an Item: icon, localized title, wrapped description, a
 * row of attribute badges, a sell price and a minimum level note. Configure sets all of this up
 * once per row, and Accept later toggles the selected look. A tap on the icon is forwarded to
 * whatever handler is set on itemButton, so the icon and the row react the same way.
 */
using Braveland.GameData;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

public class HeroItemsPopupItem
    : MonoBehaviour
{
    public ParticleReference isNewImage;
    public int sellPrice { get; private set; }
    public PPSprite isAcceptedImage, itemImage, overlay;
    public PPTextMesh title, description;

    public HeroItemsPopupAttribute attributePrototype;
    public Transform attributeContainer;
    public float attributeSpacing;

    [PPSpriteProperty( "@overlay" )]
    public string selectedOverlaySprite;

    public PPOpacityController opacityController;
    public PPButtonBase itemButton, iconButton, sellButton;
    public TextMesh sellCostText;
    public PPTextMesh minLevelText;

    [System.NonSerialized]
    public Item item;
    [System.NonSerialized]
    public bool isNew;

    public void Configure( Item item, bool isNew )
    {
        this.item = item;
        this.isNew = isNew;

        if( isNew ) isNewImage.Play();

        itemImage.ChangeBundle( item.iconBundle );
        itemImage.Play( item.iconSprite );
        title.SetLocalizedText( item.titleKey, item.title, 0 );
        description.text = PPText.Wrap( item.description, 45 );

        List<ItemAttributeIcon> attributes = new List<ItemAttributeIcon>();
        item.FillAttributeIcons( attributes );
        if( attributes.Count > 0 )
        {
            var pos = Vector3.zero;
            // Badges are laid out right to left from the container origin. Walking the list
            // backwards, each badge shifts left by its own extraOffset before it is placed, and by
            // attributeSpacing after. With spacing 40 and two badges, where the last has offset 0
            // and the first has 35, the last sits at x 0 and the first at x -75.
            for( int i = attributes.Count - 1; i >= 0; i-- )
            {
                var a = attributes[i];
                pos.x -= a.extraOffset;
                var att = (HeroItemsPopupAttribute)Instantiate( attributePrototype );
                att.transform.parent = attributeContainer;
                att.transform.localPosition = pos;
                att.Configure( a.icon, a.value );
                // Chains each badge's opacity to the row's controller, so the badges fade together
                // with the row.
                att.opacityController.opacityController = opacityController;
                att.gameObject.SetActive( true );
                pos.x -= attributeSpacing;
            }
        }

        // The item cost is scaled by the player's sell factor and rounded to the nearest integer.
        // For example, cost 100 with a factor of 0.5 gives 50.
        sellPrice = Mathf.RoundToInt( item.cost * Save.Current.Player.ItemsSellFactor );
        sellCostText.text = sellPrice.ToString();

        iconButton.Tap = OnIconButtonTap;

        // Rows without a min level text mesh, and items needing only level 1, skip the note. A
        // player below the required level gets the dark red text and a different message key.
        if( minLevelText && item.minLevel > 1 )
        {
            minLevelText.opacity = 1;
            if( Save.Current.Player.Level < item.minLevel )
            {
                minLevelText.color = new Color32( 0x88, 0x00, 0x00, 0xff );
                minLevelText.text = Localization.GetMessageFormat( "Hero.MinLevelRequired",
                    item.minLevel.ToString() );
            }
            else
            {
                minLevelText.text = Localization.GetMessageFormat( "Hero.LevelRequired",
                    item.minLevel.ToString() );
            }
        }
    }

    public void Accept( bool accept )
    {
        // Selected rows show the accepted mark and switch the overlay to selectedOverlaySprite.
        // Unselected rows go back to the overlay's start sprite.
        isAcceptedImage.opacity = !accept ? 0 : 1;
        overlay.Play( !accept ? overlay.startSprite : selectedOverlaySprite );
    }

    private void OnIconButtonTap( PPButtonBase button )
    {
        // Icon taps do nothing unless a handler has been assigned to itemButton.
        if( itemButton.Tap != null ) itemButton.Tap( itemButton );
    }
}
