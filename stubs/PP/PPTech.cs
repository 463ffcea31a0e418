// Stand-in for the PPTech namespace of the 2D framework: Localization, PPText, PlatformUtilities
// and the string extensions, each a thin forward to the RalteNex one.
using UnityEngine;

namespace PPTech
{
	public static class Localization
	{
		public static SystemLanguage currentLocale {
			get { return RalteNex.Localization.currentLocale; }
			set { RalteNex.Localization.currentLocale = value; }
		}

		public static string GetLocaleCode(SystemLanguage locale)
		{
			return RalteNex.Localization.GetLocaleCode(locale);
		}

		public static string GetMessage(string key)
		{
			return RalteNex.Localization.GetMessage(key);
		}

		public static string GetMessageFormat(string key, params object[] args)
		{
			return RalteNex.Localization.GetMessageFormat(key, args);
		}
	}

	public static class PPText
	{
		public static bool IsNullOrWhiteSpace(string s)
		{
			return RalteNex.PPText.IsNullOrWhiteSpace(s);
		}

		public static string Wrap(string text, int width)
		{
			return RalteNex.PPText.Wrap(text, width);
		}
	}

	public static class PlatformUtilities
	{
		public static bool OpenUrl(string url)
		{
			return RalteNex.PlatformUtilities.OpenUrl(url);
		}
	}

	public static class StringExtensions
	{
		public static string IfEmpty(this string s, string fallback)
		{
			return RalteNex.StringExtensions.IfEmpty(s, fallback);
		}

		public static string IfWhiteSpace(this string s, string fallback)
		{
			return RalteNex.StringExtensions.IfWhiteSpace(s, fallback);
		}
	}
}
