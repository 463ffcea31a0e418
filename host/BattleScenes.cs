// The engine's part of the battle scenes and their prefabs (see Scenes.cs).
using System;
using UnityEngine;

namespace Host
{
	public static class BattleScenes
	{
		public static void Register()
		{
		}
	}
}
