/*
 * Brings a stack back once after its first qualifying death, with a fraction of its starting
 * count, and plays an optional animation. While the stack is resurrected, an effect built by this
 * same script adds to the cantRetaliate counter on that stack only. The effect is removed at the
 * next creature turn.
 */
using UnityEngine;
using System.Collections;
using UVector3 = UnityEngine.Vector3;
using LitJson;

public class ResurrectOnDeath : CreatureScript, ICreatureStackEffectBuilder {
	public AnimationBase resurrectAnimation;
	public float factor = 0.5f;
	
	/// <summary>
	/// Set only after a successful Resurrect, so a failed attempt can be retried on a later death.
	/// </summary>
	bool _resurrected;
	CreatureStackEffect _effect;
	
	CreatureStackEffect ICreatureStackEffectBuilder.CreateEffect() {
		return new Effect();
	}
	
	CreatureStackEffectCookie ICreatureStackEffectBuilder.CreateEffectCookie() {
		return null;
	}
	
	/// <summary>
	/// Restricts the effect to the stack this script is attached to.
	/// </summary>
	bool ICreatureStackEffectBuilder.CanAffect(CreatureStack stack) {
		return stack == base.stack;
	}
	
	public override void OnNextCreatureTurn(CreatureStack creature) {
		if (_effect != null) {
			SingletonBehaviour<BattleScene>.current.RemoveEffect(_effect);
			_effect = null;
		}
	}
	
	public override IEnumerator OnDeath(CreatureStack killer, BattlePlayer killerPlayer) {
		if (_resurrected) {
			yield break;
		}
		
		CreatureStack stack = creature.stack;
		// Mathf.RoundToInt rounds halves to the even integer. For example, startCount 7 with
		// factor 0.5 gives 3.5, which becomes 4, while startCount 1 gives 0.5, which becomes 0,
		// and so no resurrection happens.
		int newCount = Mathf.RoundToInt(stack.startCount * this.factor);
		
		if (newCount <= 0) {
			yield break;
		}
		
		if (!stack.Resurrect(newCount)) {
			yield break;
		}

		// Drops any effect still held before adding the new one, so at most one is active.
		if (_effect != null) {
			SingletonBehaviour<BattleScene>.current.RemoveEffect(_effect);
			_effect = null;
		}

		_effect = SingletonBehaviour<BattleScene>.current.AddEffect(this, stack.player, stack, 1);
		_resurrected = true;
		
		AnimationBase ani = AnimationBase.GetAnimation(resurrectAnimation);
		
		if (ani) {
			// The sequence is polled every frame until it finishes, then released and the creature
			// returned to idle.
			AnimationSequence aniSeq = AnimationSequence.Acquire();
			aniSeq.Play(ani, stack, stack.tile);
			while (!aniSeq.CheckFinished()) {
				yield return null;
			}
			
			aniSeq.Release();
			stack.creature.SetIdle();
		}
	}
	
	private class Effect : CreatureStackEffect {
		public override string id { get { return null; } }
		
		public override bool isActive { get { return true; } }
		
		public override CreatureStackEffectType type { get { return CreatureStackEffectType.Mechanics; } }
		
		public override CreatureStackEffectIndication GetIndication() {
			return CreatureStackEffectIndication.None;
		}
		
		public override void Affect(CreatureAttributes attributes) {
			// Increments the counter instead of setting it, so other sources of cantRetaliate
			// stack with this one.
			attributes.custom["cantRetaliate"] = ((JValue) attributes.custom).Int("cantRetaliate") + 1;
		}
	}
}
