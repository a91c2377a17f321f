// Stand-in for Unity's physics: colliders hit through the object under the pointer, a ray finds the collider most straight along it, rigidbodies settle after a second.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal bool Live
		{
			get { return !destroyed && enabled && !gameObject.asset && gameObject.activeInHierarchy; }
		}

		// Hits when this collider's GameObject is Engine.PointerTarget or a child of it; the hit is the middle of its texture.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			GameObject target = Engine.PointerTarget;
			if (target == null || !Live || !transform.IsChildOf(target.transform)) return false;
			hitInfo.collider = this;
			hitInfo.point = transform.position;
			hitInfo.distance = Vector3.Distance(ray.origin, hitInfo.point);
			hitInfo.textureCoord = new Vector2(0.5f, 0.5f);
			return true;
		}
	}

	public class MeshCollider : Collider { }

	public class BoxCollider : Collider { }

	public class SphereCollider : Collider { }

	public static class Physics
	{
		// How far from the ray's line a collider's position may lie and still be hit.
		const float reach = 3f;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		// Among the live colliders (on a layer of the mask) whose position lies ahead along the ray, within `reach` of its
		// line, the hit is the one most straight along it (largest cosine to the direction; the nearer one on a tie).
		// So the ray a die casts upward from its centre hits its top face, which lies straight above once it has settled.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			hitInfo = new RaycastHit();
			Collider best = null;
			float bestCos = 0f, bestDist = 0f;
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component c in go.components)
				{
					Collider col = c as Collider;
					if (col == null || !col.Live) continue;
					Vector3 offset = col.transform.position - ray.origin;
					float along = Vector3.Dot(offset, ray.direction);
					float dist = offset.magnitude;
					if (along <= 0f || along > maxDistance) continue;
					if ((offset - ray.direction * along).magnitude > reach) continue;
					float cos = along / dist;
					if (best == null || cos > bestCos + 1e-4f || (Math.Abs(cos - bestCos) <= 1e-4f && along < bestDist))
					{
						best = col;
						bestCos = cos;
						bestDist = along;
					}
				}
			}
			if (best == null) return false;
			hitInfo.collider = best;
			hitInfo.point = best.transform.position;
			hitInfo.distance = bestDist;
			hitInfo.textureCoord = new Vector2(0.5f, 0.5f);
			return true;
		}
	}

	// No simulation: forces only start a "roll" that settles one second (simulated) after the last force.
	public class Rigidbody : Component
	{
		float lastForce = float.NegativeInfinity;
		bool rolling;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			WakeUp();
		}

		public void AddTorque(Vector3 torque)
		{
			AddTorque(torque, ForceMode.Force);
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			WakeUp();
		}

		public void WakeUp()
		{
			lastForce = Time.time;
			rolling = true;
		}

		public void Sleep()
		{
			lastForce = float.NegativeInfinity;
			Settle();
		}

		public bool IsSleeping()
		{
			if (Time.time - lastForce < 1f) return false;
			Settle();
			return true;
		}

		// Comes to rest on a face: the local axis nearest to the vertical is turned to lie exactly vertical.
		void Settle()
		{
			if (!rolling) return;
			rolling = false;
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
			Quaternion r = transform.rotation;
			Vector3 axis = r * Vector3.right;
			foreach (Vector3 a in new[] { r * Vector3.up, r * Vector3.forward })
			{
				if (Math.Abs(a.y) > Math.Abs(axis.y)) axis = a;
			}
			Vector3 vertical = axis.y >= 0f ? Vector3.up : Vector3.down;
			Vector3 turn = Vector3.Cross(axis, vertical);
			if (turn.magnitude < 1e-6f) return;
			transform.rotation = Quaternion.AngleAxis(Vector3.Angle(axis, vertical), turn) * r;
		}
	}
}
