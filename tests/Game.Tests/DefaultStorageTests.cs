/*
 * Checks that DefaultStorage keeps a JSON tree in a "<name>.dat" file inside a given folder and
 * reads back an equal tree. It also checks that a missing, garbled or cut-short file reads as
 * null, and that writing null deletes the file. The constructor creates a fresh temporary folder
 * and Dispose removes it with all its contents.
 */
using System;
using System.IO;
using Braveland.GameData;
using LitJson;
using Xunit;

namespace Game.Tests
{
	public class DefaultStorageTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each Fact, so every test gets its own uniquely named
		/// folder.
		/// </summary>
		private readonly string _directory = Path.Combine(Path.GetTempPath(), "storage-test-" + Guid.NewGuid().ToString("N"));

		public DefaultStorageTests()
		{
			Directory.CreateDirectory(_directory);
		}

		public void Dispose()
		{
			Directory.Delete(_directory, true);
		}

		/// <summary>
		/// Both trees go through the same writer, so one string comparison covers structure, key
		/// order and values.
		/// </summary>
		private static string ToJson(JValue value)
		{
			var writer = new JsonWriter();
			JValue.WriteJson(value, writer);
			return writer.ToString();
		}

		[Fact]
		public void WritesATreeAndReadsTheSameTreeBack()
		{
			var spells = new JArray(3);
			spells.Add("FireArrow");
			spells.Add((JValue)null);
			spells.Add(7);
			var tree = new JObject
			{
				{ "player", new JObject { { "gold", 1250 }, { "name", "Эрик \"the\" hero\n" }, { "ghostMode", true } } },
				{ "spells", spells },
				{ "progress", 0.1f },
				{ "empty", new JObject() }
			};

			using (var storage = new DefaultStorage(_directory))
			{
				storage.Write("2-Save1", tree);
				Assert.True(File.Exists(Path.Combine(_directory, "2-Save1.dat")));
				// The stored file must not show the spell name as plain text.
				Assert.DoesNotContain("FireArrow", File.ReadAllText(Path.Combine(_directory, "2-Save1.dat")));

				var read = storage.Read("2-Save1");

				Assert.Equal(ToJson(tree), ToJson(read));
				Assert.Equal(1250, read.Object("player").Int("gold"));
				Assert.Equal("Эрик \"the\" hero\n", read.Object("player").String("name"));
				Assert.Equal(0.1f, read.Float("progress"));
				Assert.Null(read.Array("spells")[1]);
			}
		}

		[Fact]
		public void AMissingOrDamagedFileReadsAsNull()
		{
			using (var storage = new DefaultStorage(_directory))
			{
				Assert.Null(storage.Read("System"));

				File.WriteAllBytes(Path.Combine(_directory, "System.dat"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
				Assert.Null(storage.Read("System"));

				storage.Write("Achievements", new JObject { { "data", new JArray(0) } });
				var path = Path.Combine(_directory, "Achievements.dat");
				var bytes = File.ReadAllBytes(path);
				// Dropping the last 8 bytes leaves a truncated file, which must read as null
				// rather than throw.
				File.WriteAllBytes(path, new ArraySegment<byte>(bytes, 0, bytes.Length - 8).ToArray());
				Assert.Null(storage.Read("Achievements"));

				storage.Write("Achievements", null);
				Assert.False(File.Exists(path));
			}
		}
	}
}
