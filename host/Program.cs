// The start: does the engine's part. It registers the scenes and Resources prefabs, builds the loader
// scene, runs frames and reads commands from standard input, one a line (see README.md).
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Engine.SceneLoaded += name => Console.WriteLine("== scene " + name);
			Start(args.Contains("preview"));
			string line;
			while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) {
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) {
					continue;
				}
				Console.WriteLine("> " + line);
				if (!Run(line)) {
					break;
				}
			}
			return 0;
		}

		/// <summary>
		/// Registers the scenes and prefabs, builds the first scene (the preview build's loader if
		/// asked) and runs its first frame.
		/// </summary>
		public static void Start(bool preview = false)
		{
			MenuScenes.preview = preview;
			Scenes.RegisterAll();
			// The 2D framework's touch manager reads the finger from the first frame on.
			PPTouchManager.current.enabled = true;
			Engine.LoadScene(Scenes.First);
			Engine.RunFrame();
		}

		/// <summary>Runs one command; false when it ends the run.</summary>
		public static bool Run(string line)
		{
			var words = line.Split(new[] { ' ' }, 2);
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0]) {
			case "quit":
				return false;
			case "wait":
				Engine.Run(ParseFloat(arg, 1f));
				break;
			case "screen":
				Console.Write(ScreenPrinter.Print());
				break;
			case "tap": {
					// `tap NAME N` takes the Nth object of that name, unless NAME N is itself a name.
					int space = arg.LastIndexOf(' ');
					if (space > 0 && ScreenPrinter.Find(arg) == null && int.TryParse(arg.Substring(space + 1), out int number)) {
						Touch(arg.Substring(0, space), Engine.FrameTime, number);
					} else {
						Touch(arg, Engine.FrameTime);
					}
					break;
				}
			case "hold": {
					int space = arg.LastIndexOf(' ');
					Touch(space < 0 ? arg : arg.Substring(0, space), space < 0 ? 1f : ParseFloat(arg.Substring(space + 1), 1f));
					break;
				}
			case "touch": {
					var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (xy.Length != 2) {
						Console.WriteLine("usage: touch X Y");
						break;
					}
					Press(PPTouchManager.GroundToScreen(new Vector2(ParseFloat(xy[0], 0f), ParseFloat(xy[1], 0f))), Engine.FrameTime);
					break;
				}
			default:
				Console.WriteLine("commands: tap NAME [N], touch X Y, hold NAME SECONDS, wait SECONDS, screen, quit");
				break;
			}
			return true;
		}

		static float ParseFloat(string s, float fallback)
		{
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : fallback;
		}

		/// <summary>A finger rests on the centre of the active object of that name (or path), the numberth one when a number is given.</summary>
		static void Touch(string name, float seconds, int number = 0)
		{
			var target = ScreenPrinter.Find(name, number);
			if (target == null) {
				Console.WriteLine("no active object named '" + name + "'");
				return;
			}
			PPTouchManager.GetTapPoint(target, out Vector2 screenPoint);
			Press(screenPoint, seconds);
		}

		static void Press(Vector2 screenPoint, float seconds)
		{
			Engine.TouchDown(screenPoint);
			Engine.Run(seconds);
			Engine.TouchUp();
			Engine.Run(2 * Engine.FrameTime);
		}
	}
}
