/*
 * Runs a spell that hits a list of tiles chosen by a subclass, timing each hit to animation
 * events. The Logic coroutine plays the main animation and applies every target when its action
 * event fires. It can also start a per-target animation on each tile, whose own action event may
 * apply that tile first. Each target is applied once, and any left over are applied after the
 * animations end. Each hit deals the configured damage and applies every listed effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class MultiTargetSpell : LegacySpell
{
    public ActionDamage damage;
    public ActionEffect[] effects;
    public string perTargetAnimationTrigger;
    public AnimationBase perTargetAnimation;
    /// <summary>
    /// Reused between casts and cleared before each GetTargets call.
    /// </summary>
    private List<FieldTile> _targets;

    public override System.Collections.IEnumerator Logic(FieldTile target)
    {
        StartAction(target);
        if (_targets == null)
            _targets = new List<FieldTile>();
        else
            _targets.Clear();
        GetTargets(_targets);
        // SubTarget is a struct, so its fields are written through targets[j] directly; copying an
        // element into a local variable would lose the updates.
        SubTarget[] targets = new SubTarget[_targets.Count];
        int targetsCount = _targets.Count;

        for (int i = 0; i < targetsCount; ++i)
            targets[i].tile = _targets[i];

        bool perTileStarted = false;
        bool applyHit = false;
        bool mainFinished = false;
        bool destroyPerTarget = false;

        if (startActionAnimation != null)
        {
            animationSequence.Play(startActionAnimation, owner, targetTile);
            while (true)
            {
                if (!mainFinished)
                {
                    // Events are scanned only until both the hit and the per-target start have
                    // happened.
                    if (!applyHit || !perTileStarted)
                    {
                        if (animationSequence.ScanEvents())
                        {
                            for (int i = animationSequence.currentEvents.Count - 1; i >= 0; --i)
                            {
                                // The main action event hits every target not yet applied; the
                                // applied flag keeps a later per-target event from hitting it
                                // again.
                                if (!applyHit && animationSequence.currentEvents[i] == actionAnimationEvent)
                                {
                                    for (int j = 0; j < targetsCount; ++j)
                                    {
                                        if (!targets[j].applied)
                                        {
                                            TryApply(targets[j].tile);
                                            targets[j].applied = true;
                                        }
                                    }
                                    applyHit = true;
                                    if (perTileStarted)
                                        break;
                                }
                                if (!perTileStarted && (bool)perTargetAnimation && animationSequence.currentEvents[i] == perTargetAnimationTrigger)
                                {
                                    // When the per-target template is inactive in the hierarchy,
                                    // each per-target animation object is destroyed once it
                                    // finishes.
                                    if (!perTargetAnimation.gameObject.activeInHierarchy)
                                        destroyPerTarget = true;
                                    for (int j = 0; j < targetsCount; ++j)
                                    {
                                        AnimationSequence aniSeq = AnimationSequence.Acquire();
                                        targets[j].animation = AnimationBase.GetAnimation(perTargetAnimation);
                                        targets[j].sequence = aniSeq;
                                        // Waits before each start while textures or sounds are
                                        // loading; during these yields the rest of the loop,
                                        // including per-target tracking, does not run.
                                        while (PPTextureManager.current.isLoading || PPSoundManager.current.isLoading)
                                            yield return null;
                                        aniSeq.Play(targets[j].animation, owner, targets[j].tile);
                                    }
                                    perTileStarted = true;
                                    if (applyHit)
                                        break;
                                }
                            }
                        }
                    }
                }
                bool perTileDone = true;
                if (perTileStarted)
                {
                    for (int j = 0; j < targetsCount; ++j)
                    {
                        if (targets[j].sequence == null)
                            continue;
                        // A per-target sequence applies its own tile on its action event only if
                        // the main hit has not already done so.
                        if (!targets[j].applied && targets[j].sequence.ScanEvents())
                        {
                            for (int i = targets[j].sequence.currentEvents.Count - 1; i >= 0; --i)
                            {
                                if (targets[j].sequence.currentEvents[i] == actionAnimationEvent)
                                {
                                    TryApply(targets[j].tile);
                                    targets[j].applied = true;
                                }
                            }
                        }
                        // Finished sequences are released and cleared, so later frames skip them.
                        if (targets[j].sequence.CheckFinished())
                        {
                            targets[j].sequence.Release();
                            targets[j].sequence = null;
                            if (destroyPerTarget && targets[j].animation != null)
                                UnityEngine.Object.Destroy(targets[j].animation.gameObject);
                            targets[j].animation = null;
                        }
                        else
                            perTileDone = false;
                    }
                }
                // The loop ends only when the main sequence and every per-target sequence have
                // finished.
                if (animationSequence.CheckFinished())
                {
                    mainFinished = true;
                    if (perTileDone)
                        break;
                }
                yield return null;
            }
        }
        bool wait = false;
        // Targets never hit by an event are applied here, which is all of them when there is no
        // start animation.
        for (int j = 0; j < targetsCount; ++j)
        {
            if (!targets[j].applied)
            {
                TryApply(targets[j].tile);
                targets[j].applied = true;
                wait = true;
            }
        }
        // Late hits wait for the main sequence to finish before FinishAction.
        if (wait)
        {
            while (!animationSequence.CheckFinished())
                yield return null;
        }
        FinishAction();
    }

    protected override void Apply(FieldTile target)
    {
        if (target == null || target.creature == null)
            return;
        // Damage is dealt only when maxValue is positive, with a multiplier of 1.
        if (damage.maxValue > 0)
            target.creature.TakeActionDamage(owner, this, damage, 1, animationSequence);
        if (effects == null || effects.Length <= 0)
            return;
        foreach (ActionEffect effect in effects)
            effect.Apply(player, target.creature, owner != null ? owner.count : 1, animationSequence);
    }

    protected abstract void GetTargets(List<FieldTile> list);

    public override float GetAverageDamage(CreatureStack enemy)
    {
        DamageData damageData = CreatureStack.CalculateDamageData(enemy, owner, this, damage, 1);
        // Midpoint of the damage range, raised by half the critical percentage; for example, min
        // 10, max 20 and critical 20 give 15 × 1.1 = 16.5.
        float num = 0.5f * (damageData.minValue + damageData.maxValue);
        return (1f + damage.criticalPercent * 0.01f * 0.5f) * num;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // Casting needs no movement, so the owner's own tile is returned with distance 0.
        from = owner != null ? owner.tile : null;
        return 0;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    private struct SubTarget
    {
        public FieldTile tile;
        public AnimationSequence sequence;
        public AnimationBase animation;
        public bool applied;
    }
}
