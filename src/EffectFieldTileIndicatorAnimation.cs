/*
 * Shows a configured effect indicator on the target tile, raised by the height of any creature
 * standing there. It reuses the indicator if it is active in the hierarchy and otherwise places an
 * activated copy.
 */
using UnityEngine;
using RalteNex;

public class EffectFieldTileIndicatorAnimation : AnimationBase {
	public EffectFieldTileIndicator effectIndicator;
	public bool down;
	public EffectFieldTileIndicatorType type;

	protected EffectFieldTileIndicator _effectiveIndicator;

	public override string currentEvent {
		get { return null; }
	}

	public override bool isFinished {
		// The Unity object test treats a destroyed indicator as false, so the animation finishes
		// when the indicator object is destroyed or when Stop drops the reference.
		get { return !_effectiveIndicator; }
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Stop();
	}

	public override void Play() {
		if (effectIndicator.gameObject.activeInHierarchy) {
			_effectiveIndicator = effectIndicator;
		}
		else {
			_effectiveIndicator = (EffectFieldTileIndicator)Instantiate(effectIndicator);
			_effectiveIndicator.gameObject.SetActive(true);
		}
		// Configure receives the inverse of down.
		_effectiveIndicator.Configure(!down, type);
		target.AddIndicator(_effectiveIndicator, target.creature ? target.creature.creature.visualHeight : 0.0f);
	}

	/// <summary>
	/// Only forgets the indicator; the indicator stays on the tile.
	/// </summary>
	public override void Stop() {
		_effectiveIndicator = null;
	}
}
