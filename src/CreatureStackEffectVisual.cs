/*
 * Component base for effect visuals: whatever object StartVisualization returns is passed back to
 * StopVisualization for the same stack.
 */
using UnityEngine;

public abstract class CreatureStackEffectVisual : MonoBehaviour
{
    public abstract object StartVisualization(CreatureStack stack);

    public abstract void StopVisualization(object cookie, CreatureStack stack);
}
