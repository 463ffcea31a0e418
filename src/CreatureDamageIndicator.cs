/*
 * Displays a single damage value or a min-max range next to an icon, and resizes the background
 * fade and moves the icon to fit the text length. Opacity is 1 only when a positive damage was
 * set, the indicator is shown and it is active. Every public setter recomputes the opacity from
 * these flags. Callers can mark an indicator as required before SetDamage fills it in.
 */
using UnityEngine;

[SelectionBase]
public class CreatureDamageIndicator : MonoBehaviour {
	struct Config {
		public int chars;
		public float iconPos;
		public float fadeScale;
	}
	/// <summary>
	/// Entries are ordered by width. The last entry has chars 0, so the loop never selects it
	/// directly; it is reached only through the clamp, for text longer than 7 characters.
	/// </summary>
	static readonly Config[] configs = new Config[]{
		new Config { chars = 5, iconPos = -29f, fadeScale = 0.8f},
		new Config { chars = 7, iconPos = -38f, fadeScale = 1f},
		new Config { iconPos = -46f, fadeScale = 1.25f}
	};
	public PPTextMesh value;
	public Transform icon;
	public PPSprite fade;
	public PPOpacityController opacityController;
	bool _visible;
	bool _shouldShow;
	int _state; // 0 - not set, 1 - required, 2 - set
	bool _active = true;
	public bool isSet { get { return _state == 2; } }
	public bool isRequired { get { return _state > 0; } }
	public void MarkAsRequired() {
		_state = 1;
	}
	public void SetDamage(int min, int max) {
		_state = 2;
		// A max of zero or less hides the indicator but still counts as set.
		if(max <= 0) {
			_shouldShow = false;
			opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
			return;
		}
		var text = min == max
					? min.ToString()
					: min.ToString() + "-" + max.ToString();
		var length = text.Length;
		var i = 0;
		// Example: "12-15" (5 chars) picks entry 0 and "100-150" (7) picks entry 1. Longer text
		// runs the loop to 3, which the clamp turns into 2.
		for(; i < configs.Length; ++i) {
			if(length <= configs[i].chars) {
				break;
			}
		}
		i = Mathf.Clamp(i, 0, configs.Length - 1);
		fade.scale = new Vector2(configs[i].fadeScale, 1f);
		icon.transform.localPosition = new Vector3(configs[i].iconPos, 0f);
		value.text = text;
		_shouldShow = true;
		opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
	}
	public void Clear() {
		_state = 0;
		_shouldShow = false;
		_active = true;
		opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
	}
	public void Show(bool show) {
		_visible = show;
		opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
	}
	public void Activate(bool activate) {
		_active = activate;
		opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
	}
}
