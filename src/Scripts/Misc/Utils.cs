/*
 * Helpers for scene objects: wrappers that instantiate a prefab, optionally under a parent, and
 * the screen's diagonal in inches.
 */
using UnityEngine;

public static class Utils
{
	public static GameObject Instantiate(GameObject prefab)
	{
		return Object.Instantiate(prefab);
	}

	public static GameObject Instantiate(GameObject prefab, GameObject parent)
	{
		return Object.Instantiate(prefab, parent.transform);
	}

	// UI prefabs keep their local layout under their parent.
	public static GameObject Instantiate2D(GameObject prefab)
	{
		return Object.Instantiate(prefab);
	}

	public static GameObject Instantiate2D(GameObject prefab, GameObject parent)
	{
		GameObject go = Object.Instantiate(prefab);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	public static float ScreenSizeInInches()
	{
		// The pixel sizes are turned into inches, and the diagonal follows by Pythagoras. For
		// example, 1920 by 1080 pixels at 96 dpi is 20 by 11.25 inches, about 22.9 inches across.
		float width = Screen.width / Screen.dpi;
		float height = Screen.height / Screen.dpi;
		return Mathf.Sqrt(width * width + height * height);
	}
}
