/*
 * Bundles one book's player, progress, script variables and world map into a save that SaveManager
 * stores per slot. Current loads lazily through SaveManager, and Reload drops it so the next
 * access loads again. The static Id follows the current product and is recomputed when the product
 * changes. An instance's DataId stays fixed to the product that was current when it was
 * constructed.
 */
using Braveland.GameData;
using LitJson;
using RalteNex;

namespace Braveland.GameData
{
	public class Save : IPersistentData
	{
		public const string BaseId = "Save";

		public const int SlotCount = 3;

		private static string _currentId;
		private static int _currentProductId;

		public static string Id
		{
			get
			{
				if (_currentId == null || _currentProductId != ProductsManager.CurrentProductId)
				{
					_currentProductId = ProductsManager.CurrentProductId;
					// Product 0 keeps the bare name "Save"; other ids are appended, e.g. id 1
					// gives "Save1".
					if (_currentProductId != 0)
					{
						_currentId = BaseId + _currentProductId;
					}
					else
					{
						_currentId = BaseId;
					}
				}

				return _currentId;
			}
		}

		private static Save _current;
		public static Save Current
		{
			get
			{
				return _current ?? (_current = Load());
			}
		}

		private int _productId;

		private bool _isLocal;
		public bool IsLocal
		{
			get
			{
				return _isLocal;
			}
		}

		public string DataId
		{
			get
			{
				if (_productId != 0) return BaseId + _productId;
				return BaseId;
			}
		}

		public bool HasSlot
		{
			get
			{
				return true;
			}
		}

		private Player _player;
		public Player Player
		{
			get
			{
				return _player;
			}
		}

		private Progress _progress;
		public Progress Progress
		{
			get
			{
				return _progress;
			}
		}

		private Variables _variables = new Variables();
		public Variables Variables
		{
			get
			{
				return _variables;
			}
		}

		private WorldMap _worldMap = new WorldMap();
		public WorldMap WorldMap
		{
			get
			{
				return _worldMap;
			}
		}

		/// <summary>
		/// Both blocks create a Book2.GameData.Player and a new Progress; the second block covers
		/// every product id other than Book2.
		/// </summary>
		public Save(bool local, int slotCount, int maxStars)
		{
			_productId = ProductsManager.CurrentProductId;
			_isLocal = local;

			if (_productId == ProductsManager.Book2)
			{
				_player = new Book2.GameData.Player(slotCount, maxStars);
				_progress = new Progress();
			}

			if (_player == null)
			{
				_player = new Book2.GameData.Player(slotCount, maxStars);
				_progress = new Progress();
			}
		}

		public static void Reload()
		{
			_current = null;
		}

		/// <summary>
		/// Reads a slot of the current product without touching Current, and returns null for an
		/// empty slot. The copy is marked local, so SaveManager ignores it if someone calls Store
		/// on it.
		/// </summary>
		public static Save PeekSaveAtSlot(int slot)
		{
			var data = SaveManager.current.Load(SaveManager.MakeSlotName(Save.Id, slot));
			if (data == null)
			{
				return null;
			}

			var peek = new Save(true, 0, 0);
			peek.FromElementary(data);
			return peek;
		}

		/// <summary>
		/// Parts that return null are skipped, and the result is null if all are; Variables and
		/// WorldMap return null until their data is touched or loaded.
		/// </summary>
		public JValue ToElementary()
		{
			JObject data = null;

			AddElementary(ref data, "player", _player.ToElementary());
			AddElementary(ref data, "progress", _progress.ToElementary());
			AddElementary(ref data, "variables", _variables.ToElementary());
			AddElementary(ref data, "worldMap", _worldMap.ToElementary());

			return data;
		}

		/// <summary>
		/// Mirrors ToElementary; each part replaces its own state from its key.
		/// </summary>
		public void FromElementary(JValue data)
		{
			_player.FromElementary(data.Value("player"));
			_progress.FromElementary(data.Value("progress"));
			_variables.FromElementary(data.Value("variables"));
			_worldMap.FromElementary(data.Value("worldMap"));
		}

		/// <summary>
		/// Only queues the save; SaveManager writes it in its next LateUpdate, and a local save is
		/// not queued.
		/// </summary>
		public void Store()
		{
			SaveManager.current.Save(this);
		}

		/// <summary>
		/// Creates the object on the first non-null part, sized for the four parts.
		/// </summary>
		private void AddElementary(ref JObject d, string key, JValue value)
		{
			if (value == null) return;
			if (d == null)
			{
				d = new JObject(4);
			}
			d[key] = value;
		}

		/// <summary>
		/// Registered as slotted data before loading, so SaveManager.Save(name) and ReloadSlotData
		/// include it; the data comes from SaveManager's currentSlot.
		/// </summary>
		private static Save Load()
		{
			var save = new Save(false, 0, 0);
			SaveManager.current.AddSlot(save);
			SaveManager.current.Load(save);
			return save;
		}
	}
}
