/*
 * Throws a projectile from the owner to the target along a curve raised by height, then raises
 * finishEvent for one frame and finishes. Animate builds a control point above the midpoint and
 * derives the flight time from the straight-line length and projectileSpeed. Each frame it moves
 * the bullet with Utilities.Bezier, can aim it along BezierDerivative, and can spin it. A cloned
 * projectile is destroyed at the end; the shared one gets its position and rotation back.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class ProjectileParabolaAnimation : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
	
    public float height;
    public float lengthForHeight;
    public ProjectileBase projectile;
    public bool cloneProjectile;
    public float projectileSpeed;
    public float projectileRotation;
    public Vector2 projectileOffset;
    public bool alignRotationWithDirection = true;
    public Vector2 projectileTargetOffset;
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
        var rotation = !owner.creature.isLookingLeft ? projectileRotation : -projectileRotation;
        
        // Origin and destination are 2D, so the curve lies in x and y, and depth is set from the
        // field each frame.
        Vector2 origin = owner.transform.position;
        origin.y += projectileOffset.y;
        if (!owner.creature.isLookingLeft) {
            origin.x += projectileOffset.x;
        } else {
            origin.x -= projectileOffset.x;
        }
        Vector2 destination = target.transform.position;
        if (target.creature != null && !target.creature.isDead) {
            destination.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) {
                destination.x += projectileTargetOffset.x;
            } else {
                destination.x -= projectileTargetOffset.x;
            }
        }
        
        var _diff = destination - origin;
        var length = _diff.magnitude;
        var _height = height;
        // With lengthForHeight set, height scales inversely with distance, e.g. height 2,
        // lengthForHeight 4 and length 8 give 1.
        if (lengthForHeight > 0 && length > 0) {
            _height *= lengthForHeight / length;
        }
        var _mid = 0.5f * (origin + destination) + new Vector2(0, _height);
        // Flight time is straight-line length over speed, e.g. length 6 at speed 3 takes 2
        // seconds, whatever the height of the arc.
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
        // The starting rotation faces toward the control point.
        if (alignRotationWithDirection) {
            t.rotation = (_mid - origin).RotationRight();
        }
        Vector3 pos = origin;
        pos.z = owner.tile.field.GetZForY(pos.y) - 10;
        t.position = pos;
        _bullet.Show();
		
        for (var _time = 0f; _time < time;) {
            yield return null;
            _time += Time.deltaTime;
            var _pt = _time / time;		
            pos = Utilities.Bezier(_pt, origin, _mid, destination);
            pos.z = owner.tile.field.GetZForY(pos.y) - 10;
            t.position = pos;
            if (alignRotationWithDirection) {
                t.rotation = Utilities.BezierDerivative(_pt, origin, _mid, destination).RotationRight();
            }
            // rotation is in degrees per second, mirrored when the owner looks left, and is
            // applied on top of any direction alignment.
            if (rotation != 0) {
                t.rotation *= Quaternion.AngleAxis(rotation * Time.deltaTime, Vector3.forward);
            }
        }
        _bullet.Hide();
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;
        // With waitForProjectileToHide set, cleanup waits until the bullet reports it has finished
        // hiding.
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
