// Stand-in for Easy Save 2: tagged values saved as JSON to a file in Application.persistentDataPath, or to bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

public static class ES2
{
	public static bool Exists(string path)
	{
		// The path is used as a plain file name under persistentDataPath. Easy Save's "?tag=" path
		// syntax is not parsed here, so such a path names a file with that literal name.
		return File.Exists(ES2Settings.FullPath(path));
	}

	public static void Delete(string path)
	{
		File.Delete(ES2Settings.FullPath(path));
	}
}

public class ES2Settings
{
	public enum SaveLocation { File, Bytes }

	public SaveLocation saveLocation = SaveLocation.File;

	internal static string FullPath(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName);
	}
}

public class ES2Stream
{
	internal byte[] bytes = new byte[0];

	public byte[] ReadAllBytes()
	{
		return (byte[])bytes.Clone();
	}
}

public class ES2Writer : IDisposable
{
	public ES2Stream stream = new ES2Stream();
	private JsonObject tags = new JsonObject();
	private string filePath;

	public static ES2Writer Create(string fileName)
	{
		return new ES2Writer { filePath = ES2Settings.FullPath(fileName) };
	}

	public static ES2Writer Create(ES2Settings settings)
	{
		// In this stub the settings are ignored: the writer has no file, so Save fills only
		// stream.bytes. In Easy Save, the settings choose where the data goes.
		return new ES2Writer();
	}

	public void Write<T>(T value, string tag)
	{
		tags[tag] = ES2Serializer.ToNode(value, typeof(T));
	}

	public void Write<T>(List<T> value, string tag)
	{
		tags[tag] = ES2Serializer.ToNode(value, typeof(List<T>));
	}

	// Tags written now replace the same tags in an existing file; its other tags are kept, as Easy Save does.
	public void Save()
	{
		JsonObject all = tags;
		if (filePath != null && File.Exists(filePath))
		{
			all = JsonNode.Parse(File.ReadAllText(filePath)).AsObject();
			foreach (KeyValuePair<string, JsonNode> tag in tags)
			{
				all[tag.Key] = tag.Value == null ? null : tag.Value.DeepClone();
			}
		}
		stream.bytes = Encoding.UTF8.GetBytes(all.ToJsonString());
		if (filePath != null)
		{
			File.WriteAllBytes(filePath, stream.bytes);
		}
	}

	public void Dispose() { }
}

public class ES2Reader : IDisposable
{
	private JsonObject tags;

	public static ES2Reader Create(string fileName)
	{
		return Create(File.ReadAllBytes(ES2Settings.FullPath(fileName)), null);
	}

	public static ES2Reader Create(byte[] bytes, ES2Settings settings)
	{
		// The settings are ignored here, and the bytes must be the JSON that this ES2Writer
		// produces. Data in Easy Save's own format does not parse.
		return new ES2Reader { tags = JsonNode.Parse(bytes).AsObject() };
	}

	public T Read<T>(string tag)
	{
		return (T)ES2Serializer.FromNode(Tag(tag), typeof(T));
	}

	public List<T> ReadList<T>(string tag)
	{
		return (List<T>)ES2Serializer.FromNode(Tag(tag), typeof(List<T>));
	}

	private JsonNode Tag(string tag)
	{
		JsonNode node;
		if (!tags.TryGetPropertyValue(tag, out node))
		{
			throw new KeyNotFoundException("Easy Save: the tag '" + tag + "' does not exist in this data.");
		}
		return node;
	}

	public void Dispose() { }
}

// Writes an object graph by reflection: the public and [SerializeField] instance fields, as Unity and
// Easy Save's generated types do (all fields of a plain [Serializable] class), except [NonSerialized] ones and delegates.
// A value whose runtime type differs from the declared one carries "$type"; a UnityEngine.Object is
// written as {"$ref": name, "$type": type} and found again by name on read (null if it is not found;
// an instantiated "(Clone)" cannot be told apart by name, so it is written as null).
// A back-reference to an object that is still being written (a cycle) is written as null.
internal static class ES2Serializer
{
	private static readonly JsonSerializerOptions numberOptions = new JsonSerializerOptions
	{
		NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
	};
	private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

	public static JsonNode ToNode(object value, Type declared)
	{
		return ToNode(value, declared, new HashSet<object>(ReferenceEqualityComparer.Instance));
	}

	private static JsonNode ToNode(object value, Type declared, HashSet<object> path)
	{
		if (value == null)
		{
			return null;
		}
		if (value is Object)
		{
			return ReferenceNode((Object)value);
		}
		Type type = value.GetType();
		JsonNode node;
		if (type.IsEnum)
		{
			node = JsonValue.Create(value.ToString());
		}
		else if (type.IsPrimitive || value is string || value is decimal)
		{
			node = JsonSerializer.SerializeToNode(value, type, numberOptions);
		}
		else
		{
			if (!type.IsValueType && !path.Add(value))
			{
				return null;
			}
			try
			{
				node = CompositeNode(value, type, path);
			}
			finally
			{
				path.Remove(value);
			}
		}
		if (type == declared || type == Nullable.GetUnderlyingType(declared))
		{
			return node;
		}
		if (!(node is JsonObject))
		{
			return new JsonObject { ["$type"] = type.FullName, ["$value"] = node };
		}
		node["$type"] = type.FullName;
		return node;
	}

	private static JsonNode CompositeNode(object value, Type type, HashSet<object> path)
	{
		if (value is IDictionary dictionary)
		{
			Type[] args = DictionaryTypes(type);
			JsonArray pairs = new JsonArray();
			foreach (DictionaryEntry entry in dictionary)
			{
				pairs.Add(new JsonArray(ToNode(entry.Key, args[0], path), ToNode(entry.Value, args[1], path)));
			}
			return pairs;
		}
		if (value is IList list)
		{
			Type elementType = ElementType(type);
			JsonArray items = new JsonArray();
			foreach (object item in list)
			{
				items.Add(ToNode(item, elementType, path));
			}
			return items;
		}
		JsonObject fields = new JsonObject();
		foreach (FieldInfo field in Fields(type))
		{
			fields[field.Name] = ToNode(field.GetValue(value), field.FieldType, path);
		}
		return fields;
	}

	private static JsonNode ReferenceNode(Object unityObject)
	{
		if (unityObject == null || unityObject.name == null || unityObject.name.EndsWith("(Clone)"))
		{
			return null;
		}
		return new JsonObject { ["$ref"] = unityObject.name, ["$type"] = unityObject.GetType().FullName };
	}

	public static object FromNode(JsonNode node, Type type)
	{
		if (node == null)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		type = Nullable.GetUnderlyingType(type) ?? type;
		JsonObject obj = node as JsonObject;
		if (obj != null && obj.ContainsKey("$ref"))
		{
			return FindObject((string)obj["$ref"], ResolveType((string)obj["$type"]) ?? type);
		}
		if (obj != null && obj.ContainsKey("$type"))
		{
			type = ResolveType((string)obj["$type"]) ?? type;
		}
		if (obj != null && obj.ContainsKey("$value"))
		{
			return FromNode(obj["$value"], type);
		}
		if (type.IsEnum)
		{
			string text;
			return node.AsValue().TryGetValue(out text) ? Enum.Parse(type, text) : Enum.ToObject(type, node.GetValue<long>());
		}
		if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
		{
			return node.Deserialize(type, numberOptions);
		}
		if (typeof(IDictionary).IsAssignableFrom(type))
		{
			Type[] args = DictionaryTypes(type);
			IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
			foreach (JsonNode pair in node.AsArray())
			{
				object key = FromNode(pair[0], args[0]);
				object value = FromNode(pair[1], args[1]);
				// An entry whose scene object is gone (or was never findable) is dropped.
				if (key != null && (value != null || !typeof(Object).IsAssignableFrom(args[1])))
				{
					dictionary[key] = value;
				}
			}
			return dictionary;
		}
		if (type.IsArray)
		{
			JsonArray items = node.AsArray();
			Array array = Array.CreateInstance(ElementType(type), items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				array.SetValue(FromNode(items[i], ElementType(type)), i);
			}
			return array;
		}
		if (typeof(IList).IsAssignableFrom(type))
		{
			Type elementType = ElementType(type);
			IList list = (IList)Activator.CreateInstance(type);
			foreach (JsonNode item in node.AsArray())
			{
				object element = FromNode(item, elementType);
				if (element != null || !typeof(Object).IsAssignableFrom(elementType))
				{
					list.Add(element);
				}
			}
			return list;
		}
		object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
			? Activator.CreateInstance(type, true)
			: RuntimeHelpers.GetUninitializedObject(type);
		foreach (FieldInfo field in Fields(type))
		{
			JsonNode fieldNode;
			if (obj != null && obj.TryGetPropertyValue(field.Name, out fieldNode))
			{
				field.SetValue(result, FromNode(fieldNode, field.FieldType));
			}
		}
		return result;
	}

	private static Object FindObject(string name, Type type)
	{
		GameObject gameObject = GameObject.Find(name);
		if (gameObject == null)
		{
			foreach (GameObject candidate in UnityEngine.Engine.AllObjects)
			{
				if (candidate.name == name)
				{
					gameObject = candidate;
					break;
				}
			}
		}
		if (gameObject == null || type == typeof(GameObject))
		{
			return gameObject;
		}
		return typeof(Component).IsAssignableFrom(type) ? gameObject.GetComponent(type) : null;
	}

	private static IEnumerable<FieldInfo> Fields(Type type)
	{
		for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false) || PlainSerializable(t))
					&& !field.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					yield return field;
				}
			}
		}
	}

	// A plain [Serializable] class is data: all its fields are written, private ones too.
	private static bool PlainSerializable(Type type)
	{
		return (type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(UnityEngine.Object).IsAssignableFrom(type);
	}

	private static Type ElementType(Type listType)
	{
		foreach (Type i in listType.GetInterfaces())
		{
			if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
			{
				return i.GetGenericArguments()[0];
			}
		}
		return typeof(object);
	}

	private static Type[] DictionaryTypes(Type dictionaryType)
	{
		foreach (Type i in dictionaryType.GetInterfaces())
		{
			if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
			{
				return i.GetGenericArguments();
			}
		}
		return new Type[] { typeof(object), typeof(object) };
	}

	private static Type ResolveType(string name)
	{
		Type type;
		if (!typeCache.TryGetValue(name, out type))
		{
			type = Type.GetType(name);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = type ?? assembly.GetType(name);
			}
			typeCache[name] = type;
		}
		return type;
	}
}
