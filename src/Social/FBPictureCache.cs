using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Facebook profile pictures by user id: each is loaded once and handed to every FbPicture showing
/// that user. A load that gives nothing is not kept, and its waiters get the blank placeholder.
/// </summary>
public class FBPictureCache
{
	public const int PictureSize = 100;

	public static readonly Texture2D Placeholder = new Texture2D { name = "fb_placeholder", width = PictureSize, height = PictureSize };

	class Request
	{
		public IPictureLoader loader;
		public Action<string, Texture2D> listeners;
	}

	readonly PictureLoaderFactory factory = new FbPictureLoaderFactory();
	readonly Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
	readonly Dictionary<string, Request> loading = new Dictionary<string, Request>();

	public void GetPicture(string fbUserId, Action<string, Texture2D> onLoaded)
	{
		Texture2D picture;
		if (pictures.TryGetValue(fbUserId, out picture)) {
			onLoaded(fbUserId, picture);
			return;
		}

		Request request;
		if (!loading.TryGetValue(fbUserId, out request)) {
			request = new Request();
			request.loader = factory.create(FBUtils.GetPictureURL(fbUserId, true, "square", PictureSize, PictureSize));
			loading.Add(fbUserId, request);
			request.loader.Load();
		}
		request.listeners += onLoaded;
		UpdateState();
	}

	/// <summary>
	/// Hands the finished loads to their waiters.
	/// </summary>
	public void UpdateState()
	{
		List<string> finished = null;
		foreach (KeyValuePair<string, Request> pair in loading) {
			if (pair.Value.loader.isDone) {
				if (finished == null)
					finished = new List<string>();
				finished.Add(pair.Key);
			}
		}
		if (finished == null)
			return;

		foreach (string id in finished) {
			Request request = loading[id];
			loading.Remove(id);
			Texture2D picture = request.loader.picture;
			if (picture != null)
				pictures[id] = picture;
			if (request.listeners != null)
				request.listeners(id, picture != null ? picture : Placeholder);
		}
	}
}
