// Stand-in for the UniWebView 2.x asset: holds its url and whether it is shown; no page is loaded.
using System;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebView : MonoBehaviour
{
	public string url;
	public bool shown;
	public string loadedUrl;

	public void Load()
	{
		loadedUrl = url;
	}

	/// <summary>
	/// finishAction runs at once in this stub. UniWebView runs it when the transition ends.
	/// </summary>
	public bool Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		shown = true;
		if (finishAction != null) finishAction();
		return true;
	}

	public bool Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		shown = false;
		if (finishAction != null) finishAction();
		return true;
	}
}
