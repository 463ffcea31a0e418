/*
 * Throws a projectile along a raised curve between the fixed startPosition and endPosition, not
 * between owner and target, then raises finishEvent for one frame. Positions are full 3D values
 * passed to Utilities.Bezier, so depth comes from them and not from the field. Clones are
 * destroyed afterwards; a shared projectile gets its position and rotation restored.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class ProjectileParabolaAnimation2 : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
	
    public float height;
    public float lengthForHeight;
    public ProjectileBase projectile;
    public bool cloneProjectile;
    public float projectileSpeed;
    public float projectileRotation;
    public bool alignRotationWithDirection = true;
    public Vector3 startPosition;
    public Vector3 endPosition;
    public string finishEvent = "apply";
    public bool waitForProjectileToHide;

    public override string currentEvent => _currentEvent;
	
    public override bool isFinished => _isFinished;

    public override void Play()
    {
        _isFinished = false;
        _currentEvent = null;
        StartCoroutine("Animate");
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        StopCoroutine("Animate");
    }
	
    private IEnumerator Animate() {
        // Spin direction follows travel: a leftward throw negates projectileRotation.
        var rotation = endPosition.x - startPosition.x < 0 ? -projectileRotation : projectileRotation;

        var _diff = endPosition - startPosition;
        var length = _diff.LengthV2();
        var _height = height;
        // Arc height shrinks as the path grows when lengthForHeight is set, e.g. height 3,
        // lengthForHeight 2 and length 6 give 1.
        if (lengthForHeight > 0 && length > 0) {
            _height *= lengthForHeight / length;
        }
        // The control point sits above the midpoint by the adjusted height, and its z is the
        // average of the two ends.
        var _mid = 0.5f * (startPosition + endPosition) + new Vector3(0, _height, 0);
        // Duration is path length over speed, e.g. length 10 at speed 5 lasts 2 seconds.
        var time = length / projectileSpeed;

        ProjectileBase _bullet;
        if (cloneProjectile) {
            _bullet = (ProjectileBase) Instantiate(projectile);
            _bullet.gameObject.SetActive(true);
        } else {
            _bullet = projectile;
        }
		
        Transform t = _bullet.transform;
        var origPos = t.position;
        var origRot = t.rotation;
        if (alignRotationWithDirection) {
            t.rotation = (_mid - startPosition).RotationRightV2();
        }
        t.position = startPosition;
        _bullet.Show();
		
        for (var _time = 0f; _time < time;) {
            yield return null;
            // Progress is elapsed seconds over duration, passed straight into the curve as its
            // parameter.
            _time += Time.deltaTime;
            var _pt = _time / time;		
            t.position = Utilities.Bezier(_pt, startPosition, _mid, endPosition);
            if (alignRotationWithDirection) {
                t.rotation = Utilities.BezierDerivative(_pt, startPosition, _mid, endPosition).RotationRightV2();
            }
            if (rotation != 0) {
                t.rotation *= Quaternion.AngleAxis(rotation * Time.deltaTime, Vector3.forward);
            }
        }
        _bullet.Hide();
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;
        while (waitForProjectileToHide && _bullet.isHiding) {
            yield return null;
        }
        if (cloneProjectile) {
            Destroy(_bullet.gameObject);
        } else {
            t.position = origPos;
            t.rotation = origRot;
        }
        _isFinished = true;
    }
}
