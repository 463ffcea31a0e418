using UnityEngine;

/// <summary>
/// What a creature stack shows under it: the creature count, or the boss mark, or nothing.
/// </summary>
public enum CreatureStackIndicationType
{
	None,
	Count,
	Boss,
}

/// <summary>
/// The signs a creature stack carries on the field (made from BattleScene's
/// creatureStackIndicationPrototype): count or boss mark, health bar, turn order, effect mark,
/// damage preview and the help icon that opens the creature's info.
/// </summary>
public class CreatureStackIndication : MonoBehaviour
{
	public PPOpacityController creatureCountOpacity;
	public PPTextMesh count;
	public PPOpacityController bossOpacity;
	public CreatureHealthBar healthBar;
	public PPTextMesh order;
	public CreatureDamageIndicator damageIndicator;
	/// <summary>
	/// Shows or hides the effect mark as a whole.
	/// </summary>
	public PPOpacityController effect;
	public PPSprite effectIcon;
	[PPSpriteProperty("@effectIcon")]
	public string positiveEffectSprite;
	[PPSpriteProperty("@effectIcon")]
	public string negativeEffectSprite;
	[PPSpriteProperty("@effectIcon")]
	public string bothEffectSprite;
	public HelpButton helpButton;
	public PPSprite helpVisual;
	/// <summary>
	/// The part laid out for a stack of the left army; it is mirrored for the right one.
	/// </summary>
	public Transform panel;

	private bool _panelKnown;
	private float _panelX;

	/// <summary>
	/// Shows the stack's count and the health of its top creature.
	/// </summary>
	public void SetCreatureInfo(CreatureStack stack)
	{
		if (!stack)
		{
			return;
		}
		if (count)
		{
			count.text = stack.count.ToString();
		}
		if (healthBar && stack.creature)
		{
			var max = stack.GetEffectiveAttributes().maxHitPoints;
			healthBar.value = max > 0 ? (float)stack.hitPoints / max : 0.0f;
		}
	}

	public void SetEffect(CreatureStackEffectIndication indication)
	{
		if (!effectIcon)
		{
			return;
		}
		string sprite = null;
		switch (indication)
		{
			case CreatureStackEffectIndication.Positive: sprite = positiveEffectSprite; break;
			case CreatureStackEffectIndication.Negative: sprite = negativeEffectSprite; break;
			case CreatureStackEffectIndication.Both: sprite = bothEffectSprite; break;
		}
		if (string.IsNullOrEmpty(sprite))
		{
			effectIcon.opacity = 0.0f;
			return;
		}
		effectIcon.opacity = 1.0f;
		effectIcon.Play(sprite);
	}

	/// <summary>
	/// Mirrors the panel for a stack of the right army (and back for the left one).
	/// </summary>
	public void SetRightSide(bool right)
	{
		if (!panel)
		{
			return;
		}
		if (!_panelKnown)
		{
			_panelKnown = true;
			_panelX = panel.localPosition.x;
		}
		var p = panel.localPosition;
		p.x = right ? -_panelX : _panelX;
		panel.localPosition = p;
	}
}
