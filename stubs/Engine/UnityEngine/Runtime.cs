// Stand-in for Unity's player loop: the frame step (Start, Update, coroutines, LateUpdate, destroys), scene loads, and the host's controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// The host plays Unity's part through this class.
	//
	// As in Unity, AddComponent on an active GameObject runs the component's Awake (and OnEnable) at once, and
	// SetActive(true) runs them for a GameObject that becomes active. A layout that must set a component's
	// references before it wakes builds the GameObject inactive: go.SetActive(false); AddComponent; set fields;
	// go.SetActive(true). Fields still unset when a component wakes get placeholders (see Placeholders.cs).
	//
	// One frame (Step): time advances by a fixed step, the queued input of the frame applies, a requested scene
	// loads, then Start (for components not started yet), Update, the frame hooks (tweens), Invoke calls,
	// coroutines, LateUpdate, coroutines waiting for the end of the frame, and last the destroys of the frame.
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Component> allComponents = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static List<KeyValuePair<Object, float>> delayedDestroys = new List<KeyValuePair<Object, float>>();
		internal static List<Object> destroyQueue = new List<Object>();

		static List<Action> frameHooks = new List<Action>();
		static List<Action> resetHooks = new List<Action>();
		static List<Func<bool>> busyChecks = new List<Func<bool>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
		static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		internal static AsyncOperation pendingScene;
		internal static string activeScene = "";

		internal class PendingInvoke
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
		}

		public static bool QuitRequested { get; set; }

		// The object under the pointer: Collider.Raycast hits it (and its children).
		public static GameObject PointerTarget { get; set; }

		public static IEnumerable<GameObject> AllObjects
		{
			get { return objects.Where(go => !go.asset && !go.destroyed).ToList(); }
		}

		public static List<GameObject> SceneRoots
		{
			get { return objects.Where(go => !go.asset && !go.destroyed && go.transform.parent == null).ToList(); }
		}

		// ---- Host controls ----

		public static void RegisterScene(string name, Action layout)
		{
			scenes[name] = layout;
		}

		// Resources.Load of a GameObject at this path calls build on the new prefab (an inactive asset) to give it its parts.
		public static void RegisterPrefab(string path, Action<GameObject> build)
		{
			prefabs[path] = build;
		}

		internal static Action<GameObject> PrefabBuilder(string path)
		{
			Action<GameObject> build;
			return prefabs.TryGetValue(path, out build) ? build : null;
		}

		// Another stand-in's "something is still running" (a tween, ...), for RunUntilIdle.
		public static void AddBusyCheck(Func<bool> busy)
		{
			busyChecks.Add(busy);
		}

		// Called once per frame after Update and before coroutines.
		public static void AddFrameHook(Action hook)
		{
			frameHooks.Add(hook);
		}

		// Called by Reset, so that another stand-in can clear what it keeps (running tweens, ...).
		public static void AddResetHook(Action hook)
		{
			resetHooks.Add(hook);
		}

		// Key down during the next frame, up during the one after.
		public static void PressKey(KeyCode key)
		{
			Input.QueueFrame(0).keysDown.Add(key);
			Input.QueueFrame(1).keysUp.Add(key);
		}

		// Mouse button 0 down during the next frame and up during the one after, with the pointer on target in both.
		public static void Click(GameObject target)
		{
			Input.InputFrame down = Input.QueueFrame(0), up = Input.QueueFrame(1);
			down.mouseDown.Add(0);
			up.mouseUp.Add(0);
			down.pointer = up.pointer = target;
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) Step();
		}

		// Runs frames until this much unscaled simulated time has passed.
		public static void RunSeconds(float seconds)
		{
			float end = Time.unscaledTime + seconds - 0.0001f;
			while (Time.unscaledTime < end) Step();
		}

		// Runs frames until nothing is pending (coroutine, Invoke, delayed destroy, scene load, queued input,
		// component not started, busy check), the game is paused, or maxSeconds of unscaled simulated time have passed; true when idle.
		public static bool RunUntilIdle(float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!IsIdle() && !IsPaused())
			{
				if (Time.unscaledTime >= end) return false;
				Step();
			}
			return true;
		}

		// Paused (timeScale 0) with the last act's input, scene load, destroys and new components done:
		// what waits on game time can only go on once a player acts.
		public static bool IsPaused()
		{
			return Time.timeScale == 0f && pendingScene == null && Input.queued.Count == 0 && destroyQueue.Count == 0
				&& !allComponents.Any(c => !c.started && CanUpdate(c));
		}

		public static bool IsIdle()
		{
			if (coroutines.Count > 0 || invokes.Count > 0 || destroyQueue.Count > 0 || pendingScene != null) return false;
			if (delayedDestroys.Any(d => d.Key)) return false;
			if (Input.queued.Count > 0) return false;
			if (allComponents.Any(c => !c.started && CanUpdate(c))) return false;
			return !busyChecks.Any(b => b());
		}

		// Back to a blank state for tests: every object gone (no messages), coroutines, Invokes and input cleared,
		// the reset hooks called, time at zero, PlayerPrefs read again from disk. Registered scenes stay.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			allComponents.Clear();
			coroutines.Clear();
			invokes.Clear();
			delayedDestroys.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			activeScene = "";
			QuitRequested = false;
			PointerTarget = null;
			Input.Clear();
			Time.Reset();
			Resources.ClearCache();
			PlayerPrefs.Reload();
			Debug.errorCount = 0;
			Debug.lastError = null;
			foreach (Action hook in resetHooks.ToArray()) hook();
		}

		// ---- The frame ----

		public static void Step()
		{
			Time.Advance();
			Input.BeginFrame();
			if (pendingScene != null && pendingScene.allowSceneActivation) LoadScene(pendingScene);

			Component[] snapshot = allComponents.ToArray();
			foreach (Component c in snapshot)
			{
				if (!c.started && CanUpdate(c))
				{
					c.started = true;
					SendMessage(c, "Start");
				}
			}
			foreach (Component c in snapshot)
			{
				if (c.started && CanUpdate(c)) SendMessage(c, "Update");
			}
			foreach (Action hook in frameHooks.ToArray())
			{
				try { hook(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			RunInvokes();
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!Alive(co.owner)) co.Stop();
				else if (co.Ready()) co.Advance();
			}
			foreach (Component c in snapshot)
			{
				if (c.started && CanUpdate(c)) SendMessage(c, "LateUpdate");
			}
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.done && co.WaitsForEndOfFrame && Alive(co.owner)) co.Advance();
			}
			ProcessDestroys();
		}

		static bool CanUpdate(Component c)
		{
			Behaviour b = c as Behaviour;
			return b != null && !c.destroyed && c.awoken && b.enabled && c.gameObject.activeInHierarchy;
		}

		static bool Alive(MonoBehaviour m)
		{
			return m != null && !m.destroyed && m.gameObject.activeInHierarchy;
		}

		static void RunInvokes()
		{
			foreach (PendingInvoke inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv)) continue;
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (Time.time < inv.due) continue;
				if (inv.repeat > 0f) inv.due += inv.repeat;
				else invokes.Remove(inv);
				SendMessage(inv.owner, inv.method);
			}
		}

		// ---- Scenes ----

		internal static void LoadScene(AsyncOperation op)
		{
			pendingScene = null;
			ProcessDestroys(); // the frame that asked for the scene ends before it loads
			Action layout;
			if (!scenes.TryGetValue(op.sceneName, out layout))
			{
				Debug.LogError("Scene '" + op.sceneName + "' couldn't be loaded because it has not been registered.");
				op.Complete();
				return;
			}
			foreach (GameObject root in SceneRoots)
			{
				if (!root.dontDestroyOnLoad) DestroyNow(root);
			}
			activeScene = op.sceneName;
			try { layout(); }
			catch (Exception e) { Debug.LogException(e); }
			op.Complete();
		}

		// ---- Messages (Awake, Start, Update, ...) found by reflection, any access, on the class or its bases ----

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			methodCache[key] = m;
			return m;
		}

		internal static void SendMessage(Component c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return;
			try
			{
				object result = m.Invoke(c, null);
				if (result is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		// The component's GameObject is active in the hierarchy: Awake once (after the placeholder fill), OnEnable if enabled.
		internal static void Wake(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				Placeholders.Fill(c);
				SendMessage(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) SendMessage(c, "OnEnable");
		}

		// The component's GameObject is no longer active: OnDisable, and its coroutines stop.
		internal static void Sleep(Component c)
		{
			if (c.destroyed) return;
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && c.awoken) SendMessage(c, "OnDisable");
			StopCoroutines(c);
		}

		static void StopCoroutines(Component c)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.owner == c) co.Stop();
			}
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			co.Advance();
			return co;
		}

		// ---- Destroy ----

		static void ProcessDestroys()
		{
			foreach (var d in delayedDestroys.ToArray())
			{
				if (Time.time < d.Value) continue;
				delayedDestroys.Remove(d);
				Object.Destroy(d.Key);
			}
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy) go.DeactivateTree();
				DestroyTree(go);
				go.transform.SetParentRaw(null, -1);
				objects.RemoveAll(o => o.destroyed);
				allComponents.RemoveAll(c => c.destroyed);
			}
			else if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				if (comp.gameObject.activeInHierarchy) Sleep(comp);
				if (comp.awoken) SendMessage(comp, "OnDestroy");
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				allComponents.Remove(comp);
				invokes.RemoveAll(i => i.owner == comp);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c.awoken) SendMessage(c, "OnDestroy");
				StopCoroutines(c);
				invokes.RemoveAll(i => i.owner == c);
				c.destroyed = true;
			}
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.destroyed = true;
		}
	}
}
