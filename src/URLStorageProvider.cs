using System;

/// <summary>
/// Persistent storage behind URLCache's memory cache.
/// </summary>
public interface URLStorageProvider
{
	void initialize();
	URLCacheMemoryInfo getCachedRequest(string key, string url);
	void storeRequestForURL(string key, string url, object data, int size, DateTime expires);
}
