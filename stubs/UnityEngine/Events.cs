// Stand-in for the Unity engine: the UnityEngine.Events namespace, imported but unused (one type so the namespace exists).
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
