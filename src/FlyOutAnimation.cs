/*
 * Creates a copy of the fly-out prototype and hands its FlyOut component to the target tile, and
 * finishes once that copy has been destroyed.
 */
using UnityEngine;

public class FlyOutAnimation : AnimationBase {
	public GameObject flyOutPrototype;

	GameObject _flyOut;

	public override bool isFinished {
		get { return _flyOut == null; }
	}

	public override void Play() {
		_flyOut = (GameObject)Instantiate(flyOutPrototype);
		// An inactive prototype gives an inactive copy, so the copy is switched on.
		if (!flyOutPrototype.activeSelf) {
			_flyOut.SetActive(true);
		}
		target.AddFlyOut(_flyOut.GetComponent<FlyOut>());
	}
}
