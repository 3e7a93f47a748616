/*
 * Pushes the black effect while enabled and pops it when disabled, keeping the calls paired.
 */
using UnityEngine;

public class EnableCameraEffect : MonoBehaviour {

	void OnEnable()
	{
        UIManager.Instance.BlackEffect.Push();
    }

	void OnDisable()
	{
        UIManager.Instance.BlackEffect.Pop();
    }
}
