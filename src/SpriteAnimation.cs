/*
 * A pooled IAnimation around a sprite animation cookie: Acquire takes the sprite's current cookie
 * and retains it for the life of the pooled object, and Cleanup releases it when the object
 * returns to the pool. Finishing and events come straight from the cookie, while Play, Stop,
 * SetOwner and SetTarget do nothing.
 */
using UnityEngine;
using System;

public class SpriteAnimation : RalteNex.PooledObject<SpriteAnimation, PPSpriteAnimationCookie>, IAnimation
{
	private PPSpriteAnimationCookie _cookie;

	public System.Action Finished;

	#region implemented abstract members of IAnimation

	public bool isFinished
	{
		get
		{
			// Polling is what fires Finished: the first check that sees the cookie finished calls
			// it once and clears it.
			if (_cookie.isFinished)
			{
				if (Finished != null)
				{
					Finished();
					Finished = null;
				}

				return true;
			}

			return false;
		}
	}

	public string currentEvent
	{
		get
		{
			// Only the first pending event is reported.
			return _cookie.currentEvents.Count > 0 ? _cookie.currentEvents[0] : null;
		}
	}

	#endregion

	public static SpriteAnimation Acquire(PPSprite sprite)
	{
		var cookie = sprite.GetCookie();
		// A sprite without a cookie yields null instead of an animation.
		if (cookie == null)
		{
			return null;
		}

		return AcquireInternal(cookie);
	}
	
	protected override void Initialize(PPSpriteAnimationCookie data)
	{
		_cookie = data.Retain();
	}
	
	protected override void Cleanup()
	{
		_cookie.Release();
		_cookie = null;
		Finished = null;
	}

	#region implemented abstract members of IAnimation

	/// <summary>
	/// A sequence holds its own reference, which ReleaseAnimationSequence drops.
	/// </summary>
	public void SetAnimationSequence(AnimationSequence animationSequence)
	{
		Retain();
	}

	public void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Release();
	}

	public void SetOwner(CreatureStack stack) {}

	public void SetTarget(FieldTile tile) {}

	public void Play() {}

	public void Stop() {}

    #endregion
}
