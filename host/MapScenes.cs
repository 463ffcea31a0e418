// The engine's part of the map scenes and their prefabs (see Scenes.cs).
using System;
using UnityEngine;

namespace Host
{
	public static class MapScenes
	{
		public static void Register()
		{
		}
	}
}
