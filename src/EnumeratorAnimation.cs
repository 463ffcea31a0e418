/*
 * Pooled adapter that lets a coroutine enumerator be tracked by an AnimationSequence. It counts as
 * finished once the wrapped enumerator is exhausted or Stop clears it. Play does nothing, so
 * something else must drive it as an IEnumerator, for example by starting it as a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;

public class EnumeratorAnimation : PooledObject<EnumeratorAnimation, IEnumerator>, IEnumerator, IAnimation {
	IEnumerator _enumerator;

	public static EnumeratorAnimation Acquire(IEnumerator enumerator) {
		// A null enumerator yields no instance, which Play and Monitor on AnimationSequence both
		// ignore.
		if (enumerator == null) {
			return null;
		}
		return AcquireInternal(enumerator);
	}

	protected override void Initialize(IEnumerator data) {
		_enumerator = data;
	}

	protected override void Cleanup() {
		this._enumerator = null;
	}

	#region IAnimation

	void IAnimation.Stop() {
		// After Stop, the next MoveNext returns false, which ends a coroutine driving this object.
		_enumerator = null;
	}

	#endregion

	#region IEnumerator

	bool IEnumerator.MoveNext() {
		if (_enumerator == null) {
			return false;
		}
		if (!_enumerator.MoveNext()) {
			_enumerator = null;
			return false;
		}
		return true;
	}

	void IEnumerator.Reset() {
		if (_enumerator != null) {
			_enumerator.Reset();
		}
	}

	object IEnumerator.Current {
		get {
			return _enumerator == null ? null : _enumerator.Current;
		}
	}

	#endregion

	#region IAnimation

	public bool isFinished {
		get { return _enumerator == null; }
	}

	public string currentEvent {
		get { return null; }
	}

	public void SetAnimationSequence(AnimationSequence animationSequence) {
		// Each sequence that tracks this object holds a pool reference, which
		// ReleaseAnimationSequence gives back when CheckFinished drops it.
		Retain();
	}

	public void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Release();
	}

	public void SetOwner(CreatureStack stack) {
	}

	public void SetTarget(FieldTile tile) {
	}

	public void Play() {
	}

	#endregion
}
