// Stand-in for UnityEngine.GameObject: components, activation, tags and the scene searches; placeholders answer with what is asked.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] Transform m_transform;
		[NonSerialized] internal bool activeSelfValue = true;
		[NonSerialized] internal bool asset;              // a prefab or a copy being built: never wakes, never in the scene
		[NonSerialized] internal bool dontDestroyOnLoad;
		[NonSerialized] public bool isPlaceholder;         // stands for a scene part or prefab the project does not hold
		[NonSerialized] internal int placeholderDepth;

		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false, false) { }

		public GameObject(string name, params Type[] components) : this(name, false, components.Contains(typeof(RectTransform)))
		{
			foreach (Type t in components)
			{
				if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
			}
		}

		internal GameObject(string name, bool asset, bool rect)
		{
			this.name = name;
			this.asset = asset;
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.gameObject = this;
			components.Add(m_transform);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfValue; } internal set { activeSelfValue = value; } }

		public bool activeInHierarchy
		{
			get
			{
				if (asset || destroyed || !activeSelfValue) return false;
				Transform p = m_transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public bool isStatic { get; set; }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			bool now = activeInHierarchy;
			if (!was && now) ActivateTree();
			else if (was && !now) DeactivateTree();
		}

		// Awake/OnEnable for every component of the subtree that has become active.
		internal void ActivateTree()
		{
			foreach (Component c in components.ToArray())
			{
				if (!activeInHierarchy) return;
				if (!c.destroyed) Engine.Wake(c);
			}
			foreach (Transform child in m_transform.children.ToArray())
			{
				if (child.gameObject.activeSelfValue && activeInHierarchy) child.gameObject.ActivateTree();
			}
		}

		internal void DeactivateTree()
		{
			foreach (Component c in components.ToArray()) Engine.Sleep(c);
			foreach (Transform child in m_transform.children.ToArray())
			{
				if (child.gameObject.activeSelfValue) child.gameObject.DeactivateTree();
			}
		}

		internal void SetAssetTree(bool value)
		{
			asset = value;
			foreach (Transform child in m_transform.children) child.gameObject.SetAssetTree(value);
		}

		internal void ReplaceTransform(Transform t)
		{
			m_transform = t;
			components[0] = t;
		}

		// ---- Components ----

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			Engine.allComponents.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform)) return m_transform.ToRect();
			if (type == typeof(Transform)) return m_transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) Engine.Wake(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			// On a placeholder this stub adds a new component of the asked type and returns it, so
			// the type must be a concrete component; Unity gives null for a component the object
			// lacks.
			if (isPlaceholder && !destroyed) return PlaceholderComponent(type);
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c.GetType().Name == type) return c;
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		// What a placeholder answers when asked for a component it does not have.
		internal Component PlaceholderComponent(Type type)
		{
			if (type == typeof(RectTransform)) return m_transform.ToRect();
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
			return AddComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component found = FindInChildren(type, includeInactive);
			// As with GetComponent, a placeholder gets a newly added component here when no match
			// is found, where Unity would give null.
			if (found == null && isPlaceholder && !destroyed) found = PlaceholderComponent(type);
			return found;
		}

		Component FindInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !asset) return null;
			if (!includeInactive && asset && !activeSelfValue) return null;
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			foreach (Transform child in m_transform.children)
			{
				Component c = child.gameObject.FindInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list);
			return list.Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !(asset ? activeSelfValue : activeInHierarchy)) return;
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			foreach (Transform child in m_transform.children) child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			// Components on inactive GameObjects are found here too, unlike Unity, whose
			// GetComponentInParent skips inactive objects unless told otherwise.
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				foreach (Component c in t.gameObject.components)
				{
					if (!c.destroyed && type.IsInstanceOfType(c)) return c;
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			// includeInactive is ignored, so components of inactive ancestors are always
			// collected; Unity leaves them out when it is false.
			for (Transform t = m_transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		// ---- Scene searches (active objects only, as Unity; objects being destroyed are already gone) ----

		internal bool Findable
		{
			get
			{
				if (!activeInHierarchy) return false;
				for (Transform t = m_transform; t != null; t = t.parent)
				{
					if (t.gameObject.pendingDestroy) return false;
				}
				return true;
			}
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.objects)
			{
				if (go.name != parts[0] || !go.Findable) continue;
				if (rooted && go.transform.parent != null) continue;
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = t.FindDirect(parts[i]);
				if (t != null && t.gameObject.Findable) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Engine.objects.FirstOrDefault(go => go.tag == tag && go.Findable);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.Where(go => go.tag == tag && go.Findable).ToArray();
		}
	}
}
