/*
 * Shows the end screen. It saves the first save slot and reloads slot data, then plays the
 * product's music theme and loads a localized full-screen background texture sized to the
 * orthographic camera. It waits for loading, hides the loader, and on the first touch opens an
 * external web page and loads the main menu level. OnDestroy releases the texture through the
 * handle the request filled in.
 */
using UnityEngine;
using System.Collections;
using Braveland.GameData;
using PPTech;
using UVector2 = UnityEngine.Vector2;
using UVector3 = UnityEngine.Vector3;
using UVector4 = UnityEngine.Vector4;
using URect = UnityEngine.Rect;

public class DemoEndScreen : MonoBehaviour {
	public PPBackgroundArea background;
	public Camera camera;

	object textureHandle;
	
	IEnumerator Start() {
		var manager = GlobalSingletonBehaviour<SaveManager>.current;

		manager.Save(SaveManager.MakeSlotName(Save.Id, 0));
		manager.ReloadSlotData();

		string root = "DemoData/";
		string language = string.Empty;
		PPTextureStorage storage = PPTextureStorage.Full;

		Loader loader = Loader.FinishLoading();

		GlobalSingleton<PPSoundManager>.current.PlayMusic(
			ProductsManager.CurrentProduct.MusicTheme,
		    true
		);

		// The texture path is built from the demo data root and the current locale code, and the
		// request fills textureHandle for the later release.
		Texture texture = GlobalSingleton<PPTextureManager>.current.RequestTexture(
			root + "full_" + Localization.GetLocaleCode(Localization.currentLocale) + language,
			storage,
			null,
			ref textureHandle
		);
		texture.wrapMode = TextureWrapMode.Clamp;
		background.texture = texture;

		// Prepare the fullscreen rect
		float textureAspect = 1.7760416f;
		float h = 1.0f;
		// w is the fraction of the texture width that fits the screen at full height. For example,
		// when the camera aspect equals textureAspect, w is 1 and the rect covers the whole
		// texture; a narrower screen gives w below 1 and a centred crop.
		float w = camera.aspect / textureAspect;

		background.uvArea = new Rect(0.5f * (1.0f - w), 0.5f * (1.0f - h), w, h);

		background.size = new Vector2(
			2.0f * camera.orthographicSize * camera.aspect,
			2.0f * camera.orthographicSize
		);

		// uvArea.width / size.x is the UV span of one world unit. Widening the rect by that span
		// on each side and the size by 2 units extends the image one unit past every screen edge
		// at the same scale.
		float offset = background.uvArea.width / background.size.x;
		background.uvArea.x -= offset;
		background.uvArea.width += (2.0f * offset);
		background.size.x += 2.0f;
		offset = background.uvArea.height / background.size.y;
		background.uvArea.y -= offset;
		background.uvArea.height += (2.0f * offset);
		background.size.y += 2.0f;

		background.enabled = true;
		
		while (GlobalSingleton<PPTextureManager>.current.isLoading) {
			yield return null;
		}
		
		yield return loader.Hide();

		// Waits a frame before each check, then reacts to the first touch that has just begun in
		// the ground layer.
		while (true) {
			yield return null;

			PPTouchLayer.TouchesCollection touches = AutoSingletonBehaviour<PPTouchManager>.current.groundLayer.Touches;

			for (int i = 0; i < touches.Count; ++i) {
				if (touches[i].State == PPTouchState.Began) {
					PlatformUtilities.OpenUrl(@"http://www.tordevio.com/");
					yield return null;
					Loader.LoadLevel("mainmenu");
					yield break;
				}
			}
		}
	}

	void OnDestroy() {
		if (textureHandle != null) {
			GlobalSingleton<PPTextureManager>.current.ReleaseTexture(textureHandle, true);
		}
	}
}
