// Stands in for GooglePlayGames.PlayGamesPlatform, the Google Play Games plugin (sign-in,
// achievements). Sign-in never happens here (UnityEngine.Social's local user stays signed out);
// the platform only prints the achievement id mappings it is given.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		/// <summary>
		/// Maps the game's achievement id to the Play Games one.
		/// </summary>
		public void AddIdMapping(string fromId, string toId)
		{
			Debug.Log("Play Games: would map achievement " + fromId + " to " + toId);
		}
	}
}
