/*
 * Attribute row for one player attribute, showing its value, any item bonus and a tooltip built
 * from the attributes table.
 */
using Braveland.GameData;
using UnityEngine;

public class HeroPopupAttribute
    : HeroPopupAttributeBase
{
    public PlayerAttribute attribute;
    string _valueFormat;

    public override void Configure( HeroPopup popup )
    {
        // The authored text is kept as a format string, with {0} for the title, {1} for the value
        // and {2} for the bonus. It must be read here, before the first Refresh overwrites it.
        _valueFormat = value.textMesh.text;
    }

    public override void Refresh()
    {
        icon.Play( Tables.Attributes[(int)attribute].Icon );

        var bonus = Save.Current.Player.GetAttributeItemBonus( attribute );
        var value = Save.Current.Player.GetAttributeValue( attribute );
        // Every attribute except Morale displays one more than its stored value.
        if( attribute != PlayerAttribute.Morale ) value++;

        string valueString;
        // Item bonuses colour the value green when they raise it and red when they lower it. For
        // example, a bonus of -2 gives a red value followed by (-2).
        if( bonus > 0 ) valueString = "<color=#080>" + value.ToString() + "</color>";
        else if( bonus < 0 ) valueString = "<color=#800>" + value.ToString() + "</color>";
        else valueString = value.ToString();

        string bonusString;
        if( bonus > 0 ) bonusString = "(+" + bonus.ToString() + ")";
        else if( bonus < 0 ) bonusString = "(" + bonus.ToString() + ")";
        else bonusString = string.Empty;

        this.value.text = string.Format( _valueFormat,
            Tables.Attributes[(int)attribute].GetLocalizedTitle(), valueString, bonusString );
    }

    public override string GetTooltip()
    {
        return Tables.Attributes[(int)attribute].GetLocalizedTitle() + ". " +
            Tables.Attributes[(int)attribute].GetLocalizedDescription() + ".";
    }
}
