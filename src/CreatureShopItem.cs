/*
 * Recruits one unit of a creature into the player's available army. The cap is the player's
 * Leadership divided by the creature's leadership cost, e.g. 90 and 30 give 3. CanBeBought
 * compares the owned count with that cap. GetComment shows the count and the cap. Buying adds one
 * creature and returns the base flow.
 */
using System.Collections;
using Braveland.GameData;

public class CreatureShopItem : ShopItem
{
    public CreatureMetadata creature;

    public int customCost = -1;
    
    public override ShopItemIconInfo GetIcon()
    {
        var info = base.GetIcon();
        info.position = ShopItemIconPosition.Bottom;
        info.sprite = creature.iconSprite;
        info.bundle = creature.iconSpriteBundle;
        return info;
    }

    public override string GetComment()
    {
        var leadership = Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership) / creature.leadership;
        var count = 0;
        foreach(var army in Save.Current.Player.AvailableArmy)
        {
            if (army != null && army.Creature != null && army.Creature.className == creature.className)
            {
                // Takes the Count of the last matching army entry in the list.
                count = army.Count;
            }
        }
        // Green once the count has reached the cap and white otherwise, e.g. 3 of 3 gives
        // <color=#6f6>3</color>/3.
        if (count >= leadership)
        {
            return string.Format("<color=#6f6>{0}</color>/{1}", count, leadership);
        }
        return string.Format("<color=#fff>{0}</color>/{1}", count, leadership);
    }
    
    public override int GetCost()
    {
        // A negative customCost, which is the default -1, falls back to the creature's own cost.
        return customCost < 0 ? creature.cost : customCost;
    }

	public override bool CanBeBought()
	{
		var player = Save.Current.Player;
        var leadership = player.GetAttributeValue(PlayerAttribute.Leadership) / creature.leadership;
        var count = 0;
        for(var i = 0; i < player.AvailableArmy.Count; ++i)
		{
			var army = player.AvailableArmy[i];
			if (army != null && army.Creature != null && army.Creature.className == creature.className)
			{
				// Sums every matching stack, so several stacks of the same class count together.
				count += army.Count;
			}
		}
		// e.g. 2 owned with a cap of 3 still allows one more purchase.
		return count < leadership;
	}
    
    public override IEnumerator Buy()
    {
        // add an army
        Save.Current.Player.AddCreatures(creature, 1);
        
        return base.Buy();
    }
    
    public override bool HasHint()
    {
        return true;
    }
    public override IEnumerator ShowHint()
    {
        var popup = shop.MakeUnitInfoPopup(creature);
        popup.transform.Translate(0, 0, -5);
        while(popup)
        {
            yield return null;
        }
    }
}
