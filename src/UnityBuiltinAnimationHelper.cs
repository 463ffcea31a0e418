/*
 * Passes animation-clip callbacks on to the linked UnityBuiltinAnimation's Event and Finished
 * methods.
 */
using UnityEngine;

public class UnityBuiltinAnimationHelper : MonoBehaviour
{
	public UnityBuiltinAnimation animation;

	public void ReportEvent(string name)
	{
		animation.Event(name);
	}

	public void ReportFinished()
	{
		animation.Finished();
	}
}
