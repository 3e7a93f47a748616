/// <summary>
/// A Facebook app request sent to the user, kept by its request id until handled.
/// </summary>
public class FbAppRequest
{
}
