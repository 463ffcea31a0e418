// Stands in for RalteNex.Localization, RalteNex.LoadLocalesEventArgs and
// RalteNex.LocalizationConfiguration of the RalteNex framework: the game's texts by key, in the
// chosen language.
//
// The texts ship with the game as one UTF-8 file a language, src/Localization/<Language>.txt
// (the file name is a UnityEngine.SystemLanguage name, e.g. English.txt, Russian.txt), one
// "Key = text" a line; "\n" in a text is a line break, lines starting with '#' are comments. A
// table loaded with Load(name) is the file <Language>.<name>.txt beside it, if there is one. The
// folder "Localization" is looked for beside the program, in the working folder, and as
// src/Localization in the working folder or a folder above either of them.
// A key with no text reads as the key itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace RalteNex
{
	public class LoadLocalesEventArgs : EventArgs
	{
		/// <summary>
		/// The languages found, each with the path of its file. Handlers of
		/// Localization.LoadLanguages remove the ones the game does not offer.
		/// </summary>
		public Dictionary<SystemLanguage, string> locales;
	}

	public static class Localization
	{
		public const string FolderName = "Localization";
		private const string LocalePrefsKey = "RalteNex.Localization.Locale";

		private static readonly Dictionary<string, string[]> _knownLocales = new Dictionary<string, string[]>
		{
			// SystemLanguage name -> locale code, name of the language in itself.
			{ "English", new[] { "en", "English" } },
			{ "Russian", new[] { "ru", "Русский" } },
			{ "Ukrainian", new[] { "uk", "Українська" } },
			{ "Belarusian", new[] { "be", "Беларуская" } },
			{ "German", new[] { "de", "Deutsch" } },
			{ "French", new[] { "fr", "Français" } },
			{ "Spanish", new[] { "es", "Español" } },
			{ "Italian", new[] { "it", "Italiano" } },
			{ "Portuguese", new[] { "pt", "Português" } },
			{ "Polish", new[] { "pl", "Polski" } },
			{ "Czech", new[] { "cs", "Čeština" } },
			{ "Dutch", new[] { "nl", "Nederlands" } },
			{ "Turkish", new[] { "tr", "Türkçe" } },
			{ "Japanese", new[] { "ja", "日本語" } },
			{ "Korean", new[] { "ko", "한국어" } },
			{ "Chinese", new[] { "zh", "中文" } },
		};

		private static EventHandler<LoadLocalesEventArgs> _loadLanguages;
		private static Dictionary<SystemLanguage, string> _locales;
		private static bool _hasLocale;
		private static SystemLanguage _currentLocale;
		private static Dictionary<string, string> _messages = new Dictionary<string, string>();
		private static readonly List<string> _tables = new List<string>();

		/// <summary>
		/// Raised when the languages are first looked up, with every language that has a file;
		/// handlers may remove languages. A handler added later makes the next use look them up
		/// again, so it is applied too.
		/// </summary>
		public static event EventHandler<LoadLocalesEventArgs> LoadLanguages
		{
			add
			{
				_loadLanguages += value;
				_locales = null;
			}
			remove
			{
				_loadLanguages -= value;
			}
		}

		/// <summary>
		/// The language of the texts. Until one is set it is the last one chosen (kept in
		/// PlayerPrefs), else the system's, else English, else the first one found. Setting a
		/// language that has no file keeps the current one.
		/// </summary>
		public static SystemLanguage currentLocale
		{
			get
			{
				EnsureLoaded();
				return _currentLocale;
			}
			set
			{
				EnsureLoaded();
				if (!_locales.ContainsKey(value))
				{
					Debug.LogWarning("Localization: no texts for " + value + ", staying with " + _currentLocale);
					return;
				}
				PlayerPrefs.SetString(LocalePrefsKey, GetLocaleCode(value));
				PlayerPrefs.Save();
				if (value != _currentLocale)
				{
					_currentLocale = value;
					LoadMessages();
				}
			}
		}

		/// <summary>
		/// Adds the texts of the named table (file &lt;Language&gt;.&lt;table&gt;.txt), if there is one,
		/// now and after every change of language.
		/// </summary>
		public static void Load(string table)
		{
			EnsureLoaded();
			if (string.IsNullOrEmpty(table) || _tables.Contains(table))
			{
				return;
			}
			_tables.Add(table);
			LoadTable(table);
		}

		public static string GetMessage(string key)
		{
			string message;
			return TryGetMessage(key, out message) ? message : key;
		}

		public static string GetMessageFormat(string key, params object[] args)
		{
			var format = GetMessage(key);
			if (format == null || args == null || args.Length == 0)
			{
				return format;
			}
			try
			{
				return string.Format(CultureInfo.InvariantCulture, format, args);
			}
			catch (FormatException)
			{
				Debug.LogWarning("Localization: bad format in " + key);
				return format;
			}
		}

		public static bool TryGetMessage(string key, out string message)
		{
			EnsureLoaded();
			if (key != null && _messages.TryGetValue(key, out message))
			{
				return true;
			}
			message = null;
			return false;
		}

		public static bool TryGetInt(string key, out int value)
		{
			string message;
			value = 0;
			return TryGetMessage(key, out message) && int.TryParse(message.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public static bool TryGetFloat(string key, out float value)
		{
			string message;
			value = 0f;
			return TryGetMessage(key, out message) && float.TryParse(message.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// The two-letter code of the language ("en", "ru").
		/// </summary>
		public static string GetLocaleCode(SystemLanguage locale)
		{
			string[] known;
			if (_knownLocales.TryGetValue(locale.ToString(), out known))
			{
				return known[0];
			}
			var name = locale.ToString();
			return name.Length >= 2 ? name.Substring(0, 2).ToLowerInvariant() : name.ToLowerInvariant();
		}

		/// <summary>
		/// The name of the language: the text "Languages.&lt;Language&gt;" if there is one, else its
		/// name in itself.
		/// </summary>
		public static string GetLocaleName(SystemLanguage locale)
		{
			string message;
			if (TryGetMessage("Languages." + locale, out message))
			{
				return message;
			}
			string[] known;
			return _knownLocales.TryGetValue(locale.ToString(), out known) ? known[1] : locale.ToString();
		}

		/// <summary>
		/// The language of a code from GetLocaleCode (or of a SystemLanguage name); English for an
		/// unknown code.
		/// </summary>
		public static SystemLanguage ResolveCode(string code)
		{
			if (!string.IsNullOrEmpty(code))
			{
				foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
				{
					if (string.Equals(GetLocaleCode(language), code, StringComparison.OrdinalIgnoreCase))
					{
						return language;
					}
				}
				SystemLanguage parsed;
				if (Enum.TryParse(code, true, out parsed))
				{
					return parsed;
				}
			}
			return SystemLanguage.English;
		}

		private static void EnsureLoaded()
		{
			if (_locales != null)
			{
				return;
			}
			var locales = FindLocales();
			if (_loadLanguages != null)
			{
				// A handler that throws leaves the languages to be looked up again on the next use.
				var args = new LoadLocalesEventArgs { locales = locales };
				_loadLanguages(null, args);
				locales = args.locales ?? new Dictionary<SystemLanguage, string>();
			}
			_locales = locales;
			if (_locales.Count == 0)
			{
				Debug.LogWarning("Localization: no language files found; texts read as their keys");
			}
			if (!_hasLocale || !_locales.ContainsKey(_currentLocale))
			{
				_currentLocale = ChooseLocale();
				_hasLocale = true;
			}
			LoadMessages();
		}

		private static SystemLanguage ChooseLocale()
		{
			var saved = PlayerPrefs.GetString(LocalePrefsKey);
			if (!string.IsNullOrEmpty(saved) && _locales.ContainsKey(ResolveCode(saved)))
			{
				return ResolveCode(saved);
			}
			var system = LocalizationConfiguration.current != null
				? LocalizationConfiguration.current.GetSystemLanguage()
				: Application.systemLanguage;
			if (_locales.ContainsKey(system))
			{
				return system;
			}
			if (_locales.ContainsKey(SystemLanguage.English) || _locales.Count == 0)
			{
				return SystemLanguage.English;
			}
			foreach (var language in _locales.Keys)
			{
				return language;
			}
			return SystemLanguage.English;
		}

		private static Dictionary<SystemLanguage, string> FindLocales()
		{
			var locales = new Dictionary<SystemLanguage, string>();
			var folder = FindFolder();
			if (folder == null)
			{
				return locales;
			}
			foreach (var path in Directory.GetFiles(folder, "*.txt"))
			{
				var name = Path.GetFileNameWithoutExtension(path);
				SystemLanguage language;
				if (name.IndexOf('.') < 0 && Enum.TryParse(name, false, out language) && Enum.IsDefined(typeof(SystemLanguage), language))
				{
					locales[language] = path;
				}
			}
			return locales;
		}

		private static string FindFolder()
		{
			var starts = new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() };
			foreach (var start in starts)
			{
				var here = Path.Combine(start, FolderName);
				if (Directory.Exists(here))
				{
					return here;
				}
			}
			foreach (var start in starts)
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					var src = Path.Combine(dir.FullName, "src", FolderName);
					if (Directory.Exists(src))
					{
						return src;
					}
				}
			}
			return null;
		}

		private static void LoadMessages()
		{
			_messages = new Dictionary<string, string>();
			string path;
			if (_locales.TryGetValue(_currentLocale, out path))
			{
				ReadFile(path, _messages);
			}
			foreach (var table in _tables)
			{
				LoadTable(table);
			}
		}

		private static void LoadTable(string table)
		{
			string path;
			if (!_locales.TryGetValue(_currentLocale, out path))
			{
				return;
			}
			var tablePath = Path.Combine(Path.GetDirectoryName(path), _currentLocale + "." + table + ".txt");
			if (File.Exists(tablePath))
			{
				ReadFile(tablePath, _messages);
			}
		}

		private static void ReadFile(string path, Dictionary<string, string> messages)
		{
			foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
			{
				var trimmed = line.TrimStart();
				if (trimmed.Length == 0 || trimmed[0] == '#')
				{
					continue;
				}
				int equals = trimmed.IndexOf('=');
				if (equals <= 0)
				{
					continue;
				}
				var key = trimmed.Substring(0, equals).Trim();
				var text = trimmed.Substring(equals + 1).Trim();
				messages[key] = Unescape(text);
			}
		}

		private static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0)
			{
				return text;
			}
			var sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; ++i)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
				{
					char c = text[++i];
					sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
				}
				else
				{
					sb.Append(text[i]);
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Put in the first scene to decide the system language that Localization starts with (when
	/// no language was chosen before). The game derives it to override GetSystemLanguage.
	/// </summary>
	public class LocalizationConfiguration : MonoBehaviour
	{
		internal static LocalizationConfiguration current;

		protected virtual void Awake()
		{
			current = this;
		}

		protected virtual void OnDestroy()
		{
			if (current == this)
			{
				current = null;
			}
		}

		public virtual SystemLanguage GetSystemLanguage()
		{
			return Application.systemLanguage;
		}
	}
}
