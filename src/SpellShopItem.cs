/*
 * Teaches the player a spell. It can be bought only while no spell in the player's list has the
 * same className. Buying adds the spell and returns the base flow. The hint shows the spell's
 * title and description with its icon.
 */
using System.Collections;
using Braveland.GameData;

public class SpellShopItem : ShopItem
{
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public Spell spell;
    public int cost;
    public float iconScale = 1;
    
    public override ShopItemIconInfo GetIcon()
    {
        var info = base.GetIcon();
        info.position = ShopItemIconPosition.Center;
        // A set iconBundle replaces both the sprite and the bundle. Otherwise both come from the
        // spell, so the pair always matches.
        info.sprite = iconBundle ? iconSprite : spell.iconSprite;
        info.bundle = iconBundle ? iconBundle : spell.iconSpriteBundle;
        info.scale = iconScale;
        return info;
    }
    
    public override int GetCost()
    {
        return cost;
    }

    public override bool CanBeBought()
    {
        var player = Save.Current.Player;
        foreach(var PlayerSpell in player.Spells)
        {
            // Matches by className rather than reference, so another Spell with the same class
            // name also counts as known.
            if (PlayerSpell != null && PlayerSpell.Spell != null && PlayerSpell.Spell.className == spell.className)
            {
                return false;
            }
        }
        return true;
    }
    
    public override IEnumerator Buy()
    {
        var player = Save.Current.Player;
        player.AddSpell(spell);
        
        return base.Buy();
    }
    
    public override bool HasHint()
    {
        return true;
    }
    
    public override IEnumerator ShowHint()
    {
        var popup = shop.MakeInfo(
            spell.title,
            spell.description,
            null,
            spell.iconSpriteBundle,
            spell.iconSprite);
        popup.transform.Translate(0, 0, -5);
        while(popup)
        {
            yield return null;
        }
    }
}
