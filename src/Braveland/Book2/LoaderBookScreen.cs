/*
 * Loader screen that sets product id 1. Before running the base Awake, it subscribes a filter that
 * removes every loaded locale not listed in allowedLanguages.
 */
using Braveland.GameData;
using System;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

namespace Braveland.Book2
{
	public class LoaderBookScreen : global::LoaderBookScreen
	{
		public SystemLanguage[] allowedLanguages;

		protected override void Awake()
		{
			ProductsManager.CurrentProductId = 1;
			Localization.LoadLanguages += delegate(object sender, LoadLocalesEventArgs args)
			{
				// Copying the keys first lets entries be removed from args.locales without
				// iterating the collection being changed.
				var langs = new List<SystemLanguage>(args.locales.Keys);
				for (int i = 0; i < langs.Count; ++i) {
					if (Array.IndexOf(allowedLanguages, langs[i]) < 0) {
						args.locales.Remove(langs[i]);
					}
				}
			};

			base.Awake();
		}
	}
}
