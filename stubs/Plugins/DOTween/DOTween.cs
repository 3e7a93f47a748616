// Stand-in for DOTween (DG.Tweening): tweens and sequences advanced on the player loop, with their fluent settings and Transform shortcuts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Settings that DOTween honours are accepted here and dropped where noted, and tweens are
	/// advanced by PluginLoop's Update instead of DOTween's own update component.
	/// </summary>
	public delegate void TweenCallback();
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T pNewValue);

	/// <summary>
	/// Only three eases exist here, against DOTween's much longer list.
	/// </summary>
	public enum Ease { Linear, InQuad, OutQuad }
	public enum LoopType { Restart, Yoyo }

	public interface IDOTweenInit
	{
		IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
	}

	public abstract class Tween
	{
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool isRelative;
		internal bool autoKill = true;
		internal bool active = true;
		internal bool playing = true;
		internal bool complete;
		internal float elapsed;
		internal object target;
		internal object id;
		internal TweenCallback onComplete;
		public float timeScale = 1f;

		internal float fullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * Mathf.Max(1, loops); } }

		internal abstract void Render(float time);
		internal virtual void Rewind() { }

		public void Play() { if (active && !complete) playing = true; }
		public void Pause() { playing = false; }
		public bool IsPlaying() { return active && playing; }

		/// <summary>
		/// includeDelay is ignored, since tweens here have no delay.
		/// </summary>
		public void Restart(bool includeDelay)
		{
			if (!active) return;
			elapsed = 0f;
			complete = false;
			playing = true;
			Rewind();
		}

		public void Kill()
		{
			active = false;
			playing = false;
			DOTween.Remove(this);
			OnKill();
		}

		internal virtual void OnKill() { }

		public CustomYieldInstruction WaitForCompletion() { return new WaitForCompletionYield(this); }

		sealed class WaitForCompletionYield : CustomYieldInstruction
		{
			readonly Tween mTween;
			public WaitForCompletionYield(Tween tween) { mTween = tween; }
			public override bool keepWaiting { get { return mTween.active && !mTween.complete; } }
		}
	}

	public sealed class Tweener : Tween
	{
		internal Func<Tweener, Action<float>> setup;
		Action<float> mApply;

		internal override void Render(float time)
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			if (!ReferenceEquals(o, null) && o == null) return;
			float f = 1f;
			if (duration > 0f)
			{
				int loop = (int)(time / duration);
				if (loops > 0 && loop > loops - 1) loop = loops - 1;
				f = Mathf.Clamp01((time - loop * duration) / duration);
				if (loopType == LoopType.Yoyo && (loop & 1) == 1) f = 1f - f;
			}
			if (mApply == null) mApply = setup(this);
			mApply(Evaluate(f));
		}

		float Evaluate(float t)
		{
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return -t * (t - 2f);
				default: return t;
			}
		}
	}

	public sealed class Sequence : Tween
	{
		struct Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> mItems = new List<Item>();
		float mLastTime = -1f;

		internal Sequence() { }

		public Sequence Append(Tween t) { return Insert(duration, t); }

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.Remove(t);
			Item item = new Item();
			item.at = atPosition;
			item.tween = t;
			mItems.Add(item);
			duration = Mathf.Max(duration, atPosition + t.fullDuration);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			Item item = new Item();
			item.at = duration;
			item.callback = callback;
			mItems.Add(item);
			return this;
		}

		internal override void Rewind() { mLastTime = -1f; }

		/// <summary>
		/// Item times are not wrapped per loop, so SetLoops on a Sequence stretches its duration
		/// but plays its items only in the first loop, whereas DOTween replays them each loop; with
		/// Yoyo they do not run backwards either.
		/// </summary>
		internal override void Render(float time)
		{
			float from = mLastTime;
			mLastTime = time;
			foreach (Item item in mItems.ToArray())
			{
				if (item.callback != null)
				{
					if (from < item.at && time >= item.at) item.callback();
				}
				else if (item.tween.active && time >= item.at && from <= item.at + item.tween.fullDuration)
				{
					item.tween.Render(Mathf.Min(time - item.at, item.tween.fullDuration));
				}
			}
		}

		internal override void OnKill()
		{
			foreach (Item item in mItems) if (item.tween != null) item.tween.Kill();
		}
	}

	public static class DOTween
	{
		sealed class Settings : IDOTweenInit
		{
			/// <summary>
			/// Capacities are ignored; the tween list simply grows as needed.
			/// </summary>
			public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
		}

		static readonly List<Tween> sTweens = new List<Tween>();

		/// <summary>
		/// Both arguments are ignored: nothing is recycled, and safe mode is replaced by the catch
		/// in Step and the destroyed-target check in Tweener.Render.
		/// </summary>
		public static IDOTweenInit Init(bool recycleAllByDefault, bool useSafeMode)
		{
			PluginLoop.Ensure();
			return new Settings();
		}

		/// <summary>
		/// Empty, unlike DOTween, which resizes its tween pools.
		/// </summary>
		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

		internal static void Clear() { sTweens.Clear(); }

		internal static void Remove(Tween t) { sTweens.Remove(t); }

		static T Add<T>(T t) where T : Tween
		{
			PluginLoop.Ensure();
			sTweens.Add(t);
			return t;
		}

		internal static Tweener Make(object target, float duration, Func<Tweener, Action<float>> setup)
		{
			Tweener t = new Tweener();
			t.target = target;
			t.duration = duration;
			t.setup = setup;
			return Add(t);
		}

		internal static void Step(float deltaTime)
		{
			foreach (Tween t in sTweens.ToArray())
			{
				if (!t.active || !t.playing) continue;
				try
				{
					t.elapsed += deltaTime * t.timeScale;
					bool done = t.elapsed >= t.fullDuration;
					if (done) t.elapsed = t.fullDuration;
					t.Render(t.elapsed);
					if (!done) continue;
					t.playing = false;
					t.complete = true;
					if (t.onComplete != null) t.onComplete();
					if (t.autoKill && t.complete) t.Kill();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					t.Kill();
				}
			}
		}

		public static Sequence Sequence() { return Add(new Sequence()); }

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Make(null, duration, tw =>
			{
				Color start = getter();
				Color end = tw.isRelative ? start + endValue : endValue;
				return f => setter(Color.Lerp(start, end, f));
			});
		}

		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return Make(null, duration, tw =>
			{
				float end = tw.isRelative ? startValue + endValue : endValue;
				return f => setter(Mathf.Lerp(startValue, end, f));
			});
		}

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Make(null, duration, tw =>
			{
				float start = getter().a;
				float end = tw.isRelative ? start + endValue : endValue;
				return f =>
				{
					Color c = getter();
					c.a = Mathf.Lerp(start, end, f);
					setter(c);
				};
			});
		}

		public static int Kill(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in sTweens.ToArray())
			{
				if (t == targetOrId || (t.target != null && t.target.Equals(targetOrId)) || (t.id != null && t.id.Equals(targetOrId)))
				{
					t.Kill();
					++count;
				}
			}
			return count;
		}

		public static int KillAll(bool complete)
		{
			Tween[] all = sTweens.ToArray();
			foreach (Tween t in all)
			{
				if (complete && t.active && !t.complete && t.loops >= 0)
				{
					t.Render(t.fullDuration);
					t.complete = true;
					if (t.onComplete != null) t.onComplete();
				}
				t.Kill();
			}
			return all.Length;
		}

		public static int TotalPlayingTweens()
		{
			int count = 0;
			foreach (Tween t in sTweens) if (t.active && t.playing) ++count;
			return count;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetRelative<T>(this T t) where T : Tween { t.isRelative = true; return t; }
		public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.isRelative = isRelative; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Make(target, duration, tw =>
			{
				Vector3 start = target.localPosition;
				Vector3 end = tw.isRelative ? start + endValue : endValue;
				return f => target.localPosition = Vector3.Lerp(start, end, f);
			});
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) { return MoveAxis(target, 0, endValue, duration); }

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) { return MoveAxis(target, 1, endValue, duration); }

		static Tweener MoveAxis(Transform target, int axis, float endValue, float duration)
		{
			return DOTween.Make(target, duration, tw =>
			{
				float start = axis == 0 ? target.localPosition.x : target.localPosition.y;
				float end = tw.isRelative ? start + endValue : endValue;
				return f =>
				{
					Vector3 p = target.localPosition;
					if (axis == 0) p.x = Mathf.Lerp(start, end, f);
					else p.y = Mathf.Lerp(start, end, f);
					target.localPosition = p;
				};
			});
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Make(target, duration, tw =>
			{
				Vector3 start = target.localScale;
				Vector3 end = tw.isRelative ? start + endValue : endValue;
				return f => target.localScale = Vector3.Lerp(start, end, f);
			});
		}
	}
}
