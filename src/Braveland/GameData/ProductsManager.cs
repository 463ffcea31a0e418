/*
 * Holds a fixed table of per-book product settings indexed by product id, tracks which book is
 * current, and adds a book prefix to book-specific scene names before loading them. The current id
 * stays unset until Initialize or the setter assigns it. Until then the getter falls back to
 * ResolveCurrentProduct, which returns 0. Changing an already-set id to a different value clears
 * the cached Save, so the next access loads that book's save. Only the Book 2 entry carries paths,
 * an achievement list and Google Play ID mappings; the other two entries are default ProductInfo
 * objects.
 */
using System;
using GooglePlayGames;
using UnityEngine;

namespace Braveland.GameData
{
	public static class ProductsManager
	{
		public const int Book1 = 0;
		public const int Book2 = 1;
		public const int Book3 = 2;

		/// <summary>
		/// The array index must equal the product id (Book1 = 0, Book2 = 1, Book3 = 2), because
		/// CurrentProduct indexes it directly with CurrentProductId; reordering entries hands out
		/// another book's settings.
		/// </summary>
		private static readonly ProductInfo[] Products = new ProductInfo[]
		{
			// Book 1
			new ProductInfo(),

			// Book 2
			new ProductInfo
			{
				Id = 1,
				Path = "Book 2/",
				MusicMenu = "Music/Theme2",
				MusicTheme = "Music/Theme2",
				LoaderPath = "Book 2/Prefabs/Loader",
				MainLoaderPath = "Book 2/Prefabs/LoaderMain",
				CreditsPath = "Book 2/Prefabs/CreditsPopup",
				GameCompletedPrefsKey = "HasCompletedGame2",
				AvailableAchievements = new [] {
					"first_follower",
					"social",
					"flawless",
					"yeti_dead",
					"shaman_dead",
					"sand_king_dead",
					"champion",
					"legend",
					"shopping",
					"equipped_2",
					"magic_1",
					"magic_2",
					"magic_3",
					"magic_ice",
					"magic_nature",
					"magic_fire",
					"to_arms",
					"directors_cut",
					"dungeon_crawler",
					"law_abiding_citizen",
					"trickster",
					"chronicler"
				},
				MapSocialIds = platform => {
					// These 22 mappings match the 22 keys in AvailableAchievements one for one, so
					// keep both lists in step when adding an achievement.
					platform.AddIdMapping("first_follower", "GPG_ACHIEVEMENT_FIRST_FOLLOWER");
					platform.AddIdMapping("social", "GPG_ACHIEVEMENT_SOCIAL");
					platform.AddIdMapping("flawless", "GPG_ACHIEVEMENT_FLAWLESS");
					platform.AddIdMapping("yeti_dead", "GPG_ACHIEVEMENT_YETI_DEAD");
					platform.AddIdMapping("shaman_dead", "GPG_ACHIEVEMENT_SHAMAN_DEAD");
					platform.AddIdMapping("sand_king_dead", "GPG_ACHIEVEMENT_SAND_KING_DEAD");
					platform.AddIdMapping("champion", "GPG_ACHIEVEMENT_CHAMPION");
					platform.AddIdMapping("legend", "GPG_ACHIEVEMENT_LEGEND");
					platform.AddIdMapping("shopping", "GPG_ACHIEVEMENT_SHOPPING");
					platform.AddIdMapping("equipped_2", "GPG_ACHIEVEMENT_EQUIPPED_2");
					platform.AddIdMapping("magic_1", "GPG_ACHIEVEMENT_MAGIC_1");
					platform.AddIdMapping("magic_2", "GPG_ACHIEVEMENT_MAGIC_2");
					platform.AddIdMapping("magic_3", "GPG_ACHIEVEMENT_MAGIC_3");
					platform.AddIdMapping("magic_ice", "GPG_ACHIEVEMENT_MAGIC_ICE");
					platform.AddIdMapping("magic_nature", "GPG_ACHIEVEMENT_MAGIC_NATURE");
					platform.AddIdMapping("magic_fire", "GPG_ACHIEVEMENT_MAGIC_FIRE");
					platform.AddIdMapping("to_arms", "GPG_ACHIEVEMENT_TO_ARMS");
					platform.AddIdMapping("directors_cut", "GPG_ACHIEVEMENT_DIRECTORS_CUT");
					platform.AddIdMapping("dungeon_crawler", "GPG_ACHIEVEMENT_DUNGEON_CRAWLER");
					platform.AddIdMapping("law_abiding_citizen", "GPG_ACHIEVEMENT_LAW_ABIDING_CITIZEN");
					platform.AddIdMapping("trickster", "GPG_ACHIEVEMENT_TRICKSTER");
					platform.AddIdMapping("chronicler", "GPG_ACHIEVEMENT_CHRONICLER");
				}
			},

			// Book 3
			new ProductInfo()
		};

		/// <summary>
		/// Prefixes of scene names that exist once per book; a matching name gets a "bN_" prefix,
		/// e.g. "worldmap" with product id 1 becomes "b2_worldmap".
		/// </summary>
		private static readonly string[] SeparateScenes = new string[] {"mission", "worldmap", "mainmenu", "comics"};
		
		/// <summary>
		/// Null means no product chosen yet; the getter then falls back without storing anything.
		/// </summary>
		private static int? currentProduct;
		public static int CurrentProductId
		{
			get
			{
				return currentProduct ?? ResolveCurrentProduct();
			}
			set
			{
				// Only a switch from one set id to a different one counts as a change; the first
				// assignment from null does not reload the save.
				var changed = currentProduct != null && currentProduct.Value != value;
				currentProduct = value;
				if (changed)
				{
					Save.Reload();
				}
			}
		}

		public static ProductInfo CurrentProduct
		{
			get
			{
				// No bounds check is made: an id outside 0..2 throws IndexOutOfRangeException.
				return Products[CurrentProductId];
			}
		}
		
		public static void LoadLevel(string name)
		{
			Application.LoadLevel(ResolveSceneName(name));
		}

		/// <summary>
		/// Matches with StartsWith and turns the zero-based id into a book number, e.g. "mission12"
		/// with id 1 gives "b2_mission12"; names matching no prefix pass through unchanged.
		/// </summary>
		private static string ResolveSceneName(string name)
		{
			for (var i = 0; i < SeparateScenes.Length; ++i)
			{
				if (name.StartsWith(SeparateScenes[i])) return "b" + (CurrentProductId + 1) + "_" + name;
			}
			return name;
		}

		/// <summary>
		/// Same mapping, but the caller gives the book number as text and it is used as given, with
		/// no +1.
		/// </summary>
		public static string ResolveSceneNameEditor(string name, string bookId)
		{
			for (var i = 0; i < SeparateScenes.Length; ++i)
			{
				if (name.StartsWith(SeparateScenes[i])) return "b" + bookId + "_" + name;
			}
			return name;
		}

		private static int ResolveCurrentProduct()
		{
			return 0;
		}

		/// <summary>
		/// Acts only on the first call while no id is set; later calls keep the existing id. It
		/// selects id 1, which is Book2.
		/// </summary>
		public static void Initialize()
		{
			if (currentProduct != null) return;

			CurrentProductId = 1;
		}
	}
}
