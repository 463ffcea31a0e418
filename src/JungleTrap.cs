/*
 * Reveals a hidden field object when a creature steps on it, and decides at random whether it is a
 * trap. The object leaves its tile at once, plays a whoosh and particles, and fades its cover out
 * over half a second. If it is a trap, the trap sprite fades in, then springs with a sound and a
 * closed sprite. It damages the activator, may add an effect, and fades away. The GameObject is
 * destroyed once the particles stop.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Таинственная ловушка.
/// </summary>
[DisallowMultipleComponent]
public class JungleTrap : Activatable
{
	[SerializeField]
	PPSprite _coverSprite;
	[SerializeField]
	PPSprite _trapSprite;
	/// <summary>
	/// Спрайт, задействуемый в момент активации ловушки, который отображается поверх ловушки.
	/// </summary>
	[SerializeField, PPSpriteProperty("@_trapSprite")]
	string _trapSpriteClosed;
	[SerializeField]
	ParticleReference _particleEffect;
	/// <summary>
	/// Звук «вжух».
	/// </summary>
	[SerializeField, PPSoundAlias]
	string _wooshSound;
	[SerializeField, PPSoundAlias]
	string _springSound;
	PPSound _wooshSoundRef;
	PPSound _springSoundRef;

	/// <summary>
	/// Урон, наносимый срабатыванием ловушки.
	/// </summary>
	public ActionDamage damage;
	/// <summary>
	/// Эффект, накладываемый срабатыванием ловушки.
	/// </summary>
	public ActionEffect effect;
	/// <summary>
	/// Вероятность того , что скрытый объект является ловушкой (0 – не ловушка, 1 – точно ловушка).
	/// </summary>
	[Range(0, 1)]
	public float probability = 0.5f;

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
	public override bool markAsTarget {
		get { return false; }
	}

	/// <summary>
	/// Sound handles are requested here and released in OnDestroy.
	/// </summary>
	void Awake()
	{
		_wooshSoundRef = GlobalSingleton<PPSoundManager>.current.RequestSound(_wooshSound);
		_springSoundRef = GlobalSingleton<PPSoundManager>.current.RequestSound(_springSound);
	}

	void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_wooshSoundRef);
		_wooshSoundRef = null;
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_springSoundRef);
		_springSoundRef = null;
	}

	/// <inheritdoc />
	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		tile.DetachPlaceable(this);
		// A probability of 0 never traps and 1 always traps, with no roll in either case. At 0.5,
		// a Random.value of 0.3 makes it a trap.
		var isTrap = probability > 0 && (probability >= 1 || Random.value < probability);
		GlobalSingleton<PPSoundManager>.current.PlaySound(_wooshSoundRef);
		_particleEffect.Play();
		var time = 0f;
		while (time < 0.5f) {
			var t = time / 0.5f;
			_coverSprite.opacity = 1f - t;
			if (isTrap)
				_trapSprite.opacity = t;
			yield return null;
			time += Time.deltaTime;
		}
		_coverSprite.opacity = 0f;
		if (isTrap)
			_trapSprite.opacity = 1f;
		if (isTrap) {
			yield return new WaitForSeconds(0.5f);
			GlobalSingleton<PPSoundManager>.current.PlaySound(_springSoundRef);
			_trapSprite.Play(_trapSpriteClosed);
			Apply(animationSequence, activator);
			yield return new WaitForSeconds(0.5f);
			time = 0;
			while (time < 0.5f) {
				_trapSprite.opacity = 1f - time / 0.5f;
				yield return null;
				time += Time.deltaTime;
			}
		}
		// Waits for the particle effect to end before destroying the object, whether or not it was
		// a trap.
		while (_particleEffect.IsAlive())
			yield return null;
		Destroy(gameObject);
	}

	private void Apply(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (damage.maxValue > 0) {
			activator.TakeActionDamage(null, null, damage, 1, animationSequence);
		}
		if (effect.effect != null && effect.successPercent > 0) {
			// successPercent is compared with a roll of 0 to 99. At 30, rolls 0 through 29 apply
			// the effect. At 100 or more the roll is skipped.
			if (effect.successPercent >= 100 || effect.successPercent > Random.Range(0, 100)) {
				SingletonBehaviour<BattleScene>.current.AddEffect(effect.effect, null, activator, 1);
			}
		}
	}
}
