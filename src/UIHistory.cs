using UnityEngine;
using System.Text;

public class UIHistory {
	GameObject[] mStack;
	int mStackPtr;
	public UIHistory(int stackSize) {
		// Create a new stack.
		mStack = new GameObject[stackSize];
		mStackPtr = 0;
	}

	/// Returns true if the stack is empty.
	public bool empty { get { return mStackPtr == 0; } }
	public bool full { get { return mStackPtr == mStack.Length; } }

	/// Returns the object on top of the stack without removing it.
	public GameObject Peek() {
		return (mStackPtr > 0) ? mStack[mStackPtr - 1] : null;
	}

	/// Pushes the object on top of the stack.
	public void Push(GameObject go) {
		// A push onto a full stack is silently dropped.
		if (mStackPtr <= mStack.Length - 1)
			mStack[mStackPtr++] = go;
	}

	/// Pops the object on top of the stack, removing it entirely.
	public GameObject Pop() {
		GameObject go = null;
		if (mStackPtr > 0) {
			go = mStack[--mStackPtr];
			// The slot is cleared so the stack no longer references the popped object.
			mStack[mStackPtr] = null;
		}
		return go;
	}

	/// return the top of the history stack
	public GameObject GetTop() {
		return (mStackPtr > 0) ? mStack[mStackPtr - 1] : null;
	}

	/// return the bottom of the history stack
	public GameObject GetBottom() {
		return (mStackPtr > 0) ? mStack[0] : null;
	}

	/// return the previous one level
	public GameObject GetBack(int numLevel) {
		// GetBack(0) is the top entry. numLevel must be below Count: with Count 3, GetBack(2)
		// returns the bottom entry.
		return (mStackPtr > 0) ? mStack[mStackPtr - numLevel - 1] : null;
	}

	/// Clear the stack.
	public void Clear() {
		mStackPtr = 0;
		for (int i = 0; i < mStack.Length; ++i)
			mStack[i] = null;
	}

	/// get the size of the stack.

	public int Count {
		get { return mStackPtr; }
	}

	/// <summary>
	/// Enumerates the whole backing array from the bottom up, including the null slots above Count.
	/// </summary>
	public System.Collections.IEnumerator GetEnumerator() {
		return mStack.GetEnumerator();
	}

	/// <summary>
	/// For each null slot below Count, logs one error listing the names of the entries beneath it.
	/// </summary>
	public void Check() {
		if (mStackPtr > 0) {
			for (int i = 0; i < mStackPtr; i++) {
				if (mStack[i] == null) {
					StringBuilder s = new StringBuilder(2048);
					s.Append("Null panel in UI history\n");
					for (int j = 0; j < i; j++) {
						s.Append(mStack[j].name);
						s.Append('\n');
					}
					DbgUtil.Error(s.ToString());
				}
			}
		}
	}
}
