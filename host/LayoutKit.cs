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

	// A panel shown and hidden through its Visible component; hidden at the start.
	public static T Hidden<T>(string name, GameObject parent) where T : MonoBehaviour
	{
		GameObject panel = Obj(name, parent, true);
		panel.AddComponent<Visible>().SetVisible(false);
		return panel.AddComponent<T>();
	}

	public static GameObject Inactive(string name, GameObject parent)
	{
		GameObject go = Obj(name, parent, true);
		go.SetActive(false);
		return go;
	}

	// A web view for the game manual, shown when the manual opens.
	public static GameObject WebView(string name, GameObject parent)
	{
		GameObject go = Inactive(name, parent);
		go.AddComponent<UniWebView>();
		return go;
	}

	public static Text Label(string name, GameObject parent, string text = "")
	{
		Text t = Obj(name, parent, true).AddComponent<Text>();
		t.text = text;
		return t;
	}

	// An overlay: a UI image stretched over the whole screen, which takes every click while it is shown.
	public static void CoverScreen(GameObject go)
	{
		go.AddComponent<Image>();
		((RectTransform)go.transform).anchorMin = Vector2.zero;
		((RectTransform)go.transform).anchorMax = Vector2.one;
	}

	public static T Child<T>(string name, GameObject parent) where T : Component
	{
		return Obj(name, parent, true).AddComponent<T>();
	}

	// The save slots of a save or load panel (slot 0 is the auto-save): buttons named <prefix>0.., each
	// with the Save/Time, Save/ScenarioName, Save/Round and NoSave parts SaveGameController fills in.
	public static GameObject[] SaveSlots(GameObject panel, string prefix, int count, System.Action<int> onClick)
	{
		GameObject[] slots = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			int slot = i;
			Button button = Child<Button>(prefix + i, panel);
			button.onClick.AddListener(() => onClick(slot));
			GameObject save = Obj("Save", button.gameObject, true);
			Label("Time", save);
			Label("ScenarioName", save);
			Label("Round", save);
			Label("NoSave", button.gameObject, "Empty");
			slots[i] = button.gameObject;
		}
		return slots;
	}

	// A part of a prefab being built for Engine.RegisterPrefab: a child that stays part of the asset (never in the
	// scene, never awake; Instantiate copies it with the rest). A RectTransform part under a UI prefab root.
	// Made through Transform.Find, which gives a placeholder's missing parts to the asset it belongs to.
	public static GameObject Part(string name, GameObject prefab)
	{
		bool wasPlaceholder = prefab.isPlaceholder;
		prefab.isPlaceholder = true;
		GameObject part = prefab.transform.Find(name).gameObject;
		prefab.isPlaceholder = wasPlaceholder;
		part.isPlaceholder = false;
		return part;
	}
}
