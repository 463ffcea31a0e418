/*
 * Fits the loader background to the camera. The texture's UV area is cropped around its centre so
 * its aspect matches the screen, and the quad spans the view plus one extra unit on each side.
 */
using Braveland.GameData;
using UnityEngine;
using RalteNex;

namespace Braveland.Book2
{
	public class LoaderMain : global::LoaderMain
	{
		protected override void ConfigureBackground(float newSize)
		{
			float aspect = camera.aspect;
			Vector2 bgSize = background.size;
			float bgAspect = bgSize.x / bgSize.y;

			float height = 2f * newSize + 2f;
			float width = 2f * aspect * newSize + 2f;

			// Example: a screen aspect of 2 against a 1.5 background gives scale 0.75, showing the
			// middle 75% of the height, with y starting at 0.125.
			if (aspect > bgAspect)
			{
				float scale = bgAspect / aspect;
				background.uvArea = new Rect(0.0f, 0.5f * (1f - scale), 1.0f, scale);
			}
			else
			{
				float scale = aspect / bgAspect;
				background.uvArea = new Rect(0.5f * (1f - scale), 0.0f, scale, 1.0f);
			}

			background.backgroundSize = new Vector2(width, height);
		}
	}
}
