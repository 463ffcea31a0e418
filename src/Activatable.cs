using System.Collections;

/// <summary>
/// Активируемый элемент поля.
/// </summary>
public class Activatable : Placeable
{
	/// <summary>
	/// A plain activatable blocks movement; subclasses open it up.
	/// </summary>
	public override bool isPassable {
		get { return false; }
	}

	/// <summary>
	/// Если <em>true</em>, то данный объект отмечается как потенциальная цель, при выборе действий.
	/// </summary>
	public virtual bool markAsTarget {
		get { return true; }
	}

	/// <summary>
	/// Активация объекта.
	/// </summary>
	public virtual IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		// A null enumerator means activation has no animation to wait on.
		return null;
	}
}
