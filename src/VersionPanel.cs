/*
 * Writes the client version and build into the child labels named "version" and "build" at Start.
 */
using UnityEngine;

public class VersionPanel : MonoBehaviour 
{
	void Start()
	{
		UITools.SetLabelText(transform, "version", ClientConfig.Instance.VERSION); 
		UITools.SetLabelValue(transform, "build", ClientConfig.Instance.BUILD);
	}
}
