/*
 * Lists the interface languages, each with a language code, an optional region code and a name
 * written in that language, all in arrays ordered like Values. convertLanguageToInt picks the best
 * entry for a language and region pair.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuLanguage
//=====================================
internal static class MenuLanguage
{
	public const int kNumValues = 24;

	public static int convertValueToInt(Values value)
	{
		return (int) value;
	}

	public static Values convertIntToValue(int value)
	{
		if ((value < 0) || (value >= kNumValues))
		{
			return Values.numValues;
		}
		return (Values) value;
	}

	/// <summary>
	/// Returns an exact language-and-region match, otherwise the first entry with that language,
	/// otherwise kNumValues (24). For example, ("zh", "TW") skips index 22 because its region is
	/// "CN" and returns 23. ("zh", "HK") returns 22, and ("en", "US") returns 5. A null or empty
	/// region returns the first language match at once, and a null languageCode throws.
	/// </summary>
	public static int convertLanguageToInt(String languageCode, String regionCode)
	{
		int firstMatch = kNumValues;
		for (int i = 0; i < kNumValues; i++)
		{
			if (languageCode.Equals(kLanguageCodes[i]))
			{
				if (firstMatch == kNumValues)
				{
					firstMatch = i;
				}
				if ((regionCode == null) || (regionCode.Length == 0))
				{
					return i;
				}
				if (regionCode.Equals(kLangRegionCodes[i]))
				{
					return i;
				}
			}
		}

		return firstMatch;
	}

	public enum Values
	{
		Arabic,
		Bengali,
		Czech,
		German,
		Greek,
		English,
		Spanish,
		Persian,
		French,
		Hebrew,
		Hindi,
		Indonesian,
		Italian,
		Japanese,
		Korean,
		Dutch,
		Polish,
		Portuguese,
		Russian,
		Thai,
		Turkish,
		Vietnamese,
		ChineseSimplified,
		ChineseTraditional,
		numValues
	}

	// The order corresponds to the Values enum.
	public static readonly String[] kLanguageCodes = {
		"ar", "bn", "cs", "de", "el", "en", "es", "fa", "fr", "he",
		"hi", "id", "it", "ja", "ko", "nl", "pl", "pt", "ru", "th",
		"tr", "vi", "zh", "zh"
	};

	/// <summary>
	/// Only the two Chinese entries carry a region, so region codes matter only when one language
	/// has more than one entry.
	/// </summary>
	public static readonly String[] kLangRegionCodes = {
		"", "", "", "", "", "", "", "", "", "",
		"", "", "", "", "", "", "", "", "", "",
		"", "", "CN", "TW"
	};

	/// <summary>
	/// Names are written in each language itself and are not passed through the localizer.
	/// </summary>
	public static readonly String[] kLanguageNames = {
		"العربية", "বাংলা", "Čeština", "Deutsch", "Ελληνικά", "English",
		"Español", "فارسی", "Français", "עברית", "हिन्दी", "Indonesian",
		"Italiano", "日本語", "한국어", "Nederlands", "Polski", "Português",
		"Русский", "ไทย", "Türkçe", "Việt", "中文（简体）", "中文 (繁體)"
	};

	/// <summary>
	/// Sized to the 24 languages; nothing in this class fills it.
	/// </summary>
	public static readonly String[] localNames = new String[24];
}	// MenuLanguage

}
