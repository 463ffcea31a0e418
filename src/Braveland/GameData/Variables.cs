/*
 * Wraps a free-form JSON object that is saved as it is; Data creates it on demand, and
 * ToElementary returns null until then.
 */
using LitJson;

namespace Braveland.GameData
{
	public class Variables
	{
		private JObject _data;

		public JObject Data
		{
			get
			{
				return _data ?? (_data = new JObject());
			}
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
