/*
 * Pools inactive Unity objects by name, newest first, up to a fixed size. Pop takes the most
 * recent object with a matching name out of the pool. Add pushes to the front and Balance destroys
 * from the back, so the oldest entries go first when the pool overflows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RecycleBin<T> where T : UnityEngine.Object {
	LinkedList<T> mfu;
	int binSize;
    string name;

	public RecycleBin(int size, string binName) {
		binSize = size;
		mfu = new LinkedList<T>();
        name = binName;
	}

    public T MostRecent {
        get
        {
            if(mfu.Count > 0) {
                return mfu.First.Value;
            }
            return null;
        }
    }

    public bool Contains(string name) {
        foreach(T t in mfu) {
            if(t.name == name) {
                return true;
            }
        }
        return false;
    }

	public T Pop(string name) {
		for(LinkedListNode<T> n = mfu.First; n != null; n = n.Next) {
			if(n.Value.name == name) {
				mfu.Remove(n);
				return n.Value;
			}
		}
		return null;
    }

    public int Count
    {
        get { return mfu.Count; }
    }



    public void Add(T go) {
		mfu.AddFirst(go);
        Balance();
    }

    public void Clear() {
        while(mfu.Count > 0) {
            Evict(mfu.First);
        }
    }

    public void Balance() {
		// Example: with size 10, the 11th Add destroys the entry that has waited longest.
		while(mfu.Count > binSize) {
			Evict(mfu.Last);
		}
	}

	void Evict(LinkedListNode<T> e) {
		if(e.Value != null) {
			Debug.LogFormat("Destroying object {0} from bin {1}", e.Value.name, name);
			// Destruction is immediate in the editor, where Destroy isn't allowed in edit mode.
			if(Application.isEditor) {
				UnityEngine.Object.DestroyImmediate(e.Value);
			} else {
				UnityEngine.Object.Destroy(e.Value);
			}
		}
		mfu.Remove(e);
	}
}
