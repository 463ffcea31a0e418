/*
 * Comic sequence that selects product 1, plays its music theme and shows two frames. The first
 * frame has one localized caption; the second has four captions spoken in a row in the same chat.
 * It then stops the music, sets the main menu book ad flag and returns to the main menu. The
 * loader hides only once the first frame is shown.
 */
using System.Collections;
using UnityEngine;
using RalteNex;
using Braveland.GameData;

namespace Braveland.Book2
{
	public class ComicsScreen2 : ComicsScreen
	{
		public PPTextureBundle frame1;
		public PPTextureBundle frame2;

		private IEnumerator Start()
		{
			ProductsManager.CurrentProductId = 1;

			var loader = Loader.FinishLoading();
			GlobalSingleton<PPSoundManager>.current.PlayMusic(ProductsManager.CurrentProduct.MusicTheme, true);

			yield return SwitchFrame(frame1);
			yield return loader.Hide();

			var chat = OpenChat();
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.End1.1"));
			yield return chat.Close();

			yield return SwitchFrame(frame2);

			chat = OpenChat();
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.End1.2"));
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.End1.3"));
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.End1.4"));
			yield return chat.SpeakEmpty(Localization.GetMessage("Comics2.End1.5"));
			yield return chat.Close();

			GlobalSingleton<PPSoundManager>.current.StopMusic();
			// The flag is set before the level load, so it is already in place when the main menu
			// opens.
			MainMenuBookAd.show = true;
			Loader.LoadLevel("mainmenu");
		}
	}
}
