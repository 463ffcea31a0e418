/*
 * Keeps the player's achievement progress as a list of id and progress pairs, plus a free-form
 * extra JSON object. Current loads a single shared instance through SaveManager on first access,
 * and Save writes it back. ToElementary and FromElementary convert to and from JSON. Both
 * AddAchievement and loading keep one entry per id, with progress clamped to 0..1, and they only
 * ever raise the stored value.
 */
namespace Braveland.GameData
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using LitJson;
	using PPTech;
	
	public struct AchievementData
	{
		public string id;
		public float progress;
	}
	
	public class Achievements : IPersistentData
	{
		public const string Id = "Achievements";
		
		private static Achievements current;
		
		/// <summary>
		/// Created on demand by the extra getter, so it stays null until something reads extra or
		/// loading supplies one.
		/// </summary>
		private JObject _extra;
		
		private Achievements()
		{
			data = new List<AchievementData>();
		}
		
		// -----------------------------------
		// Properties
		// -----------------------------------
		public bool IsLocal
		{
			get { return false; }
		}
		
		public List<AchievementData> data
		{
			get;
			private set;
		}
		
		public JObject extra
		{
			get { return _extra ?? (_extra = new JObject()); }
		}
		
		/// <summary>
		/// The first read triggers Load, and every later read returns that same instance.
		/// </summary>
		public static Achievements Current
		{
			get { return current ?? (current = Load()); }
		}
		
		// -----------------------------------
		// IPersistentData implementation
		// -----------------------------------
		public string DataId
		{
			get { return Id; }
		}
		public bool HasSlot
		{
			get { return false; }
		}
		
		/// <summary>
		/// Returns true only when an entry is added or its progress goes up. For example, with 0.4
		/// stored for the id, 1.5 clamps to 1.0 and replaces it, returning true, while 0.3 returns
		/// false. Null or empty ids are rejected.
		/// </summary>
		public bool AddAchievement(string id, float progress)
		{
			if (string.IsNullOrEmpty(id))
			{
				return false;
			}
			
			progress = Mathf.Clamp01(progress);
			
			for (int i = this.data.Count - 1; i >= 0; --i)
			{
				AchievementData data = this.data[i];
				
				if (data.id == id)
				{
					if (progress > data.progress)
					{
						data.progress = progress;
						// AchievementData is a struct, so the list indexer hands back a copy and
						// the changed copy has to be written back.
						this.data[i] = data;
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			
			this.data.Add(new AchievementData { id = id, progress = progress });
			return true;
		}
		
		// -----------------------------------
		// Methods
		// -----------------------------------
		public void Save()
		{
			GlobalSingletonBehaviour<SaveManager>.current.Save(this);
		}
		
		/// <summary>
		/// Returns null when there are no achievements and no non-empty extra, so nothing is
		/// written. Otherwise it returns an object holding data, extra or both.
		/// </summary>
		public JValue ToElementary()
		{
			JObject result = null;
			
			if (this.data.Count > 0)
			{
				JArray dataArr = new JArray(this.data.Count);
				
				foreach (AchievementData data in this.data)
				{
					dataArr.Add(
						new JObject
						{
							{ "id", data.id },
							{ "progress", data.progress }
						}
					);
				}
				
				if (dataArr.Count > 0)
				{
					result = new JObject(2)
					{
						{ "data", dataArr }
					};
				}
			}
			
			if (_extra != null && _extra.Count > 0)
			{
				if (result == null)
				{
					result = new JObject(1);
				}
				
				result["extra"] = _extra;
			}
			
			return result;
		}

		/// <summary>
		/// An object input supplies its extra object and its data array. Any other non-null value
		/// is read directly as the achievements array. Whitespace ids are skipped, and duplicate
		/// ids merge to their highest progress.
		/// </summary>
		public void FromElementary(JValue data) {
			if (data != null && data.ValueType == JValueType.Object) {
				JObject extra = data.Object("extra");
				
				// When the saved data has no extra, the existing object is cleared rather than
				// dropped, so code already holding it sees it empty.
				if (this._extra != null && extra == null) {
					this._extra.Clear();
				} else {
					this._extra = extra;
				}
				
				data = data.Array("data");
			}

			this.data.Clear();

			if (data != null) {
				// Grows the list capacity once up front, before the entries are added one at a
				// time.
				if (this.data.Capacity < data.Count()) {
					this.data.Capacity = data.Count();
				}

				for (int i = 0; i < data.Count(); ++i) {
					JObject achData = data.Object(i);

					string id = achData.String("id");

					if (PPText.IsNullOrWhiteSpace(id)) {
						continue;
					}

					float progress = Mathf.Clamp01(achData.Float("progress"));
					bool alreadyHas = false;
					
					for (int j = this.data.Count - 1; j >= 0; --j) {
						AchievementData existingData = this.data[j];

						if (existingData.id == id) {
							if (progress > existingData.progress) {
								existingData.progress = progress;
								this.data[j] = existingData;
							}
							
							alreadyHas = true;
							break;
						}
					}

					if (!alreadyHas) {
						this.data.Add(new AchievementData { id = id, progress = progress });
					}
				}
			}
		}
		
		private static Achievements Load()
		{
			Achievements result = new Achievements();
			GlobalSingletonBehaviour<SaveManager>.current.Load(result);
			return result;
		}
	}
}
