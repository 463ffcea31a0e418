/*
 * Brings a projectile in from outside the camera view along a fixed angle and lands it on the
 * target, then raises finishEvent. Animate finds where a ray from the target leaves the view
 * rectangle and places the projectile that far out plus offscreenOffset. It then closes the
 * distance using the battle timer, with the speed growing each frame. Afterwards the projectile
 * goes back to its starting position with identity rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileOutOfScreenAnimation : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
	
    public ProjectileBase projectile;
    public float projectileSpeed;
    public float projectileAcceleration;
    public float projectileAngle;
    public bool alignRotationWithDirection = true;
    public Vector2 projectileTargetOffset;
    public string finishEvent = "apply";
    public float offscreenOffset;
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
        TimeController time = AutoSingletonBehaviour<TimeManager>.current.GetController(TimerType.BATTLE);
        
        Transform t = projectile.transform;
        Vector3 origin = t.position;
        Vector3 destination = target.transform.position;
        destination.z = target.field.GetZForY(destination.y) - 5;
        if (target.creature != null && !target.creature.isDead) {
            destination.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) {
                destination.x += projectileTargetOffset.x;
            } else {
                destination.x -= projectileTargetOffset.x;
            }
        }
        
        var angle = projectileAngle;
        // The angle is mirrored for a player not on the right side, e.g. 30 becomes 150, so the
        // projectile comes in from the other side.
        if (!BattleScene.current.currentPlayer.onRightSide) {
            angle = 180 - projectileAngle;
        }
        var _dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
        
        Camera cam = Camera.main;
        Vector3 camPos = cam.transform.position;
        
        var orthSize = cam.orthographicSize;
        var halfWidth = orthSize * cam.aspect;
        // The view rectangle is centred on the camera: orthographic size 5 and aspect 1.6 give a
        // 16 by 10 rectangle.
        var rect = new Rect(camPos.x - halfWidth, camPos.y - orthSize, 2 * halfWidth, 2 * orthSize);
        // If the ray misses the view, the step finishes at once with finishEvent set, and it stays
        // set.
        if (!PPGeometry.IntersectRayRect2D(destination, _dir, rect, out var dist)) {
            _currentEvent=finishEvent;
            _isFinished=true;
            yield break;
        }
        dist += offscreenOffset;
        t.position = destination + dist * _dir;
        if (alignRotationWithDirection) {
            t.rotation = Quaternion.Euler(0, 0, angle + 180);
        }
        projectile.Show();

        var speed = projectileSpeed;
        while (true) {
            yield return null;
            dist -= speed * time.dt;
            // Acceleration is added once per frame and is not scaled by time.
            speed += projectileAcceleration;
            // An overshoot is clamped by snapping to the destination.
            if (dist <= 0) {
                t.position = destination;
                break;
            }
            t.position = destination + dist * _dir;
        }
        
        projectile.Hide();
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;
        while (waitForProjectileToHide && projectile.isHiding) {
            yield return null;
        }
        
        t.position = origin;
        t.rotation = Quaternion.identity;
        _isFinished = true;
    }
}
