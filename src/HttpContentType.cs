/// <summary>
/// Kinds of request body: form fields, JSON, plain text or binary.
/// </summary>
public enum HttpContentType
{
	Form,
	Json,
	Text,
	Binary
}
