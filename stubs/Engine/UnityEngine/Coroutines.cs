// Stand-in for Unity's coroutines: Coroutine (an IEnumerator stepped once per frame) and the yield instructions.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
		// The stepper resumes a coroutine that yielded this once it reports done (a tween's WaitForCompletion overrides it).
		protected internal virtual bool IsDone()
		{
			return true;
		}
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until;

		public WaitForSecondsRealtime(float time)
		{
			until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		Func<bool> predicate;

		public WaitUntil(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		Func<bool> predicate;

		public WaitWhile(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting { get { return predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;

		object waitFor;       // what the routine yielded last
		int resumeFrame;      // never resumes before this frame
		float resumeTime;     // for WaitForSeconds (scaled time)

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			methodName = MethodName(routine);
		}

		protected internal override bool IsDone()
		{
			return done;
		}

		internal bool WaitsForEndOfFrame { get { return waitFor is WaitForEndOfFrame; } }

		// Runs the routine up to its next yield.
		internal void Advance()
		{
			if (done) return;
			bool moved;
			try
			{
				moved = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish();
				return;
			}
			if (!moved)
			{
				Finish();
				return;
			}
			object y = routine.Current;
			waitFor = y;
			resumeFrame = Time.frameCount + 1;
			if (y is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator && !(y is CustomYieldInstruction)) waitFor = Engine.Start(owner, (IEnumerator)y);
		}

		// Whether the routine may go on this frame.
		internal bool Ready()
		{
			if (Time.frameCount < resumeFrame) return false;
			if (waitFor is WaitForSeconds) return Time.time >= resumeTime;
			if (waitFor is WaitForEndOfFrame) return false;
			if (waitFor is CustomYieldInstruction) return !((CustomYieldInstruction)waitFor).keepWaiting;
			if (waitFor is YieldInstruction) return ((YieldInstruction)waitFor).IsDone();
			return true;
		}

		// Ends normally: a coroutine that waits on this one goes on at once.
		void Finish()
		{
			done = true;
			Engine.coroutines.Remove(this);
			foreach (Coroutine c in Engine.coroutines.ToArray())
			{
				if (c.waitFor == this && !c.done) c.Advance();
			}
		}

		// Stopped (StopCoroutine, or its object deactivated or destroyed): as in Unity, whoever waits on it keeps waiting.
		internal void Stop()
		{
			done = true;
			Engine.coroutines.Remove(this);
		}

		static string MethodName(IEnumerator routine)
		{
			// Compiler-made iterators are named "<Method>d__N".
			string n = routine.GetType().Name;
			int end = n.IndexOf('>');
			return n.StartsWith("<") && end > 1 ? n.Substring(1, end - 1) : n;
		}
	}
}
