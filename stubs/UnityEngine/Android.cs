// Stand-in for the Unity engine: Java bridge (no Java here; calls answer defaults).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public T Call<T>(string methodName, params object[] args) { return default(T); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }

		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
	}
}
