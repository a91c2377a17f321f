/*
 * Copies an object graph recursively by reflection. Primitives, enums, strings and Unity objects
 * are shared. Arrays are cloned and then filled with copies of their elements. Dictionaries and
 * lists are rebuilt through their type's parameterless constructor. Any other object gets every
 * instance field, including private and inherited ones, copied into a fresh instance.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

// Deep copy of plain data (units, lists, dictionaries); references to scene objects are kept as they are.
public static class ObjectCopier
{
	public static T Clone<T>(T source)
	{
		return (T)Copy(source);
	}

	private static object Copy(object source)
	{
		if (source == null) return null;
		Type type = source.GetType();
		if (type.IsPrimitive || type.IsEnum || type == typeof(string) || source is UnityEngine.Object) return source;
		if (source is Array array)
		{
			Array arrayCopy = (Array)array.Clone();
			for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Copy(array.GetValue(i)), i);
			return arrayCopy;
		}
		if (source is IDictionary dictionary)
		{
			IDictionary dictionaryCopy = (IDictionary)Activator.CreateInstance(type);
			foreach (DictionaryEntry entry in dictionary) dictionaryCopy.Add(Copy(entry.Key), Copy(entry.Value));
			return dictionaryCopy;
		}
		if (source is IList list)
		{
			IList listCopy = (IList)Activator.CreateInstance(type);
			foreach (object item in list) listCopy.Add(Copy(item));
			return listCopy;
		}
		// GetUninitializedObject runs no constructor or field initializer, so the copy holds only
		// what the field loop below copies into it.
		object copy = RuntimeHelpers.GetUninitializedObject(type);
		for (Type t = type; t != null; t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				field.SetValue(copy, Copy(field.GetValue(source)));
			}
		}
		return copy;
	}
}
