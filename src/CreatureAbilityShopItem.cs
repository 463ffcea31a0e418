/*
 * Sells a creature ability by writing a saved variable. The item is purchasable while that
 * variable differs from flagValue. Buying writes flagValue, rechecks achievements and returns the
 * base purchase flow. The hint describes the creature's special action at creatureAbilityIndex
 * using localized Actions text.
 */
using System.Collections;
using RalteNex;
using Braveland;
using Braveland.GameData;
using LitJson;

public class CreatureAbilityShopItem : ShopItem
{
    [Flag]
    public string flagName;
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public Creature creature;
    public int creatureAbilityIndex;
    public int cost;
    public bool flagValue = true;
    public float iconScale = 1;
    
    public override ShopItemIconInfo GetIcon()
    {
        var info = base.GetIcon();
        info.position = ShopItemIconPosition.Center;
        info.sprite = iconSprite;
        info.bundle = iconBundle;
        info.scale = iconScale;
        return info;
    }
    
    public override int GetCost()
    {
        return cost;
    }

    public override bool CanBeBought()
    {
        // Once bought, the saved flag equals flagValue, so the item cannot be bought again.
        return !(Save.Current.Variables.Data.Bool(flagName) == flagValue);
    }
    
    public override IEnumerator Buy()
    {
        Save.Current.Variables.Data[flagName] = flagValue;

        // Achievements are checked after the variable is written, so the new value is seen.
        AchievementHelper.CheckVariables();
        
        return base.Buy();
    }
    
    public override bool HasHint()
    {
        // Checks every null and the index range, because ShowHint dereferences the action with no
        // checks of its own.
        return creature != null &&
            creature.specialActions != null &&
            creatureAbilityIndex >= 0 && 
            creatureAbilityIndex < creature.specialActions.Length &&
            creature.specialActions[creatureAbilityIndex] != null;
    }
    
    public override IEnumerator ShowHint()
    {
        var action = creature.specialActions[creatureAbilityIndex];
        // Loads the Actions localization table before reading keys such as
        // Actions.<className>.Title.
        Localization.Load("Actions");
        var popup = shop.MakeInfo(
            Localization.GetMessage("Actions." + action.className + ".Title"),
            Localization.GetMessage("Actions." + action.className + ".Text"),
            creature.metadata.title,
            action.iconSpriteBundle,
            action.iconSprite);
        popup.transform.Translate(0, 0, -5);
        while(popup)
        {
            yield return null;
        }
    }
}
