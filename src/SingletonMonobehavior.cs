using UnityEngine;

/// <summary>
/// A component with one live instance, set in Awake. CreateInstance makes it on a new object
/// kept across scene loads.
/// </summary>
public class SingletonMonobehavior<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _instance;

	public static T Instance
	{
		get { return _instance; }
	}

	public static void CreateInstance()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject(typeof(T).Name, typeof(T));
			DontDestroyOnLoad(go);
		}
	}

	protected virtual void Awake()
	{
		_instance = this as T;
	}
}
