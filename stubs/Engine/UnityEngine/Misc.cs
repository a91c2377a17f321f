// Stand-in for Unity's small services and components: Time, Debug, Application, Screen, Camera, Canvas, Animator, renderers, attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	// Simulated time: every frame step lasts a fixed 0.05 s, no real waiting.
	public static class Time
	{
		/// <summary>
		/// Every frame adds this fixed step whatever real time passed, unlike Unity, where
		/// deltaTime is the measured length of the last frame.
		/// </summary>
		public const float step = 0.05f;

		static double scaled, unscaled;

		public static float time { get { return (float)scaled; } }
		public static float unscaledTime { get { return (float)unscaled; } }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Simulated time, equal to unscaledTime, unlike Unity, where this is real time since
		/// startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * timeScale;
			unscaled += step;
			scaled += deltaTime;
		}

		internal static void Reset()
		{
			scaled = unscaled = 0;
			deltaTime = unscaledDeltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	// Messages go to stderr when the environment variable GAME_LOG is 1; errors always do, prefixed "error: ".
	public static class Debug
	{
		static readonly bool verbose = Environment.GetEnvironmentVariable("GAME_LOG") == "1";

		// Errors logged since the start (or the last Engine.Reset), for tests.
		public static int errorCount;
		public static string lastError;

		public static void Log(object message) { Write(message); }
		public static void Log(object message, Object context) { Write(message); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args)); }
		public static void LogWarning(object message) { Write(message); }
		public static void LogWarning(object message, Object context) { Write(message); }
		public static void LogError(object message) { Error(message); }
		public static void LogError(object message, Object context) { Error(message); }
		public static void LogErrorFormat(string format, params object[] args) { Error(string.Format(format, args)); }
		public static void LogException(Exception exception) { Error(exception); }
		public static void LogException(Exception exception, Object context) { Error(exception); }

		public static void Assert(bool condition)
		{
			if (!condition) Error("Assertion failed");
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition) Error(message);
		}

		/// <summary>
		/// These draw methods have empty bodies and draw nothing, unlike Unity, which shows the
		/// lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

		static void Write(object message)
		{
			// Log and warning messages are dropped unless verbose, unlike Unity, which always
			// writes them to its log.
			if (verbose) Console.Error.WriteLine(message);
		}

		static void Error(object message)
		{
			errorCount++;
			lastError = message != null ? message.ToString() : "null";
			Console.Error.WriteLine("error: " + lastError);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
	}

	public static class Application
	{
		static string dataDir;

		// The folder of saves and PlayerPrefs: GAME_DATA_DIR, else ~/.local/share/Revolution1775; created if missing.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Revolution1775");
				}
				if (dir != dataDir)
				{
					Directory.CreateDirectory(dir);
					dataDir = dir;
				}
				return dir;
			}
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isMobilePlatform { get { return false; } }
		public static string version { get { return "1.0"; } }

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size, unlike Unity's Screen, which reports the current window or display.
		/// </summary>
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
		public static float dpi { get { return 96f; } }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float orthographicSize = 5f;
		public bool orthographic;

		// The first active, enabled camera (tagged MainCamera first), or a new one.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in Engine.objects)
				{
					if (go.destroyed || !go.activeInHierarchy) continue;
					Camera c = (Camera)go.components.Find(x => x is Camera && !x.destroyed && ((Camera)x).enabled);
					if (c == null) continue;
					if (go.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				// Falls back to any enabled camera and then creates one, unlike Unity, where
				// Camera.main is null when no enabled camera is tagged MainCamera.
				if (first != null) return first;
				GameObject created = new GameObject("Main Camera");
				created.tag = "MainCamera";
				return created.AddComponent<Camera>();
			}
		}

		// A ray from the camera's position through the screen point (a perspective of fieldOfView over the screen's height).
		public Ray ScreenPointToRay(Vector3 position)
		{
			float perPixel = 2f * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) / Screen.height;
			return new Ray(transform.position, transform.forward + transform.right * ((position.x - Screen.width / 2f) * perPixel)
				+ transform.up * ((position.y - Screen.height / 2f) * perPixel));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			// Returns the point unchanged, with no projection, unlike Unity; ScreenToWorldPoint
			// does the same.
			return position;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}
	}

	public class Canvas : Behaviour { }

	public class CanvasRenderer : Component { }

	// Records the parameters it is given; nothing animates.
	public class Animator : Behaviour
	{
		public Dictionary<string, object> parameters = new Dictionary<string, object>();
		public List<string> triggers = new List<string>();

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }

		/// <summary>
		/// Only records the state name among the triggers, unlike Unity, which switches the
		/// Animator to that state.
		/// </summary>
		public void Play(string stateName) { triggers.Add(stateName); }
	}

	public class Renderer : Component
	{
		Material m_material;

		public bool enabled { get; set; } = true;

		// One material per renderer (a blank one until set).
		public Material material
		{
			get { return m_material ?? (m_material = new Material()); }
			set { m_material = value; }
		}

		/// <summary>
		/// The same object as material, unlike Unity, where reading material gives the renderer its
		/// own copy of the shared one.
		/// </summary>
		public Material sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}

		public Material[] materials
		{
			get { return new[] { material }; }
			set { m_material = value.Length > 0 ? value[0] : null; }
		}
	}

	public class MeshRenderer : Renderer { }

	// ---- Attributes the scripts carry ----

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute
	{
		public TextAreaAttribute() { }
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
		public RequireComponent(Type type, Type type2) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
}
