// Stands in for RalteNex.Flurry.FlurryManager, the RalteNex plugin for Flurry analytics. Nothing
// is sent anywhere; the events are printed.
using System.Text;
using UnityEngine;

namespace RalteNex.Flurry
{
	public class FlurryManager : GlobalSingletonBehaviour<FlurryManager>
	{
		public void Initialize(string apiKey, bool debugLog)
		{
			Debug.Log("Analytics: would start Flurry with key " + apiKey);
		}

		public void StartSession()
		{
			Debug.Log("Analytics: session start");
		}

		public void StopSession()
		{
			Debug.Log("Analytics: session end");
		}

		/// <summary>
		/// keyValuePairs is name, value, name, value...
		/// </summary>
		public void LogEvent(string eventName, params string[] keyValuePairs)
		{
			var line = new StringBuilder("Analytics: event ").Append(eventName);
			if (keyValuePairs != null)
			{
				for (int i = 0; i + 1 < keyValuePairs.Length; i += 2)
				{
					line.Append(i == 0 ? " (" : ", ").Append(keyValuePairs[i]).Append('=').Append(keyValuePairs[i + 1]);
				}
				if (keyValuePairs.Length >= 2)
				{
					line.Append(')');
				}
			}
			Debug.Log(line.ToString());
		}
	}
}
