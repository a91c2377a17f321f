// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy (ordered children, paths) and simple world/local placement.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only local position, rotation and scale are stored; world position, rotation and lossy scale
	/// are worked out on each read by walking up the parents, and each child keeps its place in its
	/// parent's ordered children list.
	/// </summary>
	public enum Space { World, Self }

	// World placement is kept simple: world position = parent position + parent rotation * (parent scale ⊙ local position).
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentValue;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		[NonSerialized] Vector3 m_localPosition = Vector3.zero;
		[NonSerialized] Quaternion m_localRotation = Quaternion.identity;
		[NonSerialized] Vector3 m_localScale = Vector3.one;

		protected internal Transform() { }

		// ---- Hierarchy ----

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentValue != null) t = t.parentValue;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentValue) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			SetParentRaw(p, -1);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (!wasActive && nowActive) gameObject.ActivateTree();
			else if (wasActive && !nowActive) gameObject.DeactivateTree();
		}

		// Moves this transform under p (at index, or last) without keeping the world placement or waking anything.
		internal void SetParentRaw(Transform p, int index)
		{
			if (parentValue != null) parentValue.children.Remove(this);
			parentValue = p;
			if (p == null) return;
			if (index < 0 || index > p.children.Count) p.children.Add(this);
			else p.children.Insert(index, this);
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
			return children[index];
		}

		public int GetSiblingIndex()
		{
			return parentValue != null ? parentValue.children.IndexOf(this) : Engine.SceneRoots.IndexOf(gameObject);
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its order here, unlike Unity, which reorders the scene's root
			// objects.
			if (parentValue == null) return;
			List<Transform> list = parentValue.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentValue)
			{
				if (t == p) return true;
			}
			return false;
		}

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray()) child.SetParent(null, true);
		}

		// A snapshot of the direct children, so destroying or moving them during foreach is safe.
		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		// A child by name or "a/b" path, inactive ones too; a placeholder makes the missing parts.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = t.FindDirect(part);
				// Only under a placeholder is a missing part made and returned; elsewhere the
				// result is null, as in Unity, whose Find always gives null for a missing child.
				if (next == null && t.gameObject.isPlaceholder)
				{
					GameObject go = new GameObject(part, false, t is RectTransform);
					go.isPlaceholder = true;
					go.placeholderDepth = t.gameObject.placeholderDepth;
					go.asset = t.gameObject.asset;
					go.transform.SetParent(t, false);
					next = go.transform;
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		internal Transform FindDirect(string name)
		{
			foreach (Transform child in children)
			{
				if (child.gameObject.name == name && !child.gameObject.destroyed) return child;
			}
			return null;
		}

		// ---- Placement ----

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentValue == null ? m_localPosition : parentValue.TransformPoint(m_localPosition); }
			set { m_localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? m_localRotation : parentValue.rotation * m_localRotation; }
			set { m_localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentValue == null ? m_localScale : Vector3.Scale(parentValue.lossyScale, m_localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Vector3.Scale(lossyScale, p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public Vector3 InverseTransformDirection(Vector3 d)
		{
			return Quaternion.Inverse(rotation) * d;
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position = position + (relativeTo == Space.Self ? TransformDirection(translation) : translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(float x, float y, float z)
		{
			Rotate(new Vector3(x, y, z), Space.Self);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		internal virtual void CopyLocalFrom(Transform t)
		{
			m_localPosition = t.m_localPosition;
			m_localRotation = t.m_localRotation;
			m_localScale = t.m_localScale;
		}

		// Turns the GameObject's plain Transform into a RectTransform, keeping its place in the hierarchy.
		internal RectTransform ToRect()
		{
			if (this is RectTransform) return (RectTransform)this;
			RectTransform r = new RectTransform();
			r.gameObject = gameObject;
			r.CopyLocalFrom(this);
			if (parentValue != null)
			{
				int index = parentValue.children.IndexOf(this);
				parentValue.children[index] = r;
				r.parentValue = parentValue;
			}
			foreach (Transform child in children)
			{
				child.parentValue = r;
				r.children.Add(child);
			}
			gameObject.ReplaceTransform(r);
			parentValue = null;
			children.Clear();
			destroyed = true;
			return r;
		}
	}

	public class RectTransform : Transform
	{
		[NonSerialized] Vector2 m_sizeDelta = new Vector2(100f, 100f);
		[NonSerialized] Vector2 m_pivot = new Vector2(0.5f, 0.5f);
		[NonSerialized] Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		[NonSerialized] Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);

		protected internal RectTransform() { }

		// The anchored position is the local x/y position.
		public Vector2 anchoredPosition
		{
			// Unlike Unity, where the anchored position is measured from the anchors, neither the
			// anchors nor the parent's size and pivot play any part here.
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }
		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }

		public Vector2 offsetMin
		{
			get { return anchoredPosition - new Vector2(m_sizeDelta.x * m_pivot.x, m_sizeDelta.y * m_pivot.y); }
			set
			{
				Vector2 max = offsetMax;
				m_sizeDelta = max - value;
				anchoredPosition = value + new Vector2(m_sizeDelta.x * m_pivot.x, m_sizeDelta.y * m_pivot.y);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + new Vector2(m_sizeDelta.x * (1f - m_pivot.x), m_sizeDelta.y * (1f - m_pivot.y)); }
			set
			{
				Vector2 min = offsetMin;
				m_sizeDelta = value - min;
				anchoredPosition = min + new Vector2(m_sizeDelta.x * m_pivot.x, m_sizeDelta.y * m_pivot.y);
			}
		}

		public Rect rect
		{
			// The size comes from sizeDelta alone, while Unity also adds (anchorMax - anchorMin)
			// times the parent's size, so stretched rects differ from Unity's.
			get { return new Rect(-m_sizeDelta.x * m_pivot.x, -m_sizeDelta.y * m_pivot.y, m_sizeDelta.x, m_sizeDelta.y); }
		}

		internal override void CopyLocalFrom(Transform t)
		{
			base.CopyLocalFrom(t);
			RectTransform r = t as RectTransform;
			if (r == null) return;
			m_sizeDelta = r.m_sizeDelta;
			m_pivot = r.m_pivot;
			m_anchorMin = r.m_anchorMin;
			m_anchorMax = r.m_anchorMax;
		}
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}
}
