/*
 * Contract for a disk cache of named files: store with an etag, check by version, load, list,
 * remove and save changes.
 */
using System.Collections.Generic;

public interface IDiskCache
{
	void InitCache();
	bool HasFile(string filename, string version);
	void CacheBinaryFile(string filename, byte[] data, string etag);
	byte[] LoadBundle(string filename);
	void SaveChanges();
	void RemoveFile(string filename);
	IEnumerator<CacheFileInfo> GetEnumerator();
	CacheFileInfo GetFileInfo(string filename);
}

public class CacheFileInfo
{
}
