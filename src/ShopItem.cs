/*
 * Base class for shop entries. Per-item state, the enabled flag and the remaining amount, is kept
 * in a JSON object. config returns what Configure stored, while configW asks the shop to resolve
 * an object the first time one is needed and caches it. Subclasses override icon, cost,
 * purchasability, purchase and hint. The base Buy runs the onBuy script, if any, and then
 * refreshes the shop.
 */
using System.Collections;
using UnityEngine;
using LitJson;
using Braveland.GameData;

public class ShopItem : MonoBehaviour
{
    
    [WorldMapEvent(typeof(ShopItem))]
    public string onBuy;
    
    /// <summary>
    /// With the default -1 and no stored amount, isSoldOut is true. hasAmountLabel is true only for
    /// start amounts above 1.
    /// </summary>
    public int startAmount = -1;
    public bool startEnabled = true;
    
    private JObject _config;
    
    public IShopItemsContainer shop { get; set; }
    
    
    public bool isEnabled
    {
        get
        {
            // Falls back to startEnabled when the config has no enabled key.
            return config.Bool("enabled", startEnabled);
        }
        set
        {
            configW["enabled"] = value;
        }
    }
    
    public JObject configW
    {
        get
        {
            // Caches the resolved object, so later reads through config see the same object.
            return _config ?? (_config = shop.ResolveConfig(this));
        }
    }
    
    public JObject config
    {
        get
        {
            return _config;
        }
    }

    public virtual int amount
    {
        get
        {
            return config.Int("amount", startAmount);
        }
    }
    
    public virtual bool isAvailable
    {
        get
        {
            return true;
        }
    }
    public virtual bool isSoldOut
    {
        get
        {
            return amount <= 0;
        }
    }
    public virtual bool hasAmountLabel
    {
        get
        {
            return startAmount > 1;
        }
    }
    
    public virtual void Activate()
    {
    }
    
    public virtual void Configure(JObject config)
    {
        _config = config;
    }
    
    public virtual void DecreaseAmount(int value)
    {
        // e.g. a stored amount of 5 and value 2 leave 3.
        configW["amount"] = amount - value;
    }
    
    public virtual ShopItemIconInfo GetIcon()
    {
        return new ShopItemIconInfo()
        {
            scale = 1,
        };
    }
    
    public virtual string GetComment()
    {
        return null;
    }

    public virtual int GetCost()
    {
        return 1;
    }

    public virtual bool CanBeBought()
    {
        return true;
    }
    
    /// <summary>
    /// As an iterator, this body runs only when the caller iterates the result. Subclass work done
    /// before returning base.Buy() happens when Buy is called.
    /// </summary>
    public virtual IEnumerator Buy()
    {
        if (!string.IsNullOrEmpty(onBuy))
        {
            var script = shop.RunScript(onBuy, this);
            if (script != null)
            {
                // When a script was started, the coroutine yields once before the shop refresh.
                yield return null;
            }
        }
        
        shop.Refresh();
    }
    
    public virtual bool HasHint()
    {
        return false;
    }
    
    public virtual IEnumerator ShowHint()
    {
        // Returns no enumerator; subclasses that report a hint override this.
        return null;
    }
}
