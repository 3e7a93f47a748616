using UnityEngine;

/// <summary>
/// Loads a Facebook profile picture from its Graph picture path. No picture art ships with the game,
/// so a load ends with no picture and the cache shows the blank placeholder.
/// </summary>
public class FbPictureLoader : IPictureLoader
{
	bool done;

	public FbPictureLoader()
	{
	}

	public FbPictureLoader(string imageURL)
	{
		url = imageURL;
	}

	public string url { get; private set; }

	public bool isDone
	{
		get { return done; }
	}

	public Texture2D picture
	{
		get { return null; }
	}

	public void Load()
	{
		done = true;
	}
}
