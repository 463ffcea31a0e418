// Stand-in for the game engine (UnityEngine): time, input, the log, saved preferences, Resources,
// scene loading, the screen, and the attributes and enums the scripts name. Draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	/// <summary>Game time goes in fixed frames of Engine.FrameTime, times timeScale.</summary>
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance()
		{
			frameCount++;
			// Unlike Unity, where deltaTime is the measured length of the last frame, here every
			// frame is exactly Engine.FrameTime scaled by timeScale.
			deltaTime = Engine.FrameTime * timeScale;
			time += deltaTime;
			// Unity reads this from the real clock; here it only adds the unscaled
			// Engine.FrameTime once per frame.
			realtimeSinceStartup += Engine.FrameTime;
		}

		internal static void Reset()
		{
			time = deltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>One finger, put down and lifted by the host.</summary>
	public static class Input
	{
		static bool _down, _wasDown, _isDown;
		static Vector2 _position, _lastPosition;
		static Touch[] _touches = new Touch[0];

		internal static void Press(Vector2 position)
		{
			_down = true;
			_position = position;
		}

		internal static void Release() { _down = false; }

		internal static void NextFrame()
		{
			_wasDown = _isDown;
			_isDown = _down;
			if (_isDown || _wasDown) {
				TouchPhase phase = !_wasDown ? TouchPhase.Began : !_isDown ? TouchPhase.Ended
					: _position != _lastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
				_touches = new[] { new Touch { fingerId = 0, position = _position, phase = phase } };
			} else {
				_touches = new Touch[0];
			}
			_lastPosition = _position;
		}

		public static int touchCount { get { return _touches.Length; } }
		public static Touch GetTouch(int index) { return _touches[index]; }
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	/// <summary>The log goes to standard output.</summary>
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		/// <summary>
		/// The context object is ignored; Unity uses it to point at that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	/// <summary>Preferences kept in a file in the data folder (GAME_DATA_DIR), written on Save().</summary>
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.txt";
		static Dictionary<string, string> _values;

		static Dictionary<string, string> values {
			get {
				if (_values == null) {
					_values = new Dictionary<string, string>();
					var path = Path.Combine(Engine.DataDirectory, FileName);
					if (File.Exists(path)) {
						foreach (var line in File.ReadAllLines(path, Encoding.UTF8)) {
							int tab = line.IndexOf('\t');
							if (tab > 0) {
								_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
							}
						}
					}
				}
				return _values;
			}
		}

		internal static void Forget() { _values = null; }

		public static void DeleteKey(string key) { values.Remove(key); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			return values.TryGetValue(key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
		}
		public static void SetInt(string key, int value) { values[key] = value.ToString(CultureInfo.InvariantCulture); }

		public static float GetFloat(string key, float defaultValue)
		{
			return values.TryGetValue(key, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
		}
		public static void SetFloat(string key, float value) { values[key] = value.ToString("R", CultureInfo.InvariantCulture); }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var s) ? s : defaultValue; }
		public static void SetString(string key, string value) { values[key] = value ?? ""; }

		public static void Save()
		{
			var lines = values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => Escape(p.Key) + "\t" + Escape(p.Value));
			File.WriteAllLines(Path.Combine(Engine.DataDirectory, FileName), lines, new UTF8Encoding(false));
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; ++i) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else {
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>Assets that the host registers by path (Engine.RegisterResource).</summary>
	public static class Resources
	{
		public static Object Load(string path)
		{
			var asset = Engine.LoadResource(path);
			if (asset == null) {
				Debug.LogWarning("Resources.Load: nothing at '" + path + "'");
			}
			return asset;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string prefix = path.TrimEnd('/') + "/";
			return Engine.ResourcePaths.Where(p => p.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(p => p, StringComparer.Ordinal)
				.Select(Engine.LoadResource)
				.Where(o => o != null && (systemTypeInstance.IsInstanceOfType(o) || (o is GameObject go && go.GetComponent(systemTypeInstance) != null)))
				.ToArray();
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown,
	}

	/// <summary>Scenes are the ones the host registers, in order (their build index).</summary>
	public static class Application
	{
		internal static string _loadedLevelName = "";

		public static string loadedLevelName { get { return _loadedLevelName; } }
		public static int loadedLevel { get { return Engine.SceneIndex(_loadedLevelName); } }
		/// <summary>
		/// Settable here and English unless set; in Unity it is read-only and reports the device's
		/// language.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static void LoadLevel(string name) { Engine.RequestScene(name); }

		public static void LoadLevel(int index)
		{
			var name = Engine.SceneName(index);
			if (name == null) {
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
			} else {
				Engine.RequestScene(name);
			}
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			// Unity closes the player (and ignores the call in the editor); here only the
			// Engine.QuitRequested flag is set.
			Engine.QuitRequested = true;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	/// <summary>The screen size is the host's setting (1024 x 768 unless it sets another).</summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; set; }

		public static Resolution currentResolution {
			// The refresh rate is fixed at 60, where Unity reports the display's own.
			get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
		}

		/// <summary>
		/// Only the current size is listed; Unity lists every mode the display supports.
		/// </summary>
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }

	public sealed class RangeAttribute : PropertyAttribute
	{
		/// <summary>
		/// min and max are dropped; Unity keeps them in the attribute's min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SelectionBaseAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
	}
}

namespace UnityEngine
{
	/// <summary>Sign-in stand-in: there is no platform to sign in to, so the local user never is.</summary>
	public static class Social
	{
		sealed class LocalUser : SocialPlatforms.ILocalUser
		{
			public bool authenticated { get { return false; } }
		}

		public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
	}
}
