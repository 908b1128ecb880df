/*
 * Lists the picture-size choices for printing: fit or fill to the margins, fit or fill to the
 * maximum, and custom, separated by two dividers. Each entry has a stored identifier and a
 * localized name.
 */
using System;

namespace App.Menus {

//=====================================
// MenuPictureSize
//=====================================
internal static class MenuPictureSize
{
	public const int kNumValues = 7;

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
	/// Both dividers are stored as "_", so looking up "_" returns 2, the first divider.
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
	/// The fitInPage and fillPage entries are labeled in terms of a maximum, not a page. Dividers
	/// get a literal "-".
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.fitInMargins] = localizer.translate("Fit within margins");
		localNames[(int) Values.fillMargins] = localizer.translate("Fill to margins");
		localNames[(int) Values.fitInPage] = localizer.translate("Fit within maximum");
		localNames[(int) Values.fillPage] = localizer.translate("Fill to maximum");
		localNames[(int) Values.divider1] = "-";
		localNames[(int) Values.divider2] = "-";
		localNames[(int) Values.custom] = localizer.translate("Custom");
	}

	public enum Values
	{
		fitInMargins,
		fillMargins,
		divider1,
		fitInPage,
		fillPage,
		divider2,
		custom,
		numValues
	}

	/// <summary>
	/// Same order as Values, with "_" for each divider.
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"fit_in_margins", "fill_margins", "_", "fit_in_page", "fill_page", "_", "custom", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
}	// MenuPictureSize

}
