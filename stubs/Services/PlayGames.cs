// Stands in for GooglePlayGames.PlayGamesPlatform, the Google Play Games plugin (sign-in,
// achievements). Sign-in never happens here (UnityEngine.Social's local user stays signed out);
// the platform only keeps the achievement id mappings it is given.
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private readonly Dictionary<string, string> _idMappings = new Dictionary<string, string>();

		/// <summary>
		/// Maps the game's achievement id to the Play Games one.
		/// </summary>
		public void AddIdMapping(string fromId, string toId)
		{
			_idMappings[fromId] = toId;
			Debug.Log("Play Games: would map achievement " + fromId + " to " + toId);
		}
	}
}
