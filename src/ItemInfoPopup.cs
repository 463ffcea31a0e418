/*
 * Info popup for an item. OnConfigure derives the title, description and icon from item and lays
 * out a centred row of attribute icons. It then calls the base method, which writes those fields
 * into the UI, so item must be set before the popup configures.
 */
using Braveland.GameData;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

public class ItemInfoPopup : InfoPopup {
	[SerializeField] protected HeroItemsPopupAttribute _attributePrototype;
	[SerializeField] protected Transform _attributes;
	[SerializeField] protected float _attributeSpacing;
	public Item item;
	// Popup
	protected override void OnConfigure() {
		this.title = this.item.title;
		// With no description text, a level requirement above 1 becomes the whole description.
		// Without such a requirement, a placeholder line is shown, dimmed to 0.6 opacity.
		if (PPText.IsNullOrWhiteSpace(this.item.description)) {
			if (this.item.minLevel > 1) {
				// One color tag marks a level the player has not reached yet, and another marks
				// one already met.
				if (Save.Current.Player.Level < this.item.minLevel) {
					this.description = "<color=#880000>" + Localization.GetMessageFormat("Hero.MinLevelRequired", item.minLevel.ToString()) + "</color>";
				} else {
					this.description = "<color=#3b1803>" + Localization.GetMessageFormat("Hero.LevelRequired", item.minLevel.ToString()) + "</color>";
				}
				this._description.opacity = 1f;
			} else {
				this.description = Localization.GetMessage("Popups.Item.NoSpecialProperties");
				this._description.opacity = 0.6f;
			}
		} else {
			this.description = this.item.description;
			if (this.item.minLevel > 1) {
				if (Save.Current.Player.Level < this.item.minLevel) {
					this.description += "\n<color=#880000>" + Localization.GetMessageFormat("Hero.MinLevelRequired", item.minLevel.ToString()) + "</color>";
				} else {
					this.description += "\n<color=#3b1803>" + Localization.GetMessageFormat("Hero.LevelRequired", item.minLevel.ToString()) + "</color>";
				}
			}
			this._description.opacity = 1f;
		}
		this.iconSpriteBundle = this.item.iconBundle;
		this.iconSprite = this.item.iconSprite;
		List<ItemAttributeIcon> attributes = new List<ItemAttributeIcon>();
		this.item.FillAttributeIcons(attributes);
		if (attributes.Count > 0) {
			{
				// Sums the extra offsets of every attribute except the last, since the last offset
				// would fall after the row.
				float totalExtra = 0f;
				int i;
				for (i = 0; i < attributes.Count - 1; i++) {
					totalExtra += attributes[i].extraOffset;
				}
				Vector3 position = this._attributes.position;
				// Three attributes at spacing 40 with extra offsets 0, 10 and 5 give totalExtra
				// 10. The first icon starts 50 to the left, and the icons sit at -50, -10 and +40.
				position.x -= 0.5f * this._attributeSpacing * (attributes.Count - 1) + totalExtra;
				for (i = 0; i < attributes.Count; i++) {
					ItemAttributeIcon icon = attributes[i];
					HeroItemsPopupAttribute prototype = (HeroItemsPopupAttribute)GameObject.Instantiate(this._attributePrototype, position, Quaternion.identity);
					prototype.Configure(icon.icon, icon.value);
					prototype.opacityController.opacityController = this.opacityController;
					prototype.transform.parent = this._attributes;
					prototype.gameObject.SetActive(true);
					position.x += this._attributeSpacing + icon.extraOffset;
				}
			}
		}
		base.OnConfigure();
	}
}
