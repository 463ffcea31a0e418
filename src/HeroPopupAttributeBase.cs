/*
 * Common contract for a hero attribute row: configured once, refreshed on change, and asked for
 * tooltip text.
 */
using UnityEngine;

public abstract class HeroPopupAttributeBase
    : MonoBehaviour
{
    public PPSprite icon;
    public PPTextMesh value;
    public PPButtonBase hintButton;

    public abstract void Configure( HeroPopup popup );
    public abstract void Refresh();

    public abstract string GetTooltip();
}
