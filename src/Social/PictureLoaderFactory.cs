/// <summary>
/// Makes the loaders of a picture source.
/// </summary>
public interface PictureLoaderFactory
{
	IPictureLoader create();
	IPictureLoader create(string imageURL);
}
