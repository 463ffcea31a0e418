/*
 * Places a trap on a free target tile. It copies trapPrototype, adds leadership-scaled damage,
 * scales it by wisdom and gives the trap to the casting player. If the copy has an opacity
 * controller, the spell registers itself as an animation that fades the trap in. The sequence
 * treats that animation as finished once the fade clears the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Braveland.GameData;
using PixelPizza;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Braveland.Book2 {
  public class SpawnTrapSpell : TargetedSpell, IAnimation {
    public Trap trapPrototype;
    public float minDamageFactor;
    public float maxDamageFactor;
    public float wisdomBonus;
    
    private PPOpacityController _opacityController;

    bool IAnimation.isFinished {
      // Reports finished once _opacityController is null, which happens when the fade ends or when
      // no controller was found.
      get { return !_opacityController; }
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
      // Occupied tiles end the cast before anything is created.
      if (!target.IsFreeFor(trapPrototype))
        return;

      GameData.Player player = GameData.Player.Current;
      int leadership = player.GetAttributeValue(PlayerAttribute.Leadership);
      Trap trap = (Trap) Instantiate(trapPrototype);
      if (trap.damage.type == ActionDamageType.None)
        trap.damage.type = ActionDamageType.Physical;
      trap.damage.minValue += Mathf.FloorToInt(minDamageFactor * leadership);
      trap.damage.maxValue += Mathf.FloorToInt(maxDamageFactor * leadership);
      // The wisdom bonus goes into damageFactor rather than into the min and max values, for
      // example 1 + 0.1 × 5 = 1.5.
      trap.damageFactor = 1F + wisdomBonus * GameData.Player.Current.GetAttributeValue(PlayerAttribute.Wisdom);
      trap.player = this.player;

      // If placement fails the copy is destroyed at once, so no stray trap object remains.
      if (!SingletonBehaviour<BattleScene>.current.PlaceObject(trap, target)) {
        Destroy(trap.gameObject);
        return;
      }
      
      trap.gameObject.SetActive(true);
      _opacityController = trap.GetComponent<PPOpacityController>();
      if (_opacityController) {
        // Hands this spell to the sequence as an IAnimation; Play then starts the fade coroutine.
        animationSequence.Play(this);
      }
    }
    
    private IEnumerator AnimateOpacity() {
      // The trap stays invisible at least one frame and until textures finish loading, then gains
      // 2 opacity per second, fully visible after about half a second.
      _opacityController.opacity = 0F;
      do {
        yield return null;
      } while (GlobalSingleton<PPTextureManager>.current.isLoading);

      float step = 2F;
      while (_opacityController.opacity < 1F) {
        yield return null;
        _opacityController.opacity += step * Time.deltaTime;
      }
      _opacityController = null;
    }
  }
}
