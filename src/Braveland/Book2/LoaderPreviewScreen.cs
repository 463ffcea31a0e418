/*
 * Preview loader. In Awake it initializes products, keeps only the Russian locale and selects it.
 * In Start it finishes main loading, waits one frame, then loads the mainmenu level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using Braveland.GameData;

namespace Braveland.Book2
{
	public class LoaderPreviewScreen : MonoBehaviour
	{
		void Awake()
		{
			ProductsManager.Initialize();
			Localization.LoadLanguages += delegate(object sender, LoadLocalesEventArgs args)
			{
				var langs = new List<SystemLanguage>(args.locales.Keys);
				for (int i = 0; i < langs.Count; ++i) {
					if (langs[i] != SystemLanguage.Russian) {
						args.locales.Remove(langs[i]);
					}
				}
			};
			Localization.currentLocale = SystemLanguage.Russian;
		}
		
		IEnumerator Start()
		{
			Loader.FinishLoadingMain();
			yield return null;
			ProductsManager.LoadLevel("mainmenu");
		}
	}
}
