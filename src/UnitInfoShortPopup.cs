using RalteNex;
using UnityEngine;

/// <summary>
/// A creature's card: its picture, name, description and, when it has one, its special ability.
/// </summary>
public class UnitInfoShortPopup : Popup {
	const int WrapLength = 30;

	public PPButtonBase okButton;
	public TextMesh titleText;
	public PPTextMesh descriptionText;
	/// <summary>May be empty; shows the special ability's text.</summary>
	public PPTextMesh specialText;
	public PPSprite image;

	/// <summary>The creature shown; set before the popup starts.</summary>
	[System.NonSerialized]
	public CreatureMetadata creature;

	protected override void OnConfigure() {
		Utilities.SetText(titleText, creature.title);
		descriptionText.text = PPText.Wrap(creature.description, WrapLength);
		if (specialText) {
			string special;
			// A creature with no special ability has no text for it.
			if (Localization.TryGetMessage("Creatures." + creature.className + ".Special", out special) && !string.IsNullOrEmpty(special)) {
				specialText.text = PPText.Wrap(special, WrapLength);
				specialText.opacity = 1f;
			} else {
				specialText.text = string.Empty;
				specialText.opacity = 0f;
			}
		}
		image.ChangeBundle(creature.iconSpriteBundle);
		image.Play(creature.iconSprite);
	}

	protected override void OnOpen() {
		okButton.Tap = Close;
	}

	protected override void OnClose() {
		okButton.Tap = null;
	}
}
