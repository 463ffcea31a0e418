/*
 * Waits a delay and then reports finishEvent. The delay comes from the linked clock when one is
 * set, otherwise from time plus an optional random jitter. The DoWork coroutine counts it down
 * frame by frame.
 */
using UnityEngine;
using System.Collections;

public class DelayAnimation : AnimationBase {
	public string finishEvent;
	public DelayAccumulatorAnimation clock;
	public float time;
	public float randomDelta;

	bool _isPlaying;
	string _currentEvent;

	public override string currentEvent {
		get { return _currentEvent; }
	}

	public override bool isFinished {
		// Also true before the first Play.
		get { return !_isPlaying; }
	}

	public override void Play() {
		if (_isPlaying) {
			StopCoroutine("DoWork");
			_isPlaying = false;
		}
		StartCoroutine("DoWork");
	}

	public override void Stop() {
		if (_isPlaying) {
			StopCoroutine("DoWork");
			_currentEvent = null;
			_isPlaying = false;
		}
	}

	IEnumerator DoWork() {
		float time;
		_isPlaying = true;
		_currentEvent = null;
		if (clock != null) {
			time = clock.GetDelay();
		}
		else {
			time = this.time;
			if (randomDelta > 0.0f) {
				// Random.value lies in [0, 1], so the jitter spans ±randomDelta / 2; with time 1
				// and randomDelta 0.4 the delay falls between 0.8 and 1.2.
				time += (0.5f - Random.value) * randomDelta;
			}
		}
		while (time > 0.0f) {
			yield return null;
			time -= Time.deltaTime;
		}
		// The event stays set after finishing until the next Play or Stop.
		_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
		_isPlaying = false;
	}
}
