/*
 * Game-wide, unslotted record stored under the name "System" that persists only the unlocked flag;
 * IsTemporaryUnlocked is never saved. Current loads it once on first access. Write stores it at
 * once instead of waiting for the per-frame queue.
 */
using LitJson;

namespace Braveland.GameData
{
	public class SystemData : IPersistentData
	{
		public bool IsUnlocked;
		public bool IsTemporaryUnlocked;

		private static SystemData _current;
		public static SystemData Current
		{
			get
			{
				return _current ?? (_current = Load());
			}
		}

		public string DataId
		{
			get
			{
				return "System";
			}
		}

		public bool HasSlot
		{
			get
			{
				return false;
			}
		}

		public bool IsLocal
		{
			get
			{
				return false;
			}
		}

		public JValue ToElementary()
		{
			var data = new JObject();
			data.Add("unlocked", IsUnlocked);
			return data;
		}

		public void FromElementary(JValue data)
		{
			IsUnlocked = data.Bool("unlocked");
		}

		public void Write()
		{
			SaveManager.current.Save(DataId, ToElementary());
		}

		private static SystemData Load()
		{
			var data = new SystemData();
			SaveManager.current.Load(data);
			return data;
		}
	}
}
