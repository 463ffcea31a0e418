/*
 * Shows the credits popup. Create instantiates the current product's credits prefab at depth z,
 * and opening makes Close the close button's only tap handler.
 */
using Braveland.GameData;
using UnityEngine;

public class CreditsPopup : Popup {
	// Properties
	[SerializeField] PPButtonBase _closeButton;
	// MonoBehaviour
	protected override void OnOpen() {
		this._closeButton.Tap = Close;
	}
	// API
	public static CreditsPopup Create(float z) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load(ProductsManager.CurrentProduct.CreditsPath), new Vector3(0f, 0f, z), Quaternion.identity);
		return go.GetComponent<CreditsPopup>();
	}
}
