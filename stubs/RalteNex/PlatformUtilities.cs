// Stands in for RalteNex.PlatformUtilities of the RalteNex framework (platform paths and opening
// web addresses). Saves go to GAME_DATA_DIR, by default data/ under the working folder; an
// address is printed, never opened.
using System;

namespace RalteNex
{
	public static class PlatformUtilities
	{
		/// <summary>
		/// The folder of the save files, created if missing.
		/// </summary>
		public static string saveDataDirectory
		{
			get { return UnityEngine.Engine.DataDirectory; }
		}

		/// <summary>
		/// Prints the address. Web addresses count as opened; app links (fb://, vk://...) have no
		/// app to open them here, so the caller goes on to its next address.
		/// </summary>
		public static bool OpenUrl(string url)
		{
			bool web = url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
			Console.WriteLine((web ? "OpenUrl: " : "OpenUrl (no app for this link): ") + url);
			return web;
		}
	}
}
