// The host's eyes: finds objects by name for `tap` and prints what the screen shows for `screen`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
	public static class ScreenPrinter
	{
		public static string Path(GameObject go)
		{
			var names = new List<string>();
			for (var t = go.transform; t != null; t = t.parent) {
				names.Insert(0, t.gameObject.name);
			}
			return string.Join("/", names);
		}

		/// <summary>The active object with that name or path; the last built wins (popups lie on top).</summary>
		public static GameObject Find(string name)
		{
			return Engine.SceneObjects.Where(o => o.activeInHierarchy)
				.LastOrDefault(o => o.name == name || Path(o) == name || Path(o).EndsWith("/" + name, StringComparison.Ordinal));
		}

		public static Vector3 Centre(GameObject go)
		{
			return go.transform.position;
		}

		/// <summary>The camera that shows the object's layer, else the main camera.</summary>
		public static Camera CameraFor(GameObject go)
		{
			var cameras = Camera.allCameras;
			if (go != null) {
				var seeing = cameras.LastOrDefault(c => (c.cullingMask & (1 << go.layer)) != 0);
				if (seeing != null) {
					return seeing;
				}
			}
			return Camera.main;
		}

		public static string Print()
		{
			var sb = new StringBuilder();
			sb.AppendLine("scene " + Application.loadedLevelName);
			foreach (var go in Engine.SceneObjects) {
				if (!go.activeInHierarchy) {
					continue;
				}
				var shows = Describe(go);
				if (shows == null) {
					continue;
				}
				var p = go.transform.position;
				sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} ({1:0.##}, {2:0.##}){3}", Path(go), p.x, p.y, shows));
			}
			return sb.ToString();
		}

		/// <summary>What the object shows, or null when it shows nothing.</summary>
		static string Describe(GameObject go)
		{
			var parts = new List<string>();
			var text = go.GetComponent<TextMesh>();
			if (text != null && !string.IsNullOrEmpty(text.text)) {
				parts.Add("text \"" + text.text.Replace("\n", "\\n") + "\"");
			}
			return parts.Count == 0 ? null : " " + string.Join(", ", parts);
		}
	}
}
