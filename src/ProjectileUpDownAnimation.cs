/*
 * Fires a projectile straight up from the owner off the top of the view, waits, then drops it
 * straight down onto the target, and only then raises finishEvent. Both legs advance by
 * projectileSpeed times the battle timer's dt and snap to their end once the distance is covered.
 * The projectile is hidden between the legs and at the end, then returned to its starting position
 * with identity rotation.
 */
using System.Collections;
using UnityEngine;

public class ProjectileUpDownAnimation : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
	
    public ProjectileBase projectile;
    public float projectileSpeed;
    public Vector2 projectileOffset;
    public Vector2 projectileTargetOffset;
    public string finishEvent = "apply";
    public float offscreenOffset;
    public float waitTime;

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
        Vector3 pos = owner.transform.position;
        pos.z = owner.tile.field.GetZForY(pos.y) - 5;
        pos.y += projectileOffset.y;
        if (owner.creature.isLookingLeft) {
            pos.x -= projectileOffset.x;
        } else {
            pos.x += projectileOffset.x;
        }
        var startY = pos.y;
        // The top height is the camera's orthographic size plus offscreenOffset, e.g. start y 1,
        // size 5 and offset 1 give a rise of 5 units.
        var targetY = Camera.main.orthographicSize + offscreenOffset;
        var distanceToTravel = targetY - startY;
        t.position = pos;
        // Rotated 90 degrees to point up; the drop uses -90.
        t.rotation = Quaternion.AngleAxis(90, Vector3.forward);
        projectile.Show();
        var travelled = 0f;
        while (true) {
            yield return null;
            travelled += projectileSpeed * time.dt;
            if (travelled >= distanceToTravel) {
                pos.y = targetY;
                t.position = pos;
                break;
            }
            pos.y = startY + travelled;
            t.position = pos;
        }
        projectile.Hide();
        var toWait = waitTime;
        for (;toWait > 0; toWait -= time.dt) {
            yield return null;
        }
        // The drop starts from the height the rise ended at, above the target's x.
        startY = pos.y;
        pos = target.transform.position;
        pos.z = owner.tile.field.GetZForY(pos.y) - 5;
        if (target.creature != null && !target.creature.isDead) {
            pos.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) {
                pos.x += projectileTargetOffset.x;
            } else {
                pos.x -= projectileTargetOffset.x;
            }
        }
        targetY = pos.y;
        pos.y = startY;
        t.position = pos;
        t.rotation = Quaternion.AngleAxis(-90, Vector3.forward);
        projectile.Show();
        // The fall distance runs from that height down to the target's adjusted y.
        distanceToTravel = startY - targetY;
        travelled = 0f;
        while (true) {
            yield return null;
            travelled += projectileSpeed * time.dt;
            if (travelled >= distanceToTravel) {
                pos.y = targetY;
                t.position = pos;
                break;
            }
            pos.y = startY - travelled;
            t.position = pos;
        }
        projectile.Hide();
        t.position = origin;
        t.rotation = Quaternion.identity;
        // finishEvent is set here and left set, not held for a single frame.
        _currentEvent=finishEvent;
        _isFinished=true;
    }
}
