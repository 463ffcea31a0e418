using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// A shop at a map node. Its goods are the ShopItem components below it; firing opens the map's
/// shop popup with the enabled ones and waits until the popup closes. Each item's state (e.g. the
/// amount left) is saved under the event's "items" entry by the item's name. The event stays
/// enabled, so the shop opens again on every visit.
/// </summary>
public class ShopEvent : NodeEvent, IShopItemsContainer {
    public const string ItemsKey = "items";

    private ShopItem[] _items;
    private ShopPopup _popup;

    private ShopItem[] items {
        get { return _items ?? (_items = GetComponentsInChildren<ShopItem>(true)); }
    }

    public override void Configure(JObject config) {
        base.Configure(config);
        // Items with no saved entry get a null config and start from their start values.
        JObject saved = config.Object(ItemsKey);
        foreach (ShopItem item in items) {
            item.shop = this;
            item.Configure(saved.Object(item.name));
        }
    }

    public override IEnumerator Fire() {
        ShopPopup popup = (ShopPopup)Instantiate(node.map.shopPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
        // The popup makes one card per entry when it configures, so the list is filled first.
        foreach (ShopItem item in items) {
            item.shop = this;
            if (item.isEnabled && item.isAvailable) {
                popup.items.Add(item);
            }
        }
        popup.gameObject.SetActive(true);
        _popup = popup;
        while (popup) {
            yield return null;
        }
        _popup = null;
    }

    public JObject ResolveConfig(ShopItem item) {
        return configW.EnsureObject(ItemsKey).EnsureObject(item.name);
    }

    public Coroutine RunScript(string script, ShopItem item) {
        return node.map.script.StartCoroutine(script, item);
    }

    public void Refresh() {
        if (_popup) {
            _popup.Refresh();
        }
    }

    public Popup MakeInfo(string title, string text, string comment, PPSpriteBundle bundle, string sprite) {
        InfoPopup popup = node.map.MakeInfo(title, text, bundle, sprite);
        popup.comment = comment;
        return popup;
    }

    public UnitInfoShortPopup MakeUnitInfoPopup(CreatureMetadata creature) {
        return node.map.MakeUnitShortInfo(creature);
    }
}
