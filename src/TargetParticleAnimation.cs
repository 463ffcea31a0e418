/*
 * Moves a particle holder to the target tile, plays its particle systems and references there, and
 * counts as finished once none of them is alive. Releasing the sequence stops them, can destroy
 * the object, and moves it back to the position Play recorded.
 */
using UnityEngine;

public class TargetParticleAnimation : AnimationBase
{
	public ParticleSystem[] particles;
	public ParticleReference[] particleReferences;
	public bool destroyOnStop;
	public Vector2 offset;
	public string finishEvent;

	private Vector3 _origin;

	#region implemented abstract members of IAnimation

	public override string currentEvent
	{
		get
		{
			// finishEvent is reported only after every particle has died.
			return string.IsNullOrEmpty(finishEvent) || !isFinished ? null : finishEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			// With no particles at all, it counts as finished at once.
			if (particles == null && particleReferences == null)
			{
				return true;
			}

			if (particles != null)
			{
				for (var i = particles.Length - 1; i >= 0; --i)
				{
					if (particles[i].IsAlive())
					{
						return false;
					}
				}
			}

			if (particleReferences != null)
			{
				for (var i = particleReferences.Length - 1; i >= 0; --i)
				{
					if (particleReferences[i].IsAlive())
					{
						return false;
					}
				}
			}

			return true;
		}
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		if (particles != null)
		{
			for (var i = particles.Length - 1; i >= 0; --i)
			{
				particles[i].Stop();
			}
		}

		if (particleReferences != null)
		{
			for (var i = particleReferences.Length - 1; i >= 0; --i)
			{
				particleReferences[i].Stop();
			}
		}

		if (destroyOnStop)
		{
			Destroy(gameObject);
		}

		transform.position = _origin;
	}

	public override void Play()
	{
		// With no target, nothing moves or plays and the saved origin is not updated.
		if ((particles == null && particleReferences == null) || target == null)
		{
			return;
		}

		var t = target.transform.position;
		t.x += offset.x;
		t.y += offset.y;
		// The offset is applied first; z is then set 5 below the field's depth for the shifted y.
		t.z = target.field.GetZForY(t.y) - 5.0f;

		// Saved so ReleaseAnimationSequence can return the object here.
		_origin = transform.position;
		transform.position = t;

		if (particles != null)
		{
			for (var i = particles.Length - 1; i >= 0; --i)
			{
				particles[i].Play();
			}
		}

		if (particleReferences != null)
		{
			for (var i = particleReferences.Length - 1; i >= 0; --i)
			{
				particleReferences[i].Play();
			}
		}
	}

	#endregion
}
