// Stand-in for the DOTween tweening library: tweens move their targets over simulated time, advanced once per frame by the engine.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only these eases exist in this stub. DOTween also has others, such as the back, elastic and
	/// bounce families.
	/// </summary>
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

	// A tween waits out its delay, captures its start values on its first update (as DOTween does), then moves
	// its target over its duration; a tween of duration 0 completes on the next frame. A tween whose target
	// was destroyed is killed quietly.
	public abstract class Tween
	{
		public object target;

		internal float duration;
		internal float delay;
		internal int loops = 1; // -1: endless
		internal Ease ease = Ease.OutQuad;
		internal bool isRelative;

		internal bool isActive = true; // false once killed
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool started;
		internal bool isNested; // driven by a Sequence
		internal float delayElapsed;
		internal float position; // time within the current loop
		internal int completedLoops;

		internal TweenCallback onComplete;
		internal TweenCallback onUpdate;

		// Set by the shortcut that made the tween: capture start values, and set the value at an eased ratio.
		internal Action startup;
		internal Action<float> apply;

		internal virtual float Duration { get { return duration; } }
		internal float FullDuration { get { return Duration * Math.Max(loops, 1); } }

		internal virtual void Startup() { startup?.Invoke(); }

		internal virtual void ApplyAt(float time)
		{
			float d = Duration;
			apply?.Invoke(Easing.Evaluate(ease, d > 0f ? time / d : 1f));
		}

		internal virtual void OnLoopRestart() { }

		// Advanced by the engine's frame hook (top-level tweens only).
		internal void Update(float dt)
		{
			if (!isActive || !isPlaying) return;
			if (target is UnityEngine.Object o && o == null)
			{
				TweenManager.Kill(this, false);
				return;
			}
			if (delayElapsed < delay)
			{
				delayElapsed += dt;
				if (delayElapsed < delay) return;
				dt = delayElapsed - delay;
			}
			if (!started)
			{
				started = true;
				Startup();
			}
			position += dt;
			bool done = false;
			float d = Duration;
			if (position >= d - 0.0001f) // a little slack for the sum of float frame steps
			{
				completedLoops++;
				if (loops >= 0 && completedLoops >= loops)
				{
					position = d;
					done = true;
				}
				else
				{
					ApplyAt(d);
					position = d > 0f ? position - d : 0f;
					OnLoopRestart();
				}
			}
			ApplyAt(position);
			onUpdate?.Invoke();
			if (done)
			{
				isComplete = true;
				onComplete?.Invoke();
				TweenManager.Kill(this, false);
			}
		}

		// Sets a nested tween to a time within its whole length (all its loops), as its Sequence asks.
		internal void Goto(float time)
		{
			if (target is UnityEngine.Object o && o == null) return;
			if (!started)
			{
				started = true;
				Startup();
			}
			float d = Duration;
			float local = time;
			if (loops > 1 && d > 0f) local = time >= FullDuration ? d : time % d;
			ApplyAt(Math.Min(local, d));
			onUpdate?.Invoke();
			if (time >= FullDuration && !isComplete)
			{
				isComplete = true;
				onComplete?.Invoke();
			}
		}
	}

	public class Tweener : Tween
	{
		internal Tweener() { }
	}

	public sealed class Sequence : Tween
	{
		internal class Item
		{
			public float start;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		internal readonly List<Item> items = new List<Item>();
		internal float lastStart;
		float length;

		internal Sequence() { ease = Ease.Linear; }

		internal override float Duration { get { return length; } }

		internal void Add(float start, Tween tween, TweenCallback callback)
		{
			if (tween != null)
			{
				tween.isNested = true;
				TweenManager.live.Remove(tween);
				length = Math.Max(length, start + tween.FullDuration);
			}
			else
			{
				length = Math.Max(length, start);
			}
			items.Add(new Item { start = start, tween = tween, callback = callback });
		}

		internal override void Startup() { }

		internal override void ApplyAt(float time)
		{
			float d = Duration;
			float t = d > 0f ? Easing.Evaluate(ease, time / d) * d : time;
			foreach (Item item in items)
			{
				if (t < item.start) continue;
				if (item.callback != null)
				{
					if (!item.fired)
					{
						item.fired = true;
						item.callback();
					}
				}
				else if (item.tween.isActive)
				{
					item.tween.Goto(Math.Min(t - item.start, item.tween.FullDuration));
				}
			}
		}

		internal override void OnLoopRestart()
		{
			foreach (Item item in items)
			{
				item.fired = false;
				if (item.tween != null) item.tween.isComplete = false;
			}
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence()
		{
			var s = new Sequence();
			TweenManager.Add(s);
			return s;
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			var t = new TweenerCore<Vector3, Vector3, VectorOptions>();
			t.endValue = endValue;
			t.startup = () => { t.startValue = getter(); if (t.isRelative) t.endValue += t.startValue; };
			t.apply = e => setter(Vector3.LerpUnclamped(t.startValue, t.endValue, e));
			return TweenManager.Add(t, null, duration);
		}
	}

	public static class ShortcutExtensions
	{
		static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(Component target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration, bool snapping)
		{
			var t = new TweenerCore<Vector3, Vector3, VectorOptions>();
			t.endValue = endValue;
			t.plugOptions.snapping = snapping;
			t.startup = () => { t.startValue = get(); if (t.isRelative) t.endValue += t.startValue; };
			t.apply = e =>
			{
				Vector3 v = Vector3.LerpUnclamped(t.startValue, t.endValue, e);
				if (t.plugOptions.snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
				set(v);
			};
			return TweenManager.Add(t, target, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, v => target.position = v, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition,
				v => { Vector3 p = target.localPosition; p.z = v.z; target.localPosition = p; },
				new Vector3(0f, 0f, endValue), duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		// Fast mode: the shortest turn to the end rotation.
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			// The mode argument is ignored in this stub, and every mode slerps to the end
			// rotation. In DOTween, FastBeyond360 and the axis-add modes can turn past the
			// shortest way.
			var t = new Tweener();
			Quaternion from = Quaternion.identity, to = Quaternion.identity;
			t.startup = () =>
			{
				from = target.rotation;
				to = t.isRelative ? from * Quaternion.Euler(endValue) : Quaternion.Euler(endValue);
			};
			t.apply = e => target.rotation = Quaternion.SlerpUnclamped(from, to, e);
			return TweenManager.Add(t, target, duration);
		}

		// The path starts at the transform's position and goes through the points in order, at an even speed
		// (straight pieces, also for CatmullRom). With SetLookAt the transform faces along the path.
		public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
			PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			// In this stub pathMode, resolution and gizmoColor are ignored. DOTween uses
			// resolution to sample CatmullRom curves and draws gizmoColor in the editor.
			var t = new TweenerCore<Vector3, Path, PathOptions>();
			t.endValue = new Path(pathType, path);
			t.startup = () =>
			{
				Vector3 start = target.position;
				var points = new List<Vector3> { start };
				foreach (Vector3 p in t.endValue.wps) points.Add(t.isRelative ? start + p : p);
				t.endValue.SetPoints(points);
			};
			t.apply = e =>
			{
				Vector3 pos = t.endValue.GetPoint(e);
				target.position = pos;
				if (!t.plugOptions.lookAtPath) return;
				float ahead = Math.Max(t.plugOptions.lookAhead, 0.0001f);
				Vector3 dir = t.endValue.GetPoint(Math.Min(e + ahead, 1f)) - pos;
				if (dir.sqrMagnitude < 1e-8f) dir = pos - t.endValue.GetPoint(Math.Max(e - ahead, 0f));
				if (dir.sqrMagnitude > 1e-8f)
					target.rotation = Quaternion.LookRotation(dir, t.plugOptions.up ?? Vector3.up);
			};
			return TweenManager.Add(t, target, duration);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return TweenManager.KillTarget(target, complete);
		}
	}

	public static class ShortcutExtensions46
	{
		static TweenerCore<float, float, FloatOptions> FloatTween(object target, Func<float> get, Action<float> set, float endValue, float duration, bool snapping)
		{
			var t = new TweenerCore<float, float, FloatOptions>();
			t.endValue = endValue;
			t.plugOptions.snapping = snapping;
			t.startup = () => { t.startValue = get(); if (t.isRelative) t.endValue += t.startValue; };
			t.apply = e =>
			{
				float v = Mathf.LerpUnclamped(t.startValue, t.endValue, e);
				set(t.plugOptions.snapping ? Mathf.Round(v) : v);
			};
			return TweenManager.Add(t, target, duration);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.anchoredPosition.y,
				v => { Vector2 p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration, snapping);
		}

		public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
		{
			return FloatTween(target, () => target.pivot.y,
				v => { Vector2 p = target.pivot; p.y = v; target.pivot = p; }, endValue, duration, false);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return FloatTween(target, () => target.color.a,
				v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, false);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return FloatTween(target, () => target.alpha, v => target.alpha = v, endValue, duration, false);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (!t.started) t.loops = loops == 0 ? 1 : loops;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (!t.started) t.delay = delay;
			return t;
		}

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			if (!t.started) t.isRelative = isRelative;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}

		public static TweenerCore<Vector3, Path, PathOptions> SetLookAt(this TweenerCore<Vector3, Path, PathOptions> t, float lookAhead,
			Vector3? forwardDirection = null, Vector3? up = null)
		{
			// In this stub forwardDirection is ignored. DOTween uses it as the axis that counts as
			// the target's forward when it faces along the path.
			t.plugOptions.lookAtPath = true;
			t.plugOptions.lookAhead = lookAhead;
			t.plugOptions.up = up;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			s.lastStart = s.Duration;
			s.Add(s.lastStart, t, null);
			return s;
		}

		public static Sequence Join(this Sequence s, Tween t)
		{
			s.Add(s.lastStart, t, null);
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			s.Add(atPosition, t, null);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			s.lastStart = s.Duration;
			s.Add(s.lastStart + interval, null, null);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			s.lastStart = s.Duration;
			s.Add(s.lastStart, null, callback);
			return s;
		}
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			t.isPlaying = true;
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			t.isPlaying = false;
			return t;
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			TweenManager.Kill(t, complete);
		}

		// Done once the tween completed or was killed.
		public static YieldInstruction WaitForCompletion(this Tween t)
		{
			return new TweenCompletion(t);
		}
	}

	internal class TweenCompletion : YieldInstruction
	{
		readonly Tween tween;

		public TweenCompletion(Tween tween) { this.tween = tween; }

		protected internal override bool IsDone() { return tween.isComplete || !tween.isActive; }
	}

	static class Easing
	{
		public static float Evaluate(Ease ease, float t)
		{
			const float halfPi = (float)(Math.PI / 2);
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * halfPi);
				case Ease.OutSine: return (float)Math.Sin(t * halfPi);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.InQuad: return t * t;
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
				default: return -t * (t - 2f); // OutQuad, DOTween's default
			}
		}
	}

	// The live tweens, advanced once per frame. RunUntilIdle waits for every playing tween that will end;
	// an endless loop (SetLoops(-1)) is not waited for.
	static class TweenManager
	{
		internal static readonly List<Tween> live = new List<Tween>();
		static bool hooked;

		internal static T Add<T>(T t, object target, float duration) where T : Tween
		{
			t.target = target;
			t.duration = Math.Max(duration, 0f);
			Add(t);
			return t;
		}

		internal static void Add(Tween t)
		{
			if (!hooked)
			{
				hooked = true;
				Engine.AddFrameHook(Step);
				Engine.AddBusyCheck(() => live.Exists(x => x.isActive && x.isPlaying && x.loops >= 0));
				Engine.AddResetHook(Clear);
			}
			live.Add(t);
		}

		// Drops every tween without completing it.
		static void Clear()
		{
			foreach (Tween t in live) t.isActive = false;
			live.Clear();
		}

		static void Step()
		{
			float dt = Time.deltaTime;
			foreach (Tween t in live.ToArray())
			{
				if (t.isNested) continue;
				try
				{
					t.Update(dt);
				}
				catch (Exception e)
				{
					// As DOTween's safe mode: a tween whose target broke is killed.
					Debug.LogWarning("Tween killed after an error: " + e.Message);
					Kill(t, false);
				}
			}
		}

		internal static void Kill(Tween t, bool complete)
		{
			if (!t.isActive) return;
			if (complete && !t.isComplete)
			{
				if (!t.started)
				{
					t.started = true;
					t.Startup();
				}
				t.ApplyAt(t.Duration);
				t.isComplete = true;
				t.onComplete?.Invoke();
			}
			t.isActive = false;
			live.Remove(t);
			if (t is Sequence s)
			{
				foreach (Sequence.Item item in s.items)
					if (item.tween != null) item.tween.isActive = false;
			}
		}

		internal static int KillTarget(object target, bool complete)
		{
			int count = 0;
			foreach (Tween t in live.ToArray())
			{
				if (t.isActive && ReferenceEquals(t.target, target))
				{
					Kill(t, complete);
					count++;
				}
			}
			return count;
		}
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		public T2 startValue;
		public T2 endValue;
		public TPlugOptions plugOptions;
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct VectorOptions
	{
		public bool snapping;
	}

	public struct FloatOptions
	{
		public bool snapping;
	}

	public struct PathOptions
	{
		public bool lookAtPath;
		public float lookAhead;
		public Vector3? up;
	}
}

namespace DG.Tweening.Plugins.Core.PathCore
{
	// The points a path tween goes through; positions are read by length along straight pieces.
	public class Path
	{
		public PathType type;
		public Vector3[] wps;

		Vector3[] points = new Vector3[0];
		float[] lengths = new float[0]; // length up to each point
		float total;

		public Path(PathType type, Vector3[] waypoints)
		{
			this.type = type;
			wps = waypoints ?? new Vector3[0];
		}

		internal void SetPoints(List<Vector3> all)
		{
			points = all.ToArray();
			lengths = new float[points.Length];
			total = 0f;
			for (int i = 1; i < points.Length; i++)
			{
				total += Vector3.Distance(points[i - 1], points[i]);
				lengths[i] = total;
			}
		}

		public Vector3 GetPoint(float perc)
		{
			if (points.Length == 0) return Vector3.zero;
			if (total <= 0f || perc <= 0f) return perc <= 0f ? points[0] : points[points.Length - 1];
			if (perc >= 1f) return points[points.Length - 1];
			float d = perc * total;
			int i = 1;
			while (i < points.Length - 1 && lengths[i] < d) i++;
			float piece = lengths[i] - lengths[i - 1];
			float f = piece > 0f ? (d - lengths[i - 1]) / piece : 1f;
			return Vector3.LerpUnclamped(points[i - 1], points[i], f);
		}
	}
}
