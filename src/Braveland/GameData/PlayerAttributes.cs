/*
 * Holds one integer per attribute of the owning Player, at the same index as in player.Attributes,
 * and sets IsDirty on every change. The values convert to and from a JSON object keyed by the
 * lowercased attribute name.
 */
using System;
using LitJson;

namespace Braveland.GameData
{
	public class PlayerAttributes
	{
		private readonly Player player;
		private readonly int[] attrs;

		public bool IsDirty = true;

		public PlayerAttributes(Player player)
		{
			this.player = player;
			// Sized once from the player's attribute list, so Player.Attributes must already be
			// assigned.
			attrs = new int[player.Attributes.Length];
		}

		public int this[PlayerAttribute attr]
		{
			get
			{
				// An attribute missing from the player's list reads as 0, and writes to it are
				// ignored.
				var index = Array.IndexOf(player.Attributes, attr);
				return index < 0 ? 0 : attrs[index];
			}
			set
			{
				var index = Array.IndexOf(player.Attributes, attr);
				if (index < 0)
					return;
				attrs[index] = value;
				IsDirty = true;
			}
		}

		private int this[int i]
		{
			get
			{
				if (i < 0 || i >= attrs.Length)
					return 0;
				return attrs[i];
			}
			set
			{
				if (i < 0 || i >= attrs.Length)
					return;
				attrs[i] = value;
				IsDirty = true;
			}
		}

		public JValue ToElementary()
		{
			JObject result = new JObject();
			for (int i = 0; i < player.Attributes.Length; ++i)
				result[player.Attributes[i].ToString().ToLowerInvariant()] = attrs[i];
			return result;
		}

		public void FromElementary(JValue data)
		{
			// Overwrites every slot; keys in data that name no attribute of the player are
			// ignored.
			for (int i = 0; i < player.Attributes.Length; ++i)
				attrs[i] = data.Int(player.Attributes[i].ToString().ToLowerInvariant());
			IsDirty = true;
		}

		public void Clear()
		{
			for (int i = 0; i < attrs.Length; ++i)
				attrs[i] = 0;
			IsDirty = true;
		}
	}
}
