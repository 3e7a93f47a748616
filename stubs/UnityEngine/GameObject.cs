// Stand-in for the Unity engine: game objects (components, activity, tags, find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;
		internal bool m_Registered;
		readonly Transform m_Transform;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (register) Register();
		}

		internal void Register()
		{
			if (m_Registered) return;
			m_Registered = true;
			s_All.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any string is accepted here, even a tag that is not defined, and null becomes Untagged.
		/// Unity throws for a tag that is not defined in the project, and its CompareTag and
		/// FindGameObjectWithTag also report an error for one.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return !m_Destroyed && m_Registered;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			m_ActiveSelf = value;
			RefreshTree();
		}

		internal void RefreshTree()
		{
			bool active = activeInHierarchy;
			foreach (Component c in m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				if (!active) MonoBehaviour.StopAll(mb);
				mb.Refresh();
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.m_GameObject.RefreshTree();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			if (c is MonoBehaviour) FillSerializedDefaults(c, 0);
			m_Components.Add(c);
			var mb = c as MonoBehaviour;
			if (mb != null) mb.Refresh();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return Collect<T>(this, false, false).ToArray(); }
		public Component[] GetComponents(Type type) { return Collect<Component>(this, false, false).FindAll(type.IsInstanceOfType).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> all = Collect<T>(this, true, includeInactive);
			return all.Count > 0 ? all[0] : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return Collect<T>(this, true, false).ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(this, true, includeInactive).ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(Collect<T>(this, true, includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect<Component>(this, true, includeInactive).FindAll(type.IsInstanceOfType).ToArray(); }

		/// <summary>
		/// Inactive parents are searched here too; by default, Unity's GetComponentInParent skips
		/// inactive game objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				T c = t.m_GameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var result = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.activeInHierarchy) result.AddRange(t.m_GameObject.GetComponents<T>());
			return result.ToArray();
		}

		static List<T> Collect<T>(GameObject go, bool children, bool includeInactive, List<T> result = null)
		{
			if (result == null) result = new List<T>();
			if (children && !includeInactive && !go.activeInHierarchy) return result;
			foreach (Component c in go.m_Components)
				if (c is T) result.Add((T)(object)c);
			if (children)
				foreach (Transform child in go.m_Transform.m_Children)
					Collect(child.m_GameObject, true, includeInactive, result);
			return result;
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			string path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in s_All)
			{
				if (go.m_Destroyed || go.name != first || !go.activeInHierarchy) continue;
				if (rooted && go.m_Transform.m_Parent != null) continue;
				if (slash < 0) return go;
				Transform t = go.m_Transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in s_All)
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return s_All.FindAll(go => !go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy).ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Require(Messages.SendToObject(this, methodName, value), methodName, this, options);
		}

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				received |= Messages.SendToObject(t.m_GameObject, methodName, value);
			Messages.Require(received, methodName, this, options);
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Messages.Require(Broadcast(this, methodName, parameter), methodName, this, options);
		}

		static bool Broadcast(GameObject go, string methodName, object parameter)
		{
			bool received = Messages.SendToObject(go, methodName, parameter);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				received |= Broadcast(child.m_GameObject, methodName, parameter);
			return received;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (activeInHierarchy)
			{
				m_ActiveSelf = false;
				RefreshTree();
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.m_GameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray())
				if (!(c is Transform)) c.DestroyNow();
			m_Transform.SetParentRaw(null);
			m_Transform.m_Destroyed = true;
			m_Destroyed = true;
			s_All.Remove(this);
		}
	}
}
