using System.Collections.Generic;

/// <summary>
/// This is a disk cache that does nothing, useful for WebGL
/// </summary>
public class NullCaching : IDiskCache
{
	/// <summary>
	/// Initializes the cache system; deleting older files as needed
	/// </summary>
	public void InitCache()
    {
		
	}
	
	/// <summary>
	/// Returns true if the file exists in cache
	/// </summary>
	public bool HasFile(string filename, string version)
    {
		// Every lookup misses, so callers always fetch fresh data, and nothing given to
		// CacheBinaryFile is kept.
		return false;
	}
	
	/// <summary>
	/// Stores a binary file in the cache
	/// </summary>
	public void CacheBinaryFile(string filename, byte[] data, string etag)
    {
		
	}
		
	/// <summary>
	/// Returns the binary for a specific file or null if it's not there
	/// </summary>
	public byte[] LoadBundle(string filename)
    {
		return null;
	}
	
	/// <summary>
	/// If any local caches are not committed save the changes
	/// </summary>
	public void SaveChanges()
    {
		
	}
	
	/// <summary>
	/// Throws away any cached file
	/// </summary>
	public void RemoveFile(string filename)
    {
		
	}

	public IEnumerator<CacheFileInfo> GetEnumerator() 
	{
        // Returns null rather than an empty enumerator, so callers must check the value before
        // iterating.
        return null;
	}

	/// <summary>
	/// Gets the cached file info if it exists
	/// </summary>
	public CacheFileInfo GetFileInfo(string filename)
    {
		return null;
	}
}
