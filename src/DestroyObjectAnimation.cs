/*
 * Destroys its own GameObject when played, and always reports finished.
 */
using UnityEngine;

public class DestroyObjectAnimation : AnimationBase {
	public override bool isFinished {
		get { return true; }
	}

	public override void Play() {
		Destroy(gameObject);
	}
}
