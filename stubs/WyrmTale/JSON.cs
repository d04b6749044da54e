// Stands in for the WyrmTale JSON library: a JSON object kept as a dictionary of fields, parsed and
// written by System.Text.Json. Parsed objects become JSON, arrays object[], integers long, other
// numbers double. Colours are written as 0-255 "r", "g", "b", "a" fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;

namespace WyrmTale
{
	public class JSON : IEnumerable
	{
		public Dictionary<string, object> fields = new Dictionary<string, object>();

		public JSON()
		{
		}

		public JSON(string serialized)
		{
			this.serialized = serialized;
		}

		public object this[string fieldName]
		{
			get
			{
				object value;
				return fields.TryGetValue(fieldName, out value) ? value : null;
			}
			set { fields[fieldName] = value; }
		}

		/// <summary>
		/// The whole object as JSON text; setting it replaces the fields with the parsed text.
		/// </summary>
		public string serialized
		{
			get { return Write(this).ToJsonString(); }
			set
			{
				JSON parsed = Read(JsonNode.Parse(value)) as JSON;
				if (parsed == null)
				{
					throw new FormatException("JSON text is not an object");
				}
				fields = parsed.fields;
			}
		}

		public void Add(string fieldName, object value)
		{
			fields[fieldName] = value;
		}

		public bool ContainsKey(string fieldName)
		{
			return fields.ContainsKey(fieldName);
		}

		public bool Remove(string fieldName)
		{
			return fields.Remove(fieldName);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return fields.GetEnumerator();
		}

		public string ToString(string fieldName, string defaultValue)
		{
			object value = this[fieldName];
			return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public string ToString(string fieldName)
		{
			return ToString(fieldName, string.Empty);
		}

		public int ToInt(string fieldName, int defaultValue = 0)
		{
			object value = this[fieldName];
			return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public long ToLong(string fieldName, long defaultValue = 0)
		{
			object value = this[fieldName];
			return value == null ? defaultValue : Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		public float ToFloat(string fieldName, float defaultValue = 0f)
		{
			object value = this[fieldName];
			return value == null ? defaultValue : Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public bool ToBoolean(string fieldName, bool defaultValue = false)
		{
			object value = this[fieldName];
			return value == null ? defaultValue : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The field as a JSON object; a value set in code (a colour, a record) reads as it would
		/// once written and parsed.
		/// </summary>
		public JSON ToJSON(string fieldName, JSON defaultValue = null)
		{
			object value = this[fieldName];
			return value as JSON ?? (value == null ? null : Read(Write(value)) as JSON) ?? defaultValue;
		}

		/// <summary>
		/// The field as an array of T, each element converted; defaultValue when the field is absent
		/// or not a list.
		/// </summary>
		public T[] ToArray<T>(string fieldName, T[] defaultValue)
		{
			object value = this[fieldName];
			if (value is T[])
			{
				return (T[])value;
			}
			IList list = value as IList;
			if (list == null)
			{
				return defaultValue;
			}
			T[] result = new T[list.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (T)ConvertTo(list[i], typeof(T));
			}
			return result;
		}

		public T[] ToArray<T>(string fieldName)
		{
			return ToArray<T>(fieldName, new T[0]);
		}

		public List<T> ToList<T>(string fieldName, List<T> defaultValue = null)
		{
			T[] array = ToArray<T>(fieldName, null);
			return array == null ? defaultValue ?? new List<T>() : new List<T>(array);
		}

		public static explicit operator Color32(JSON value)
		{
			return new Color32((byte)value.ToInt("r"), (byte)value.ToInt("g"), (byte)value.ToInt("b"), (byte)value.ToInt("a", 255));
		}

		static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type == typeof(JSON))
			{
				return Read(Write(value));
			}
			if (type.IsEnum)
			{
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static object Read(JsonNode node)
		{
			if (node is JsonObject)
			{
				JSON json = new JSON();
				foreach (KeyValuePair<string, JsonNode> field in (JsonObject)node)
				{
					json.fields[field.Key] = Read(field.Value);
				}
				return json;
			}
			if (node is JsonArray)
			{
				JsonArray array = (JsonArray)node;
				object[] items = new object[array.Count];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = Read(array[i]);
				}
				return items;
			}
			if (node == null)
			{
				return null;
			}
			JsonValue leaf = (JsonValue)node;
			string text;
			bool flag;
			long integer;
			if (leaf.TryGetValue(out text))
			{
				return text;
			}
			if (leaf.TryGetValue(out flag))
			{
				return flag;
			}
			if (leaf.TryGetValue(out integer))
			{
				return integer;
			}
			return leaf.GetValue<double>();
		}

		/// <summary>
		/// Writes a field value: JSON as an object, lists as arrays, enums by name, and any other
		/// type by its own conversion operator to JSON, or else as its text.
		/// </summary>
		static JsonNode Write(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is JSON)
			{
				JsonObject obj = new JsonObject();
				foreach (KeyValuePair<string, object> field in ((JSON)value).fields)
				{
					obj[field.Key] = Write(field.Value);
				}
				return obj;
			}
			if (value is Color)
			{
				value = (Color32)(Color)value;
			}
			if (value is Color32)
			{
				Color32 color = (Color32)value;
				return Write(new JSON { { "r", color.r }, { "g", color.g }, { "b", color.b }, { "a", color.a } });
			}
			if (value is string || value is Enum)
			{
				return JsonValue.Create(value.ToString());
			}
			if (value is bool)
			{
				return JsonValue.Create((bool)value);
			}
			if (value is float)
			{
				return JsonValue.Create((float)value);
			}
			if (value is double || value is decimal)
			{
				return JsonValue.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			if (value.GetType().IsPrimitive)
			{
				return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (value is IDictionary)
			{
				JsonObject obj = new JsonObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Write(entry.Value);
				}
				return obj;
			}
			if (value is IEnumerable)
			{
				JsonArray array = new JsonArray();
				foreach (object item in (IEnumerable)value)
				{
					array.Add(Write(item));
				}
				return array;
			}
			foreach (MethodInfo method in value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == typeof(JSON))
				{
					return Write(method.Invoke(null, new object[] { value }));
				}
			}
			return JsonValue.Create(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}
}
