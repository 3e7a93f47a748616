/// <summary>
/// Statuses the server answers instead of 0 when a request cannot be done.
/// </summary>
public enum RemoteResult
{
	MARKET_NO_PRODUCT = 2003
}
