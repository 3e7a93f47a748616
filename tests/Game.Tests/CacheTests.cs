/*
 * Exercises three bounded containers, each test starting from a reset PlayerLoop. ArcCache keeps
 * entries that were looked up when it evicts. RecycleBin hands objects back by name and destroys
 * the oldest once it is over its size and a frame has run. UIHistory is a panel stack that ignores
 * pushes once it is full.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CacheTests
	{
		[Fact]
		public void ArcCache_EvictsOldNewEntriesFirst_LookedUpOnesStay()
		{
			PlayerLoop.Reset();
			ArcCache<GameObject> cache = new ArcCache<GameObject>(4);
			foreach (string key in new[] { "a", "b", "c", "d" })
				cache.Add(key, new GameObject(key));

			// Looking "a" up moves it to the frequent side. Adding "e" to the full cache of 4 then
			// evicts "b", the oldest entry seen only once. That leaves 1 frequent entry (a) and 3
			// recent ones (c, d, e).
			Assert.Equal("a", cache.Lookup("a").name);
			cache.Add("e", new GameObject("e"));

			Assert.True(cache.Contains("a"));
			Assert.False(cache.Contains("b"));
			Assert.Null(cache.Lookup("b"));
			Assert.Equal(1, cache.CountMFU());
			Assert.Equal(3, cache.CountMRU());
		}

		[Fact]
		public void RecycleBin_PopsByName_AndDestroysTheOldestPastItsSize()
		{
			PlayerLoop.Reset();
			RecycleBin<GameObject> bin = new RecycleBin<GameObject>(2, "Gladiators");
			GameObject g1 = new GameObject("g1");
			GameObject g2 = new GameObject("g2");
			GameObject g3 = new GameObject("g3");
			bin.Add(g1);
			bin.Add(g2);
			bin.Add(g3);
			// g1, the oldest of three in a bin of size 2, is destroyed only when this frame runs.
			// Unity's overloaded == then reports the destroyed object as null.
			PlayerLoop.Frame();

			Assert.Equal(2, bin.Count);
			Assert.True(g1 == null);
			Assert.Same(g3, bin.MostRecent);
			Assert.Same(g2, bin.Pop("g2"));
			Assert.False(bin.Contains("g2"));
			Assert.Null(bin.Pop("g1"));
			Assert.False(g2 == null);
		}

		[Fact]
		public void UIHistory_StacksPanels_AndDropsPushesWhenFull()
		{
			PlayerLoop.Reset();
			UIHistory history = new UIHistory(3);
			GameObject a = new GameObject("a"), b = new GameObject("b"), c = new GameObject("c");
			history.Push(a);
			history.Push(b);
			history.Push(c);
			history.Push(new GameObject("d"));

			Assert.Equal(3, history.Count);
			Assert.Same(c, history.GetTop());
			Assert.Same(b, history.GetBack(1));
			Assert.Same(a, history.GetBottom());
			Assert.Same(c, history.Pop());
			Assert.Same(b, history.Peek());
			history.Clear();
			Assert.True(history.empty);
			Assert.Null(history.Pop());
		}
	}
}
