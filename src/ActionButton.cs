using LitJson;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows one creature action as a button: icon, charges counter, cooldown crop with hourglass, and
/// lock and silence states.
/// </summary>
public class ActionButton : PPSpriteButton
{
	private const float CooldownContinueAnimationTime = 0.23f;
	private const float CooldownEndAnimationTime = 0.1f;

	public PPSprite icon;
	public PPSprite frame;
	public PPOpacityController innerContent;
	public PPSprite panel;
	public PPTextMesh counterText;
	public PPSprite hourglass;
	public Transform hourglassTransform;
	public PPCroppedSprite cooldown;
	public ParticleReference accent;
	public ParticleReference silence;
	[PPSpriteProperty("@frame")]
	public string frameSelectedSprite;
	[PPSpriteProperty("@frame")]
	public string frameLockedSprite;
	[PPSpriteProperty]
	public string disabledSprite;
	bool _available;

	public CreatureAction action {
		get;
		set;
	}

	public bool isSelected {
		get;
		set;
	}

	public bool isDisabled {
		get;
		set;
	}

	/// <summary>
	/// Если <em>true</em>, состояние кнопки должно изменяться при исполнении действия.
	/// </summary>
	/// <remarks>
	/// Это свойство тривиально реализовано через <see cref="ButtonBase.fireAction"/>.
	/// Если вы не уверены, что <see cref="ButtonBase.fireAction"/> всегда корректно сбрасывается, 
	/// используйте это свойство вместо <see cref="ButtonBase.fireAction"/>.
	/// Оно всегда корректно сбрасывается после каждого клика.
	/// </remarks>
	public bool fireSelect {
		get { 
			// Only true for a click that can newly select an action: the button must be available
			// and not already selected.
			return fireAction && _available && !isSelected; 
		}
	}

	/// <summary>
	/// Если <em>true</em>, состояние кнопки должно изменяться при исполнении действия.
	/// </summary>
	/// <remarks>
	/// Это свойство тривиально реализовано через <see cref="ButtonBase.fireAction"/>.
	/// Если вы не уверены, что <see cref="ButtonBase.fireAction"/> всегда корректно сбрасывается, 
	/// используйте это свойство вместо <see cref="ButtonBase.fireAction"/>.
	/// Оно всегда корректно сбрасывается после каждого клика.
	/// </remarks>
	public bool fireUnselect {
		get { 
			// Unlike fireSelect, availability is not checked, so a selected button can always be
			// deselected.
			return fireAction && isSelected; 
		}
	}

	/// <summary>
	/// Обновить состояния кнопки.
	/// </summary>
	public void Refresh(out YieldInstruction yi)
	{
		// Stays null unless an animation coroutine starts, so callers can tell whether to wait.
		yi = null;

		if (action == null) {
			// Нет действия, кнопка выключается
			frame.Play(frame.startSprite);
			innerContent.opacity = 1f;
			panel.opacity = 0f;
			counterText.opacity = 0f;
			cooldown.opacity = 0f;
			hourglass.opacity = 0f;
			icon.ChangeBundle(null);
			_available = false;
			IsEnabled = false;
			DisabledState = disabledSprite;
			// Changing DisabledState alone does not repaint a button already in the disabled
			// state.
			if (state == PPButtonState.Disabled) {
				visual.Play(DisabledState);
			}
			if (silence) {
				silence.Stop();
			}
			return;
		}

		var owner = action.player == SingletonBehaviour<BattleScene>.current.userPlayer;
		// An action with only an availability description still counts as available, so the player
		// can click it to see why it cannot be used.
		_available = owner && (action.IsAvailable() || action.HasAvailabilityDescription()) && !isDisabled;
		IsEnabled = _available;
		if (silence) {
			if (owner && !action.isLocked && !isDisabled && action.owner.GetEffectiveAttributes().custom.Bool("silence"))
			{
				silence.Play();
			} else {
				silence.Stop();
			}
		}
		if (action.isLocked && owner) {
			// Показываем кнопку как заблокированную
			frame.Play(frameLockedSprite);
			innerContent.opacity = 0f;
		} else {
			frame.Play(!isSelected || !_available ? frame.startSprite : frameSelectedSprite);
			innerContent.opacity = 1f;
			// Пытаемся показать иконку действия
			var iconSprite = !owner ? null : action.iconSprite;
			var iconBundle = !owner || action.iconSpriteBundle == null ? action.owner.creature.sprite.spriteBundle : action.iconSpriteBundle;
			if (!String.IsNullOrEmpty(iconSprite) && iconBundle != null) {
				icon.ChangeBundle(iconBundle);
				icon.Play(iconSprite);
			} else {
				icon.ChangeBundle(null);
			}
		}
		// Показываем прочие свойства
		int charges = !owner ? -1 : action.GetChargesLeft();
		if (charges == 0 || charges > 0 && _available) {
			counterText.opacity = 1f;
			counterText.text = charges.ToString();
			panel.opacity = 1f;
		} else {
			counterText.opacity = 0f;
			panel.opacity = 0f;
		}
		var cooldownValue = owner ? action.GetCooldown() : 0f;
		// With no charges left the cooldown is hidden, because the counter already shows why the
		// action is unusable.
		if (charges != 0 && cooldownValue > 0f) {
			panel.opacity = 1f;
			hourglass.opacity = 1f;
			cooldown.opacity = 1f;
			if (owner && action.shouldNotify && action.cooldownDelta > 0f) {
				yi = StartCoroutine(CooldownContinueCoroutine(cooldownValue));
			} else {
				// Crop grows as cooldown shrinks, e.g. height 64 and cooldown 0.25 gives a top
				// crop of 48 rows.
				cooldown.crop.top = Mathf.FloorToInt(cooldown.height * (1f - cooldownValue));
				cooldown.UpdateCrop();
			}
		} else if (owner && action.shouldNotify && action.cooldownDelta > 0f) {
			yi = StartCoroutine(CooldownEndCoroutine(charges));
		} else {
			hourglass.opacity = 0f;
			cooldown.opacity = 0f;
			if (owner && action.shouldNotify) {
				yi = StartCoroutine(AccentCoroutine(charges));
			}
		}
		// Cleared after reading so the same change is never animated twice.
		action.shouldNotify = false;
		DisabledState = !owner ? disabledSprite : visual.startSprite;
		if (state == PPButtonState.Disabled) {
			// Setting the new disabled state did not take effect.
			// Manually refresh it now.
			visual.Play(DisabledState);
		}
	}

	/// <summary>
	/// Корутина для анимации обновления прогресса откатывания кнопки.
	/// </summary>
	IEnumerator CooldownContinueCoroutine(float cooldownValue)
	{
		// With the speed button selected the animation time is zero, so the loop is skipped and
		// only the final state is set.
		var animationTime = !SingletonBehaviour<BattleScene>.current.speedButton.isSelected ? CooldownContinueAnimationTime : 0f;
		var time = 0f;
		var startRotation = Quaternion.AngleAxis(-180f, Vector3.forward);
		var endRotation = Quaternion.identity;
		// Starts from the previous cooldown, which is the current value plus the delta just
		// consumed.
		var startCrop = Mathf.FloorToInt(cooldown.height * (1f - cooldownValue - action.cooldownDelta));
		var endCrop = Mathf.FloorToInt(cooldown.height * (1f - cooldownValue));
		while (time < animationTime) {
			var t = time / animationTime;
			hourglassTransform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
			cooldown.crop.top = PPUtilities.LerpInt(startCrop, endCrop, t);
			cooldown.UpdateCrop();
			yield return null;
			time += Time.deltaTime;
		}
		hourglassTransform.rotation = endRotation;
		cooldown.crop.top = endCrop;
		cooldown.UpdateCrop();
	}

	/// <summary>
	/// Корутина для анимации окончания готовности кнопки.
	/// </summary>
	/// <param name="charges">Количество зарядок. Отрицательное значение указывает, что панель показывать не надо.</param>
	IEnumerator CooldownEndCoroutine(int charges)
	{
		// Fades the hourglass, fills the crop to the full height, then plays the accent; a zero
		// animation time jumps straight to the end.
		var animationTime = !SingletonBehaviour<BattleScene>.current.speedButton.isSelected ? CooldownEndAnimationTime : 0f;
		var time = 0f;
		cooldown.opacity = 1f;
		var startCrop = Mathf.FloorToInt(cooldown.height * (1f - action.cooldownDelta));
		var endCrop = Mathf.FloorToInt(cooldown.height);
		while (time < animationTime) {
			var t = time / animationTime;
			hourglass.opacity = Mathf.Lerp(1f, 0f, t);
			if (charges >= 0) {
				counterText.opacity = Mathf.Lerp(0f, 1f, t);
			} else {
				panel.opacity = Mathf.Lerp(1f, 0f, t);
			}
			cooldown.crop.top = PPUtilities.LerpInt(startCrop, endCrop, t);
			cooldown.UpdateCrop();
			yield return null;
			time += Time.deltaTime;
		}
		hourglass.opacity = 0f;
		if (charges >= 0) {
			counterText.opacity = 1f;
		} else {
			panel.opacity = 0f;
		}
		cooldown.opacity = 0f;
		if (charges != 0) {
			// Time scale is raised only for the accent and always reset to 1 when it ends.
			if (SingletonBehaviour<BattleScene>.current.speedButton.isSelected) {
				Time.timeScale = 1.7f;
			}
			accent.Play();
			while (accent.IsAlive()) {
				yield return null;
			}
			accent.Stop();
			Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// Plays the accent once the action changes without a cooldown; no accent when no charges are
	/// left.
	/// </summary>
	IEnumerator AccentCoroutine(int charges)
	{
		if (charges != 0) {
			accent.Play();
			while (accent.IsAlive()) {
				yield return null;
			}
			accent.Stop();
		}
	}
}
