using LitJson;

namespace Braveland.GameData
{
	/// <summary>
	/// Data that SaveManager reads and writes as one JSON value under DataId. Slotted data is kept
	/// once per save slot; local data is never read from or written to storage.
	/// </summary>
	public interface IPersistentData
	{
		string DataId { get; }

		bool HasSlot { get; }

		bool IsLocal { get; }

		JValue ToElementary();

		/// <summary>
		/// Called with null when nothing is stored.
		/// </summary>
		void FromElementary(JValue data);
	}
}
