/*
 * Lists the entries of the settings menu with their stored identifiers and localized names, and
 * converts between enum values, ints and identifiers.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuSettings
//=====================================
internal static class MenuSettings
{
	public const int kNumValues = 6;

	public static int convertValueToInt(Values value)
	{
		return (int) value;
	}

	/// <summary>
	/// Out-of-range ints map to numValues.
	/// </summary>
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
	/// Fills localNames in enum order; entries stay null until this runs.
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.viewMetadataUI] = localizer.translate("Metadata");
		localNames[(int) Values.view360UI] = localizer.translate("360-degree panorama");
		localNames[(int) Values.animation] = localizer.translate("Animation");
		localNames[(int) Values.background] = localizer.translate("Background");
		localNames[(int) Values.splitScreen] = localizer.translate("Split screen");
		localNames[(int) Values.language] = localizer.translate("Language");
	}

	public enum Values {
		viewMetadataUI,
		view360UI,
		animation,
		background,
		splitScreen,
		language,
		numValues
	}

	/// <summary>
	/// Same order as Values, with the extra last entry matching numValues.
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"metadata", "view360", "animation", "background", "split_screen", "language", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
};	// MenuSettings

}
