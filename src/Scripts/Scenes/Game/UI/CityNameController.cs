/*
 * Switches the city name overlay and its button sprite between on and off.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityNameController : MonoBehaviour
{
	public GameObject cityNames;
	public Image buttonImage;
	public Sprite cityOn;
	public Sprite cityOff;
	public CameraController cameraController;

	public void Toggle()
	{
		if(!cityNames.activeSelf)
		{
			cityNames.SetActive(true);
			buttonImage.sprite = cityOn;
			// Zoom is adjusted only when the overlay is turned on.
			cameraController.UpdateCityNameOverlayZoom();
		}
		else
		{
			cityNames.SetActive(false);
			buttonImage.sprite = cityOff;
		}
	}
}
