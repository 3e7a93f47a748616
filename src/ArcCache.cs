/*
 * Keeps loaded Unity objects by string key in two recency lists: new entries go to the front of
 * mru, and any Lookup hit moves the entry to the front of mfu. Add, Contains and Lookup all go
 * through the lookup dictionary, which has to stay in step with the lists. An entry dropped from a
 * list tail leaves lookup and triggers Resources.UnloadUnusedAssets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ArcCache<T> where T : UnityEngine.Object {
	private class ArcObject {
		public T data;
		public string key;
		public LinkedListNode<ArcObject> node;
	}

	LinkedList<ArcObject> mru;
	LinkedList<ArcObject> mfu;
	Dictionary<string, ArcObject> lookup;

	int maxCount;
	int maxMRU;

	public ArcCache(int size) {
		Init(size);
	}

	public int CountMFU() {
		return mfu.Count;
	}

	public int CountMRU() {
		return mru.Count;
	}

	public void Init(int size) {
		maxCount = size;
		// mru's share is half the capacity, rounded down: size 15 gives 7.
		maxMRU = size/2;
		mfu = new LinkedList<ArcObject>();
		mru = new LinkedList<ArcObject>();
		lookup = new Dictionary<string, ArcObject>();
	}

	public void Clear() {
		lookup.Clear();
		while(mfu.Count > 0) {
			Evict(mfu.First, false);
			mfu.RemoveFirst();
		}
		while(mru.Count > 0) {
			Evict(mru.First, false);
			mru.RemoveFirst();
		}
	}

    public void Add(string key, T toCache)
    {
        if (lookup.ContainsKey(key))
        {
            Debug.LogErrorFormat("object {0} already in cache", key);
            return;
        }
		
        ArcObject a = new ArcObject();
        a.data = toCache;
        a.key = key;
        a.node = new LinkedListNode<ArcObject>(a);
        lookup.Add(key, a);
        Move(a.node, mru);
    }

    public bool Contains(string key) {
		return lookup.ContainsKey(key);
	}

	public T Lookup(string key) {
		if(lookup.ContainsKey(key)) {
			ArcObject a = lookup[key];
			Move (a.node, mfu);
			return a.data;
		}
		return null;
	}

	void Move(LinkedListNode<ArcObject> node, LinkedList<ArcObject> list) {

		if(node.List != null) {
			node.List.Remove(node);
		}

		if(list == null) {
			Evict(node);
		} else {
			Balance();
			list.AddFirst(node);
		}
	}

	void Evict(LinkedListNode<ArcObject> node, bool forceDestroy = false) {
		if(node.Value.data != null) {
            lookup.Remove(node.Value.key);
            Debug.LogFormat("Unload unused resources");
            Resources.UnloadUnusedAssets();
        }
	}

	void Balance() {
		// The +1 counts the node about to be linked. With size 20, 12 entries in mru and 8 in mfu,
		// the next insert drops mru's last entry, because 12 exceeds 10.
		while((mfu.Count + mru.Count + 1) > maxCount) {
			if(mru.Count > maxMRU) {
				Move(mru.Last, null);
			} else if(mfu.Count > 0) {
				Move(mfu.Last, null);
			} else {
				break;
			}
		}
	}


}
