using UnityEngine;

// Shows the detailed map objects only when the camera is zoomed in close enough.
public class CameraLOD : MonoBehaviour
{
	public GameObject[] detailObjects = new GameObject[0];
	public float detailHeight = 40f;

	public void UpdateLodObjects()
	{
		bool showDetail = transform.position.y <= detailHeight;
		for (int i = 0; i < detailObjects.Length; i++)
		{
			detailObjects[i].SetActive(showDetail);
		}
	}
}
