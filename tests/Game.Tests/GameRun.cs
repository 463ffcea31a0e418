using System;
using System.IO;
using System.Reflection;
using Braveland.GameData;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// Starts the program as the host does, on a clean engine and an empty data folder, and drives
	/// it with the host's typed commands.
	/// </summary>
	public static class GameRun
	{
		public static void Start()
		{
			Engine.Reset();
			ForgetLastRun();
			var dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			Host.Program.Start();
		}

		/// <summary>
		/// What a new process would not remember and the engine does not hold: the game's cached
		/// save and system data, and the creatures found in the last run's Resources.
		/// </summary>
		static void ForgetLastRun()
		{
			const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
			typeof(Save).GetField("_current", Static).SetValue(null, null);
			typeof(SystemData).GetField("_current", Static).SetValue(null, null);
			typeof(CreatureMetadata).GetField("_palette", Static).SetValue(null, null);
		}

		/// <summary>Runs host commands, one a line (tap NAME, touch X Y, hold NAME S, wait S).</summary>
		public static void Do(params string[] commands)
		{
			foreach (var command in commands) {
				Host.Program.Run(command);
			}
		}

		/// <summary>What the host's `screen` command prints.</summary>
		public static string Screen()
		{
			return Host.ScreenPrinter.Print();
		}
	}
}
