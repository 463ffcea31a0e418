using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Ловушка, взаимодействующая при наступлении на нее.
/// </summary>
/// <remarks>
/// Ловушка аннигилируется после срабатывания.
/// </remarks>
public class Trap : Activatable
{
	/// <summary>
	/// Игрок, установивший ловушку.
	/// </summary>
	public BattlePlayer player;
	public int count = 1;
	/// <summary>
	/// Множитель для урона.
	/// </summary>
	public float damageFactor = 1f;
	/// <summary>
	/// Если установлено <em>false</em>, создания, принадлежащие <see cref="player"/>, не взаимодействуют с ловушками, созданными им же.
	/// </summary>
	public bool friendlyFire = true;
	/// <summary>
	/// Урон, наносимый при срабатывании. Если 0, то не нанесения урона не происходит.
	/// </summary>
	public ActionDamage damage;
	/// <summary>
	/// Эффект, накладываемый при срабатывании. Если 0, то эффект не накладывается.
	/// </summary>
	public ActionEffect effect;
	/// <summary>
	/// Анимация срабатывания ловушки.
	/// </summary>
	public AnimationBase animation;
	/// <summary>
	/// Событие анимации <see cref="animation"/>, при котором вызовется срабатывание ловушки.
	/// </summary>
	public string animationEvent;

	/// <inheritdoc />
	public override bool isPassable {
		get { return true; }
	}

	/// <inheritdoc />
	protected override bool canBePassedThrough {
		get { return true; }
	}

	/// <inheritdoc />
	public override bool stopMovement {
		get { return true; }
	}

	/// <inheritdoc />
	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		// The trap stays on its tile when friendly fire is off and its own player steps on it.
		if (!friendlyFire && player == activator.player) {
			yield break;
		}
		tile.DetachPlaceable(this);
		var activated = false;
		var ani = AnimationBase.GetAnimation(animation);
		if (ani) {
			animationSequence.Play(ani, activator, activator.tile);
			if (String.IsNullOrEmpty(animationEvent)) {
				do {
					yield return null;
				} while (!ani.isFinished);
			} else {
				do {
					// Applied once, on the first frame the named event is current.
					if (!activated && ani.currentEvent == animationEvent) {
						activated = true;
						Apply(animationSequence, activator);
					}
					yield return null;
				} while (!ani.isFinished);
			}
		}
		// Ensures the trap fires exactly once even without an animation or a matching event.
		if (!activated) {
			activated = true;
			Apply(animationSequence, activator);
		}
		Destroy(gameObject);
	}

	private void Apply(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (damage.maxValue > 0) {
			// count scales damage alongside damageFactor.
			activator.TakeActionDamage(null, count, null, damage, damageFactor, animationSequence);
		}
		effect.Apply(null, activator, count, animationSequence);
	}
}
