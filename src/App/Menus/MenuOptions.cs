/*
 * Lists the entries of the main options menu with their stored identifiers and localized names,
 * and converts between enum values, ints and identifiers.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuOptions
//=====================================
internal static class MenuOptions
{
	public const int kNumValues = 6;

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
	/// No match returns kNumValues (6).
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
	/// Assigns names by a running counter, not by enum value, so the order of these lines must
	/// follow Values. The settings entry is labeled "More".
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		int item = 0;
		localNames[item] = localizer.translate("Help");		item++;
		localNames[item] = localizer.translate("Save as...");	item++;
		localNames[item] = localizer.translate("Print...");	item++;
		localNames[item] = localizer.translate("More");			item++;
		localNames[item] = localizer.translate("Renvevik's apps");	item++;
		localNames[item] = localizer.translate("Quit");
	}

	public enum Values {
		help,
		saveAs,
		print,
		settings,
		otherApps,
		quitApp,
		numValues
	}

	/// <summary>
	/// Same order as Values, with the extra last entry matching numValues.
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"help", "save_as", "print", "settings", "other_apps", "quit", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
};	// MenuOptions

}
