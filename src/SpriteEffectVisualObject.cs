/*
 * Shows an effect as a sprite. StartVisualization plays an appear animation and then a persistent
 * one. StopVisualization cancels that and fades the object out, then destroys it.
 */
using UnityEngine;
using System.Collections;
using UVector3 = UnityEngine.Vector3;

public class SpriteEffectVisualObject : EffectVisualObject {
	public PPSprite sprite;

	[PPSpriteProperty("@sprite")]
	public string appearAnimation;
	[PPSpriteProperty("@sprite")]
	public string persistentAnimation;

	public PPOpacityController opacityController;
	public float disappearTime = 0.0f;

	public override void StartVisualization(CreatureStack stack) {
		StartCoroutine("Appear");
	}
	
	public override void StopVisualization(CreatureStack stack) {
		// Stops Appear even partway through, so Hide cannot run alongside it.
		StopAllCoroutines();
		StartCoroutine("Hide");
	}

	IEnumerator Appear() {
		opacityController.opacity = 1.0f;

		sprite.Play(appearAnimation);
		PPSpriteAnimationCookie cookie = sprite.GetCookie();
		if (cookie != null) {
			// Holds the animation cookie while polling it each frame until the appear animation
			// finishes, then lets it go.
			cookie.Retain();
			while (!cookie.isFinished) {
				yield return null;
			}
			cookie.Release();
		}

		sprite.Play(persistentAnimation);
	}

	IEnumerator Hide() {
		// A disappear time at or near zero skips the fade and destroys the object at once.
		if (disappearTime <= float.Epsilon) {
			opacityController.opacity = 0.0f;
			Destroy(gameObject);
			yield break;
		}
		
		// The fade is linear. For example, disappearTime 0.5 removes 2 opacity per second, taking
		// about half a second from full opacity.
		float opacityPerSec = 1.0f / disappearTime;

		while (opacityController.opacity > 0.0f) {
			yield return null;
			opacityController.opacity -= Time.deltaTime * opacityPerSec;
		}

		Destroy(gameObject);
	}
}
