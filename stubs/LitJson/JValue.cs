// Stands in for the JSON value model (JValue, JObject, JArray, JString, JValueType and the
// accessor extension methods) that the game uses beside the LitJson package, which only has
// JsonReader, JsonWriter and JsonData. A real model on top of the package's JsonReader and
// JsonWriter: saves, map state and settings are written and read back unchanged.
//
// JSON null is C# null, everywhere (as a value, in objects and in arrays). The accessors
// (Bool, Int, String, Object, Array, Value, Count...) are extension methods so that they also work
// on a null value: a missing value reads as the default.
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
	public enum JValueType
	{
		Object,
		Array,
		String,
		Number,
		Boolean
	}

	public abstract class JValue
	{
		public abstract JValueType ValueType { get; }

		public static implicit operator JValue(int value)
		{
			return new JNumber(value);
		}

		public static implicit operator JValue(bool value)
		{
			return new JBoolean(value);
		}

		public static implicit operator JValue(float value)
		{
			return new JNumber(value);
		}

		public static implicit operator JValue(string value)
		{
			return value == null ? null : new JString(value);
		}

		/// <summary>
		/// Reads the next value from the reader: null at the end of the input or for JSON null.
		/// Malformed or cut-off JSON throws JsonException.
		/// </summary>
		public static JValue ReadJson(JsonReader reader)
		{
			if (!reader.Read())
			{
				return null;
			}
			return ReadCurrent(reader);
		}

		public static void WriteJson(JValue value, JsonWriter writer)
		{
			if (value == null)
			{
				writer.Write((string)null);
				return;
			}
			value.Write(writer);
		}

		internal abstract void Write(JsonWriter writer);

		private static JValue ReadCurrent(JsonReader reader)
		{
			switch (reader.Token)
			{
				case JsonToken.ObjectStart:
				{
					var obj = new JObject();
					while (true)
					{
						Next(reader);
						if (reader.Token == JsonToken.ObjectEnd)
						{
							return obj;
						}
						if (reader.Token != JsonToken.PropertyName)
						{
							throw new JsonException("Property name expected, found " + reader.Token);
						}
						var key = (string)reader.Value;
						Next(reader);
						obj[key] = ReadCurrent(reader);
					}
				}
				case JsonToken.ArrayStart:
				{
					var array = new JArray(4);
					while (true)
					{
						Next(reader);
						if (reader.Token == JsonToken.ArrayEnd)
						{
							return array;
						}
						array.Add(ReadCurrent(reader));
					}
				}
				case JsonToken.Int:
					return new JNumber((int)reader.Value);
				case JsonToken.Long:
					return new JNumber(Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture));
				case JsonToken.Double:
					return new JNumber((double)reader.Value);
				case JsonToken.String:
					return new JString((string)reader.Value);
				case JsonToken.Boolean:
					return new JBoolean((bool)reader.Value);
				case JsonToken.Null:
					return null;
				default:
					throw new JsonException("Unexpected " + reader.Token);
			}
		}

		private static void Next(JsonReader reader)
		{
			if (!reader.Read())
			{
				throw new JsonException("Unexpected end of JSON");
			}
		}
	}

	public class JString : JValue
	{
		internal readonly string value;

		internal JString(string value)
		{
			this.value = value;
		}

		public override JValueType ValueType
		{
			get { return JValueType.String; }
		}

		/// <summary>
		/// A string value; null for a null string.
		/// </summary>
		public static JString String(string value)
		{
			return value == null ? null : new JString(value);
		}

		internal override void Write(JsonWriter writer)
		{
			writer.Write(value);
		}

		public override string ToString()
		{
			return value;
		}
	}

	/// <summary>
	/// A number. It remembers whether it was an int, a long, a float or a double, and is written
	/// back the same way.
	/// </summary>
	internal sealed class JNumber : JValue
	{
		private enum Kind { Int, Long, Float, Double }

		private readonly Kind _kind;
		private readonly long _integer;
		private readonly double _real;

		public JNumber(int value) { _kind = Kind.Int; _integer = value; _real = value; }
		public JNumber(long value) { _kind = Kind.Long; _integer = value; _real = value; }
		public JNumber(float value) { _kind = Kind.Float; _real = value; _integer = (long)value; }
		public JNumber(double value) { _kind = Kind.Double; _real = value; _integer = (long)value; }

		public override JValueType ValueType
		{
			get { return JValueType.Number; }
		}

		public int IntValue
		{
			get { return _kind == Kind.Int || _kind == Kind.Long ? (int)_integer : (int)_real; }
		}

		public double DoubleValue
		{
			get { return _kind == Kind.Int || _kind == Kind.Long ? _integer : _real; }
		}

		internal override void Write(JsonWriter writer)
		{
			switch (_kind)
			{
				case Kind.Int: writer.Write((int)_integer); break;
				case Kind.Long: writer.Write(_integer); break;
				case Kind.Float: writer.Write((float)_real); break;
				default: writer.Write(_real); break;
			}
		}

		public override string ToString()
		{
			switch (_kind)
			{
				case Kind.Int:
				case Kind.Long: return _integer.ToString(CultureInfo.InvariantCulture);
				case Kind.Float: return ((float)_real).ToString(CultureInfo.InvariantCulture);
				default: return _real.ToString("R", CultureInfo.InvariantCulture);
			}
		}
	}

	internal sealed class JBoolean : JValue
	{
		public readonly bool value;

		public JBoolean(bool value)
		{
			this.value = value;
		}

		public override JValueType ValueType
		{
			get { return JValueType.Boolean; }
		}

		internal override void Write(JsonWriter writer)
		{
			writer.Write(value);
		}

		public override string ToString()
		{
			return value ? "true" : "false";
		}
	}

	/// <summary>
	/// A JSON object; keys keep the order in which they were first set. Reading a missing key
	/// gives null.
	/// </summary>
	public class JObject : JValue, IEnumerable<KeyValuePair<string, JValue>>
	{
		private readonly OrderedDictionary<string, JValue> _values;

		public JObject()
		{
			_values = new OrderedDictionary<string, JValue>();
		}

		public JObject(int capacity)
		{
			_values = new OrderedDictionary<string, JValue>(capacity);
		}

		public override JValueType ValueType
		{
			get { return JValueType.Object; }
		}

		public int Count
		{
			get { return _values.Count; }
		}

		public JValue this[string key]
		{
			get
			{
				JValue value;
				return _values.TryGetValue(key, out value) ? value : null;
			}
			set
			{
				_values[key] = value;
			}
		}

		/// <summary>
		/// Sets the key (also a key that is already there).
		/// </summary>
		public void Add(string key, JValue value)
		{
			_values[key] = value;
		}

		public bool Remove(string key)
		{
			return _values.Remove(key);
		}

		public void Clear()
		{
			_values.Clear();
		}

		/// <summary>
		/// The object under the key; a new empty one is put there if it holds no object.
		/// </summary>
		public JObject EnsureObject(string key)
		{
			var obj = this[key] as JObject;
			if (obj == null)
			{
				obj = new JObject();
				_values[key] = obj;
			}
			return obj;
		}

		/// <summary>
		/// The array under the key; a new empty one is put there if it holds no array.
		/// </summary>
		public JArray EnsureArray(string key)
		{
			var array = this[key] as JArray;
			if (array == null)
			{
				array = new JArray(4);
				_values[key] = array;
			}
			return array;
		}

		public IEnumerator<KeyValuePair<string, JValue>> GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(JsonWriter writer)
		{
			writer.WriteObjectStart();
			foreach (var pair in _values)
			{
				writer.WritePropertyName(pair.Key);
				WriteJson(pair.Value, writer);
			}
			writer.WriteObjectEnd();
		}
	}

	/// <summary>
	/// A JSON array; its items may be null (JSON null).
	/// </summary>
	public class JArray : JValue, IEnumerable<JValue>
	{
		private readonly List<JValue> _items;

		public JArray(int capacity)
		{
			_items = new List<JValue>(capacity);
		}

		public override JValueType ValueType
		{
			get { return JValueType.Array; }
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public JValue this[int index]
		{
			get { return _items[index]; }
			set { _items[index] = value; }
		}

		public void Add(JValue value)
		{
			_items.Add(value);
		}

		/// <summary>
		/// Adds one value for each item, made by the selector; returns this array.
		/// </summary>
		public JArray AddArray<T>(IEnumerable<T> items, Func<T, JValue> selector)
		{
			foreach (var item in items)
			{
				_items.Add(selector(item));
			}
			return this;
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public IEnumerator<JValue> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(JsonWriter writer)
		{
			writer.WriteArrayStart();
			foreach (var item in _items)
			{
				WriteJson(item, writer);
			}
			writer.WriteArrayEnd();
		}
	}
}

// Global, as the game calls these accessors in files that do not import LitJson.
/// <summary>
/// The accessors of JValue (the class name is not known from the game's code). Each one works
/// on null and on a value of another kind, and then gives the default.
/// </summary>
public static class JValueExtensions
{
	/// <summary>
	/// The value under the key of an object; null if this is not an object or has no such key.
	/// </summary>
	public static JValue Value(this JValue value, string key)
	{
		var obj = value as JObject;
		return obj == null || key == null ? null : obj[key];
	}

	public static bool IsNull(this JValue value, string key)
	{
		return value.Value(key) == null;
	}

	public static JObject Object(this JValue value)
	{
		return value as JObject;
	}

	public static JObject Object(this JValue value, string key)
	{
		return value.Value(key) as JObject;
	}

	public static JObject Object(this JValue value, int index)
	{
		return Item(value, index) as JObject;
	}

	public static JArray Array(this JValue value, string key)
	{
		return value.Value(key) as JArray;
	}

	/// <summary>
	/// The text of a string; a number or a boolean gives its JSON text, anything else null.
	/// </summary>
	public static string String(this JValue value)
	{
		if (value == null || value is JObject || value is JArray)
		{
			return null;
		}
		return value.ToString();
	}

	public static string String(this JValue value, string key)
	{
		return value.Value(key).String();
	}

	public static string String(this JValue value, int index)
	{
		return Item(value, index).String();
	}

	public static bool Bool(this JValue value, string key)
	{
		return ToBool(value.Value(key), false);
	}

	public static bool Bool(this JValue value, string key, bool defaultValue)
	{
		return ToBool(value.Value(key), defaultValue);
	}

	public static int Int(this JValue value, string key)
	{
		return ToInt(value.Value(key), 0);
	}

	public static int Int(this JValue value, string key, int defaultValue)
	{
		return ToInt(value.Value(key), defaultValue);
	}

	public static int Int(this JValue value, int index)
	{
		return ToInt(Item(value, index), 0);
	}

	public static float Float(this JValue value, string key)
	{
		var item = value.Value(key);
		var number = item as JNumber;
		if (number != null)
		{
			return (float)number.DoubleValue;
		}
		float parsed;
		var s = item as JString;
		return s != null && float.TryParse(s.value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : 0f;
	}

	/// <summary>
	/// The number of items of an array or of keys of an object; 0 for anything else.
	/// </summary>
	public static int Count(this JValue value)
	{
		var array = value as JArray;
		if (array != null)
		{
			return array.Count;
		}
		var obj = value as JObject;
		return obj != null ? obj.Count : 0;
	}

	private static JValue Item(JValue value, int index)
	{
		var array = value as JArray;
		return array == null || index < 0 || index >= array.Count ? null : array[index];
	}

	private static bool ToBool(JValue value, bool defaultValue)
	{
		var b = value as JBoolean;
		if (b != null)
		{
			return b.value;
		}
		var number = value as JNumber;
		if (number != null)
		{
			return number.DoubleValue != 0.0;
		}
		bool parsed;
		var s = value as JString;
		return s != null && bool.TryParse(s.value, out parsed) ? parsed : defaultValue;
	}

	private static int ToInt(JValue value, int defaultValue)
	{
		var number = value as JNumber;
		if (number != null)
		{
			return number.IntValue;
		}
		var b = value as JBoolean;
		if (b != null)
		{
			return b.value ? 1 : 0;
		}
		int parsed;
		var s = value as JString;
		return s != null && int.TryParse(s.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : defaultValue;
	}
}
