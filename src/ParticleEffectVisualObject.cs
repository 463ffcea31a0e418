/*
 * Visual for an effect backed by a particle system. Starting plays it. Stopping halts emission,
 * then polls once per frame until no particle is alive or the system is gone, and only then
 * destroys the whole object.
 */
using System.Collections;
using UnityEngine;
using Braveland.Battle;

public class ParticleEffectVisualObject : EffectVisualObject {
    public ParticleSystem particles;

    public override void StartVisualization(CreatureStack stack) {
        particles.Play();
    }

    public override void StopVisualization(CreatureStack stack) {
        particles.Stop();
        StartCoroutine("MonitorDestroy");
    }

    private IEnumerator MonitorDestroy() {
        while (true) {
            if (!particles || !particles.IsAlive()) {
                Object.Destroy(gameObject);
                break;
            }

            yield return null;
        }
    }
}
