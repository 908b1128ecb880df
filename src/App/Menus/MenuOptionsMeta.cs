/*
 * Lists the metadata menu: four tag groups, two dividers, a toggle for unknown tags and a copy
 * command. Each entry has a stored identifier and a localized name.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuOptionsMeta
//=====================================
internal static class MenuOptionsMeta
{
	public const int kNumValues = 8;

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
	/// Both dividers are stored as "_", so looking up "_" always returns 4, the first divider, and
	/// never 6.
	/// </summary>
	public static int convertIdentifierToInt(String identifier)
	{
		for (int i = 0; i < kNumValues; i++)
		{
			if (identifier.Equals(kIdentifiers[i]))
			{
				return i;
			}
		}
		return kNumValues;
	}

	/// <summary>
	/// Dividers get a literal "-" and are not translated.
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.viewEXIF] = localizer.translate("EXIF");
		localNames[(int) Values.viewMaker] = localizer.translate("Maker");
		localNames[(int) Values.viewXMP] = localizer.translate("XMP");
		localNames[(int) Values.viewIPTC] = localizer.translate("IPTC");
		localNames[(int) Values.divider1] = "-";
		localNames[(int) Values.showUnknown] = localizer.translate("Show unknown tags");
		localNames[(int) Values.divider2] = "-";
		localNames[(int) Values.copyText] = localizer.translate("Copy text");
	}

	public enum Values {
		viewEXIF,
		viewMaker,
		viewXMP,
		viewIPTC,
		divider1,
		showUnknown,
		divider2,
		copyText,
		numValues
	}

	/// <summary>
	/// Same order as Values, with "_" for each divider.
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"exif", "maker", "xmp", "iptc", "_", "unknown", "_", "copy", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
};	// MenuOptionsMeta

}
