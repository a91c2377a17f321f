/*
 * A modal box with title and message text; HWMultiplayerManager fills both before calling Show for
 * errors and info.
 */
using UnityEngine;
using UnityEngine.UI;

public class HWModalErrorController : MonoBehaviour
{
	public Text title;
	public Text info;

	void Start()
	{
	}

	public void Show()
	{
		gameObject.GetComponent<Visible>().SetVisible(true);
	}

	public void Hide()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
	}

	public void SetTitle(string t)
	{
		title.text = t;
	}

	public void SetInfo(string info)
	{
		this.info.text = info;
	}
}
