using UnityEngine;

/// <summary>
/// A creature's full card, opened by holding a stack in battle: the short card plus its numbers
/// (hit points, damage of its usual attack, speed, initiative, defenses, leadership). Value fields
/// left empty on the prefab are skipped.
/// </summary>
public class UnitInfoFullPopup : UnitInfoShortPopup {
	public TextMesh hitPointsText;
	public TextMesh damageText;
	public TextMesh speedText;
	public TextMesh initiativeText;
	public TextMesh physicalDefenseText;
	public TextMesh magicalDefenseText;
	public TextMesh leadershipText;

	protected override void OnConfigure() {
		base.OnConfigure();
		Creature body = creature.creature;
		if (body != null && body.attributes != null) {
			CreatureAttributes attributes = body.attributes;
			Utilities.SetText(hitPointsText, attributes.maxHitPoints.ToString());
			Utilities.SetText(speedText, attributes.speed.ToString());
			Utilities.SetText(initiativeText, attributes.initiative.ToString());
			Utilities.SetText(physicalDefenseText, attributes.physicalDefense.ToString());
			Utilities.SetText(magicalDefenseText, attributes.magicalDefense.ToString());
		}
		if (body != null && body.defaultAction != null) {
			ActionDamage damage = body.defaultAction.GetDamageDisplayInfo();
			// e.g. "2-4", or "3" when both ends are equal.
			Utilities.SetText(damageText, damage.minValue == damage.maxValue ? damage.maxValue.ToString() : damage.minValue + "-" + damage.maxValue);
		}
		Utilities.SetText(leadershipText, creature.leadership.ToString());
	}
}
