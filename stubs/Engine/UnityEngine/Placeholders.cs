// Stand-in for the references a Unity scene or prefab holds: what a layout left unset gets a blank placeholder when its component wakes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		// Placeholders made for a placeholder's own fields, and so on, stop at this depth (they would never end on cycles).
		const int MaxDepth = 3;

		// Called just before Awake. Only the project's scripts are filled (the engine's own components keep what they have).
		// Serialized fields (public, or [SerializeField]): a null reference to a GameObject or to one of Unity's own types
		// (Transform, UI parts, Sprite, Material, ...) gets a placeholder; a null array or List gets an empty one and their
		// null slots of such types get placeholders; a null engine helper object (AnimationCurve, UnityEvent, ...) gets a
		// new one, as Unity's serializer gives them. A reference to a project script or a third-party script stays null,
		// as an unassigned reference is in Unity: scripts test those for null (a selected area, a boat path, NewGameParams),
		// and the ones that must point at a shared object are set by the layout.
		internal static void Fill(Component c)
		{
			Assembly engine = typeof(Object).Assembly;
			if (c.GetType().Assembly == engine) return;
			int depth = c.gameObject.placeholderDepth + 1;
			for (Type t = c.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					FillField(c, f, depth);
				}
			}
		}

		static void FillField(Component c, FieldInfo f, int depth)
		{
			Type type = f.FieldType;
			object value = f.GetValue(c);
			if (typeof(Object).IsAssignableFrom(type))
			{
				// In Unity an unassigned reference compares equal to null. Here the field holds a
				// live placeholder, so a null test on it fails.
				if (value == null && Fillable(type)) f.SetValue(c, Make(type, f.Name, c.gameObject, depth));
			}
			else if (type.IsArray && type.GetArrayRank() == 1)
			{
				Type element = type.GetElementType();
				if (value == null) f.SetValue(c, Array.CreateInstance(element, 0));
				else if (Fillable(element))
				{
					Array a = (Array)value;
					for (int i = 0; i < a.Length; i++)
					{
						if (a.GetValue(i) == null) a.SetValue(Make(element, f.Name + i, c.gameObject, depth), i);
					}
				}
			}
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				if (value == null) f.SetValue(c, Activator.CreateInstance(type));
				else if (Fillable(element))
				{
					IList list = (IList)value;
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] == null) list[i] = Make(element, f.Name + i, c.gameObject, depth);
					}
				}
			}
			else if (value == null && type.IsClass && !type.IsAbstract && type.Assembly == typeof(Object).Assembly
				&& !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				f.SetValue(c, Activator.CreateInstance(type));
			}
		}

		static bool Fillable(Type type)
		{
			return type == typeof(GameObject) || typeof(Object).IsAssignableFrom(type) && type.Namespace != null
				&& (type.Namespace == "UnityEngine" || type.Namespace.StartsWith("UnityEngine."));
		}

		// A placeholder of the asked type: a GameObject or component on a new placeholder child of owner, or a blank asset.
		internal static Object Make(Type type, string name, GameObject owner, int depth)
		{
			if (depth > MaxDepth) return null;
			if (type == typeof(GameObject)) return NewObject(name, owner, depth, false);
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract) return null;
				GameObject go = NewObject(name, owner, depth, type == typeof(RectTransform) || owner.transform is RectTransform);
				return go.GetComponent(type);
			}
			return Resources.Blank(type, name);
		}

		internal static GameObject NewObject(string name, GameObject owner, int depth, bool rect)
		{
			GameObject go = new GameObject(name, false, rect);
			go.isPlaceholder = true;
			go.placeholderDepth = depth;
			if (owner != null)
			{
				go.asset = owner.asset;
				go.transform.SetParent(owner.transform, false);
			}
			return go;
		}
	}
}
