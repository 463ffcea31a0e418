/*
 * Shows a health fraction, clamped to 0..1, by cropping the top sprite from the right. A value set
 * before Start is stored and is applied when Start runs.
 */
using UnityEngine;

public class CreatureHealthBar : MonoBehaviour {
	public PPCroppedSprite top;
	public PPCroppedSprite bottom;
	public PPOpacityController opacity;
	float _value;
	bool  _isStarted;
	public float value {
		get {
			return _value;
		}
		set {
			value = Mathf.Clamp01(value);
			if(value == _value) {
				return;
			}
			_value = value;
			if(!_isStarted) {
				return;
			}
			top.crop.right = Mathf.FloorToInt(top.width * (1f - _value));
			top.UpdateCrop();
		}
	}
	public void Start() {
		if(_isStarted) {
			return;
		}
		_isStarted = true;
		top.Start();
		top.crop.right = Mathf.FloorToInt(top.width * (1f - _value));
		top.UpdateCrop();
	}
}
