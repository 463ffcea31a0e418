/*
 * Sets a stack's count from this component's field, removes itself, and returns the sibling
 * Creature component.
 */
using UnityEngine;

public class CreatureStackBuilder : CreatureStackBuilderBase
{
	public int count = 0;

	public override bool Configure()
	{
		return GetComponent<Creature>() != null;
	}

	public override Creature ConfigureStack(CreatureStack stack)
	{
		stack.count = count;

		Destroy(this);

		return GetComponent<Creature>();
	}

	void OnDrawGizmos()
	{
		TextGizmo.Draw(transform.position, count.ToString());
	}
}
