/// <summary>
/// Localised texts: one entry per key, holding the sub-texts of one language.
/// </summary>
public class TextDictHolder
{
	public class Entry
	{
		public string key;
		public string[] texts;

		public Entry(int numLocs)
		{
			texts = new string[numLocs];
		}
	}
}
