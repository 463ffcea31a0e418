/*
 * Optional spell component whose hooks a subclass may override: by default the cost is the spell's
 * rage cost and Consume does nothing.
 */
using UnityEngine;

public abstract class SpellMeta : MonoBehaviour
{
    public virtual void Consume(Spell spell)
    {
    }
    public virtual int GetCost(Spell spell)
    {
        return spell.GetRageCost();
    }
}
