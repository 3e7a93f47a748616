/*
 * Creates FbPictureLoader instances, either empty or bound to an image URL.
 */
using UnityEngine;

public class FbPictureLoaderFactory : PictureLoaderFactory
{
	public IPictureLoader create()
	{
		return new FbPictureLoader();
	}

	public IPictureLoader create( string imageURL )
	{
		return new FbPictureLoader( imageURL );
	}
}
