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

		/// <summary>
		/// The active object with that name or path: the numberth (from 1, in the order `screen` prints)
		/// or, with no number, the last built (popups lie on top).
		/// </summary>
		public static GameObject Find(string name, int number = 0)
		{
			var found = Engine.SceneObjects.Where(o => o.activeInHierarchy)
				.Where(o => o.name == name || Path(o) == name || Path(o).EndsWith("/" + name, StringComparison.Ordinal));
			return number > 0 ? found.ElementAtOrDefault(number - 1) : found.LastOrDefault();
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
			var ppText = go.GetComponent<PPTextMesh>();
			var text = ppText != null ? ppText.text : go.GetComponent<TextMesh>()?.text ?? go.GetComponent<PPTextLabel>()?.text;
			var hidden = HiddenByController(go);
			if (!string.IsNullOrEmpty(text) && !hidden && (ppText == null || ppText.effectiveOpacity > 0f)) {
				parts.Add("text \"" + text.Replace("\n", "\\n") + "\"");
			}
			var sprite = go.GetComponent<PPSprite>();
			if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName) && !hidden && sprite.effectiveOpacity > 0f) {
				parts.Add("sprite " + sprite.spriteName);
			}
			var button = go.GetComponent<PPButtonBase>();
			var faded = button != null && button.OpacityController != null && button.OpacityController.effectiveOpacity <= 0f;
			if (button != null && !faded) {
				parts.Add(button.IsEnabled ? "button" : "button (disabled)");
			}
			return parts.Count == 0 ? null : " " + string.Join(", ", parts);
		}

		/// <summary>Whether an opacity controller on the object or above it shows nothing (a faded panel hides what lies on it).</summary>
		static bool HiddenByController(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent) {
				var controller = t.GetComponent<PPOpacityController>();
				if (controller != null && controller.effectiveOpacity <= 0f) {
					return true;
				}
			}
			return false;
		}
	}
}
