/*
 * Runs an action as a coroutine tied to an animation. StartAction turns the owner toward the
 * target and acquires an animation sequence. Logic then plays the start animation and applies the
 * action when the named event fires, and waits for the sequence to end before FinishAction clears
 * state and releases the sequence. TryApply lets effects on both stacks and the BeforeAction hook
 * turn the action into a miss or evasion before the subclass Apply runs.
 */
using UnityEngine;
using System.Collections;

public abstract class AnimatedActionBase : ActionBase
{
    public AnimationBase actionAnimation;
    public string actionAnimationEvent;
    public bool allowMultipleApply;
    protected abstract void Apply(FieldTile target);

    public AnimationSequence animationSequence { get; protected set; }
    protected FieldTile targetTile;
    protected IAnimation startActionAnimation;

    public override IEnumerator Logic(FieldTile target)
    {
        StartAction(target);
        bool applied = false;

        if (startActionAnimation != null)
        {
            animationSequence.Play(startActionAnimation, owner, targetTile);
            while (true)
            {
                // Without allowMultipleApply the action applies once, on the first frame whose
                // events contain actionAnimationEvent. With it, each such frame applies again, at
                // most once per frame because of the break.
                if (!applied || allowMultipleApply)
                {
                    if (animationSequence.ScanEvents())
                    {
                        for (int i = animationSequence.currentEvents.Count - 1; i >= 0; i--)
                        {
                            if (animationSequence.currentEvents[i] == actionAnimationEvent)
                            {
                                // Применяем действие.
                                TryApply(target);
                                applied = true;
                                break;
                            }
                        }
                    }
                }
                if (animationSequence.CheckFinished())
                    break;

                yield return null;
            }
        }
        // This catches the case of no start animation or an event that never fired, so every run
        // calls TryApply at least once.
        if (!applied)
            TryApply(target);

        while (!animationSequence.CheckFinished())
            yield return null;

        FinishAction();
    }

    protected virtual void StartAction(FieldTile target)
    {
        targetTile = target;

        // Поворачиваем стек к врагу.
        if (owner != null && !owner.isDead)
        {
            // A positive xDiff means the target lies at a smaller x than the owner. Equal x keeps
            // the current facing.
            float xDiff = owner.tile.transform.position.x - target.transform.position.x;
            if (Mathf.Abs(xDiff) > float.Epsilon)
                owner.creature.Look(xDiff > 0.0f);
        }
        startActionAnimation = ResolveAnimation();
        animationSequence = AnimationSequence.Acquire();

        // Effects are notified after the sequence is acquired, so they can add to it.
        if (owner != null && owner.effects != null)
        {
            for (int i = 0; i < owner.effects.Count; i++)
                owner.effects[i].OnActionAnimationStart(this, animationSequence);
        }
    }

    protected virtual IAnimation ResolveAnimation()
    {
        return AnimationBase.GetAnimation(actionAnimation);
    }
	
	protected virtual void FinishAction()
    {
        startActionAnimation = null;
        targetTile = null;

        if (owner != null && !owner.isDead)
            owner.creature.SetIdle();

        animationSequence.Release();
    }

    protected virtual bool TryApply(FieldTile target)
    {
        // Owner effects run first, then target effects, then BeforeAction. Each can change state
        // through ref, so later steps see earlier results and may override them.
        ActionState state = new ActionState();

        if (target.creature)
        {
            if (owner && (owner.effects != null))
            {
                for (int i = 0; i < owner.effects.Count; i++)
                    owner.effects[i].BeforeSendAction(this, target.creature, ref state);
            }
            if (target.creature.effects != null)
            {
                for (int i = 0; i < target.creature.effects.Count; i++)
                    target.creature.effects[i].BeforeReceiveAction(owner, this, ref state);
            }
        }

        BeforeAction(target, ref state);

        // A miss or an evasion shows feedback on the target creature and skips Apply entirely.
        if (state.result == ActionResult.Miss)
        {
            if (target.creature)
                SingletonBehaviour<BattleScene>.current.ShowMiss(target.creature, animationSequence);
            return false;
        }
        if (state.result == ActionResult.Evasion)
        {
            if (target.creature)
                SingletonBehaviour<BattleScene>.current.ShowEvasion(target.creature, animationSequence);
            return false;
        }

        Apply(target);
        return true;
    }

    protected virtual void BeforeAction(FieldTile target, ref ActionState state)
    {
    }
}
