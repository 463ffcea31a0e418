using System;
using System.Collections.Generic;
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
		/// <summary>The last run's data folder, removed when the next run starts or the tests end.</summary>
		static string _dataDir;

		public static void Start()
		{
			Engine.Reset();
			ForgetLastRun();
			if (_dataDir == null) {
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(_dataDir, true);
			} else {
				Directory.Delete(_dataDir, true);
			}
			_dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dataDir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", _dataDir);
			Host.Program.Start();
		}

		/// <summary>
		/// What a new process would not remember and the engine does not hold: the game's own static
		/// state (the current save, system data and achievements, the creature palette, the popup count, the loader,
		/// the battle's way back, the language and its filters).
		/// </summary>
		static void ForgetLastRun()
		{
			const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
			foreach (var type in new[] { typeof(Save), typeof(SystemData), typeof(Achievements), typeof(CreatureMetadata), typeof(Popup), typeof(Loader), typeof(BattleScene), typeof(RalteNex.Localization) }) {
				foreach (var f in type.GetFields(Static)) {
					if (f.IsLiteral || f.IsInitOnly) {
						continue;
					}
					var value = f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null;
					if (value == null && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) {
						value = Activator.CreateInstance(f.FieldType);
					}
					f.SetValue(null, value);
				}
			}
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
