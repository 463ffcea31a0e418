/// <summary>
/// Generic info popup. Callers set the public title, comment, description and icon fields, and
/// OnConfigure copies them into the UI. It wraps the description at 25 with rich text, skips an
/// empty comment, and shifts the icon by -48 when iconPivotAsUnit is set. The OK button closes the
/// popup. On close, onClose is taken and cleared before it is invoked, so the callback runs at most
/// once.
/// </summary>
public class InfoPopup : Popup {
	[UnityEngine.SerializeField] protected PPButtonBase _okButton;
	[UnityEngine.SerializeField] protected UnityEngine.TextMesh _title;
	[UnityEngine.SerializeField] protected PPTextMesh _comment;
	[UnityEngine.SerializeField] protected PPTextMesh _description;
	[UnityEngine.SerializeField] protected PPSprite _image;
	[System.NonSerialized] public string title;
	[System.NonSerialized] public string comment;
	[System.NonSerialized, PPTextArea] public string description;
	[System.NonSerialized] public PPSpriteBundle iconSpriteBundle;
	[System.NonSerialized, PPSpriteProperty("@iconSpriteBundle")] public string iconSprite;
	[System.NonSerialized] public bool iconPivotAsUnit;

	public System.Action<InfoPopup> onClose;
	// Popup
	protected override void OnConfigure() {
		Utilities.SetText(this._title, this.title ?? string.Empty);
		if (this._comment && !string.IsNullOrEmpty(this.comment)) {
			this._comment.text = this.comment;
		}
		this._description.text = RalteNex.PPText.WrapRich(this.description, 25);
		this._image.ChangeBundle(this.iconSpriteBundle);
		this._image.Play(this.iconSprite);
		if (this.iconPivotAsUnit) {
			this._image.offset = new UnityEngine.Vector2(0f, -48f);
		}
		this._okButton.Tap += this.Close;
	}

	protected override void OnClose() {
		System.Action<InfoPopup> onClose = this.onClose;
		this.onClose = null;
		if (onClose != null) {
			onClose(this);
		}
	}
}
