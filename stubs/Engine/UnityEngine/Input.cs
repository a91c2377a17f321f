// Stand-in for UnityEngine.Input: keys, mouse buttons, axes and touches that the host sets for a frame (Engine.PressKey, Engine.Click, Scroll, Drag, Pinch).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// What one frame's input holds; the host queues frames, each Step applies the next one.
		internal class InputFrame
		{
			public HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
			public HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
			public HashSet<int> mouseDown = new HashSet<int>();
			public HashSet<int> mouseUp = new HashSet<int>();
			public GameObject pointer;
			public Dictionary<string, float> axes = new Dictionary<string, float>();
			public List<Touch> touches = new List<Touch>();
		}

		internal static List<InputFrame> queued = new List<InputFrame>();
		static InputFrame current = new InputFrame();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; } = new Vector3(960f, 540f, 0f);

		public static Vector2 mouseScrollDelta { get; set; }

		public static int touchCount { get { return current.touches.Count; } }

		public static Touch GetTouch(int index)
		{
			return current.touches[index];
		}

		public static bool GetKeyDown(KeyCode key) { return current.keysDown.Contains(key) || IsMouse(key, current.mouseDown); }
		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
		public static bool GetKeyUp(KeyCode key) { return current.keysUp.Contains(key) || IsMouse(key, current.mouseUp); }

		public static bool GetMouseButtonDown(int button) { return current.mouseDown.Contains(button); }
		public static bool GetMouseButton(int button) { return current.mouseDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return current.mouseUp.Contains(button); }

		public static float GetAxis(string axisName)
		{
			float v;
			return current.axes.TryGetValue(axisName, out v) || axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		// For the host: an axis value that holds until set again.
		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		// For the host: the mouse wheel turned by amount (the "Mouse ScrollWheel" axis) during the next frame.
		public static void Scroll(float amount)
		{
			QueueFrame(0).axes["Mouse ScrollWheel"] = amount;
		}

		// For the host: one finger moved by (dx, dy) pixels (see Fingers).
		public static void Drag(float dx, float dy)
		{
			Fingers(new Vector2(dx, dy));
		}

		// For the host: two fingers moved apart by amount pixels in all, or together when it is negative (see Fingers).
		public static void Pinch(float amount)
		{
			Fingers(new Vector2(-amount / 2f, 0f), new Vector2(amount / 2f, 0f));
		}

		// Fingers down side by side around the middle of the screen (Began), 200 pixels apart plus however much they close in,
		// so that they never meet, each moved by its offset over a few frames (Moved), then lifted (Ended), a phase a frame.
		static void Fingers(params Vector2[] offsets)
		{
			const int moves = 5;
			float apart = 200f + Mathf.Max(0f, offsets[0].x - offsets[offsets.Length - 1].x);
			for (int finger = 0; finger < offsets.Length; finger++)
			{
				Vector2 start = new Vector2(Screen.width / 2f + (finger - (offsets.Length - 1) / 2f) * apart, Screen.height / 2f), step = offsets[finger] / moves;
				for (int i = 0; i <= moves + 1; i++)
				{
					TouchPhase phase = i == 0 ? TouchPhase.Began : i <= moves ? TouchPhase.Moved : TouchPhase.Ended;
					QueueFrame(i).touches.Add(new Touch { fingerId = finger, phase = phase, position = start + step * Mathf.Min(i, moves), deltaPosition = phase == TouchPhase.Moved ? step : Vector2.zero });
				}
			}
		}

		static bool IsMouse(KeyCode key, HashSet<int> buttons)
		{
			return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && buttons.Contains(key - KeyCode.Mouse0);
		}

		internal static InputFrame QueueFrame(int index)
		{
			while (queued.Count <= index) queued.Add(new InputFrame());
			return queued[index];
		}

		// The next queued frame's input, or none; the pointer is on what that frame's input names, or on nothing.
		internal static void BeginFrame()
		{
			current = queued.Count > 0 ? queued[0] : new InputFrame();
			if (queued.Count > 0) queued.RemoveAt(0);
			Engine.PointerTarget = current.pointer;
		}

		internal static void Clear()
		{
			queued.Clear();
			current = new InputFrame();
			axes.Clear();
			mousePosition = new Vector3(960f, 540f, 0f);
			mouseScrollDelta = Vector2.zero;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}
}
