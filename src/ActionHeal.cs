/*
 * Heals the creature on the target tile by a fixed value in the configured healing mode. It can
 * also spawn a heal effect object, parent it to the tile and play it in the action's animation
 * sequence. Reach depends on range: zero allows only the owner's own tile, and any other range
 * uses the shared buff distance helper.
 */
using UnityEngine;

public class ActionHeal : LegacyCreatureAction
{
    public GameObject healEffectPrototype;
    public int value;
    public CreatureStackHealing mode;

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    protected override void Apply(FieldTile target)
    {
        var creature = targetTile.creature;
        if (creature == null)
            return;

        creature.TakeHealing(owner, this, value, mode, animationSequence);

        if (healEffectPrototype != null)
        {
            var parent = targetTile.transform;
            var pos = parent.position;
            // Z is worked out from the tile's y position so the effect sorts with that row, then
            // offset by 5.
            pos.z = targetTile.field.GetZForY(pos.y) - 5;
            var effect = (GameObject) Instantiate(healEffectPrototype, pos, Quaternion.identity);
            effect.transform.parent = parent;
            animationSequence.Play(effect.GetComponent<AnimationBase>(), owner, targetTile);
        }
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // Range zero makes this a self-heal. The owner's own tile gives distance 0, and any other
        // tile gives -1 with no start tile.
        if (range == 0)
        {
            if (owner && owner.tile == tile)
            {
                from = tile;
                return 0;
            }
            from = null;
            return -1;
        }
        return ActionBuff.GetDistanceToAct(tile, owner, range, out from);
    }
}
