/*
 * Keeps world-map node state in a JSON tree under "nodes", creating missing branches on demand
 * through EnsureObject and EnsureArray. ToElementary returns null until the data is touched or
 * loaded.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace Braveland.GameData
{
	public class WorldMap
	{
		private JObject _data;
		public JObject data
		{
			get
			{
				return _data ?? (_data = new JObject());
			}
		}

		public void NotifyEvent(string node, string nodeEvent, JValue data)
		{
			// Empty names are only logged; the call still goes on and appends the notification
			// below.
			if (string.IsNullOrEmpty(node))
			{
				Debug.Log("Finish battle: node is empty");
			}

			if (string.IsNullOrEmpty(nodeEvent))
			{
				Debug.Log("Finish battle: node event is empty");
			}

			// Path: nodes, node, events, nodeEvent, notifications array; each call appends one
			// entry.
			this.data.EnsureObject("nodes").EnsureObject(node).EnsureObject("events").EnsureObject(nodeEvent).EnsureArray("notifications").Add(data);
		}

		public void SetEnabled(string node, bool value)
		{
			if (string.IsNullOrEmpty(node)) return;
			var attr = data.EnsureObject("nodes").EnsureObject(node);
			attr["enabled"] = value;
		}

		public void SetScriptEnabled(string node, string script, bool value)
		{
			// Only the node name is checked; an empty script name is not rejected.
			if (string.IsNullOrEmpty(node)) return;
			var attr = data.EnsureObject("nodes").EnsureObject(node).EnsureObject("scripts").EnsureObject(script);
			attr["enabled"] = value;
		}

		public JValue ToElementary()
		{
			return _data;
		}

		public void FromElementary(JValue data)
		{
			_data = data.Object() ?? new JObject();
		}
	}
}
