using System;
using System.IO;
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
			var dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			Host.Program.Start();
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
