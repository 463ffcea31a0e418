/*
 * Scales one particle system's emission rate and start speed for a set time, then restores them
 * and raises finishEvent. Play starts the Animate coroutine, which saves the current values,
 * multiplies them and counts down with Time.deltaTime. Stop cancels the coroutine early and puts
 * the saved values back.
 */
using UnityEngine;
using System.Collections;

public class ParticleEmissionAnimation : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
    private bool _isPlaying;
    private float _originalRate;
    private float _originalSpeed;

    public ParticleSystem particles;
    public float time;
    public float rateFactor = 1;
    public float speedFactor = 1;
    public string finishEvent = "apply";

    public override string currentEvent => _currentEvent;

    public override bool isFinished => _isFinished;

    public override void Play ()
    {
        _isFinished = false;
        _currentEvent = null;
        // Stopping first restores the saved rate and speed, so Animate captures the unscaled
        // values again and not the already multiplied ones.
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
        particles.emissionRate = _originalRate;
        particles.startSpeed = _originalSpeed;
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Stop();
    }

    private IEnumerator Animate()
    {
        _isPlaying = true;
        _originalRate = particles.emissionRate;
        _originalSpeed = particles.startSpeed;
        particles.emissionRate *= rateFactor;
        particles.startSpeed *= speedFactor;
        // With time of zero or less the loop never yields, so the values are restored and the step
        // finishes inside the Play call.
        for (float t = time; t > 0; t -= Time.deltaTime) {
            yield return null;
        }
        particles.emissionRate = _originalRate;
        particles.startSpeed = _originalSpeed;
        _currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
        _isFinished = true;
        _isPlaying = false;
    }
}
