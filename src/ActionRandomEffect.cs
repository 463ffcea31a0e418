/*
 * A targeted action that picks one effect from items by weighted chance. It then plays the start
 * animation, waits for the hit event, applies the picked effect to the target unconditionally, and
 * finishes once the animation sequence is done.
 */
using System.Collections;
using UnityEngine;

public class ActionRandomEffect : TargetedCreatureAction
{
    public ActionEffect[] items;

    private int _currentItem;

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override IEnumerator Logic(FieldTile target)
    {
        int probabilitySum = 0;
        for (var i = 0; i < items.Length; i++)
            probabilitySum += items[i].successPercent;

        // The weights are the items' successPercent values. With weights 20, 30 and 50, a roll of
        // 0 to 19 picks the first item, 20 to 49 the second and 50 to 99 the third.
        var random = Random.Range(0, probabilitySum);

        probabilitySum = 0;
        _currentItem = 0;
        for (var i = 0; i < items.Length; i++)
        {
            _currentItem = i;
            probabilitySum += items[i].successPercent;
            if (random < probabilitySum)
                break;
        }

        StartAction(target);

        if (startActionAnimation != null)
        {
            animationSequence.Play(startActionAnimation, owner, targetTile);

            if (!string.IsNullOrEmpty(actionAnimationEvent))
            {
                // Checks once per frame until the named event appears among the sequence's current
                // events or the sequence ends. The effect then lands on that event.
                do
                {
                    if (animationSequence.ScanEvents())
                    {
                        var found = false;
                        for (var i = animationSequence.currentEvents.Count - 1; i >= 0; i--)
                        {
                            if (animationSequence.currentEvents[i] == actionAnimationEvent)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                            break;
                    }
                    yield return null;
                }
                while (!animationSequence.CheckFinished());
            }
        }

        TryApply(targetTile);

        while (!animationSequence.CheckFinished())
            yield return null;

        FinishAction();
    }

    protected override void Apply(FieldTile target)
    {
        var creature = targetTile.creature;
        if (creature == null)
            return;

        // Protects the index, for example when items is empty and _currentItem is left at 0.
        if (_currentItem >= items.Length)
            return;

        items[_currentItem].ApplyUnconditionally(player, creature, owner.count, animationSequence);
    }

    public override float GetAverageDamage(CreatureStack enemy)
    {
        // This action gives no damage estimate and always reports zero.
        float damage = 0f;
        return damage;
    }
}
