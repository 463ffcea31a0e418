/*
 * Opening comic for Book 2. It selects product 1, starts that product's music theme and shows
 * three frames, each followed by one localized caption in its own chat. It then stops the music
 * and loads the world map. The loader is hidden only after the first frame is in place.
 */
using System.Collections;
using RalteNex;
using UnityEngine;
using Braveland.GameData;

namespace Braveland.Book2
{
	public class ComicsScreen1 : ComicsScreen
	{
		public PPTextureBundle frame1;
		public PPTextureBundle frame2;
		public PPTextureBundle frame3;

		private IEnumerator Start()
		{
			ProductsManager.CurrentProductId = 1;

			var loader = Loader.FinishLoading();
			GlobalSingleton<PPSoundManager>.current.PlayMusic(ProductsManager.CurrentProduct.MusicTheme, true);

			yield return SwitchFrame(frame1);
			yield return loader.Hide();

			var chat = OpenChat();
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.Start.1"));
			yield return chat.Close();

			yield return SwitchFrame(frame2);

			chat = OpenChat();
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.Start.2"));
			yield return chat.Close();

			yield return SwitchFrame(frame3);

			chat = OpenChat();
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.Start.3"));
			yield return chat.Close();

			GlobalSingleton<PPSoundManager>.current.StopMusic();
			Loader.LoadLevel("worldmap");
		}
	}
}
