// Stand-in for NGUI 2.x: the UI event camera (press, click, drag and typed text delivered by name to the object hit) and the event listener.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always }

	public class MouseOrTouch
	{
		public GameObject current;
		public GameObject pressed;
		public Vector2 delta;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	static List<UICamera> mList = new List<UICamera>();

	public static bool inputEnabled = true;
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;

	public int eventReceiverMask = -1;

	static UICamera() { PlayerLoop.Resetting += () => { inputEnabled = true; currentTouch = null; hoveredObject = null; }; }

	void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }
	void OnDisable() { mList.Remove(this); }

	public static UICamera FindCameraForLayer(int layer)
	{
		int bit = 1 << layer;
		foreach (UICamera cam in mList)
		{
			if (cam == null) continue;
			Camera c = cam.GetComponent<Camera>();
			if (((c != null ? c.cullingMask : -1) & bit) != 0) return cam;
		}
		return null;
	}

	public static bool IsHighlighted(GameObject go) { return go != null && hoveredObject == go; }

	// Input on, go active, its collider (if any) enabled, and a UI camera listening to its layer (or none at all).
	public static bool IsReachable(GameObject go)
	{
		if (!inputEnabled || go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		mList.RemoveAll(c => c == null);
		if (mList.Count == 0) return true;
		int bit = 1 << go.layer;
		foreach (UICamera cam in mList)
			if (cam.enabled && (cam.eventReceiverMask & bit) != 0) return true;
		return false;
	}

	public static bool Press(GameObject go, bool pressed)
	{
		if (pressed)
		{
			if (!IsReachable(go)) return false;
			currentTouch = new MouseOrTouch();
			currentTouch.current = go;
			currentTouch.pressed = go;
			hoveredObject = go;
		}
		else if (go == null) return false;
		go.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>
	/// Press, release and click go out together to the given object, with no raycast or touch
	/// threshold. NGUI's UICamera finds the target by raycast and sends these events from its own
	/// update as input arrives.
	/// </summary>
	public static bool Click(GameObject go)
	{
		if (!Press(go, true)) return false;
		MouseOrTouch touch = currentTouch;
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (touch.clickNotification != ClickNotification.None && IsReachable(go))
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		currentTouch = null;
		return true;
	}

	public static bool Drag(GameObject go, Vector2 delta)
	{
		if (!Press(go, true)) return false;
		currentTouch.delta = delta;
		go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		currentTouch = null;
		return true;
	}

	public static bool Type(GameObject go, string text)
	{
		if (!IsReachable(go)) return false;
		go.SendMessage("OnInput", text, SendMessageOptions.DontRequireReceiver);
		return true;
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
