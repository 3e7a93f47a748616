/*
 * Checks URLCache's rules: which responses it keeps according to their Cache-Control or Expires
 * headers, how it drops the oldest entries when its size limit is reached, and how often it reads
 * from a URLStorageProvider. Headers turns header text into the collection CacheRequest takes.
 */
using System.Collections.Specialized;
using Xunit;

namespace Game.Tests
{
	public class UrlCacheTests
	{
		static NameValueCollection Headers(string lines)
		{
			// Each "Name: value" line becomes one entry with the value trimmed; a line with no
			// colon, or one that starts with a colon, is skipped, so "" gives an empty collection.
			NameValueCollection headers = new NameValueCollection();
			foreach (string line in lines.Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon > 0) headers.Add(line.Substring(0, colon), line.Substring(colon + 1).Trim());
			}
			return headers;
		}

		[Theory]
		[InlineData("Cache-Control: public, max-age=60")]
		[InlineData("Expires: Thu, 01 Jan 2099 00:00:00 GMT")]
		public void Cache_ReturnsAResponseWithinItsMaxAgeOrExpiry(string headers)
		{
			// 3 << 20 is 3,145,728, far above the entry's size of 7, so size never causes a miss
			// here.
			URLCache cache = new URLCache(3 << 20, "ChallengeCache", null);

			cache.CacheRequest("/app_data/db.dat", "payload", 7, Headers(headers));

			URLCacheMemoryInfo hit = cache.GetCachedDataForRequest("/app_data/db.dat");
			Assert.NotNull(hit);
			Assert.Equal("payload", hit.rawData);
			// A different URL misses.
			Assert.Null(cache.GetCachedDataForRequest("/app_data/other"));
		}

		[Theory]
		[InlineData("ETag: \"abc\"\nCache-Control: max-age=60")]
		[InlineData("Cache-Control: no-cache, max-age=60")]
		[InlineData("Cache-Control: max-age=0")]
		[InlineData("Cache-Control: private")]
		[InlineData("")]
		public void Cache_SkipsResponsesThatMayNotBeKept(string headers)
		{
			// Each case, whether an ETag beside max-age, no-cache, max-age=0, private or no
			// headers at all, must leave nothing stored.
			URLCache cache = new URLCache(3 << 20, "ChallengeCache", null);

			cache.CacheRequest("/user/profile", "payload", 7, Headers(headers));

			Assert.Null(cache.GetCachedDataForRequest("/user/profile"));
		}

		[Fact]
		public void Cache_DropsTheOldestResponsesWhenFull()
		{
			// Limit 30 with three entries of size 10: after /a and /b the total is 20, adding /c
			// reaches 30, and /a, the oldest, is dropped, so reaching the limit counts as full.
			URLCache cache = new URLCache(30, "ChallengeCache", null);

			foreach (string url in new[] { "/a", "/b", "/c" })
				cache.CacheRequest(url, url, 10, Headers("Cache-Control: max-age=60"));

			Assert.Null(cache.GetCachedDataForRequest("/a"));
			Assert.NotNull(cache.GetCachedDataForRequest("/b"));
			Assert.NotNull(cache.GetCachedDataForRequest("/c"));
		}

		class Storage : URLStorageProvider
		{
			public int reads;

			public void initialize() { }

			public URLCacheMemoryInfo getCachedRequest(string key, string url)
			{
				reads++;
				// Each read returns an entry of size 10 that expires in a minute, with its data
				// equal to its URL.
				return new URLCacheMemoryInfo { realURL = url, rawData = url, size = 10, expires = System.DateTime.UtcNow.AddMinutes(1) };
			}

			public void storeRequestForURL(string key, string url, object data, int size, System.DateTime expires) { }
		}

		[Fact]
		public void Cache_CountsResponsesReadFromStorage()
		{
			Storage storage = new Storage();
			// Limit 20: /a is read once, then served from memory; adding /b brings the total to
			// 20, which drops /a, so the next /a reads storage again, 3 reads in all.
			URLCache cache = new URLCache(20, "ChallengeCache", storage);

			cache.GetCachedDataForRequest("/a");
			cache.GetCachedDataForRequest("/a");
			Assert.Equal(1, storage.reads);

			cache.GetCachedDataForRequest("/b");
			cache.GetCachedDataForRequest("/a");
			Assert.Equal(3, storage.reads);
		}
	}
}
