/// <summary>
/// Static access to one shared T, registered and fetched through ServiceLocator.
/// </summary>
public class Singleton<T> where T : class, new()
{
	public static T Instance
	{
		get { return ServiceLocator.Get<T>(); }
	}

	public static void CreateInstance()
	{
		ServiceLocator.Register<T>(new T());
	}
}
