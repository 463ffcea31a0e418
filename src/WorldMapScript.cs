/*
 * Reward helpers for world map scripts: each adds a creature, spell or item to the current save's
 * player and returns the map's reward display as a YieldInstruction that a calling coroutine can
 * wait on. HasCreature checks the available army for a class name with a positive count. When
 * AddCreatures returns false, a coroutine shows the reward and then opens the army popup.
 */
using Braveland.ArmyData;
using Braveland.GameData;
using UnityEngine;
using RalteNex;

public class WorldMapScript : MonoBehaviour
{
    public PPSpriteBundle attributeRewardsBundle;

    public WorldMap map { get; set; }

    public YieldInstruction JoinCommon(string unit, int num, string text)
    {
        var creature = CreatureMetadata.Find(unit);
        var added = Save.Current.Player.AddCreatures(creature, num);
        // Stored whichever way AddCreatures turns out, before any reward is shown.
        Save.Current.Store();
        if (added)
        {
            return map.ShowCreatureReward(text, creature, num);
        }
        return StartCoroutine(RewardAndOpenArmy(text, creature, num));
    }

    public YieldInstruction AddSpell(string spell, string text)
    {
        var metadata = Spell.Find(spell);
        // Returns null when the spell isn't found or AddSpell refuses it; a coroutine yielding
        // null simply resumes next frame.
        if (!metadata || !Save.Current.Player.AddSpell(metadata))
        {
            Debug.LogWarning("Unable to add spell " + metadata);
            return null;
        }
        return map.ShowSpellReward(text, metadata);
    }

    public YieldInstruction AddItem(string itemName, string text)
    {
        var item = Item.Find(itemName);
        return AddItem(item, text);
    }

    public YieldInstruction AddItem(Item item, string text)
    {
        var items = Save.Current.Player.Items;
        // Each call appends a new IsNew entry; no check is made for an item already held.
        items.Add(new PlayerItem {
            Item = item, 
            IsNew = true
        });
        Save.Current.Player.NotifyHero = true;
        return map.ShowItemReward(text, item, item.iconBundle, item.iconSprite);
    }

    public bool HasCreature(string className)
    {
        var army = Save.Current.Player.AvailableArmy;
        for (int i = 0; i < army.Count; i++)
        {
            // Entries with zero count don't count as having the creature.
            if (army[i].Count > 0 && army[i].Creature.className == className)
                return true;
        }
        return false;
    }

    #region Coroutines

    System.Collections.IEnumerator RewardAndOpenArmy(string text, CreatureMetadata c, int num)
    {
        yield return map.ShowCreatureReward(text, c, num);

        // Open army popup
        var popup = (ArmyPopup)Instantiate(map.armyPopupPrototype, new Vector3(0, 0, 20), Quaternion.identity);
        popup.gameObject.SetActive(true);
    }

    #endregion
}
