// Stand-in for the Facebook SDK (Facebook.Unity): it initialises, nobody is signed in, and every login or request comes back cancelled.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	/// <summary>
	/// Each answer is posted to PluginLoop and so reaches its callback on a later frame, whatever
	/// the arguments; a null callback gets nothing.
	/// </summary>
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IAppInviteResult : IResult { }

	public interface IAppLinkResult : IResult
	{
		string TargetUrl { get; }
	}

	public interface IGraphResult : IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
		IList<object> ResultList { get; }
	}

	sealed class CancelledResult : ILoginResult, IAppRequestResult, IAppInviteResult, IAppLinkResult, IGraphResult
	{
		public string Error { get { return null; } }
		public bool Cancelled { get { return true; } }
		public string TargetUrl { get { return null; } }
		public IDictionary<string, object> ResultDictionary { get { return null; } }
		public IList<object> ResultList { get { return null; } }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get { return null; } }

		public string UserId { get; private set; }
		public string TokenString { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		/// <summary>
		/// The SDK initialises asynchronously and sets IsInitialized only when it finishes, but
		/// this sets it at once and takes no completion callback.
		/// </summary>
		public static void Init() { IsInitialized = true; }

		public static void ActivateApp() { }

		public static void LogOut() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Answer(callback);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
		{
			Answer(callback);
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback) { Answer(callback); }

		static void Answer<T>(FacebookDelegate<T> callback) where T : IResult
		{
			if (callback == null) return;
			T result = (T)(object)new CancelledResult();
			PluginLoop.Post(() => callback(result));
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				Answer(callback);
			}
		}
	}
}
