/*
 * Flies a projectile in a straight line from the owner to the target, spinning it if asked, then
 * raises finishEvent for one frame and finishes. Play cancels any running flight and cleans up its
 * bullet, then runs AnimateSkip for targets within skipRange, or Animate otherwise. With
 * cloneProjectile the projectile is a clone that is destroyed afterwards; without it the shared
 * object has its position, rotation and scale saved and restored. The _flyingBullet fields hold
 * that saved state, so CleanupBullet can undo a flight that Play or ReleaseAnimationSequence
 * interrupts.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class ProjectileAnimation : AnimationBase
{
    private bool _isFinished;
    private string _currentEvent;
    private IEnumerator _animate;
    private ProjectileBase _flyingBullet;
    private Vector3 _flyingOrigPos;
    private Quaternion _flyingOrigRot;
    private Vector3 _flyingOrigScale;

    public ProjectileBase projectile;
    public bool cloneProjectile;
    public float projectileSpeed;
    public float projectileRotation;
    public bool flipOnRotation;
    public Vector2 projectileOffset;
    public bool alignRotationWithDirection = true;
    public Vector2 projectileTargetOffset;
    public string finishEvent = "apply";
    public float startPositionOffset;
    /// <summary>
    /// A negative skipRange turns skipping off; zero or more skips the flight when GetDistance to
    /// the target is at most that value.
    /// </summary>
    public int skipRange = -1;
    public bool waitForProjectileToHide;

    public override string currentEvent => _currentEvent;
	
    public override bool isFinished => _isFinished;

    public override void Play()
    {
        if (_animate != null) {
            StopCoroutine(_animate);
            _animate = null;
        }
        CleanupBullet();
        // Skipping applies when the owner stands on the target tile or GetDistance is at most
        // skipRange, e.g. skipRange 1 skips a target at distance 1.
        if (skipRange >= 0 &&
            owner &&
            target &&
            (owner.tile == target ||
             SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.index, target.index, true) <= skipRange)) {
            _isFinished = false;
            _currentEvent = null;
            StartCoroutine(_animate = AnimateSkip());
            return;
        }
        _isFinished = false;
        _currentEvent = null;
        StartCoroutine(_animate = Animate());
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        if (_animate != null) {
            StopCoroutine(_animate);
            _animate = null;
        }
        CleanupBullet();
    }

    private void CleanupBullet()
    {
        if (_flyingBullet == null) {
            return;
        }
        if (cloneProjectile) {
            Destroy(_flyingBullet.gameObject);
        } else {
            var bt = _flyingBullet.transform;
            bt.position = _flyingOrigPos;
            bt.rotation = _flyingOrigRot;
            bt.localScale = _flyingOrigScale;
        }
        _flyingBullet = null;
    }

    /// <summary>
    /// Waits one frame, holds finishEvent for one frame so it can be read, then clears it and
    /// finishes.
    /// </summary>
    private IEnumerator AnimateSkip()
    {
        yield return null;
        _currentEvent = finishEvent;
        yield return null;
        _isFinished = true;
        _currentEvent = null;
        _animate = null;
    }
	
    private IEnumerator Animate() {
        var rotation = !owner.creature.isLookingLeft ? projectileRotation : -projectileRotation;
        
        Vector3 origin = owner.transform.position;
        origin.y += projectileOffset.y;
        if (!owner.creature.isLookingLeft) {
            origin.x += projectileOffset.x;
        } else {
            origin.x -= projectileOffset.x;
        }
        Vector3 destination = target.transform.position;
        if (target.creature != null && !target.creature.isDead) {
            destination.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) {
                destination.x += projectileTargetOffset.x;
            } else {
                destination.x -= projectileTargetOffset.x;
            }
        }
        var _dir = Vector3.zero;
        // The return value serves as the flight length, and _dir as the step per unit of progress.
        var length = (destination - origin).NormalizeV2(ref _dir);
        // The start moves forward along the path only if the offset is shorter than the path, e.g.
        // length 10 with offset 2 starts 2 units out and flies 8.
        if (startPositionOffset > 0 && startPositionOffset < length) {
            length -= startPositionOffset;
            origin += startPositionOffset * _dir;
        }
        var progress = 0f;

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
        var origScale = t.localScale;
        // Recorded before any change, so CleanupBullet can restore or destroy this bullet if the
        // flight is interrupted.
        _flyingBullet = _bullet;
        _flyingOrigPos = origPos;
        _flyingOrigRot = origRot;
        _flyingOrigScale = origScale;
        // When flying left with flipOnRotation, the x scale is mirrored and the rotation is built
        // from the direction reflected in x.
        if (_dir.x < 0 && flipOnRotation) {
            t.localScale = new Vector3(-origScale.x, origScale.y, origScale.z);
        }
        if (alignRotationWithDirection) {
            if (_dir.x < 0 && flipOnRotation) {
                t.rotation = new Vector3(-_dir.x, _dir.y, _dir.z).RotationRightV2();
            } else {
                t.rotation = _dir.RotationRightV2();
            }
        }
        var pos = origin;
        pos.z = owner.tile.field.GetZForY(pos.y) - 10;
        t.position = pos;
        _bullet.Show();
		
        while (progress < length) {
            yield return null;
            progress += projectileSpeed * Time.deltaTime;
            var _tempPos = origin + progress * _dir;
            _tempPos.z = owner.tile.field.GetZForY(_tempPos.y) - 10;
            t.position = _tempPos;
            if (rotation != 0) {
                // rotation is in degrees per second, its sign flipped when the owner looks left,
                // e.g. 360 turns the bullet once each second.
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
        // From here this coroutine does its own cleanup, so CleanupBullet no longer touches the
        // bullet.
        _flyingBullet = null;
        if (cloneProjectile) {
            Destroy(_bullet.gameObject);
        } else {
            t.position = origPos;
            t.rotation = origRot;
            t.localScale = origScale;
        }
        _isFinished = true;
        _animate = null;
    }
}
