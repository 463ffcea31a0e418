/*
 * Sells one unique item. It can be bought only while no entry in the player's item list holds this
 * item. Buying reports the shopping achievement, adds the item marked as new, sets NotifyHero and
 * returns the base flow. The hint popup comes from the current world map, not from the shop.
 */
using System.Collections;
using Braveland;
using Braveland.GameData;

public class PlayerItemShopItem : ShopItem
{
    public Item item;
    
    public override ShopItemIconInfo GetIcon()
    {
        var info = base.GetIcon();
        info.position = ShopItemIconPosition.Center;
        info.sprite = item.iconSprite;
        info.bundle = item.iconBundle;
        return info;
    }
    
    public override int GetCost()
    {
        return item.cost;
    }

    public override bool CanBeBought()
    {
        return !Save.Current.Player.Items.Exists(x => x != null && x.Item != null && x.Item == item);
    }
    
    public override IEnumerator Buy()
    {
        AchievementManager.ReportAchievement("shopping");
        
        var player = Save.Current.Player;
        // If the item is already owned, no duplicate is added, but the achievement is still
        // reported and the base flow still runs.
        if (player.Items.Exists(x => x != null && x.Item != null && x.Item == item))
        {
            return base.Buy();
        }
        
        player.Items.Add(new PlayerItem() {Item = item, IsNew = true});
        
        player.NotifyHero = true;
        
        return base.Buy();
    }

    public override bool HasHint()
    {
        return true;
    }

    public override IEnumerator ShowHint()
    {
        // Dereferences WorldMap.current, so this hint works only while a world map is current.
        var popup = WorldMap.current.MakeItemInfo(item);
        popup.transform.Translate(0, 0, -5);
        while(popup)
        {
            yield return null;
        }
    }
}
