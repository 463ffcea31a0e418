using UnityEngine;

/// <summary>
/// A battle toggle button (help mode, health bars, speed) and the help icon over each stack: it
/// can show a selected look, and tells whether a point lies on it (for hold-to-inspect).
/// </summary>
public class HelpButton : PPSpriteButton {
	/// <summary>The look while selected; empty keeps the normal look.</summary>
	[PPSpriteProperty("@visual")]
	public string selectedSprite;
	/// <summary>Shown only while selected; may be empty.</summary>
	public PPOpacityController selectedMark;

	bool _isSelected;
	bool _normalKnown;
	string _normalSprite;

	/// <summary>Whether the button shows as switched on.</summary>
	public bool isSelected {
		get { return _isSelected; }
		set {
			if (!_normalKnown) {
				_normalSprite = NormalState;
				_normalKnown = true;
			}
			_isSelected = value;
			NormalState = value && !string.IsNullOrEmpty(selectedSprite) ? selectedSprite : _normalSprite;
			if (selectedMark != null) {
				selectedMark.opacity = value ? 1f : 0f;
			}
			if (visual != null && state == PPButtonState.Normal) {
				visual.Play(!string.IsNullOrEmpty(NormalState) ? NormalState : visual.startSprite);
			}
		}
	}

	/// <summary>Whether the world point lies on the button while it takes touches.</summary>
	public bool CheckPosition(Vector2 position) {
		return IsEnabled && gameObject.activeInHierarchy && HitTest(position);
	}
}
