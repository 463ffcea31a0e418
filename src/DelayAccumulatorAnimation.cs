/*
 * Acts as a shared clock for staggered delays: each GetDelay call draws a random step between
 * minDelay and maxDelay and adds it to a running total that Play resets. It always reports
 * finished and always reports signalEvent as its event.
 */
using UnityEngine;

public class DelayAccumulatorAnimation : AnimationBase {
	public string signalEvent;
	public float minDelay;
	public float maxDelay;
	public bool noInitialDelay;

	float _accumulatedDelay;

	public override string currentEvent {
		get { return signalEvent; }
	}

	public override bool isFinished {
		get { return true; }
	}

	public override void Play() {
		_accumulatedDelay = 0.0f;
	}

	public float GetDelay() {
		float time = (minDelay == maxDelay) ? maxDelay : Random.Range(minDelay, maxDelay);
		// With draws of 0.2 and then 0.3, calls return 0.2 and 0.5; with noInitialDelay they
		// return 0 and 0.2, so the first caller waits nothing.
		float delay = noInitialDelay ? _accumulatedDelay : (_accumulatedDelay + time);
		_accumulatedDelay += time;
		return delay;
	}
}
