// The engine's part of the menu scenes and their prefabs (see Scenes.cs).
using System;
using UnityEngine;

namespace Host
{
	public static class MenuScenes
	{
		public static void Register()
		{
		}
	}
}
