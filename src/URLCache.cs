/*
 * Caches URL responses in memory, with an optional storage provider behind it, and keys both tiers
 * by a hash of the URL. CacheRequest works out an expiry from the response headers and skips
 * responses it cannot cache. It stores in memory, trims, then writes to storage.
 * GetCachedDataForRequest returns a memory entry only if its URL matches and it has not expired,
 * and otherwise asks storage. Memory usage is the sum of caller-supplied sizes, and reaching the
 * maximum evicts queued entries down to two thirds. InitCache must run first, because the
 * parameterless constructor leaves the collections null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using System.Collections.Specialized;

public class URLCacheMemoryInfo : IComparable<URLCacheMemoryInfo> {
    public string	realURL;
    public System.Object	rawData;
    /// <summary>
    /// The size is supplied by the caller, and only this value feeds the cache's size accounting,
    /// never rawData.
    /// </summary>
    public int		size;
    public DateTime lastAccessTime;
    public DateTime expires;
    
    #region IComparable implementation
    /// <summary>
    /// The comparison is negated, so a later lastAccessTime compares as smaller than an earlier
    /// one; the priority queue orders entries this way.
    /// </summary>
    public int CompareTo (URLCacheMemoryInfo other)
    {
        return -lastAccessTime.CompareTo(other.lastAccessTime);
    }
    #endregion
}

public class URLCache {
    private string		_tag;
    private URLStorageProvider _storageStrategy;
    
    
    private int	_memoryCacheMaxSize;
    /// <summary>
    /// Running total of size over the entries held in memory; trimming starts once it reaches
    /// _memoryCacheMaxSize.
    /// </summary>
    private int _memoryCacheSize;

    /// <summary>
    /// The flag is static, so all instances share it; the parameterless constructor resets it and
    /// InitCache sets it.
    /// </summary>
    private static bool _installed;
    
    private Dictionary<string, URLCacheMemoryInfo>	_memoryCache;
    private PriorityQueue<URLCacheMemoryInfo>		_lruMemoryCache;
    

    public URLCache() {
        _installed = false;
        _memoryCacheSize = 0;
        _memoryCache = null;
        _lruMemoryCache = null;
    }
    
    public URLCache(int maxCacheSizeInMemory, string cacheTag, URLStorageProvider storage) {
        InitCache(maxCacheSizeInMemory, cacheTag, storage);
    }

    public void InitCache(int maxCacheSizeInMemory, string cacheTag, URLStorageProvider storage) {

        _memoryCacheMaxSize = maxCacheSizeInMemory;
        _storageStrategy = storage;

        _tag = cacheTag;
        _memoryCache = new Dictionary<string, URLCacheMemoryInfo>(1024);
        _lruMemoryCache = new PriorityQueue<URLCacheMemoryInfo>(1024);
        
        _installed = true;

        if(_storageStrategy != null) {
            _storageStrategy.initialize();    
        }
    }

    /// <summary>
    /// Empties only the memory tier and leaves storage contents and the installed flag untouched.
    /// </summary>
    public void Clear() {
        if(_memoryCache != null) {
            _memoryCache.Clear();
        }

        if(_lruMemoryCache != null) {
            _lruMemoryCache.Clear();
        }
        _memoryCacheSize = 0;
    }

    public string tag {
        get {
            return _tag;
        }
    }
    
    public bool installed {
        get { return _installed;}
    }

    /// <summary>
    /// Memory is checked first, then storage; a storage hit is cached in memory under the hashed
    /// key before trimming.
    /// </summary>
    public URLCacheMemoryInfo GetCachedDataForRequest(string URL) {
        string urlKey = GetKey(URL);
        URLCacheMemoryInfo info = GetCachedDataFromMemory(urlKey, URL);
        
        // An expired or mismatched memory entry also falls through to storage. The object returned
        // is the provider's, and a separate entry is created in memory.
        if(info == null && _storageStrategy != null) {
            info = _storageStrategy.getCachedRequest(urlKey, URL);
            if(info != null) {
                CacheResponseInMemory(urlKey, URL, info.rawData, info.size, info.expires);
                TrimMemoryUsage();
            }
        }
        
        return info;
    }

    public void CacheRequest(string URL, object requestData, int size, NameValueCollection responseHeader) {
        
        try {
        
            // A null header collection throws here, and the catch below logs it, so nothing is
            // cached.
            DateTime cacheExpire = GetExpireDateFromHeader(responseHeader);
            
            if(cacheExpire == DateTime.MinValue) {
                //Don't cache
                return;
            }
            
            string key = GetKey(URL);
            
            CacheResponseInMemory(key, URL, requestData, size, cacheExpire);

            TrimMemoryUsage();

            // Storage is written after trimming and gets the response whatever trimming removed.
            if(_storageStrategy != null) {
                _storageStrategy.storeRequestForURL(key, URL, requestData, size, cacheExpire);
            }
        } catch(Exception e) {
            Debug.LogException(e);
        }
    }
    
    /// <summary>
    /// Both tiers use this hash as their key, so realURL is stored to tell apart different URLs
    /// that share a key.
    /// </summary>
    private string GetKey(string URL) {
        return SecurityUtils.MD5(URL);
    }

    private URLCacheMemoryInfo GetCachedDataFromMemory(string urlKey, string URL) {
        if(_memoryCache.ContainsKey(urlKey)) {
            URLCacheMemoryInfo urlInfo = _memoryCache[urlKey];
            DateTime utcNow = DateTime.UtcNow;

            // A matching key whose stored URL differs counts as a miss.
            if(urlInfo.realURL != URL) {
                //It's wrong file!!
                return null;
            }

            // Expired entries are not removed here and stay counted until trimming or an
            // overwrite.
            if(utcNow < urlInfo.expires) {
                return urlInfo;
            }
            
            return null;
        }
        return null;
    }
    
    private int ParseMaxAgeControlHeader(string controlHeader) {
        // Everything after the first '=' is parsed: 'max-age=600' gives 600, and a missing '=' or
        // non-numeric text gives 0.
        int subEqPos = controlHeader.IndexOf('=');
        if(subEqPos >=0) {
            string maxAge = controlHeader.Substring(subEqPos+1);
            int result = 0;

            if(int.TryParse(maxAge, out result)) {
                return result;
            }
        }

        return 0;
    }
    
    private DateTime ParseHTTPDate(string dateHeader) {
        DateTime result;

        if(DateTime.TryParse(dateHeader, out result)) {
            return result;
        }
        
        return DateTime.MinValue;
    }
    
    private DateTime GetExpireDateFromHeader(NameValueCollection responseHeader) {

        // Any ETag turns off caching before Cache-Control is read.
        string value = responseHeader.Get("ETAG");

        if(!string.IsNullOrEmpty(value)) {
            return DateTime.MinValue;
        }
            
        value = responseHeader.Get("CACHE-CONTROL");

        if(!string.IsNullOrEmpty(value)) {

            string[] splitControl = value.Split(',');

            // Directives are checked in order. For 'public, max-age=300', 'public' is skipped and
            // the result is now plus 300 seconds; a 'no-' directive after an accepted max-age is
            // never reached.
            foreach(string  sControl in splitControl){
                string control = sControl.Trim();

                if(control.StartsWith("no-")) {
                    //This is not cacheable
                    return DateTime.MinValue;
                }

                if(control.StartsWith("max-age")) {
                    int maxAge = ParseMaxAgeControlHeader(control);

                    // A negative max-age is ignored and the loop goes on. max-age=0 gives an
                    // expiry of now, which the memory lookup already treats as expired.
                    if(maxAge >= 0) {
                        return DateTime.UtcNow.AddSeconds(maxAge);
                    }
                }
            }
        }
            
        value = responseHeader.Get("EXPIRES");

        if(!string.IsNullOrEmpty(value)) {
            // An Expires value that cannot be parsed gives DateTime.MinValue, which also means do
            // not cache.
            return ParseHTTPDate(value);
        }

        return DateTime.MinValue;
    }
    
    private void TrimMemoryUsage() {
        if(_memoryCacheSize < _memoryCacheMaxSize) {
            return;
        }

        // With a maximum of 900 the target is 600, and entries are dequeued and dropped until the
        // total is at most 600 or the queue is empty.
        int targetSize		= _memoryCacheMaxSize * 2 / 3;

        while( _lruMemoryCache.Count > 0 && _memoryCacheSize > targetSize) {
            URLCacheMemoryInfo toRemove = _lruMemoryCache.Dequeue();

            _memoryCache.Remove(GetKey(toRemove.realURL));
            _memoryCacheSize -= toRemove.size;
        }

        if(_memoryCacheSize < 0) {
            _memoryCacheSize = 0;
        }
    }

    private void CacheResponseInMemory(string key, string URL, object requestData, int size, DateTime cacheExpire) {
        // A new key adds the same object to both the dictionary and the priority queue.
        if(!_memoryCache.ContainsKey(key)) {
            URLCacheMemoryInfo urlInfo = new URLCacheMemoryInfo();
            urlInfo.realURL = URL;
            urlInfo.rawData = requestData;
            urlInfo.size = size;
            urlInfo.lastAccessTime = DateTime.UtcNow;
            urlInfo.expires = cacheExpire;
            _memoryCache.Add(key, urlInfo);
            _lruMemoryCache.Enqueue(urlInfo);

            _memoryCacheSize += size;
        } else {

            // An existing entry is updated in place and not enqueued again: replacing size 200
            // with 350 raises the total by 150.
            URLCacheMemoryInfo existingInfo = _memoryCache[key];

            _memoryCacheSize -= existingInfo.size;

            _memoryCacheSize += size;


            existingInfo.rawData = requestData;
            existingInfo.size = size;
            existingInfo.realURL = URL;
            existingInfo.lastAccessTime = DateTime.UtcNow;
            existingInfo.expires = cacheExpire;
        }
    }
}
