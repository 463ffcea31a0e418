using UnityEngine;

/// <summary>
/// Правило обработки воздействия на активируемый элемент поля.
/// </summary>
public abstract class ActivatableApplicator : MonoBehaviour
{
	/// <summary>
	/// Every applicator on the same object is run once per activation, in GetComponents order.
	/// </summary>
	public abstract void Apply(AnimatedActivatable activatable, AnimationSequence animationSequence, CreatureStack activator);
}
