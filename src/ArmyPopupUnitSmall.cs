/*
 * Holds references for one small equipped-army slot, configured by ArmyPopup.
 */
using System;
using UnityEngine;

public class ArmyPopupUnitSmall : MonoBehaviour {
    public PPOpacityController opacityController;
    public PPSpriteButton button;
    public PPSprite icon;
    public PPSprite removeIcon;
    [NonSerialized]
    public CreatureMetadata creature;
}
