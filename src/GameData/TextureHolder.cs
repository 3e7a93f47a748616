/// <summary>
/// Base of the holders of item textures.
/// </summary>
public class TextureHolder
{
}
