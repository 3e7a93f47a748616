// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// progress jumps from 0 to 1 when isDone turns true; in Unity it rises during the load and
		/// holds at 0.9 while scene activation is held back.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; }
		public int priority { get; set; }

		public AsyncOperation() { allowSceneActivation = true; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

		enum Wait { Frame, Seconds, EndOfFrame, Operation, Routine }

		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_Method;
		internal bool m_Done;
		Coroutine m_Waiter, m_Nested;
		Wait m_Wait;
		object m_Target;
		float m_Until;
		int m_Frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_Method = method;
		}

		internal void Step()
		{
			while (!m_Done)
			{
				bool more;
				try { more = m_Routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, m_Owner); more = false; }
				if (m_Done) return;
				if (!more) { Finish(); return; }
				object y = m_Routine.Current;
				m_Frame = Time.frameCount;
				m_Target = y;
				var co = y as Coroutine;
				if (co != null)
				{
					if (co.m_Done) continue;
					m_Wait = Wait.Routine;
					co.m_Waiter = this;
				}
				else if (y is IEnumerator)
				{
					m_Nested = new Coroutine(m_Owner, (IEnumerator)y, null) { m_Waiter = this };
					m_Target = m_Nested;
					m_Wait = Wait.Routine;
					s_Running.Add(m_Nested);
					m_Nested.Step();
				}
				else if (y is WaitForSeconds)
				{
					m_Wait = Wait.Seconds;
					m_Until = Time.time + ((WaitForSeconds)y).m_Seconds;
				}
				else if (y is WaitForEndOfFrame) m_Wait = Wait.EndOfFrame;
				else if (y is AsyncOperation) m_Wait = Wait.Operation;
				else m_Wait = Wait.Frame;
				return;
			}
		}

		void Finish()
		{
			m_Done = true;
			s_Running.Remove(this);
			Coroutine w = m_Waiter;
			if (w != null && !w.m_Done && w.m_Target == this)
			{
				w.m_Nested = null;
				w.Step();
			}
		}

		void Kill()
		{
			m_Done = true;
			s_Running.Remove(this);
			if (m_Nested != null) m_Nested.Kill();
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Running.ToArray())
				if (c.m_Owner == (object)owner && !c.m_Done && match(c)) c.Kill();
		}

		internal static void Resume(bool endOfFrame)
		{
			int frame = Time.frameCount;
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done) continue;
				bool go;
				switch (c.m_Wait)
				{
					case Wait.EndOfFrame: go = endOfFrame; break;
					case Wait.Frame: go = !endOfFrame && c.m_Frame < frame; break;
					case Wait.Seconds: go = !endOfFrame && c.m_Frame < frame && Time.time >= c.m_Until; break;
					case Wait.Operation: go = !endOfFrame && c.m_Frame < frame && ((AsyncOperation)c.m_Target).isDone; break;
					default: go = false; break;
				}
				if (go) c.Step();
			}
		}
	}
}
