/*
 * Wraps a legacy Animation component. Play can move the object to the target tile and then starts
 * the clip, and the clip reports its events and completion through Event and Finished, which
 * UnityBuiltinAnimationHelper forwards. With destroyOnStop the object is destroyed either when the
 * sequence releases it or one frame after it finishes.
 */
using UnityEngine;
using RalteNex;

public class UnityBuiltinAnimation : AnimationBase
{
	public Animation animation;
	public bool destroyOnStop;
	public bool moveToTarget;
	public CreatureStackAnimationLocation moveLocation;
	public Vector3 moveOffset;

	private bool _isFinished;
	private string _currentEvent;

	#region implemented abstract members of IAnimation

	public override string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return _isFinished;
		}
	}
	
	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		if (destroyOnStop)
		{
			Destroy(gameObject);
		}
	}

	public override void Play()
	{
		if (target != null && moveToTarget)
		{
			var t = transform;
			var pos = target.transform.position;
			// z is set 5 below the field's depth for the target's y, and then moveOffset is added.
			pos.z = target.field.GetZForY(pos.y) - 5.0f;
			pos += moveOffset;

			// For the Top location, the target creature's visualHeight is added; a height of 100
			// lifts the effect 100 units.
			if (target.creature != null && moveLocation == CreatureStackAnimationLocation.Top)
			{
				pos.y += target.creature.creature.visualHeight;
			}

			t.position = pos;
		}

		animation.Play();
	}

	public override void Stop()
	{
		animation.Stop();
	}

	#endregion

	// Supposed to be called from built-in animation
	public void Event(string name)
	{
		_currentEvent = name.IfEmpty(null);
	}

	// Supposed to be called from built-in animation
	public void Finished()
	{
		// Once set, the finished flag stays true; nothing here clears it again.
		_isFinished = true;

		if (destroyOnStop)
		{
			StartCoroutine(DestroyOnStop());
		}
	}

	System.Collections.IEnumerator DestroyOnStop()
	{
		// Wait 1 frame, so that both Event() and Finished() can be called.
		yield return null;

		Destroy(gameObject);
	}
}
