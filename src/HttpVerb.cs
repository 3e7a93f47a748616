/// <summary>
/// The two HTTP methods a request can use: GET or POST.
/// </summary>
public enum HttpVerb
{
	Get,
	Post
}
