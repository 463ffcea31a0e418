/*
 * Contract for components that check they can build a stack, then configure it.
 */
using UnityEngine;

public abstract class CreatureStackBuilderBase : MonoBehaviour
{
	public abstract bool Configure();
	public abstract Creature ConfigureStack(CreatureStack stack);
}
