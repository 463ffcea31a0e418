/*
 * Main menu setup for product 1. ConfigureSpecial crops the background's UV area to the camera
 * aspect, scales backgroundItems to the background dimension that fills the screen, enables the
 * background, and routes the settings button to a handler that spawns the settings popup.
 */
using Braveland;
using UnityEngine;

namespace Braveland.Book2
{
	public class MainMenuScreen : global::MainMenuScreen
	{
		public Transform backgroundItems;
		public MainMenuSettingsPopup settingsPopup;
		
		protected override void ConfigureSpecial()
		{
			Braveland.GameData.ProductsManager.CurrentProductId = 1;
			
			Camera camera = PPGraphicsCore.current.camera;
			float aspect = camera.aspect;
			Vector2 bgSize = background.size;
			float bgAspect = bgSize.x / bgSize.y;
			
			// Full view height in world units for an orthographic camera; width follows from the
			// aspect.
			float height = 2f * camera.orthographicSize;
			float width = aspect * height;
			
			if (aspect > bgAspect)
			{
				float scale = bgAspect / aspect;
				background.uvArea = new Rect(0.0f, 0.5f * (1f - scale), 1.0f, scale);
				// When the view is wider than the background, width fills the screen, so items
				// scale by view width over background width.
				scale = width / bgSize.x;
				backgroundItems.localScale = new Vector3(scale, scale, 1f);
			}
			else
			{
				float scale = aspect / bgAspect;
				background.uvArea = new Rect(0.5f * (1f - scale), 0.0f, scale, 1.0f);
				scale = height / bgSize.y;
				backgroundItems.localScale = new Vector3(scale, scale, 1f);
			}
			
			background.backgroundSize = new Vector2(width, height);
			background.enabled = true;
			
			settingsButton.Tap = OnSettingsTap;
		}

		private void OnSettingsTap(PPButtonBase button)
		{
			// Each tap creates a new popup instance at z 10.
			Instantiate(settingsPopup, new Vector3(0f, 0f, 10f), Quaternion.identity);
		}
	}
}
