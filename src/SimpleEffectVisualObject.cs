/*
 * Fades an effect visual in through an opacity controller, then fades it out and destroys the
 * object. Both fades run at one full opacity per appearTime seconds.
 */
using System.Collections;
using UnityEngine;
using Braveland.Battle;

public class SimpleEffectVisualObject : EffectVisualObject {
    public PPOpacityController opacityController;
    public float appearTime;

    public override void StartVisualization(CreatureStack stack) {
        StartCoroutine("Appear");
    }

    public override void StopVisualization(CreatureStack stack) {
        // Stops a fade-in that is still running, so hiding starts from whatever opacity was
        // reached.
        StopAllCoroutines();
        StartCoroutine("Hide");
    }

    private IEnumerator Appear() {
        if (appearTime <= float.Epsilon) {
            opacityController.opacity = 1f;
            yield break;
        }

        // appearTime 0.5 gives 2 opacity per second, so a full fade takes half a second; a
        // near-zero time jumps straight to the end state.
        float opacityPerSec = 1f / appearTime;
        while (opacityController.opacity < 1f) {
            yield return null;
            opacityController.opacity += Time.deltaTime * opacityPerSec;
        }
    }

    private IEnumerator Hide() {
        if (appearTime <= float.Epsilon) {
            opacityController.opacity = 0f;
            Destroy(gameObject);
            yield break;
        }

        float opacityPerSec = 1f / appearTime;
        while (opacityController.opacity > 0f) {
            yield return null;
            opacityController.opacity -= Time.deltaTime * opacityPerSec;
        }

        Destroy(gameObject);
    }
}
