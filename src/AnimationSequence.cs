/*
 * Tracks a group of animations so callers can poll them as one unit, pooled through PooledObject.
 * Play or Monitor queues an animation in the pending list, and ScanEvents and CheckFinished first
 * move pending entries into the active list. ScanEvents gathers each active animation's current
 * event, while CheckFinished drops finished ones, runs their per-animation handlers and, once
 * nothing is active, fires the whole-sequence handlers. The pending list lets handlers queue new
 * animations while the active list is being walked, and the outer loops of both methods pick those
 * up in the same call.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

public class AnimationSequence : PooledObject<AnimationSequence, System.Object> {
	List<IAnimation> _pendingAnimations;
	List<IAnimation> _activeAnimations;
	/// <summary>
	/// Refilled on every ScanEvents call; it holds events in the reverse of the active list's order
	/// because the scan walks backwards.
	/// </summary>
	List<string> _currentEvents;
	/// <summary>
	/// Per-animation finish handlers; one animation may have several, and all of them run and are
	/// removed when it finishes.
	/// </summary>
	List<KeyValuePair<IAnimation, System.Action<AnimationSequence, IAnimation>>> _finishEvents;

	event System.Action<AnimationSequence> _finished;

	public List<string> currentEvents {
		get { return _currentEvents; }
	}

	public static AnimationSequence Acquire() {
		return AcquireInternal(null);
	}

	protected override void Initialize(object data) {
		base.Initialize(data);
	}

	protected override void Cleanup() {
		// Pending sequence-level handlers run here, before the lists are cleared, so releasing a
		// sequence early still notifies its listeners.
		if (_finished != null) {
			_finished(this);
			_finished = null;
		}
		if (_pendingAnimations != null) {
			_pendingAnimations.Clear();
		}
		if (_activeAnimations != null) {
			_activeAnimations.Clear();
		}
		if (_currentEvents != null) {
			_currentEvents.Clear();
		}
	}

	/// <summary>
	/// Owner and target are set before Monitor so that SetAnimationSequence already sees them; the
	/// animation starts only after it is tracked.
	/// </summary>
	public void Play(IAnimation animation, CreatureStack owner = null, FieldTile target = null) {
		if (animation == null) {
			return;
		}
		animation.SetOwner(owner);
		animation.SetTarget(target);
		Monitor(animation);
		animation.Play();
	}

	/// <summary>
	/// Tracks an animation without starting it; use this for animations that are already running or
	/// are started elsewhere.
	/// </summary>
	public void Monitor(IAnimation animation) {
		if (animation == null) {
			return;
		}
		animation.SetAnimationSequence(this);
		if (_pendingAnimations == null) {
			_pendingAnimations = new List<IAnimation>(1);
		}
		_pendingAnimations.Add(animation);
	}

	public void Finished(IAnimation animation, System.Action<AnimationSequence, IAnimation> handler) {
		if (animation == null || handler == null) {
			return;
		}
		// A handler for an animation that is neither pending nor active is silently dropped.
		if ((_pendingAnimations == null || !_pendingAnimations.Contains(animation)) &&
		    (_activeAnimations == null || !_activeAnimations.Contains(animation))) {
			return;
		}
		if (_finishEvents == null) {
			_finishEvents = new List<KeyValuePair<IAnimation, System.Action<AnimationSequence, IAnimation>>>(2);
		}
		_finishEvents.Add(new KeyValuePair<IAnimation, System.Action<AnimationSequence, IAnimation>>(animation, handler));
	}

	public void Finished(System.Action<AnimationSequence> handler) {
		if (handler == null) {
			return;
		}
		// The active list is only ever created from the pending list, so a null pending list means
		// nothing was ever monitored; in that case, or when both lists are empty, the handler runs
		// at once and is not stored.
		if (_pendingAnimations == null || (_pendingAnimations.Count == 0 && (_activeAnimations == null || _activeAnimations.Count == 0))) {
			handler(this);
			return;
		}
		_finished += handler;
	}

	public bool ScanEvents() {
		if (_currentEvents != null) {
			_currentEvents.Clear();
		}
		bool hasEvents = false;
		int index = 0;
		// Each pass scans only entries added since the previous pass: index holds the active count
		// from the last pass, and the loop stops at it. A second pass happens only if reading
		// events queued new pending animations.
		do {
			if (_pendingAnimations != null && _pendingAnimations.Count > 0) {
				if (_activeAnimations == null) {
					_activeAnimations = new List<IAnimation>(_pendingAnimations);
				}
				else {
					_activeAnimations.AddRange(_pendingAnimations);
				}
				_pendingAnimations.Clear();
			}
			if (_activeAnimations == null) {
				// Nothing has ever been monitored, so there are no events.
				return false;
			}
			for (int i = _activeAnimations.Count - 1; i >= index; --i) {
				IAnimation animation = _activeAnimations[i];
				if (animation != null) {
					string animEvent = animation.currentEvent;
					if (animEvent != null) {
						if (_currentEvents == null) {
							_currentEvents = new List<string>(1);
						}
						_currentEvents.Add(animEvent);
						hasEvents = true;
					}
				}
			}
			index = _activeAnimations.Count;
		}
		while (_pendingAnimations != null && _pendingAnimations.Count > 0);
		return hasEvents;
	}

	/// <summary>
	/// Returns true once every tracked animation, including any queued by finish handlers during
	/// this call, has finished.
	/// </summary>
	public bool CheckFinished() {
		int index = 0;
		do {
			if (_pendingAnimations != null && _pendingAnimations.Count > 0) {
				if (_activeAnimations == null) {
					_activeAnimations = new List<IAnimation>(_pendingAnimations);
				}
				else {
					_activeAnimations.AddRange(_pendingAnimations);
				}
				_pendingAnimations.Clear();
			}
			if (_activeAnimations == null) {
				if (_finished != null) {
					_finished(this);
					_finished = null;
				}
				return true;
			}
			// Walking backwards lets RemoveAt(i) run without shifting entries that are still to be
			// visited.
			for (int i = _activeAnimations.Count - 1; i >= index; --i) {
				IAnimation animation = _activeAnimations[i];
				if (animation == null || animation.isFinished) {
					if (animation != null && _finishEvents != null && _finishEvents.Count > 0) {
						int feIndex = 0;
						// feIndex advances only when nothing is removed, so consecutive handlers
						// for the same animation are all found. A handler may call Monitor on this
						// sequence, and the outer loop then picks up the new animation.
						while (feIndex < _finishEvents.Count) {
							KeyValuePair<IAnimation, System.Action<AnimationSequence, IAnimation>> kv = _finishEvents[feIndex];
							if (kv.Key == animation) {
								if (kv.Value != null) {
									kv.Value(this, animation);
								}
								_finishEvents.RemoveAt(feIndex);
							}
							else {
								++feIndex;
							}
						}
					}
					animation.ReleaseAnimationSequence(this);
					_activeAnimations.RemoveAt(i);
				}
			}
			index = _activeAnimations.Count;
		}
		while (_pendingAnimations != null && _pendingAnimations.Count > 0);
		// Handlers left for animations that are no longer tracked are dropped once the sequence is
		// empty.
		if (_activeAnimations.Count == 0 && _finishEvents != null) {
			_finishEvents.Clear();
		}
		if (_activeAnimations.Count > 0) {
			return false;
		}
		if (_finished != null) {
			_finished(this);
			_finished = null;
		}
		return true;
	}
}
