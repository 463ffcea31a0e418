/*
 * Stops a set of particle systems and particle references, then waits until all of them have died
 * out before raising finishEvent. Play launches the Animate coroutine, which calls Stop on every
 * entry once and then polls IsAlive each frame. isFinished and currentEvent only change when that
 * poll finds nothing alive. Stop cancels the polling without marking the step finished.
 */
using UnityEngine;
using System.Collections;

public class ParticleStopAnimation : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
    private bool _isPlaying;

    public ParticleSystem[] particles;
    public ParticleReference[] particleReferences;
    public string finishEvent = "apply";

    public override string currentEvent => _currentEvent;

    public override bool isFinished => _isFinished;

    public override void Play ()
    {
        _isFinished = false;
        _currentEvent = null;
        if (_isPlaying) {
            Stop();
        }
        StartCoroutine("Animate");
    }

    public override void Stop ()
    {
        if (!_isPlaying) {
            return;
        }
        StopCoroutine("Animate");
        _isPlaying = false;
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Stop();
    }

    private IEnumerator Animate()
    {
        _isPlaying = true;
        // Both arrays are read without null checks, so each must be assigned, even if empty.
        for (int i = particles.Length - 1; i >= 0; --i) {
            particles[i].Stop();
        }
        for (int i = particleReferences.Length - 1; i >= 0; --i) {
            particleReferences[i].Stop();
        }
        while (true) {
            bool alive = false;
            for (int i = particles.Length - 1; i >= 0; --i) {
                if (particles[i].IsAlive()) {
                    alive = true;
                    break;
                }
            }
            // References are only checked once no plain system is alive, since one living entry
            // already means another frame of waiting.
            if (!alive) {
                for (int i = particleReferences.Length - 1; i >= 0; --i) {
                    if (particleReferences[i].IsAlive()) {
                        alive = true;
                        break;
                    }
                }
            }
            if (!alive) {
                break;
            }
            yield return null;
        }
        _currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
        _isFinished = true;
        _isPlaying = false;
    }
}
