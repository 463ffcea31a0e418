/*
 * Holds one spell slot in the rage popup; SetSpell stores the spell and fills the title (wrapped
 * at 10), the cost text and the icon bundle and sprite.
 */
using UnityEngine;

using RalteNex;

public class RagePopupSpell : MonoBehaviour
{
  public PPOpacityController opacityController;
  public TextMesh title;
  public TextMesh cost;
  public PPSprite icon;
  public PPButtonBase button;
  public PPButtonBase helpButton;

  public Spell spell;

  public void SetSpell(Spell spell)
  {
    this.spell = spell;

    Utilities.SetText(title, PPText.Wrap(spell.title, 10));
    cost.text = spell.GetCost().ToString();
    icon.ChangeBundle(spell.iconSpriteBundle);
    icon.Play(spell.iconSprite);
  }
}
