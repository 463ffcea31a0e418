/*
 * Shows one spell in the wizard spell popup: its cost text, its icon animation, and the spell
 * reference that the popup's tap handlers read back. The cost is tinted with overheatColor when
 * the spell's SpellMeta has a nonzero overheat and a nonzero cast count.
 */
using UnityEngine;

namespace Braveland.Book2 {
public class WizardSpellsPopupSpell:MonoBehaviour {
	public PPOpacityController opacityController;
	public TextMesh cost;
	public PPSprite icon;
	public PPButtonBase button;
	public PPButtonBase helpButton;
    public Spell spell;
    public Color overheatColor;

	public void SetSpell(Spell spell) {
        this.spell = spell;

        cost.text = spell.GetCost().ToString();

        var meta = spell.meta as SpellMeta;
        if (meta && meta.overheat != 0 && meta.timesCasted != 0)
        {
            var tm = cost.GetComponent<PPTextMesh>();
            if (tm)
                tm.color = overheatColor;
        }

		icon.ChangeBundle(spell.iconSpriteBundle);
		icon.Play(spell.iconSprite);
	}
}

}
