/*
 * Lists the three move modes for the 360-degree view with their stored identifiers and localized
 * names, and converts between enum values, ints and identifiers.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuMoveMode360
//=====================================
internal static class MenuMoveMode360
{
	public const int kNumValues = 3;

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
	/// No match returns kNumValues (3).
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

	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.normal] = localizer.translate("Normal");
		localNames[(int) Values.unrestricted] = localizer.translate("Unrestricted");
		localNames[(int) Values.combination] = localizer.translate("Combination");
	}

	public enum Values
	{
		normal,
		unrestricted,
		combination,
		numValues
	}

	/// <summary>
	/// unrestricted is stored as "free" and combination as "combo".
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"normal", "free", "combo", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
};	// MenuMoveMode360

}
