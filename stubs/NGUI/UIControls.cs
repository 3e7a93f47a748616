// Stand-in for NGUI 2.x: input field, checkbox, grid, draggable panel and centring on a child.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char Validator(StringBuilder currentText, char nextChar);

	public UILabel label;
	public int maxChars;
	public Validator validator;
	string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if (label == null) label = GetComponentInChildren<UILabel>();
			if (label != null) label.text = mText;
		}
	}

	void Awake() { if (label == null) label = GetComponentInChildren<UILabel>(); }

	void OnInput(string input)
	{
		StringBuilder sb = new StringBuilder(mText);
		foreach (char c in input)
		{
			if (maxChars > 0 && sb.Length >= maxChars) break;
			char ch = validator != null ? validator(sb, c) : c;
			if (ch != '\0') sb.Append(ch);
		}
		text = sb.ToString();
	}
}

public class UICheckbox : MonoBehaviour
{
	public Transform radioButtonRoot;
	[SerializeField] bool mChecked;

	public bool isChecked
	{
		get { return mChecked; }
		// Only the stored flags change here. NGUI also fades the checkmark sprite and notifies its
		// event receiver and state-change delegate.
		set
		{
			if (mChecked == value) return;
			if (value && radioButtonRoot != null)
				foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>())
					if (cb != this) cb.mChecked = false;
			mChecked = value;
		}
	}

	void OnClick()
	{
		if (enabled && (radioButtonRoot == null || !mChecked)) isChecked = !mChecked;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;
	public bool sorted;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	public bool restrictWithinPanel = true;
	public Vector3 scale = Vector3.one;
	UIPanel mPanel;
	Vector3 mStartPos;
	Vector4 mStartClip;
	bool mStarted;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform); } }

	internal void Remember()
	{
		if (mStarted) return;
		mStarted = true;
		mStartPos = transform.localPosition;
		if (panel != null) mStartClip = panel.clipRange;
	}

	void Start() { Remember(); }

	public void ResetPosition()
	{
		Remember();
		transform.localPosition = mStartPos;
		if (panel != null) panel.clipRange = mStartClip;
	}

	/// <summary>
	/// This stub always returns false and never moves the panel. NGUI pulls the panel back inside
	/// its widget bounds and returns true when it had to move it.
	/// </summary>
	public bool RestrictWithinBounds(bool instant) { return false; }

	/// <summary>
	/// Empty here; NGUI sets its scrollbars from the content bounds.
	/// </summary>
	public void UpdateScrollbars() { }
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void OnEnable() { Recenter(null, true); }

	public void CenterTo(GameObject target) { Recenter(target, true); }

	public void Recenter(GameObject target, bool immediate)
	{
		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		Transform panelTrans = drag != null ? drag.transform : transform;
		UIPanel panel = drag != null ? drag.panel : null;
		Vector3 center = panel != null ? new Vector3(panel.clipRange.x, panel.clipRange.y, 0f) : Vector3.zero;

		if (target == null)
		{
			float best = float.MaxValue;
			for (int i = 0; i < transform.childCount; ++i)
			{
				Transform t = transform.GetChild(i);
				if (!t.gameObject.activeInHierarchy) continue;
				Vector3 p = panelTrans.InverseTransformPoint(t.position);
				p.z = 0f;
				float d = (p - center).sqrMagnitude;
				if (d < best)
				{
					best = d;
					target = t.gameObject;
				}
			}
		}
		if (target == null) return;
		mCenteredObject = target;

		// Moves the panel at once. NGUI springs it into place and calls onFinished when it
		// settles.
		if (drag != null)
		{
			drag.Remember();
			Vector3 offset = panelTrans.InverseTransformPoint(target.transform.position) - center;
			offset.z = 0f;
			panelTrans.localPosition -= offset;
			if (panel != null)
			{
				Vector4 clip = panel.clipRange;
				clip.x += offset.x;
				clip.y += offset.y;
				panel.clipRange = clip;
			}
		}
		if (onFinished != null) onFinished();
	}
}
