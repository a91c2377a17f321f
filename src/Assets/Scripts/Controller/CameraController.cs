/*
 * Drives a map camera made of an orbit transform, which pans over a flat ground plane, and a child
 * camera whose local z sets how far out it sits. Each LateUpdate runs a fixed order. The gizmo is
 * placed where the pointer meets the ground plane, zoom tweens the camera and sometimes the orbit,
 * and drag pans the orbit by the gap between the grab point and the gizmo. Tilt then follows zoom,
 * the orbit is clamped, and overlays are rescaled. The grab point, the drag flag and the camera
 * depth are shared across these steps, so reordering them changes which values each step sees.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CameraController : MonoBehaviour
{
	[Header("Transforms")]
	public Transform mouseGizmo;
	public Transform cameraOrbit;
	public Camera mainCamera;

	[Header("Variables")]
	public float zoomSpeed;
	/// <summary>
	/// Bounds for the camera's local z, where a more negative value is farther out. Zoom, Rotate
	/// and GetZoomPercentage all divide by zoomMax - zoomMin, so the two must differ.
	/// </summary>
	public float zoomMin = -390f;
	public float zoomMax = -60f;
	public Plane groundPlane;

	[Header("Clamp (Min, Max)")]
	public Vector2 xClamp;
	public Vector2 zClamp;

	/// <summary>
	/// Written by Rotate outside top-down style. It is 0 at zoomMin (farthest) and 1 at zoomMax
	/// (closest).
	/// </summary>
	public float normalizedZoom;

	[Header("Rotation")]
	public float minRotation;
	public float maxRotation;
	public AnimationCurve rotationCurve;

	private Vector3 dragOrigin;
	private bool dragStarted;

	[Header("Drag")]
	public float dragSpeed = 2f;

	[Header("Move")]
	private Vector3 focusPos;
	/// <summary>
	/// Ground point where the current press began. Drag subtracts the live gizmo position from it.
	/// </summary>
	private Vector3 gizmoOldPos;
	public MapArea lastMapAreaMovedTo;
	public Vector3 defaultPosition = new Vector3 (0, 1.81f, 0);

	public float lerpSpeedInSeconds = 1f;
	public float tweenSpeed = 0.3f;
	public GameObject followObject;

	public Defines.CameraStyle cameraStyle;

	private Camera cameraObject;

	public CameraLOD cameraLOD;

	private List<GameObject> mapOverlayList;
	private List<GameObject> cityNameOverlayList;

	private void Awake()
	{
		// All three points sit at y = 1.81, so the plane is horizontal at the same height as
		// defaultPosition.
		groundPlane = new Plane (new Vector3 (0, 1.81f, 100f), new Vector3 (100f, 1.81f, 100f), new Vector3 (100f, 1.81f, 0));

		// Overlays are gathered once by tag. Map overlays created later only get scaled if passed
		// to AddMapOverlay.
		mapOverlayList = new List<GameObject>(GameObject.FindGameObjectsWithTag ("MapOverlay"));
		cityNameOverlayList = new List<GameObject>(GameObject.FindGameObjectsWithTag ("CityNameOverlay"));
	}

	void Start ()
	{
		// make sure cam always zooms in on horizon
		mainCamera.transform.localPosition = new Vector3 (
			mainCamera.transform.localPosition.x,
			mainCamera.transform.localPosition.y,
			(zoomMax + zoomMin) / 2);
		
		// The stored setting is an int and defaults to 0 when absent, then is cast to the enum.
		cameraStyle = (Defines.CameraStyle)PlayerPrefs.GetInt (Defines.Setting.CameraStyle.ToString (), 0);
		SetCameraStyle (cameraStyle);
	}

	void LateUpdate ()
	{
		MoveGizmo ();
		Zoom ();
		Drag ();
		Rotate ();

		Clamp ();

		UpdateMapOverlayZoom ();
		UpdateCityNameOverlayZoom ();
	}

	private void MoveGizmo ()
	{
		// With one touch, only a new touch that is not over UI starts a drag. Later frames of that
		// touch keep the flag as it was set.
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch (0);

			if (touch.phase == TouchPhase.Began) {
				if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject (Input.GetTouch (0).fingerId)) {
					
					Ray grabRay = Camera.main.ScreenPointToRay (Input.GetTouch (0).position);
					float rayLength;

					if (groundPlane.Raycast (grabRay, out rayLength)) {
						gizmoOldPos = grabRay.GetPoint (rayLength);
					}

					dragStarted = true;
				}
			} 
		} else if (Input.touchCount == 0) {
			// desktop: the mouse grabs the map where a button goes down, the keys pan
			if (Input.GetMouseButtonDown (0) || Input.GetMouseButtonDown (1) || Input.GetMouseButtonDown (2)) {
				Ray grabRay = Camera.main.ScreenPointToRay (Input.mousePosition);
				float rayLength;

				if (groundPlane.Raycast (grabRay, out rayLength)) {
					gizmoOldPos = grabRay.GetPoint (rayLength);
				}
			}

			// With no touches, drag is enabled whenever the mouse is not over UI, even with no
			// button held. Drag then falls back to axis panning.
			dragStarted = !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject ();
		} else {
			// Two or more touches mean a pinch, so panning is off.
			dragStarted = false;
		}

		if (!dragStarted) {
			return;
		}

		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);

		if (Input.touchCount == 1) {
			ray = Camera.main.ScreenPointToRay (Input.GetTouch (0).position);
		}

		float rayl;

		// If the ray misses the plane, the gizmo keeps its last position.
		if (groundPlane.Raycast (ray, out rayl)) {
			mouseGizmo.position = ray.GetPoint (rayl);
		}
	}

	private void Zoom ()
	{
		float zoom = 0;

		bool zoomTowardsCharacter = true;

		// mobile
		if (Input.touchCount >= 2) {
			Touch touchZero = Input.GetTouch (0);
			Touch touchOne = Input.GetTouch (1);
				
			if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject (touchZero.fingerId) &&
				!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject (touchOne.fingerId)) {
				
				// At the default setting of 5, each pixel of pinch change gives 5 × 0.00025 =
				// 0.00125 zoom.
				float touchZoomSpeed = PlayerPrefs.GetInt (Defines.Setting.ZoomSpeed.ToString (), 5) * 0.00025f;

				// zoom mobile
				Vector2 touchZeroPrevious = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevious = touchOne.position - touchOne.deltaPosition;

				Vector2 diffPrevious = touchZeroPrevious - touchOnePrevious;
				float magsPrevious = diffPrevious.magnitude;

				Vector2 diff = touchZero.position - touchOne.position;
				float mags = diff.magnitude;

				// This is positive when the fingers close. For example, going from 220 px apart to
				// 200 px gives distance 20 and zoom -0.025, which moves the camera outward.
				float distance = magsPrevious - mags;

				zoomTowardsCharacter = true;
				zoom = -distance * touchZoomSpeed;
			}
		}
		
		// standalone zoom either wheel or axis zoom in or out
		else if (Mathf.Abs(Input.GetAxis ("Mouse ScrollWheel")) > Mathf.Abs(Input.GetAxis("KeyboardZoom")))
		{
			zoom = Input.GetAxis ("Mouse ScrollWheel");
			if(zoom > 0)
			{
				zoomTowardsCharacter = false;
			}
			else
			{
				zoomTowardsCharacter = true;
			}
		}
		else
		{
			zoom = Input.GetAxis ("KeyboardZoom");
			zoomTowardsCharacter = true;
		}

		if (zoom == 0) {
			return;
		}
			
		// For example, zoom 1, zoomSpeed 10 and 0.02 s give targetZoom 0.2. The camera z target
		// then moves by 6 × 0.2 = 1.2.
		float targetZoom = zoom * zoomSpeed * Time.deltaTime;

		Vector3 newPos = new Vector3 (0, 0, 0);  

		if (zoomTowardsCharacter) {
			newPos = cameraOrbit.transform.position;
		} else {
			newPos = Vector3.MoveTowards (cameraOrbit.transform.position, mouseGizmo.position, targetZoom);
		} 

		// The target is computed from the current local z, which a running tween is still
		// changing, and is clamped into [zoomMin, zoomMax]. Example: z -200 plus 1.2 gives -198.8.
		mainCamera.transform.DOLocalMoveZ (Mathf.Clamp (mainCamera.transform.localPosition.z + targetZoom * 6, zoomMin, zoomMax), tweenSpeed);

		// The orbit only moves while the camera is more than 1 unit short of zoomMax, judged from
		// the current z and not from the tween target.
		if (mainCamera.transform.localPosition.z < zoomMax - 1) {
			cameraOrbit.transform.DOMove (new Vector3(newPos.x, cameraOrbit.transform.position.y, newPos.z), tweenSpeed);
		}
	}

	void Rotate ()
	{
		float angle = 0;

		// Top-down style forces a 90° tilt whatever the zoom, keeping yaw and roll.
		if (cameraStyle == Defines.CameraStyle.TopDown) {
			cameraOrbit.transform.eulerAngles = new Vector3 (90,
				cameraOrbit.transform.eulerAngles.y,
				cameraOrbit.transform.eulerAngles.z);
		} else {
			normalizedZoom = (mainCamera.transform.localPosition.z - zoomMin) / (zoomMax - zoomMin);
			angle = rotationCurve.Evaluate (normalizedZoom);
			// A curve value of 0 gives maxRotation and 1 gives minRotation. Example with defaults:
			// z -225 gives (−225+390)/330 = 0.5, and the curve maps that 0.5 to a blend of the
			// two.
			angle = (minRotation - maxRotation) * angle + maxRotation;

			cameraOrbit.transform.eulerAngles = new Vector3 (angle,
				cameraOrbit.transform.eulerAngles.y,
				cameraOrbit.transform.eulerAngles.z);
		}
	}

	void Drag ()
	{
		if (!dragStarted) {
			return;
		}

		// Adding grab point minus current pointer point to the orbit brings the grabbed ground
		// spot back under the pointer. Only x and z are applied.
		Vector3 difference = new Vector3 (gizmoOldPos.x - mouseGizmo.position.x, gizmoOldPos.y - mouseGizmo.position.y, gizmoOldPos.z - mouseGizmo.position.z);

		if (Input.GetMouseButton (0) || Input.GetMouseButton (1) || Input.GetMouseButton (2) || (Input.touchCount == 1 && Input.GetTouch (0).phase == TouchPhase.Moved)) 
		{
			cameraOrbit.position = new Vector3 (cameraOrbit.position.x + difference.x, cameraOrbit.position.y, cameraOrbit.position.z + difference.z);
		} 
		else
		{
			// Without a held button or a moving touch, the Horizontal and Vertical axes pan by
			// their raw value each frame, with no Time.deltaTime scaling.
			cameraOrbit.position += new Vector3 (Input.GetAxis ("Horizontal"), 0, Input.GetAxis ("Vertical"));
		}
	}

	/// <summary>
	/// In each clamp vector, x is the minimum and y is the maximum.
	/// </summary>
	void Clamp ()
	{
		// Clamp camera hard to boundaries
		cameraOrbit.position = new Vector3 (
			Mathf.Clamp (cameraOrbit.position.x, xClamp.x, xClamp.y),
			cameraOrbit.position.y, 
			Mathf.Clamp (cameraOrbit.position.z, zClamp.x, zClamp.y));
	}

	/// <summary>
	/// Lerps to position of a given map area
	/// </summary>
	/// <param name="mapArea">The map area.</param>
	public void LerpToMapArea (MapArea mapArea, Defines.AICamera aiCameraStyle)
	{
		LerpToPosition (mapArea.transform.position, aiCameraStyle);
		lastMapAreaMovedTo = mapArea;
	}

	/// <summary>
	/// Moves the camera to a new position.
	/// </summary>
	/// <param name="newPos">Position to move to</param>
	public void LerpToPosition (Vector3 newPos)
	{
		// Killing the orbit's tweens first stops an earlier zoom or move tween from fighting this
		// one.
		cameraOrbit.transform.DOKill ();
		cameraOrbit.transform.DOMove (new Vector3 (newPos.x, cameraOrbit.position.y, newPos.z), lerpSpeedInSeconds);
	}
		
	public void LerpToPosition (Vector3 newPos, Defines.AICamera aiCameraStyle)
	{
		LerpToPosition (newPos);
		mainCamera.transform.DOKill ();

		// Each style tweens the camera to a fixed depth. Any other value leaves depth where the
		// killed tween stopped.
		if (aiCameraStyle == Defines.AICamera.Normal) {
			mainCamera.transform.DOLocalMoveZ (-80f, lerpSpeedInSeconds);
		} else if (aiCameraStyle == Defines.AICamera.FarZoom) {
			mainCamera.transform.DOLocalMoveZ (-150f, lerpSpeedInSeconds);
		} else if (aiCameraStyle == Defines.AICamera.NoZoom) {
			mainCamera.transform.DOLocalMoveZ (-200f, lerpSpeedInSeconds);
		}
	}

	public void SetFollowObject (GameObject followObject)
	{
		this.followObject = followObject;
	}

	public void ResetPosition ()
	{
		cameraOrbit.position = defaultPosition;

		// Overlays are rescaled at once rather than waiting for the next LateUpdate.
		UpdateMapOverlayZoom ();
		UpdateCityNameOverlayZoom ();
	}

	public void UpdateMapOverlayZoom ()
	{
		float zoomPercentage = GetZoomPercentage ();
		// Scale runs from 1 when fully zoomed in to 2.5 when fully zoomed out. Screens under 6
		// inches use 2.25 to 3.25 instead.
		float scale = 1f + zoomPercentage * 1.5f;
		if (Utils.ScreenSizeInInches () < 6) {
			scale = 2.25f + zoomPercentage * 1f;
		}

		for (int i = 0; i < mapOverlayList.Count; i++) {
			mapOverlayList [i].transform.localScale = new Vector3 (scale, scale, 1);
		}
	}

	public void UpdateCityNameOverlayZoom ()
	{
		float zoomPercentage = GetZoomPercentage ();
		// Scale runs from 0.7 to 1.2. It multiplies each city's CachedScale base rather than its
		// current scale, so repeated calls do not compound, and z stays at the base value.
		float scale = 0.7f + zoomPercentage * 0.5f;

		for (int i = 0; i < cityNameOverlayList.Count; i++) {
			GameObject city = cityNameOverlayList [i];
			Vector3 cityScale = city.GetComponent<CachedScale> ().scale;
			city.transform.localScale = new Vector3 (cityScale.x * scale, cityScale.y * scale, cityScale.z);
		}
	}

	public float GetZoomPercentage ()
	{
		// local zoom camera position, percentage at zoomed out
		Vector3 zoomPos = mainCamera.transform.localPosition;
		// This gives 0 at zoomMax and 1 at zoomMin, so the returned value is 1 when closest.
		// Example: z -60 returns 0.
		float posZZoom = (zoomPos.z - zoomMin) / (zoomMax - zoomMin);

		return (1f - posZZoom);
	}

	public Camera GetCamera ()
	{
		return mainCamera;
	}

	public void AddMapOverlay (GameObject mapOverlay)
	{
		mapOverlayList.Add (mapOverlay);
	}

	public void RemoveMapOverlay (GameObject mapOverlay)
	{
		mapOverlayList.Remove (mapOverlay);
	}

	public CameraLOD GetCameraLOD ()
	{
		return cameraLOD;
	}

	public void SetCameraStyle (Defines.CameraStyle cameraStyle)
	{
		this.cameraStyle = cameraStyle;
	}

}
