/*
 * Unity singleton that reads and writes persistent data through a SaveStorage rooted in the
 * platform save directory. Save(IPersistentData) only queues an object; LateUpdate writes the
 * queue once per frame unless storing is disabled, then empties it. Slotted data is stored under
 * names built from currentSlot, so changing currentSlot redirects both loads and writes.
 * Registered slot objects can be rewritten by name or reloaded all together.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;

namespace Braveland.GameData
{
	public class SaveManager : GlobalSingletonBehaviour<SaveManager>
	{
		public int currentSlot { get; set; }

		private bool _saveDisabled;
		public bool storeEnabled
		{
			get
			{
				return !_saveDisabled;
			}
			set
			{
				_saveDisabled = !value;
			}
		}

		private SaveStorage _storage;

		private List<IPersistentData> _pendingSave = new List<IPersistentData>(2);
		private HashSet<IPersistentData> _loadedSlots = new HashSet<IPersistentData>();

		/// <summary>
		/// E.g. slot 2 and "Save1" give "2-Save1".
		/// </summary>
		public static string MakeSlotName(string name, int slot)
		{
			return slot + "-" + name;
		}

		protected override void DoAwake()
		{
			_storage = new DefaultStorage(PlatformUtilities.saveDataDirectory);
			_storage.Initialize();
		}

		protected override void DoDestroy()
		{
			_storage.Dispose();
		}

		public void AddSlot(IPersistentData slot)
		{
			if (slot == null) return;
			if (!slot.HasSlot)
			{
				throw new InvalidOperationException("Provided data is not slotted");
			}
			_loadedSlots.Add(slot);
		}

		public void Save(IPersistentData data)
		{
			// Local data and objects already queued are ignored, so many calls in one frame
			// produce one write.
			if (data == null || data.IsLocal || _pendingSave.Contains(data)) return;
			_pendingSave.Add(data);
		}

		public bool Load(IPersistentData data)
		{
			if (data == null || data.IsLocal)
			{
				return false;
			}
			// FromElementary receives whatever Read returns, null included; the return value tells
			// whether stored data existed.
			var name = data.HasSlot ? MakeSlotName(data.DataId, currentSlot) : data.DataId;
			var value = _storage.Read(name);
			data.FromElementary(value);
			return value != null;
		}

		public void ClearPending()
		{
			_pendingSave.Clear();
		}

		private void LateUpdate()
		{
			// While disabled, the queue is kept, and it is written on the first frame after
			// storing is enabled again.
			if (_saveDisabled || _pendingSave.Count == 0) return;

			for (var i = 0; i < _pendingSave.Count; ++i)
			{
				var data = _pendingSave[i];
				var name = data.HasSlot ? MakeSlotName(data.DataId, currentSlot) : data.DataId;

				_storage.Write(name, data.ToElementary());
			}

			_pendingSave.Clear();
		}

		/// <summary>Writes at once the loaded slot data stored under that name.</summary>
		public void Save(string name)
		{
			// Only the current slot's name can match, so a name for another slot writes nothing.
			foreach (var data in _loadedSlots)
			{
				if (MakeSlotName(data.DataId, currentSlot) == name)
				{
					_storage.Write(name, data.ToElementary());
				}
			}
		}

		/// <summary>
		/// Writes immediately under the name as given, bypassing the queue and slot naming.
		/// </summary>
		public void Save(string name, JValue data)
		{
			_storage.Write(name, data);
		}

		public JValue Load(string name)
		{
			return _storage.Read(name);
		}

		/// <summary>
		/// Re-reads every registered object from the current slot, e.g. after currentSlot changes.
		/// </summary>
		public void ReloadSlotData()
		{
			foreach (var data in _loadedSlots)
			{
				data.FromElementary(_storage.Read(MakeSlotName(data.DataId, currentSlot)));
			}
		}
	}
}
