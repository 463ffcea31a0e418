/*
 * Corner message with an arrow. arrowEnabled shows or hides the arrow through its opacity.
 * Flipping down or right mirrors the arrow's scale and the pulse's origin and offset on that axis,
 * calls arrowPulse.Refresh, then lets the base flip the box. Setting the current value again does
 * nothing.
 */
using UnityEngine;

public class BattleTutorialMessageArrow : BattleTutorialMessageCorner {

	[SerializeField]
	protected PPSprite arrow;

	[SerializeField]
	protected PositionPulse arrowPulse;
	
	public bool arrowEnabled {
		get {
			return arrow.opacity > 0;
		}
		set {
			arrow.opacity = value ? 1 : 0;
		}
	}

	public override bool down {
		get {
			return base.down;
		}
		set {
			if (base.down == value) {
				return;
			}
			
			var pos = arrow.scale;
			pos.y = -pos.y;
			arrow.scale = pos;

			var v = arrowPulse.origin;
			v.y = -v.y;
			arrowPulse.origin = v;

			v = arrowPulse.offset;
			v.y = -v.y;
			arrowPulse.offset = v;

			arrowPulse.Refresh();

			base.down = value;
		}
	}

	public override bool right {
		get {
			return base.right;
		}
		set {
			if (base.right == value) {
				return;
			}

			var pos = arrow.scale;
			pos.x = -pos.x;
			arrow.scale = pos;

			var v = arrowPulse.origin;
			v.x = -v.x;
			arrowPulse.origin = v;

			v = arrowPulse.offset;
			v.x = -v.x;
			arrowPulse.offset = v;

			arrowPulse.Refresh();

			base.right = value;
		}
	}
}
