/*
 * Holds per-creature-type data on a creature prefab: costs, level, boss flag and localized texts
 * keyed by className. The static Find loads every GameObject under the Resources folder
 * "Creatures" on its first call and caches their CreatureMetadata components in _palette. After
 * that it searches the cache by object name. The cache is shared by all callers and is never
 * refreshed.
 */
using Braveland.GameData;
using RalteNex;
using UnityEngine;

public class CreatureMetadata : MonoBehaviour
{
    #region static

    /// <summary>
    /// Filled on the first Find call with a non-empty name; it stays null until then.
    /// </summary>
    [System.NonSerialized]
    static CreatureMetadata[] _palette;

    #endregion

    public string className;
    public PPSpriteBundle iconSpriteBundle;

    [PPSpriteProperty("@iconSpriteBundle")]
    public string iconSprite;

    public int leadership = 1;

    public int cost = 1;

    public int level = 1;

    public bool isBoss = false;

    public float coolness = 1f;

    public string title
    {
        get { return Localization.GetMessage("Creatures." + className + ".Title"); }
    }

    public string description
    {
        get { return Localization.GetMessage("Creatures." + className + ".Description"); }
    }

    public string special
    {
        get { return Localization.GetMessage("Creatures." + className + ".Special"); }
    }

    Creature _creature;
    public Creature creature
    {
        get
        {
            // Caches the GetComponent lookup. Unity's null comparison also re-fetches the
            // component if the cached one was destroyed.
            return _creature != null ? _creature : _creature = GetComponent<Creature>();
        }
    }

    public int maxCreatures
    {
        get
        {
            // Integer division of the current player's Leadership attribute by this creature's
            // leadership: 100 and 7 give 14. A leadership of 0 throws DivideByZeroException.
            return Braveland.GameData.Save.Current.Player.GetAttributeValue(PlayerAttribute.Leadership) / leadership;
        }
    }

    public static CreatureMetadata Find(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        if (_palette == null)
        {
            var creatures = Resources.LoadAll("Creatures", typeof(GameObject));
            _palette = new CreatureMetadata[creatures.Length];
            for (int i = 0; i < creatures.Length; i++)
            {
                var go = (GameObject)creatures[i];
                // A prefab without this component leaves a null entry here.
                _palette[i] = go.GetComponent<CreatureMetadata>();
            }
            foreach (var creature in _palette)
            {
                // Nulls are only logged; the entries remain in the palette.
                if (creature == null)
                {
                    Debug.LogError("pallete has null");
                }
            }
        }

        for (int i = 0; i < _palette.Length; i++)
        {
            // Matches the Unity object name of the prefab, not the className field.
            if (_palette[i].name == name)
            {
                return _palette[i];
            }
        }
        return null;
    }

}
