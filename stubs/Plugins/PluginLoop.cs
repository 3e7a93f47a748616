// Stand-in for the plugins' native side: a hidden object whose Update delivers their callbacks a frame later and advances the tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class PluginLoop : MonoBehaviour
{
	static PluginLoop sInstance;
	static readonly List<Action> sQueue = new List<Action>();

	internal static void Ensure()
	{
		if (sInstance != null) return;
		sQueue.Clear();
		DG.Tweening.DOTween.Clear();
		GameObject go = new GameObject("[Plugins]");
		go.hideFlags = HideFlags.HideAndDontSave;
		DontDestroyOnLoad(go);
		sInstance = go.AddComponent<PluginLoop>();
	}

	internal static void Post(Action action)
	{
		Ensure();
		sQueue.Add(action);
	}

	void Update()
	{
		Action[] due = sQueue.ToArray();
		sQueue.Clear();
		foreach (Action action in due)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		DG.Tweening.DOTween.Step(Time.deltaTime);
	}
}
