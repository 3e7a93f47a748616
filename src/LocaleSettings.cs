using System.Globalization;

/// <summary>
/// The device language, named as the language columns of the text tables are (e.g. "English").
/// </summary>
public static class LocaleSettings
{
	public static string GetCurrentLocale()
	{
		CultureInfo culture = CultureInfo.CurrentUICulture;
		while (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture))
		{
			culture = culture.Parent;
		}
		return culture.EnglishName;
	}
}
