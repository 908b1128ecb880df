/*
 * Lists the options of the 360-degree view menu with their stored identifiers and localized names,
 * and converts between enum values, ints and identifiers.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuOptions360
//=====================================
internal static class MenuOptions360
{
	public const int kNumValues = 4;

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
	/// No match returns kNumValues (4).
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
		localNames[(int) Values.viewDirection] = localizer.translate("View direction");
		localNames[(int) Values.moveMode] = localizer.translate("Move mode");
		localNames[(int) Values.gridlines] = localizer.translate("Show gridlines while moving");
		localNames[(int) Values.animate] = localizer.translate("Animate");
	}

	public enum Values {
		viewDirection,
		moveMode,
		gridlines,
		animate,
		numValues
	}

	/// <summary>
	/// viewDirection is stored as "view_dir" and moveMode as "move_mode".
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"view_dir", "move_mode", "gridlines", "animate", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
};	// MenuOptions360

}
