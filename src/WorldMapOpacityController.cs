/*
 * Fades towards each new opacity over time instead of jumping. The setter records the clamped
 * target in _opacity and starts a single Animate coroutine, which moves the base opacity by
 * deltaTime / animationTime each frame until it matches. Before Start, or when
 * WorldMap.animateOpacity is false, values apply at once.
 */
using LitJson;
using RalteNex;
using System.Collections;
using UnityEngine;

public class WorldMapOpacityController : PPOpacityController
{
    public float animationTime = 1.0f;
    [System.NonSerialized]
    private float _opacity = 1.0f;
    private bool _animating = false;

    public override float opacity
    {
        get
        {
            if (!_started)
                return base.opacity;
            return _opacity;
        }
        set
        {
            value = Mathf.Clamp01(value);
            if (!_started || WorldMap.animateOpacity == false)
            {
                _opacity = value;
                base.opacity = value;
                return;
            }
            // A new target while a fade runs needs no new coroutine; the loop rereads _opacity
            // every frame.
            if (value == _opacity)
                return;
            _opacity = value;
            if (!_animating)
                StartCoroutine(Animate());
        }
    }

    public override void Start()
    {
        if (_started)
            return;
        base.Start();
        // Takes the current base opacity as the initial target, so the first change fades from it.
        _opacity = base.opacity;
    }

    private void OnDisable()
    {
        // Unity stops coroutines on deactivation, so the fade is no longer running.
        _animating = false;
    }

    private IEnumerator Animate()
    {
        _animating = true;
        yield return null;

        float newOpacity;
        while ((newOpacity = base.opacity) != _opacity)
        {
            // animationTime is the seconds for a full 0-to-1 fade: with 1.0 at 60 fps each step is
            // about 0.0167.
            var delta = Time.deltaTime / animationTime;

            if (newOpacity > _opacity)
            {
                newOpacity -= delta;
                // Clamps at the target so the last step never overshoots.
                if (newOpacity < _opacity)
                    newOpacity = _opacity;
            }
            else
            {
                newOpacity += delta;
                if (newOpacity > _opacity)
                    newOpacity = _opacity;
            }
            base.opacity = newOpacity;

            yield return null;
        }

        _animating = false;
    }
}
