// Stand-in for the Unity engine: script components (lifecycle, coroutines, Invoke) and message delivery by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> s_Awake = new List<MonoBehaviour>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();

		internal bool m_Awoken, m_Live, m_Started, m_StartQueued;

		class Invocation
		{
			public MonoBehaviour owner;
			public string name;
			public float time, repeat;
			public bool cancelled;
		}

		/// <summary>
		/// Stored only; in Unity, false skips the OnGUI layout pass.
		/// </summary>
		public bool useGUILayout { get; set; }

		public static void print(object message) { Debug.Log(message); }

		internal void ResetRuntime() { m_Awoken = m_Live = m_Started = m_StartQueued = false; }

		internal void Refresh()
		{
			if (m_Destroyed || m_GameObject == null) return;
			bool active = m_GameObject.activeInHierarchy;
			if (!m_Awoken)
			{
				if (!active) return;
				m_Awoken = true;
				s_Awake.Add(this);
				Messages.Send(this, "Awake", null);
				if (m_Destroyed) return;
				active = m_GameObject.activeInHierarchy;
			}
			bool want = active && m_Enabled;
			if (want && !m_Live)
			{
				m_Live = true;
				Messages.Send(this, "OnEnable", null);
				if (!m_Started && !m_StartQueued)
				{
					m_StartQueued = true;
					PlayerLoop.s_PendingStarts.Add(this);
				}
			}
			else if (!want && m_Live)
			{
				m_Live = false;
				Messages.Send(this, "OnDisable", null);
			}
		}

		internal void Teardown()
		{
			if (m_Live)
			{
				m_Live = false;
				Messages.Send(this, "OnDisable", null);
			}
			StopAll(this);
			CancelInvoke();
			if (m_Awoken) Messages.Send(this, "OnDestroy", null);
			s_Awake.Remove(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Pick(GetType(), methodName, value);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Begin(Messages.Call(this, m, value) as IEnumerator, methodName);
		}

		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			Coroutine.s_Running.Add(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.m_Method == methodName); }
		public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutine.Stop(this, c => c == routine); }
		public void StopAllCoroutines() { StopAll(this); }

		internal static void StopAll(MonoBehaviour owner) { Coroutine.Stop(owner, c => true); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			s_Invokes.Add(new Invocation { owner = this, name = methodName, time = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke() { CancelInvoke(null); }

		public void CancelInvoke(string methodName)
		{
			foreach (Invocation i in s_Invokes)
				if (i.owner == (object)this && (methodName == null || i.name == methodName)) i.cancelled = true;
			s_Invokes.RemoveAll(i => i.cancelled);
		}

		public bool IsInvoking() { return IsInvoking(null); }
		public bool IsInvoking(string methodName) { return s_Invokes.Exists(i => i.owner == (object)this && !i.cancelled && (methodName == null || i.name == methodName)); }

		internal static void RunInvokes()
		{
			foreach (Invocation i in s_Invokes.ToArray())
			{
				if (i.cancelled || i.time > Time.time) continue;
				if (i.repeat > 0f) i.time += i.repeat;
				else i.cancelled = true;
				if (!i.owner.m_Destroyed && !Messages.Send(i.owner, i.name, null))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
			}
			s_Invokes.RemoveAll(i => i.cancelled);
		}

		internal static void ResetAll()
		{
			s_Invokes.Clear();
			s_Awake.Clear();
		}
	}

	// Delivers messages by method name (public or private, with no or one parameter), as the engine does.
	internal static class Messages
	{
		class Entry
		{
			public MethodInfo none;
			public readonly List<MethodInfo> one = new List<MethodInfo>();
			public readonly List<Type> types = new List<Type>();
		}

		static readonly Dictionary<Type, Dictionary<string, Entry>> s_Cache = new Dictionary<Type, Dictionary<string, Entry>>();

		static Entry Find(Type type, string name)
		{
			Dictionary<string, Entry> byName;
			if (!s_Cache.TryGetValue(type, out byName)) s_Cache[type] = byName = new Dictionary<string, Entry>();
			Entry e;
			if (byName.TryGetValue(name, out e)) return e;
			e = new Entry();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && e.none == null) e.none = m;
					else if (ps.Length == 1) { e.one.Add(m); e.types.Add(ps[0].ParameterType); }
				}
			return byName[name] = e;
		}

		internal static MethodInfo Pick(Type type, string name, object arg)
		{
			Entry e = Find(type, name);
			MethodInfo one = null;
			for (int i = 0; i < e.one.Count && one == null; i++)
				if (arg == null || e.types[i].IsInstanceOfType(arg) || arg is IConvertible && e.types[i].IsPrimitive) one = e.one[i];
			return arg != null ? one ?? e.none : e.none ?? one;
		}

		internal static object Call(Object target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			try
			{
				object[] args = null;
				if (ps.Length == 1)
				{
					Type pt = ps[0].ParameterType;
					if (arg == null) arg = pt.IsValueType ? Activator.CreateInstance(pt) : null;
					else if (!pt.IsInstanceOfType(arg)) arg = Convert.ChangeType(arg, pt);
					args = new[] { arg };
				}
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			catch (Exception e)
			{
				Debug.LogException(e, target);
			}
			return null;
		}

		internal static bool Send(Object target, string name, object arg)
		{
			MethodInfo m = Pick(target.GetType(), name, arg);
			if (m == null) return false;
			object result = Call(target, m, arg);
			var mb = target as MonoBehaviour;
			if (result is IEnumerator && mb != null) mb.StartCoroutine((IEnumerator)result);
			return true;
		}

		internal static bool SendToObject(GameObject go, string name, object arg)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) received |= Send(c, name, arg);
			return received;
		}

		internal static void Require(bool received, string name, GameObject go, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
		}
	}
}
