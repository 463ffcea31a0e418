/*
 * Item definition stored as a prefab in the current product's Items folder and loaded by name
 * through Find. Its title and description come from localization keys built from the object name.
 * FillAttributeIcons turns the attribute bonuses into badge data for the item list rows.
 */
using Braveland.GameData;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemAttributeBonus
{
    public PlayerAttribute attribute;
    public int value;
}

[System.Serializable]
public class ItemAttributeIcon
{
    public string icon;
    public string value;
    public float extraOffset;
}

public class Item
    : MonoBehaviour
{
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty( "@iconBundle" )]
    public string iconSprite;
    public int cost;
    public PlayerItemSlot slot;
    public ItemAttributeBonus[] attributeBonuses;
    public bool isTopClass;
    public string stateTag;
    public int minLevel;

    [System.NonSerialized]
    private CreatureStackEffectBuilder[] _effects;

    public string className
    {
        get { return name; }
    }

    public string titleKey
    {
        // Uses the same key that title resolves. For example, an object named Sword gives
        // Items.Sword.Title.
        get { return "Items." + className + ".Title"; }
    }

    public string title
    {
        get { return Localization.GetMessage( "Items." + className + ".Title" ); }
    }

    public string description
    {
        get { return Localization.GetMessage( "Items." + className + ".Description" ); }
    }

    public static Item Find( string name )
    {
        // Both a null or empty name and a missing resource give null.
        if( string.IsNullOrEmpty( name ) ) return null;
        var go = (GameObject)Resources.Load( ProductsManager.CurrentProduct.Path +
            "Items/" + name );
        if( go == null ) return null;
        return go.GetComponent<Item>();
    }

    public CreatureStackEffectBuilder[] GetEffects()
    {
        // Effect builder components are looked up on first use and then cached. The cache is not
        // serialized.
        if( _effects == null )
            _effects = GetComponents<CreatureStackEffectBuilder>();
        return _effects;
    }

    public virtual void FillAttributeIcons( List<ItemAttributeIcon> target )
    {
        if( attributeBonuses == null || attributeBonuses.Length == 0 )
            return;

        for( int i = 0; i < attributeBonuses.Length; i++ )
        {
            var attb = new ItemAttributeIcon
            {
                icon = Tables.Attributes[(int)attributeBonuses[i].attribute].Icon,
                value = attributeBonuses[i].value <= 0 ?
                    attributeBonuses[i].value.ToString() :
                    "+" + attributeBonuses[i].value.ToString()
            };

            // Morale badges are shifted an extra 35 units left in the row layout.
            if( attributeBonuses[i].attribute == PlayerAttribute.Morale )
                attb.extraOffset = 35;

            target.Add( attb );
        }
    }
}
