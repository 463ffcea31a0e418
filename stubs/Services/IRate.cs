// Stands in for RalteNex.IRate.IRateManager, the RalteNex plugin that asks the player to rate
// the game in the store. It prints that it would ask.
using UnityEngine;

namespace RalteNex.IRate
{
	public class IRateManager : GlobalSingletonBehaviour<IRateManager>
	{
		public void TryShow()
		{
			Debug.Log("Rate prompt: would ask the player to rate the game");
		}
	}
}
