/*
 * Base for spells: availability and consumption go through the casting player. The cost comes from
 * an optional SpellMeta component or the serialized rage cost, and the localized title and
 * description use keys built from className. Awake preloads sprite bundles and requests sounds,
 * which OnDestroy releases. Spells never retaliate or provoke retaliation, need no movement, and
 * report unlimited charges and no cooldown.
 */
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

public abstract class Spell : AnimatedActionBase
{
    [SerializeField] int rageCost;
    public PPSpriteBundle[] preloadSpriteBundles;
    public string[] preloadSounds;

    List<PPSound> _preloadedSounds;
    /// <summary>
    /// The lazy meta lookup caches its result, even a missing component, so GetComponent runs at
    /// most once per instance; NonSerialized keeps both fields out of serialized data.
    /// </summary>
    [System.NonSerialized]
    private bool _metaLoaded;
    [System.NonSerialized]
    private SpellMeta _meta;

    public abstract bool RequiresTargeting();

    public string title
    {
        // For a className X the key is Spells.X.Title, and the description key ends in
        // .Description instead.
        get { return Localization.GetMessage("Spells." + className + ".Title"); }
    }
    public string description
    {
        get { return Localization.GetMessage("Spells." + className + ".Description"); }
    }
    public SpellMeta meta
    {
        get
        {
            if (!_metaLoaded)
            {
                _metaLoaded = true;
                _meta = GetComponent<SpellMeta>();
            }
            return _meta;
        }
    }

    public static Spell Find(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // Loads the prefab from the current product's Spells folder. An empty name or a missing
        // resource returns null.
        GameObject resource = (GameObject)Resources.Load(Braveland.GameData.ProductsManager.CurrentProduct.Path + "Spells/" + name);
        if (resource == null)
            return null;
        return resource.GetComponent<Spell>();
    }
    public int GetRageCost()
    {
        return rageCost;
    }
    public int GetCost()
    {
        // A SpellMeta component, if present, decides the cost; its default returns the same rage
        // cost.
        var m = meta;
        if (m)
            return m.GetCost(this);
        return rageCost;
    }

    /// <summary>
    /// Можно ли использовать действие в данный момент и для данного владельца.
    /// </summary>
    public override bool IsAvailable()
    {
        return player.CheckSpellAvailable(this);
    }
    /// <summary>
    /// Сколько для использования действия имеется оставшихся зарядов.
    /// </summary>
    /// <returns>Положительное число - если действие имеет заряды; -1 - если неограниченное количество.</returns>
    public override int GetChargesLeft()
    {
        return -1;
    }
    // Получение информации об оставшемся времени до следующего использования действия.
    public override float GetCooldown()
    {
        return 0.0f;
    }
    public override bool Consume()
    {
        player.ConsumeSpell(this);
        SpellMeta m = meta;
        if (m)
            m.Consume(this);
        // Any component on the spell's object can react through OnSpellConsume; having no receiver
        // causes no error.
        SendMessage("OnSpellConsume", SendMessageOptions.DontRequireReceiver);
        // Returning false reports that casting does not use up the turn.
        return false;
    }
    public override void NewTurn()
    {
    }
    // Оцениваем средний возможный урон при применении действия рассматриваемой целью (используется AI для оценки своих шансов).
    public override float GetAverageDamage(CreatureStack enemy)
    {
        return 0.0f;
    }
    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = (owner == null) ? null : owner.tile;
        return 0;
    }
    public override bool CanRetaliate()
    {
        return false;
    }
    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    protected virtual void Awake()
    {
        if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0)
        {
            for (int i = preloadSpriteBundles.Length - 1; i >= 0; i--)
            {
                // Empty bundle slots are skipped.
                if (preloadSpriteBundles[i] == null)
                    continue;

                preloadSpriteBundles[i].Preload();
            }
        }
        if (preloadSounds != null && preloadSounds.Length > 0)
        {
            _preloadedSounds = new List<PPSound>(preloadSounds.Length);
            for (int i = preloadSounds.Length - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(preloadSounds[i]))
                    continue;
                // Each requested sound is kept so that OnDestroy releases exactly these sounds.
                _preloadedSounds.Add(GlobalSingleton<PPSoundManager>.current.RequestSound(preloadSounds[i]));
            }
        }
    }
    protected virtual void OnDestroy()
    {
        if (_preloadedSounds != null)
        {
            for (int i = _preloadedSounds.Count - 1; i >= 0; i--)
                GlobalSingleton<PPSoundManager>.current.ReleaseSound(_preloadedSounds[i]);
            _preloadedSounds.Clear();
        }
    }
}
