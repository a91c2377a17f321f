// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (AddListener/RemoveListener/Invoke).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Listeners are kept in order and called on a snapshot, so a listener may add or remove listeners.
	[Serializable]
	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> calls = new List<Delegate>();

		public int listenerCount { get { return calls.Count; } }

		public void RemoveAllListeners() { calls.Clear(); }

		protected Delegate[] Snapshot() { return calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }
		/// <summary>
		/// List.Remove drops only the first match, so a listener added twice stays once, while
		/// Unity's RemoveListener removes every matching runtime listener.
		/// </summary>
		public void RemoveListener(UnityAction call) { calls.Remove(call); }

		public void Invoke()
		{
			foreach (Delegate call in Snapshot()) ((UnityAction)call)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate call in Snapshot()) ((UnityAction<T0>)call)(arg0);
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate call in Snapshot()) ((UnityAction<T0, T1>)call)(arg0, arg1);
		}
	}
}
