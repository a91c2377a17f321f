using UnityEngine;
using UnityEngine.UI;

// Small helpers the scene layouts use to lay out objects as the Unity scenes hold them.
public static class LayoutKit
{
	// A scene object; a UI object (ui = true) gets a RectTransform.
	public static GameObject Obj(string name, GameObject parent = null, bool ui = false)
	{
		GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		return go;
	}

	// A UI object that starts inactive, so that its components' fields can be set before they wake.
	public static GameObject Panel(string name, GameObject parent)
	{
		GameObject go = Obj(name, parent, true);
		go.SetActive(false);
		return go;
	}

	public static Text Label(string name, GameObject parent, string text = "")
	{
		Text t = Obj(name, parent, true).AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static T Child<T>(string name, GameObject parent) where T : Component
	{
		return Obj(name, parent, true).AddComponent<T>();
	}
}
