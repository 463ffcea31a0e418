/*
 * Message box that can be mirrored toward a corner. down and right negate the sprite's offset on
 * that axis and shift each listed transform by twice the new offset, so the transforms follow the
 * mirrored sprite. Setting the current value again does nothing.
 */
using UnityEngine;

public class BattleTutorialMessageCorner : BattleTutorialMessage {

	[SerializeField]
	protected Transform[] transforms;
	
	bool _down;
	bool _right;

	public virtual bool down {
		get {
			return _down;
		}
		set {
			if (_down == value) {
				return;
			}
			_down = value;
			
			var sprite = GetComponent<PPSprite>();
			var pos = sprite.offset;
			pos.y = -pos.y;
			sprite.offset = pos;
			
			for (int i = 0; i < transforms.Length; i++) {
				var tr = transforms[i];
				var lp = tr.localPosition;
				// Example: an offset y of 10 becomes -10, and each transform moves by -20.
				lp.y += pos.y + pos.y;
				tr.localPosition = lp;
			}
		}
	}

	public virtual bool right {
		get {
			return _right;
		}
		set {
			if (_right == value) {
				return;
			}
			_right = value;

			var sprite = GetComponent<PPSprite>();
			var pos = sprite.offset;
			pos.x = -pos.x;
			sprite.offset = pos;

			for (int i = 0; i < transforms.Length; i++) {
				var tr = transforms[i];
				var lp = tr.localPosition;
				lp.x += pos.x + pos.x;
				tr.localPosition = lp;
			}
		}
	}
}
