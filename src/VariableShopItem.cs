/*
 * Sells a saved boolean variable. It can be bought only while the variable is false, and buying
 * sets it to true and returns the base flow. The icon position, sprite and scale come from fields.
 * The hint text is looked up under hintId with the suffixes .Title and .Description.
 */
using System.Collections;
using RalteNex;
using Braveland.GameData;
using LitJson;

public class VariableShopItem : ShopItem
{
    public string variable;
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public ShopItemIconPosition iconPosition;
    public int cost;
    public string hintId;
    public float iconScale = 1;

    public override ShopItemIconInfo GetIcon()
    {
        var info = base.GetIcon();
        info.position = iconPosition;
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
        return !Save.Current.Variables.Data.Bool(variable);
    }
    
    public override IEnumerator Buy()
    {
        Save.Current.Variables.Data[variable] = true;
        
        return base.Buy();
    }
    
    public override bool HasHint()
    {
        // A hint exists only when hintId is set.
        return !string.IsNullOrEmpty(hintId);
    }
    
    public override IEnumerator ShowHint()
    {
        // e.g. hintId Shop.Key looks up Shop.Key.Title and Shop.Key.Description.
        var popup = shop.MakeInfo(
            Localization.GetMessage(hintId + ".Title"),
            Localization.GetMessage(hintId + ".Description"),
            null,
            iconBundle,
            iconSprite);
        popup.transform.Translate(0, 0, -5);
        while(popup)
        {
            yield return null;
        }
    }
}
