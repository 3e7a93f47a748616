/// <summary>
/// Implemented by types that fill themselves from parsed JSON data.
/// </summary>
public interface JsonParsable
{
	void ParseFromJSON(object data);
}
