/*
 * Sells a permanent bonus to one player attribute. The icon and hint text come from the attributes
 * table, indexed by the attribute enum. Buying adds value to the saved bonus and stores the save,
 * then returns the base purchase flow, which runs the onBuy script and refreshes the shop.
 */
using System.Collections;

using Braveland.GameData;

public class AttributeBonusShopItem : ShopItem
{
    public PPSpriteBundle iconBundle;
	public PlayerAttribute attribute;
    public int value;
    public int cost;
    
    public override ShopItemIconInfo GetIcon()
    {
        var info = base.GetIcon();
		info.position = ShopItemIconPosition.Center;
		info.sprite = Tables.Attributes[(int)attribute].Icon;
        info.bundle = iconBundle;
        return info;
    }
    
    public override int GetCost()
    {
        return cost;
    }
    
    public override string GetComment()
    {
        // Shows the bonus as a signed amount, e.g. value 3 gives "+3".
        return "+" + value;
    }

    public override IEnumerator Buy()
    {
        var attributes = Save.Current.Player.AttributeBonuses;
        attributes[attribute] += value;

        // This runs when Buy is called. The base coroutine body only starts once the caller
        // iterates the returned enumerator, so the bonus is saved before the shop refresh.
        Save.Current.Store();
        
        return base.Buy();
    }

    public override bool HasHint()
    {
        return true;
    }
    public override IEnumerator ShowHint()
    {
		var popup = shop.MakeInfo(Tables.Attributes[(int)attribute].GetLocalizedTitle(), Tables.Attributes[(int)attribute].GetLocalizedDescription(), null, iconBundle, Tables.Attributes[(int)attribute].Icon);
        popup.transform.Translate(0, 0, -5);
        // Keeps the hint coroutine alive until the popup object is destroyed, because a destroyed
        // Unity object compares false.
        while(popup)
        {
            yield return null;
        }
    }
}
