/*
 * Summons a stack of `creature` for the casting player on a free tile. The size comes from
 * leadership and wisdom. When summonLimit is positive, a queue keeps this spell's recent summons
 * and kills the oldest before a new one would exceed the limit. The new stack fades in through
 * this spell's IAnimation side if it has something with opacity. The tile actions then run, either
 * right after the fade or at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Braveland.GameData;
using PixelPizza;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Braveland.Book2 {
  public class SummonCreatureSpell : TargetedSpell, IAnimation {
    public Creature creature;
    public float minFactor;
    public float maxFactor;
    public float wisdomBonus;
    public int summonLimit;
    
    private IPPOpaque _opaque;
    private CreatureStack _stack;
    private Queue<CreatureStack> _summons;

    bool IAnimation.isFinished {
      // Finished once _opaque is cleared at the end of the fade.
      get { return _opaque == null; }
    }

    string IAnimation.currentEvent {
      get { return null; }
    }

    void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) {
    }

    void IAnimation.SetOwner(CreatureStack owner) {
    }

    void IAnimation.SetTarget(FieldTile tile) { 
    }

    void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) {
    }

    void IAnimation.Play() {
      StartCoroutine(AnimateOpacity());
    }

    void IAnimation.Stop() {
    }

    protected override void Apply(FieldTile target) {
      if (!target.IsFreeForCreature(creature))
        return;

      GameData.Player player = GameData.Player.Current;
      // For example factor 1.2 × leadership 20 × (1 + 0.1 × 5) = 36.
      int rand = Mathf.FloorToInt(Random.Range(minFactor, maxFactor) * player.GetAttributeValue(PlayerAttribute.Leadership) * (1F + wisdomBonus * player.GetAttributeValue(PlayerAttribute.Wisdom)));
      // Integer division by the creature's leadership cost, minimum 1: 36 / 10 gives 3, and 5 / 10
      // still gives 1.
      int quantity = Mathf.Max(1, rand / creature.metadata.leadership);
      _stack = SingletonBehaviour<BattleScene>.current.InstantiateCreature(creature, this.player, target, quantity);
      _stack.isSummoned = true;
      _stack.creature.Look(this.player.onRightSide);
      // Prefers the creature's opacity controller and falls back to its sprite; when neither
      // exists the fade is skipped.
      _opaque = _stack.creature.opacityController ? (IPPOpaque) _stack.creature.opacityController : _stack.creature.sprite;
      
      if (summonLimit > 0) {
        if (_summons != null) {
          // Trims the queue to summonLimit − 1 so the new stack fits; with a limit of 2 and two
          // summons queued, the oldest is killed. Stacks already destroyed or dead are dropped
          // without dying again.
          while (_summons.Count > summonLimit - 1) {
            CreatureStack stack = _summons.Dequeue();
            if (stack && !stack.isDead)
              stack.Die(animationSequence, null, this.player);
          }
        }      

        if (_summons == null)
          _summons = new Queue<CreatureStack>(summonLimit);
        _summons.Enqueue(_stack);
      }
      
      // With nothing to fade, tile actions run at once; otherwise they run from AnimateOpacity
      // after the fade.
      if (_opaque != null)
        animationSequence.Play(this);
      else
        SingletonBehaviour<BattleScene>.current.AnimateTileActions(_stack, animationSequence);
    }
    
    private IEnumerator AnimateOpacity() {
      // Waits at least one frame and until both texture and sound loading finish, then fades in at
      // 2 per second.
      _opaque.opacity = 0F;
      do {
        yield return null;
      } while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading);

      float step = 2F;
      while (_opaque.opacity < 1F) {
        yield return null;
        _opaque.opacity += step * Time.deltaTime;
      }
      _opaque = null;
      SingletonBehaviour<BattleScene>.current.AnimateTileActions(_stack, animationSequence);
    }
  }
}
