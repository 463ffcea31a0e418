using System.Collections;
using UnityEngine;

/// <summary>
/// Сундук.
/// </summary>
[DisallowMultipleComponent]
public class Chest : Activatable
{
	public PPSprite sprite;
	/// <summary>
	/// Спрайт, который задействуется в случае открытия сундука.
	/// </summary>
	[PPSpriteProperty("@sprite")]
	public string openedAnimation;
	/// <summary>
	/// Анимация, проигрываемая на целевом тайле, если он есть.
	/// </summary>
	public AnimationBase targetAnimation;
	/// <summary>
	/// Высота иконки с наградами над тайлом.
	/// </summary>
	public float visualHeight;
	private PPSound _openSound;
	/// <summary>
	/// Синоним звука открытия сундука.
	/// </summary>
	[PPSoundAlias]
	public string openSound;

	/// <summary>
	/// Награда из сундука.
	/// </summary>
	public BattleReward[] rewards;
	/// <summary>
	/// Эффекты, вызываемы при открытии.
	/// </summary>
	public ActionEffect[] effects;

	protected override bool canBePassedThrough {
		get { return false; }
	}

	/// <inheritdoc />
	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		// The tile is kept locally because detaching clears this.tile, yet indicators still go on
		// it.
		var tile = this.tile;
		this.tile.DetachPlaceable(this);
		sprite.Play(openedAnimation);
		GlobalSingleton<PPSoundManager>.current.PlaySound(_openSound);
		var ani = AnimationBase.GetAnimation(targetAnimation);
		if (targetAnimation) {
			animationSequence.Play(ani, activator, activator.tile);
		}
		if (rewards != null) {
			foreach (var r in rewards) {
				// Only the player's activators add rewards to the battle; gold indicators show for
				// either side.
				if (activator.player.side == PlayerSide.Player) {
					SingletonBehaviour<BattleScene>.current.AddReward(r);
				}
				if (r.gold > 0) {
					GameObject o = (GameObject)Instantiate(Resources.Load("Indicators/CoinsIndicator"));
					o.transform.GetChild(0).GetComponent<PPTextLabel>().text = r.gold.ToString();
					tile.AddIndicator(o.GetComponent<FieldTileIndicator>(), visualHeight);
				}
			}
		}
		CheckAchievements();
		ApplyEffects(animationSequence, activator);
		// A shorter wait when the opened sprite is already the start sprite, since there is no
		// opening animation to show.
		if (sprite.startSprite == openedAnimation) {
			yield return new WaitForSeconds(0.2f);
		} else {
			yield return new WaitForSeconds(1f);
		}
		// Fades over 0.5 s; opacity 2 × time runs from 1 down to 0.
		for (var time = 0.5f; time > 0f; time -= Time.deltaTime) {
			sprite.opacity = 2f * time;
			yield return null;
		}
		sprite.opacity = 0f;
		// Destroyed only once the whole sequence finishes, so effects started here keep their
		// source alive.
		animationSequence.Finished(s => Destroy(gameObject));
	}

	protected virtual void ApplyEffects(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (effects != null) {
			for (var a = 0; a < effects.Length; a++) {
				// Remaining effects are skipped once an earlier one kills the activator.
				if (activator.isDead)
					break;
				effects[a].Apply(null, activator, 1, animationSequence);
			}
		}
	}

	protected virtual void CheckAchievements()
	{
		Braveland.AchievementHelper.PickChest();
	}

	/// <summary>
	/// Sound is requested on Awake and released on destroy, so each request is paired with a
	/// release.
	/// </summary>
	private void Awake()
	{
		_openSound = GlobalSingleton<PPSoundManager>.current.RequestSound(openSound);
	}

	private void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_openSound);
		_openSound = null;
	}

	private void OnDrawGizmos()
	{
		var c = transform.position;
		Gizmos.DrawLine(c + new Vector3(-10, visualHeight, 0), c + new Vector3(10, visualHeight, 0));
	}
}
