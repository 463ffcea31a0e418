/*
 * Shows an indicator on the target tile, raised by the height of any creature standing there. It
 * reuses the indicator if it is active in the hierarchy and otherwise places an activated copy. It
 * finishes when the indicator is destroyed or when Stop drops the reference.
 */
using UnityEngine;
using RalteNex;

public class FieldTileIndicatorAnimation : AnimationBase {
	public FieldTileIndicator indicator;

	protected FieldTileIndicator _effectiveIndicator;

	public override string currentEvent {
		get { return null; }
	}

	public override bool isFinished {
		get { return !_effectiveIndicator; }
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Stop();
	}

	public override void Play() {
		if (indicator.gameObject.activeInHierarchy) {
			_effectiveIndicator = indicator;
		}
		else {
			_effectiveIndicator = (FieldTileIndicator)Instantiate(indicator);
			_effectiveIndicator.gameObject.SetActive(true);
		}
		target.AddIndicator(_effectiveIndicator, target.creature ? target.creature.creature.visualHeight : 0.0f);
	}

	/// <summary>
	/// Only forgets the indicator; it stays on the tile.
	/// </summary>
	public override void Stop() {
		_effectiveIndicator = null;
	}
}
