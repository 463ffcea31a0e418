/*
 * Plays a group of particle systems and particle references as one animation step, and can first
 * move itself onto the target's position. isFinished checks every entry each time it is read, so
 * the step stays unfinished while any entry is still alive. currentEvent is always null, so this
 * step raises no events. Stop halts every entry and, when destroyOnStop is set, destroys the whole
 * GameObject; ReleaseAnimationSequence goes through the same Stop.
 */
using UnityEngine;

public class ParticleAnimation : AnimationBase
{
    public ParticleSystem[] particles;
	public ParticleReference[] particleReferences;
    public bool destroyOnStop;

    public CreatureStackAnimationLocation moveLocation;
    public Vector3 moveOffset;
    public bool moveToTarget = true;

    public override string currentEvent => null;
	
    public override bool isFinished {
        get {
            // With neither array assigned there is nothing to wait for, so the step counts as
            // finished at once.
            if (particles == null && particleReferences == null) {
                return true;
            }
            if (particles != null) {
                for (int i = 0; i < particles.Length; ++i) {
                    if (particles[i].IsAlive()) {
                        return false;
                    }
                }
            }
            if (particleReferences != null) {
                for (int i = 0; i < particleReferences.Length; ++i) {
                    if (particleReferences[i].IsAlive()) {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Stop();
    }

    public override void Play()
    {
        if (target != null && moveToTarget) {
            Transform t = transform;
            Vector3 pos = target.transform.position;
            // Depth is taken from the field for the target's y and moved 5 units off it before
            // moveOffset is added, so moveOffset.z adds to that depth.
            pos.z = target.field.GetZForY(pos.y) - 5;
            pos += moveOffset;
            // Top raises the point by the creature's visualHeight, e.g. a target at y 2 with
            // moveOffset.y 0 and visualHeight 1.5 puts the effect at y 3.5.
            if (target.creature != null &&
                moveLocation == CreatureStackAnimationLocation.Top) {
                pos.y += target.creature.creature.visualHeight;
            }
            t.position = pos;
        }
        
        if (particles != null) {
            for (int i = 0; i < particles.Length; ++i) {
                particles[i].Play();
            }
        }
		
        if (particleReferences != null) {
            for (int i = 0; i < particleReferences.Length; ++i) {
                particleReferences[i].Play();
            }
        }
    }

    public override void Stop()
    {
        if (particles != null) {
            for (int i = 0; i < particles.Length; ++i) {
                particles[i].Stop();
            }
        }
		
        if (particleReferences != null) {
            for (int i = 0; i < particleReferences.Length; ++i) {
                particleReferences[i].Stop();
            }
        }

        if (destroyOnStop) {
            Destroy(gameObject);
        }
    }
}
