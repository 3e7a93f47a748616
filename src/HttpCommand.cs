using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Text;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

/// <summary>
/// Lifecycle: Initialize starts the async request, Execute is polled until the thread-pool
/// callbacks clear _pending, then Done or Reset closes the response and drops both objects.
/// </summary>
public class HttpCommand : AsyncCommand
{
	// should we call this url (shoudl be SSL)
	private bool _ssl;
	
	// the url of the request
	private string _path;
	
	// the url of the request with args appended if GET
	private string _relativeURL;

	// GET or POST
	private HttpVerb _method;

	// type and encoding of the request
	private HttpContentType _contentType;

	// the type the reqeust expects back
	private HttpContentType _responseType;
	
	// args added to the request
	private SortedList<string, string> _query;

	// cached data
	private URLCacheMemoryInfo _cachedData;

	// did we fetch this from cache
	private bool		_fromCache;
	
	protected bool		_initialized;
	
	// should we include the session signature
	protected bool		_addSignature;

	// this is the request body (POST only)
	private byte[]		_body;
	
	// http request object
	private HttpWebRequest	_webRequest;
	
	// http response object
	private WebResponse		_webResponse;
	
	// This is the raw text data the http request returned
	private string			_textData;

	// This is the raw binary data the http request returned
	private byte[]			_binaryData;
	
	// If we're talking to the server
	private int				_pending;	
	
	/// <summary>
	/// Http Call with no url path (subclass sets path)
	/// </summary>
	public HttpCommand(HttpVerb method, bool use_signature = false)
	{
		Init(method, null, use_signature);
	}

	/// <summary>
	/// Http Call with API url path
	/// </summary>
	public HttpCommand(HttpVerb method, string path, bool use_signature = false)
	{
		Init(method, path, use_signature);
	}
	
	/// <summary>
	/// HTTP response type - what the server will send back
	/// </summary>
	public HttpContentType responseType {
		get { return _responseType; }
		set { _responseType = value; }
	}

	/// <summary>
	/// Content type of the request - how we encode the data - default (form encode)
	/// </summary>
	public HttpContentType contentType {
		get { return _contentType; }
		set { _contentType = value; }
	}

	/// <summary>
	/// This is the HTTP call type - GET or POST here
	/// </summary>
	public HttpVerb Method {
		get { return _method; }
		set { _method = value; }
	}

	/// <summary>
	/// This is the url the command points to sub relative to API root
	/// </summary>
	public string Path 
	{
		get {return _path;}
		set {_path = value;}
	}

	//////////////////////////////
	// RESULTS
	//////////////////////////////
	
	/// <summary>
	/// This is the request url relative (without server URL)
	/// </summary>
	public string RelativeUrl
	{
		get {return _relativeURL;}
	}

	/// <summary>
	/// Was this reuqest fulfilled by the local cache.
	/// </summary>
	public bool IsFromCache
	{ 
		get { return _fromCache; }
	}
	
	/// <summary>
	/// Get a request header that was sent to the server
	/// </summary>
	public string GetRequestHeader(string key)
	{
		// _webRequest is null before Initialize and after Done or Reset, so this is only usable in
		// between.
		return _webRequest.Headers.Get(key) ;
	}

	/// <summary>
	/// Get a resonse 
	/// </summary>
	public string GetResponseHeaders(string key)
	{
		// _webResponse is null after a failed request, Done or Reset, and this assumes an
		// HttpWebResponse.
		HttpWebResponse httpResponse = _webResponse as HttpWebResponse;
		return httpResponse.Headers.Get(key);
	}

	/// <summary>
	/// Get an argument from the http request
	/// </summary>
	public string GetArg(string key)
	{
		// The SortedList indexer throws KeyNotFoundException for a key that was never set.
		return _query[key];
	}

	/// <summary>
	/// Set a named argument on the http request
	/// </summary>
	public void SetArg(string key, string val)
	{
		// A repeated key replaces its earlier value.
		_query[key] = val;
	}

	/// <summary>
	/// Set a numerical argument on the http request
	/// </summary>
	public void SetArg(string key, long val)
	{
		_query[key] = val.ToString();
	}

	/// <summary>
	/// Set a numerical argument on the http request
	/// </summary>
	public void SetArg(string key, ulong val)
	{
		_query[key] = val.ToString();
	}

	/// <summary>
	/// Set a numerical argument on the http request
	/// </summary>
	public void SetArg(string key, int val)
	{
		_query[key] = val.ToString();
	}

	/// <summary>
	/// Set a boolean argument on the http request
	/// </summary>
	public void SetArg(string key, bool val)
	{
		// bool.ToString sends "True" or "False" with a capital letter.
		_query[key] = val.ToString();
	}

	/// <summary>
	/// Sets an argument that is a list of items in a , deliminted list
	/// </summary>
	public void SetArg(string key, System.Collections.IEnumerable array)
	{
		// Items are joined with commas, e.g. {1, 2, 3} gives "1,2,3". An empty sequence sets
		// nothing and keeps any earlier value for the key.
		StringBuilder sb = new StringBuilder(4096);

		foreach(var obj in array)
		{
			sb.Append(obj.ToString());
			sb.Append(',');
		}

		if(sb.Length > 0)
		{
			sb.Remove(sb.Length - 1, 1);
			_query[key] = sb.ToString();
		}
	}
	
	/// <summary>
	/// Convert this command to a string format mostly for debug info
	/// </summary>
	public override string ToString ()
	{
		return string.Format (_path);
	}
	
	/// <summary>
	/// Creates the HTTP Web request returning false on exception.  See Reset()
	/// </summary>
	public override void Initialize(ChallengeClient client)
	{
		base.Initialize (client);
		// Per-run state is cleared first so the same command can be initialized again.
		_initialized = true;
		_fromCache = false;
		_result = null;
	    _body = null;
		_webResponse = null;

		// build the query string (for GET or POST)
		string query = HttpUtility.BuildQuery(_query);

		// do we check the cache for this request standard appened url (used for cache lookups)
		if(_method == HttpVerb.Get)
		{
			// Only GET carries its arguments in the URL, so the cache key includes them. POST URLs
			// leave them out.
			_relativeURL = HttpUtility.ApiURL (this, query);
		} else {
			_relativeURL = HttpUtility.ApiURL (this, null);
		}

		// Offline fails with -100 before any request exists; _pending stays 0, so the next Execute
		// finishes at once.
		if(!Reachability.hasInternetConnection() == true)
		{
			NoConnectionError();
			return;
		}

		// as a POST the query is the body
		if (Method == HttpVerb.Post)
		{
			// The POST body is the same query string that is signed, encoded as UTF-8.
			_body = System.Text.Encoding.UTF8.GetBytes(query);
		} 

		// setup the web request
		CreateRequest(_method, query);
		
		// setup cache headers and if not in cache return true
		if (Method == HttpVerb.Get)
		{
			// With a cached entry the request becomes conditional; a 304 or 204 reply is then
			// answered from the cache in HandleResult.
			_cachedData = _client.cache.GetCachedDataForRequest(_relativeURL);
			if(_cachedData != null)
			{
				_webRequest.IfModifiedSince = _cachedData.lastAccessTime;
			}
		}

		//
		// This is a little odd, but do not read write anything from/to
		// webRequest as it's in a thread and does not guarntee a return time
		//
		
		// flip the pending bit on as we're about to thread
		_pending = 1;
		
		// The wait handle gets a timeout of _timeout seconds, converted to milliseconds. On expiry
		// TimeoutCallback aborts the request, which the callbacks report as 408.
		try
		{
			//
			// setup the correct thread request for the command
			// when this is done it'll clear the _pending bit so Execute will complete
			//
			
			IAsyncResult ar = null;
			
			// With a body, the stream is written first and AsyncWriteCallback then asks for the
			// response.
			if (_body != null)
			{
				ar = _webRequest.BeginGetRequestStream(new AsyncCallback (AsyncWriteCallback), this);
			} else {
				ar = _webRequest.BeginGetResponse(new AsyncCallback (AsyncResponseCallback), this);
			}
			
			//
			// Register the timeout callback for the read or write
			//
			ThreadPool.RegisterWaitForSingleObject (ar.AsyncWaitHandle, 
			                                        new WaitOrTimerCallback (TimeoutCallback), this, (int) _timeout * 1000, true);
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);

			// setup the error codes
			DbgUtil.Error ("Cannon start web request");
			// A request that cannot start reports 500 and clears _pending so Execute returns false
			// on the next poll.
			Status = 500;
			ErrNo = 500;
			
			// no pending req
			_pending = 0;
		}
	}

	/// <summary>
	/// After Initialize true - we'll call execute until we get a result (true == not done; false == done)
	/// </summary>
	public override bool Execute()
	{
		// wait for the thread callback if we have made it here
		if (_pending == 1)
		{
			return true;
		}

		// On failure the callbacks leave _webResponse null and have already set Status and ErrNo,
		// so HandleResult is skipped.
		HttpWebResponse httpResponse = _webResponse as HttpWebResponse;

		// handle the result and free up any resources
		if (httpResponse != null)
		{
			HandleResult(httpResponse);
		}

		return false;
	}
	
	/// <summary>
	/// After Execute returns false this is called
	/// </summary>
	public override void Done()
	{
		base.Done ();
		
		_initialized = false;

		//
		// We need to stay around for result to be called so in destructor cleanup the
		// reqeust and response.  We need this because there might be no registered result
		// handler
		//

		if (_webResponse != null)
		{
			// The response is only closed here or in Reset, which keeps headers readable until the
			// command finishes.
			_webResponse.Close ();
		}
				
		_webRequest = null;
		_webResponse = null;
		
		// no more request pending
		_pending = 0;
	}
	
	/// <summary>
	/// If we have aborted this request this is called to cleanup - we will not call Done()
	/// </summary>
	public override void Reset()
	{
		// Used instead of Done after an abort; it releases the same objects.
		base.Reset();
		
		// cleanup up the web request objects
		if(_webResponse != null)
		{
			_webResponse.Close ();
		}

		_webRequest = null;
		_webResponse = null;
		
		_initialized = false;

		// no more request pending
		_pending = 0;
	}

	/////////////////////////////////////////
	// PRIVATE
	/////////////////////////////////////////

	private void Init(HttpVerb method, string path, bool use_signature)
	{
		// Defaults: plain http, a form-encoded request and a text response.
		_ssl = false;
		_path = path;
		_contentType = HttpContentType.Form;
		_responseType = HttpContentType.Text;
		_method = method;
		_query = new SortedList<string, string>();
		_initialized = false;
		_fromCache = false;
		_pending = 0;
		_addSignature = use_signature;
	}

	private void ParseHeaders(HttpWebResponse httpResponse)
	{
		// parse the server time request header
		string serverTime = httpResponse.GetResponseHeader("DATE");
		// A missing DATE header leaves the server time at DateTime.MinValue. A present one is read
		// as UTC.
		if (!String.IsNullOrEmpty(serverTime))
		{
			//Fri, 07 Sep 2012 23:34:16 GMT
			_serverTime = DateTime.ParseExact(serverTime, "ddd, dd MMM yyyy HH:mm:ss GMT", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal);
		} else {
			_serverTime = DateTime.MinValue;
		}

		// parse the session if any - if it's there and not set we update it after login
		string sessionToken = httpResponse.GetResponseHeader("X-SESSION-TOKEN");
		if (!String.IsNullOrEmpty(sessionToken))
		{
			// An empty or missing token header keeps the client's current token.
			_client.Token = sessionToken;
		}
	}
	
	/// <summary>
	/// -100 in both codes marks "no connection"; connect and DNS failures use the same values.
	/// </summary>
	protected void NoConnectionError()
	{	
		// setup the error codes
		ErrNo = -100;
		Status = -100;
	}
	
	private void HandleResult(HttpWebResponse httpReponse)
	{
		// 304 and 204 are served from the cached entry. With no entry the command is still marked
		// as from cache, and _result stays null from Initialize.
		if (httpReponse.StatusCode == HttpStatusCode.NotModified || httpReponse.StatusCode == HttpStatusCode.NoContent)
		{
			Status = (int)httpReponse.StatusCode;

			if (_cachedData != null)
			{
				if(_responseType == HttpContentType.Binary)
				{
					SetBinaryData(_cachedData.rawData as byte[]);
				} else {
					SetTextData(_cachedData.rawData as string);
				}

				// A cached entry is used once per run.
				_cachedData = null;
			}
			
			_fromCache = true;
			
		} else
		if (httpReponse.StatusCode == HttpStatusCode.OK)
		{
			// common response headers we need to get
			ParseHeaders(httpReponse);
			
			// this is a 200 from the server so clear the error so we know where we want
			Status = 0;

			try
			{
				// An empty body is neither cached nor stored, so _result stays null with Status 0.
				if (_responseType != HttpContentType.Binary)
				{
					if(_textData != null && _textData.Length > 0)
					{	
						SetTextData(_textData);

						if(_client.cache != null)
						{
							_client.cache.CacheRequest(_relativeURL, _textData, _textData.Length, _webResponse.Headers);
						}
					}
				} else {
					if(_binaryData != null && _binaryData.Length > 0)
					{
						SetBinaryData(_binaryData);

						if(_client.cache != null)
						{
							_client.cache.CacheRequest(_relativeURL, _binaryData, _binaryData.Length, _webResponse.Headers);
						}
					}
				}
			}
			catch(NullReferenceException nullrefex)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.NULL, "ERROR:INVALID_SERVER_DATA");
				Debug.LogException(nullrefex);
				Status = 500;
				ErrNo = 500;
			}
			catch(Exception ex)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.NULL, "ERROR:BAD_RESPONSE");
				Debug.LogException(ex);
				Status = 500;
				ErrNo = 500;
			}
		} else {
			WebStatusToErrorCode(httpReponse);
		}
	}
	
	private void CreateRequest(HttpVerb verb, string query)
	{	
		string full_url;
		
		if(_ssl)
		{
			full_url = "https://" + _client.ServerUrl + _relativeURL;
		} else {
			full_url = "http://" + _client.ServerUrl + _relativeURL;		
		}
		
		// create the request object
		_webRequest = WebRequest.Create(full_url) as HttpWebRequest;
		// Redirects are not followed, and each connection is used for one request only.
		_webRequest.AllowAutoRedirect = false;
		_webRequest.KeepAlive = false;
		_webRequest.Pipelined = false;
		
		// the content type we're sending the request - always form
		_webRequest.ContentType = HttpUtility.ContentTypeToWeb(HttpContentType.Form);
		
		// compression is only for 3.5
		_webRequest.AutomaticDecompression = DecompressionMethods.None;

        if (_responseType == HttpContentType.Binary)
        {
            // Every non-binary response type asks for JSON.
            _webRequest.Accept = HttpUtility.ContentTypeToWeb(HttpContentType.Binary);
        }
        else
        {
            _webRequest.Accept = HttpUtility.ContentTypeToWeb(HttpContentType.Json);
        }

		// set the http verb 
		_webRequest.Method = HttpUtility.GetMethodName(verb);

		// the common header arguments
		_webRequest.Headers.Add("X-Date", DateTimeUtils.Ticks(_client.UtcNow()).ToString());
		_webRequest.Headers.Add("X-Platform", PlatformUtils.CurrentPlatformName());
		_webRequest.Headers.Add("X-Version", _client.Config.VERSION);
		_webRequest.Headers.Add("X-Verint", _client.Config.GetVersionInt().ToString());
		_webRequest.Headers.Add("X-Build", _client.Config.BUILD.ToString());

		if(Application.isEditor)
		{
			// Any non-editor platform other than Android reports itself as iOS.
			_webRequest.UserAgent = "UnityEditor";
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			_webRequest.UserAgent = "ZALRINEX Android - "+SystemInfo.deviceModel;
		}
		else
		{
			_webRequest.UserAgent = "ZALRINEX iOS - "+SystemInfo.deviceModel;
		}

		// add signature to all requests
		if(_addSignature)
		{
			// The signature is built from the same query string that is sent in the URL or body.
			String signature = HttpUtility.BuildSignature(this, query);
			_webRequest.Headers.Add("X-Signature", signature);
		}
		
		// if we have a session do that too
		if (String.IsNullOrEmpty(_client.Token) == false)
		{
			_webRequest.Headers.Add("X-Session-Token", _client.Token);
		}

		// disable any 100 messages
		ServicePointManager.Expect100Continue = false;
	}
	
	private void WebStatusToErrorCode(HttpWebResponse httpResponse)
	{
		// A WebException without an HTTP response has no status code to map, so it is reported as
		// Status -100 and ErrNo 503.
		if (httpResponse == null)
		{
			Status = -100;
			ErrNo = 503;
		}
		else
		{
			// make to map web errors to API errors (for now's it simple but we might want more granular error handling)
			Status = 500;

			// Example mappings, all with Status 500: 503 gives 503, 408 or 504 gives 408, and 404
			// gives 404.
			if (httpResponse.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
			{
				ErrNo = 503;
			} else	
			if (httpResponse.StatusCode == System.Net.HttpStatusCode.RequestTimeout ||
				httpResponse.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
			{
				ErrNo = 408;
			}
			else
			{
				ErrNo = (int)httpResponse.StatusCode;
			}
		}
	}
	
	private void RequestTimeout()
	{
		// Also used for cancelled requests, because TimeoutCallback ends a timed-out request by
		// aborting it.
		Status = -100;
		ErrNo = 408;
	}
	
	protected virtual void SetTextData(string data)
	{
		// trump the last result with the raw text data
		_result = data;
	}
	
	protected virtual void SetBinaryData(byte[] data)
	{
		// trump the last result with the raw binary data
		_result = data;
	}
	
	private static string ReadTextData(Stream responseStream)
	{
		StringBuilder sb = new StringBuilder();
		byte[] buf = new byte[1024];
		
		int count = responseStream.Read(buf, 0, 1024);
		while( count > 0 )
		{
			sb.Append( System.Text.Encoding.UTF8.GetString( buf, 0, count ) );                 
			count = responseStream.Read(buf, 0, 1024);
		}
		return sb.ToString();
	}

	private static byte[] ReadBynaryData(Stream stream)
	{
		byte[] buf = new byte[1024];
		byte[] bytes = null;
		
		// Reads until Read returns 0, so the whole body is held in memory.
		using (MemoryStream ms = new MemoryStream())
		{
			int count = stream.Read(buf, 0, 1024);
			while( count > 0 )
			{
				ms.Write(buf, 0, count);
				count = stream.Read(buf, 0, 1024);
			}
			
			bytes = ms.ToArray ();
		}

		return bytes;
	}
	
	private static void TimeoutCallback(object state, bool timedOut)
	{
		// Fires once, only when the wait expires. Abort makes the pending End call throw a
		// RequestCanceled WebException.
		if (timedOut)
		{
			HttpCommand command = state as HttpCommand;
			if (command != null && command._webRequest != null)
			{
				command._webRequest.Abort ();
			}
		}
	}
	
	private static void AsyncWriteCallback(IAsyncResult ar)
	{
		HttpCommand command = ar.AsyncState as HttpCommand;
		
		try
		{
			// get the request stream
			using (Stream requestData = command._webRequest.EndGetRequestStream (ar))
			{
				requestData.Write (command._body, 0, command._body.Length);
				
				// BUG       after this you cannot call Abort()
				command._body = null;
			}
			
			// after the write we now want the response
			IAsyncResult responseResult = command._webRequest.BeginGetResponse (new AsyncCallback (AsyncResponseCallback), command);
			// The response phase gets its own full timeout, so a POST can wait up to twice
			// _timeout.
			ThreadPool.RegisterWaitForSingleObject (responseResult.AsyncWaitHandle, 
			                                        new WaitOrTimerCallback (TimeoutCallback), command, (int) command._timeout * 1000, true);
		}
		catch (WebException ex)
		{
			if(ex.Status == WebExceptionStatus.Timeout)
			{
				DbgUtil.Warning ("Write Request Timeout");
				command.RequestTimeout ();
			}
			else
			if(ex.Status == WebExceptionStatus.RequestCanceled)
			{
				DbgUtil.Warning ("Write Request Aborted");
				command.RequestTimeout ();
			}
			else
			{
				DbgUtil.Error ("Unable to write");
				command.Status = 500;
				command.ErrNo = 500;
			}
			
			// Only a failed write clears _pending here. On success it stays 1 until
			// AsyncResponseCallback finishes.
			Interlocked.CompareExchange (ref command._pending, 0, 1);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			command.Status = 500;
			command.ErrNo = 500;
			
			Interlocked.CompareExchange (ref command._pending, 0, 1);
		}
	}
	
	private static void AsyncResponseCallback(IAsyncResult ar)
	{
		HttpCommand command = ar.AsyncState as HttpCommand;
		
		try
		{
			// _webResponse is set before the body is read; the general catch nulls it so Execute
			// skips HandleResult.
			command._webResponse = command._webRequest.EndGetResponse(ar);
			
			Stream response_stream = command._webResponse.GetResponseStream();
			if(response_stream != null)
			{
				if(command._responseType == HttpContentType.Text || command._responseType == HttpContentType.Json)
				{
					command._textData = ReadTextData(response_stream);
				} else {
					command._binaryData = ReadBynaryData(response_stream);
				}
			}
		}
		catch(WebException ex)
		{					
			if(ex.Status == WebExceptionStatus.Timeout)
			{
				if (command.Method == HttpVerb.Get)
				{
					DbgUtil.Warning("GET Request Timeout");
                }
				else
				{
					DbgUtil.Warning("POST Request Timeout");
                }
				
				// Timeouts and cancellations are both reported as Status -100 with ErrNo 408.
				command.RequestTimeout ();
			}
			else
			if(ex.Status == WebExceptionStatus.RequestCanceled)
			{	
				if (command.Method == HttpVerb.Get)
                {
                    DbgUtil.Warning("GET Request Cancelled");
                }
                else
                {
                    DbgUtil.Warning("POST Request Cancelled");
                }
				
				command.RequestTimeout ();
			} 
			else
			if(ex.Status == WebExceptionStatus.ConnectFailure)
			{
				DbgUtil.Error ("Unable to contact server (connect failure)");
                command.Status = -100;
				command.ErrNo = -100;
			}
			else
			if(ex.Status == WebExceptionStatus.NameResolutionFailure)
			{
				DbgUtil.Error ("Unable to resolve hostname");
                command.Status = -100;
				command.ErrNo = -100;
			}
			else
			{
				DbgUtil.Error ("WebException: {0}", ex.Message);
                command.WebStatusToErrorCode (ex.Response as HttpWebResponse);
			}
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);
			command.Status = 500;
			command.ErrNo = 500;
            command._webResponse = null;
        }
		
		// Cleared last, after _textData or _binaryData is written, so Execute never sees _pending
		// at 0 before the data is there.
		Interlocked.CompareExchange (ref command._pending, 0, 1);
	}
}
