/*
 * Extends the wave so that, after the usual damage, each surviving enemy stack whose creature
 * level is at most maxFearLevel may be feared. A successful fear plays the fear animation and
 * places the fear indicator on that tile.
 */
using UnityEngine;

public class ActionWaveFear : ActionWave
{
    public int maxFearLevel;
    public AnimationBase fearAnimation;
    public FieldTileIndicator fearIndicator;

    protected override void ApplyPerTarget(FieldTile tile)
    {
        base.ApplyPerTarget(tile);

        CreatureStack target = tile.creature;

        // isDead is checked again because the base damage just above may have killed the stack.
        if (target && !target.isDead && (target.creature.metadata.level <= maxFearLevel))
        {
            if (target.player != player)
            {
                if (ActionMeleeFear.ApplyFear(target, owner))
                {
                    // Добавляем индикатор.
                    AnimationBase animation = AnimationBase.GetAnimation(fearAnimation);
                    if (animation)
                        animationSequence.Play(animation, owner, tile);

                    if (fearIndicator)
                    {
                        FieldTileIndicator ind = (FieldTileIndicator)Object.Instantiate(fearIndicator);
                        tile.AddIndicator(ind, target.creature.visualHeight);
                    }
                }
            }
        }
    }
}
