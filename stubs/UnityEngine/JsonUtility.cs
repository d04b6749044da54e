// Stands in for the Unity engine: JsonUtility, over the fields Unity serializes (public or [SerializeField]),
// with System.Text.Json doing the reading and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			return obj == null ? "" : Fields(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Read(doc.RootElement, type, null);
			}
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				Read(doc.RootElement, objectToOverwrite.GetType(), objectToOverwrite);
			}
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AllFields | BindingFlags.DeclaredOnly))
				{
					if (Object.IsSerialized(f))
					{
						yield return f;
					}
				}
			}
		}

		static JsonNode ToNode(object v)
		{
			switch (v)
			{
				case null:
					return null;
				case string s:
					return JsonValue.Create(s);
				case bool b:
					return JsonValue.Create(b);
				case Enum e:
					return JsonValue.Create(Convert.ToInt64(e));
				case float f:
					return JsonValue.Create(f);
				case double d:
					return JsonValue.Create(d);
				case Object o:
					return new JsonObject { ["instanceID"] = o.GetInstanceID() };
				case IList list:
					var array = new JsonArray();
					foreach (object item in list)
					{
						array.Add(ToNode(item));
					}
					return array;
			}
			if (v.GetType().IsPrimitive)
			{
				return JsonValue.Create(Convert.ToInt64(v));
			}
			return Fields(v);
		}

		static JsonObject Fields(object v)
		{
			var obj = new JsonObject();
			foreach (FieldInfo f in SerializedFields(v.GetType()))
			{
				obj[f.Name] = ToNode(f.GetValue(v));
			}
			return obj;
		}

		static object Read(JsonElement e, Type type, object existing)
		{
			if (e.ValueKind == JsonValueKind.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(string))
			{
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			}
			if (type == typeof(bool))
			{
				return e.ValueKind == JsonValueKind.True;
			}
			if (type.IsEnum)
			{
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
			}
			if (type.IsPrimitive)
			{
				return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
			}
			// A UnityEngine.Object type with no existing instance to fill, whether it is the whole
			// target or a field, reads as null in this stub; Unity's FromJson instead throws an
			// ArgumentException when asked to create a new MonoBehaviour or ScriptableObject.
			if (typeof(Object).IsAssignableFrom(type) && existing == null)
			{
				return null;
			}
			if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(Read(item, element, null));
				}
				if (!type.IsArray)
				{
					return list;
				}
				Array array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			object target = existing ?? Activator.CreateInstance(type, true);
			foreach (FieldInfo f in SerializedFields(type))
			{
				if (e.TryGetProperty(f.Name, out JsonElement value))
				{
					f.SetValue(target, Read(value, f.FieldType, null));
				}
			}
			return target;
		}
	}
}
