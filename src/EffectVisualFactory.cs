/*
 * Shows an effect by spawning a copy of a prototype object on the creature. StartVisualization
 * places the copy at the creature's position, raised by its visual height when onTop is set,
 * parents it to the creature and returns it as the cookie. StopVisualization takes that cookie
 * back and tells the object to stop.
 */
using UnityEngine;
using RalteNex;

public class EffectVisualFactory : CreatureStackEffectVisual
{
    public EffectVisualObject prototype;
    public bool onTop;

    public override object StartVisualization(CreatureStack stack)
    {
        var creatureTransform = stack.creature.transform;
        var position = creatureTransform.position;
        if (onTop)
        {
            position.y += stack.creature.visualHeight;
        }
        var visual = (EffectVisualObject)GameObject.Instantiate(prototype, position, Quaternion.identity);
        // Parenting makes the visual follow the creature; the world position set at instantiation
        // is kept.
        visual.transform.parent = creatureTransform;
        visual.StartVisualization(stack);
        return visual;
    }

    public override void StopVisualization(object cookie, CreatureStack stack)
    {
        // Any cookie that isn't an EffectVisualObject, including null, is ignored.
        var visual = cookie as EffectVisualObject;
        if (visual != null)
        {
            visual.StopVisualization(stack);
        }
    }
}

public abstract class EffectVisualObject : MonoBehaviour
{
    public abstract void StartVisualization(CreatureStack stack);

    public abstract void StopVisualization(CreatureStack stack);
}
