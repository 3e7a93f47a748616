using UnityEngine;

/// <summary>
/// Loads one picture; picture stays null when the load gave nothing.
/// </summary>
public interface IPictureLoader
{
	bool isDone { get; }
	Texture2D picture { get; }
	void Load();
}
