/*
 * Plays a tree of animations in which named events, raised by running animations or by timers,
 * start further animations and can be exposed as this chain's currentEvent. Play starts the start
 * animations through an acquired AnimationSequence and launches the Process coroutine. Process
 * checks events once per frame until the sequence reports finished and every timed event has
 * fired. Stop and ReleaseAnimationSequence end processing and release the sequence; Stop also
 * stops every animation the chain started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimationChain : AnimationBase {
	[AnimationChainStartPinsAttribute]
	public AnimationBase[] startAnimations;
	public AnimationChainEvent[] events;
	public AnimationChainTimeEvent[] timeEvents;
	public AnimationChainEventOutput[] output;
	public string pauseOnEvent = null;
	public bool destroyOnFinish;
	
	private bool _isFinished;
	private string _currentEvent;
	
	private AnimationSequence _animationSequence;
	private List<AnimationChainTimeEvent> _timeEvents;
	/// <summary>
	/// Every animation started since the last Stop, so that Stop can halt them.
	/// </summary>
	private List<IAnimation> _animations = new List<IAnimation>(2);
	
	private bool _isPlaying;
	
	public override bool isFinished {
		get { return this._isFinished; }
	}
	
	public override string currentEvent {
		get { return this._currentEvent; }
	}
	
	public override void Play () {
		if (this._animationSequence == null) {
			this._animationSequence = AnimationSequence.Acquire();
		}
		
		bool hasAnimations = false;
		if (this.startAnimations != null) {
			for (int i = 0; i < this.startAnimations.Length; ++i) {
				AnimationBase AB = GetAnimation(this.startAnimations[i]);
				if (AB != null) {
					this._animations.Add(AB);
					this._animationSequence.Play(AB, this.owner, this.target);
					hasAnimations = true;
				}
			}
		}
		
		// With nothing started and no timers, the chain is finished at once and no coroutine runs.
		if (!hasAnimations && (this.timeEvents == null || this.timeEvents.Length <= 0)) {
			this._currentEvent = null;
			this._isFinished = true;
			return;
		}
		
		this._isFinished = false;
		this.StartCoroutine("Process");
	}
	
	public override void Stop () {
		if (this._isPlaying) {
			this.StopCoroutine("Process");
			this._isPlaying = false;
		}
		
		foreach (IAnimation animation in this._animations) {
			animation.Stop();
		}
		this._animations.Clear();
		
		if (this._animationSequence != null) {
			this._animationSequence.Release();
			this._animationSequence = null;
		}
	}
	
	public override void SetAnimationSequence(AnimationSequence animationSequence) {
		base.SetAnimationSequence(animationSequence);
		
		// The passed sequence is not stored; the chain keeps its own and acquires one only if it
		// has none.
		if (this._animationSequence == null) {
			this._animationSequence = AnimationSequence.Acquire();
		}
	}
	
	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		base.ReleaseAnimationSequence(animationSequence);

		if (this._isPlaying) {
			this.StopCoroutine("Process");
			this._isPlaying = false;
		}

		if (this._animationSequence != null) {
			this._animationSequence.Release();
			this._animationSequence = null;
		}
	}
	
	private IEnumerator Process () {
		this._isPlaying = true;
		
		float currentTime = 0.0f;
		if (this.timeEvents != null && this.timeEvents.Length > 0) {
			if (this._timeEvents == null) {
				this._timeEvents = new List<AnimationChainTimeEvent>(this.timeEvents.Length);
			} else {
				this._timeEvents.Clear();
			}
			this._timeEvents.AddRange(this.timeEvents);
			// Sorted latest first, so walking the list from the end meets the earliest times first
			// and can remove fired entries by index. Example: times 0.5, 0.1 and 0.3 sort to 0.5,
			// 0.3, 0.1; at 0.35 seconds 0.1 and 0.3 fire and 0.5 waits.
			this._timeEvents.Sort(delegate(AnimationChainTimeEvent a, AnimationChainTimeEvent b) {
				if (a.time < b.time) {
					return 1;
				} if (a.time > b.time) {
					return -1;
				}
				return 0;
			});
		}
		
		do {
			// currentEvent only lasts for the frame in which its event is raised.
			this._currentEvent = null;
			
			if (this._animationSequence.ScanEvents()) {
				for (int i = 0; i < this._animationSequence.currentEvents.Count; ++i) {
					string e = this._animationSequence.currentEvents[i];
					this.ProcessEvent(e);
				}
			}
			
			if (this._timeEvents != null && this._timeEvents.Count > 0) {
				for (int i = (this._timeEvents.Count - 1); i >= 0; --i) {
					AnimationChainTimeEvent timeEvent = this._timeEvents[i];
					if (timeEvent.time > currentTime) {
						continue;
					}
					if (!string.IsNullOrEmpty(timeEvent.name)) {
						this.ProcessEvent(timeEvent.name);
					}
					this._timeEvents.RemoveAt(i);
				}
			}
			
			// Both the running animations and the pending timers must be done before the chain
			// counts as finished.
			if (this._animationSequence.CheckFinished() && (this._timeEvents == null || this._timeEvents.Count == 0)) {
				this._isFinished = true;
				this._isPlaying = false;
				if (this.destroyOnFinish) {
					Destroy(this.gameObject);
				}
				yield break;
			}
			
			// Time advances after the checks, so a timer at 0 fires on the first frame.
			currentTime += Time.deltaTime;
			yield return null;
		} while (true);
	}
	
	/// <summary>
	/// Starts the animation of every entry whose name matches, so one event can start several. The
	/// first matching output in a frame sets currentEvent, using the entry's name when its output
	/// is empty.
	/// </summary>
	private void ProcessEvent (string e) {
		if (this.events != null) {
			for (int j = 0; j < this.events.Length; ++j) {
				if (e != this.events[j].name) {
					continue;
				}
				
				AnimationBase curAnim = GetAnimation(this.events[j].animation);
				if (curAnim != null) {
					this._animations.Add(curAnim);
					this._animationSequence.Play(curAnim, this.owner, this.target);
				}
			}
		}
		
		if (this._currentEvent == null && this.output != null) {
			for (int j = 0; j < this.output.Length; ++j) {
				if (e != this.output[j].name) {
					continue;
				}
				this._currentEvent = string.IsNullOrEmpty(this.output[j].output) ? this.output[j].name : this.output[j].output;
				break;
			}
		}
	}
}

/// <summary>
/// Links an event name to the animation it starts.
/// </summary>
[System.Serializable]
public class AnimationChainEvent {
	public string name;
	public AnimationBase animation;
}

/// <summary>
/// Maps an event name to the name reported as currentEvent.
/// </summary>
[System.Serializable]
public class AnimationChainEventOutput {
	public string name;
	public string output;
}

/// <summary>
/// Raises name once time seconds have passed since Process started.
/// </summary>
[System.Serializable]
public class AnimationChainTimeEvent {
	public string name;
	public float time;
}
