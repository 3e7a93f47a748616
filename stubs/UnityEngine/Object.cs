// Stand-in for the Unity engine: the base of engine objects (identity, null semantics, instantiate, destroy, find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		int m_InstanceID = ++s_NextId;
		string m_Name;
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_InstanceID; }
		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && IsNull(this); }
		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, new KeyValuePair<Vector3, Quaternion>(position, rotation)); }

		static Object Clone(Object original, Transform parent, bool worldStays, KeyValuePair<Vector3, Quaternion>? pose)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null)
			{
				// An object that is neither a game object nor a component gets a shallow field
				// copy here, so its arrays, lists and referenced instances stay shared with the
				// original; Unity copies its serialized data into new containers.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_InstanceID = ++s_NextId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject go = CloneTree(srcGo, map);
			go.name = srcGo.name + "(Clone)";
			foreach (Object o in map.Values)
				if (o is Component && !(o is Transform)) Remap(o, map);
			Transform t = go.transform;
			if (srcGo.transform.parent != null && (parent == null || worldStays)) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
			if (parent != null) t.SetParent(parent, worldStays);
			if (pose.HasValue) { t.position = pose.Value.Key; t.rotation = pose.Value.Value; }
			foreach (Object o in map.Values)
				if (o is GameObject) ((GameObject)o).Register();
			go.RefreshTree();
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false);
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var copy = (Component)c.MemberwiseClone();
				copy.m_InstanceID = ++s_NextId;
				copy.m_DestroyQueued = false;
				copy.m_GameObject = go;
				if (copy is MonoBehaviour) ((MonoBehaviour)copy).ResetRuntime();
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.m_Children)
				CloneTree(child.gameObject, map).transform.SetParentRaw(t);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] InstanceFields(Type type)
		{
			FieldInfo[] fields;
			if (s_Fields.TryGetValue(type, out fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			return s_Fields[type] = list.ToArray();
		}

		// Gives null serialized fields (strings, arrays, lists, [Serializable] classes) the empty values a loaded object has.
		internal static void FillSerializedDefaults(object o, int depth)
		{
			// Nested [Serializable] classes are filled only eight levels deep here; Unity's
			// serializer goes to a depth of ten.
			if (depth > 7) return;
			foreach (FieldInfo f in InstanceFields(o.GetType()))
			{
				if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) || f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				object v = null;
				if (t == typeof(string)) v = "";
				else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
				else if (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					v = Activator.CreateInstance(t);
					FillSerializedDefaults(v, depth + 1);
				}
				if (v != null) f.SetValue(o, v);
			}
		}

		static void Remap(Object o, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in InstanceFields(o.GetType()))
			{
				object v = f.GetValue(o);
				if (v != null) f.SetValue(o, Copy(v, map, Serialized(f), 0));
			}
		}

		static bool Serialized(FieldInfo f) { return (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)); }

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// A field's value in the copy: references into the copied tree point at their copies, arrays and lists are new, and
		// the [Serializable] classes of a serialized field are copied with their own fields, as the engine copies serialized data.
		static object Copy(object v, Dictionary<Object, Object> map, bool serialized, int depth)
		{
			Object found;
			if (v is Object) return map.TryGetValue((Object)v, out found) ? found : v;
			Type t = v.GetType();
			if (v is Array)
			{
				var arr = (Array)((Array)v).Clone();
				if (!t.GetElementType().IsValueType)
					for (int i = 0; i < arr.Length; i++)
						if (arr.GetValue(i) != null) arr.SetValue(Copy(arr.GetValue(i), map, serialized, depth + 1), i);
				return arr;
			}
			if (v is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t, v);
				if (!t.GetGenericArguments()[0].IsValueType)
					for (int i = 0; i < list.Count; i++)
						if (list[i] != null) list[i] = Copy(list[i], map, serialized, depth + 1);
				return list;
			}
			if (!serialized || depth > 7 || !t.IsClass || !t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate || (t.Namespace ?? "").StartsWith("System"))
				return v;
			object copy = s_MemberwiseClone.Invoke(v, null);
			foreach (FieldInfo f in InstanceFields(t))
			{
				object fv = f.GetValue(copy);
				if (fv != null && Serialized(f)) f.SetValue(copy, Copy(fv, map, true, depth + 1));
			}
			return copy;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj) || obj.m_DestroyQueued) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
			obj.m_DestroyQueued = true;
			PlayerLoop.QueueDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
			obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
			// Only OnDestroy is sent to a ScriptableObject here; Unity calls its OnDisable first.
			if (this is ScriptableObject) Messages.Send(this, "OnDestroy", null);
		}

		/// <summary>
		/// Any game object is marked here, nested ones included; Unity applies this only to root
		/// game objects and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.m_DontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c) && !c.m_Destroyed) result.Add(c);
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
	}
}
