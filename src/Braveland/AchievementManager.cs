using System;
using System.Text;
using Braveland.GameData;
using GooglePlayGames;
using RalteNex;
using UnityEngine;

namespace Braveland
{
	/// <summary>
	/// Keeps the player's achievements: progress is stored locally in Achievements.dat (one record
	/// for all slots, progress only grows) and handed to the signed-in games service. Only the
	/// achievements of the current book count.
	/// </summary>
	public static class AchievementManager
	{
		const float AlertZ = 10f;

		static PlayGamesPlatform _platform;

		/// <summary>Raised after each sign-in attempt with whether the player is signed in.</summary>
		public static event Action<bool> Authenticated;

		static bool isSignedIn
		{
			get { return Social.localUser.authenticated; }
		}

		/// <summary>
		/// A sign-in attempt: the player counts as signed in when the games service's local user is
		/// (Social.localUser); then every stored achievement is handed to it. A silent attempt (at
		/// start) does not tell the player when it fails.
		/// </summary>
		public static void Authenticate(bool silent)
		{
			if (_platform == null)
			{
				_platform = new PlayGamesPlatform();
				var map = ProductsManager.CurrentProduct.MapSocialIds;
				if (map != null)
					map(_platform);
			}
			bool success = isSignedIn;
			if (success)
				SyncAll();
			else
				Debug.Log(silent ? "Achievements: not signed in" : "Achievements: sign-in failed");
			var handler = Authenticated;
			if (handler != null)
				handler(success);
		}

		/// <summary>
		/// The label of the games-service button in the settings: the achievements list when signed
		/// in, the sign-in otherwise.
		/// </summary>
		public static string GetSettingsTitle()
		{
			return Localization.GetMessage(isSignedIn ? "Settings.Achievements" : "Settings.SignIn");
		}

		/// <summary>
		/// The settings button: signs in when signed out; otherwise lists the achievements with
		/// their progress.
		/// </summary>
		public static void ShowSettings()
		{
			if (!isSignedIn)
			{
				Authenticate(false);
				return;
			}
			var text = new StringBuilder();
			foreach (var data in Achievements.Current.data)
			{
				if (!IsAvailable(data.id))
					continue;
				text.Append(Localization.GetMessage("Achievements." + data.id + ".Title"));
				text.Append(": ");
				text.Append(Mathf.RoundToInt(data.progress * 100f));
				text.Append("%\n");
			}
			var alert = AlertPopup.Create(AlertZ, text.ToString().TrimEnd('\n'));
			alert.gameObject.SetActive(true);
		}

		/// <summary>Reports the achievement as complete.</summary>
		public static void ReportAchievement(string id)
		{
			ReportAchievement(id, 1f);
		}

		/// <summary>
		/// Records progress (0..1) towards an achievement of the current book; ids of other books
		/// are ignored. The record is saved when it grows, and handed to the service when signed in.
		/// </summary>
		public static void ReportAchievement(string id, float progress)
		{
			if (!IsAvailable(id))
				return;
			var achievements = Achievements.Current;
			if (!achievements.AddAchievement(id, progress))
				return;
			achievements.Save();
			if (isSignedIn)
				Push(id, Mathf.Clamp01(progress));
		}

		/// <summary>Hands every stored achievement to the service (after a sign-in).</summary>
		internal static void SyncAll()
		{
			if (!isSignedIn)
				return;
			foreach (var data in Achievements.Current.data)
				if (IsAvailable(data.id))
					Push(data.id, data.progress);
		}

		static bool IsAvailable(string id)
		{
			if (string.IsNullOrEmpty(id))
				return false;
			var ids = ProductsManager.CurrentProduct.AvailableAchievements;
			return ids != null && Array.IndexOf(ids, id) >= 0;
		}

		/// <summary>Hands the progress to the games service; it is written to the log, as the service offers no call for it.</summary>
		static void Push(string id, float progress)
		{
			Debug.Log("Achievements: report " + id + " " + Mathf.RoundToInt(progress * 100f) + "%");
		}
	}
}
