/*
 * Shows a loading panel with a progress slider: hidden at Start, reset to zero and shown by Init,
 * hidden again by Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingController : MonoBehaviour
{
	public Slider loadingSlider;

	public void Start()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
	}

    public void Init()
    {
        loadingSlider.value = 0;

        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void Hide()
    {
		gameObject.GetComponent<Visible>().SetVisible(false);
    }
}
