/*
 * Lists the rotation and flip choices with their stored identifiers, localized names and rotation
 * angles in degrees, all in arrays indexed by the enum's integer value.
 */
using System;

namespace App.Menus {

//=====================================
// MenuRotation
//=====================================
internal static class MenuRotation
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
	/// The divider is stored as "_"; no match returns kNumValues (7).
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
	/// The divider gets a literal "-" and is not translated.
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.normal] = localizer.translate("Normal");
		localNames[(int) Values.clockwise90] = localizer.translate("90° clockwise");
		localNames[(int) Values.counterClockwise90] = localizer.translate("90° counterclockwise");
		localNames[(int) Values.upsideDown] = localizer.translate("180°");
		localNames[(int) Values.divider] = "-";
		localNames[(int) Values.flipHorz] = localizer.translate("Flip horizontally");
		localNames[(int) Values.flipVert] = localizer.translate("Flip vertically");
	}

	public enum Values
	{
		normal,
		clockwise90,
		counterClockwise90,
		upsideDown,
		divider,
		flipHorz,
		flipVert,
		numValues
	}

	public static readonly String[] kIdentifiers = {
		"normal", "clockwise_90", "counter_clockwise_90", "upside_down", "_", "flip_horz", "flip_vert", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];

	/// <summary>
	/// Eight entries, so numValues also has an angle. clockwise90 is -90 and counterClockwise90 is
	/// +90. The divider and both flips have no rotation.
	/// </summary>
	public static readonly double[] kRotationValues = {
		0, -90, 90, 180, 0, 0, 0, 0
	};
}	// MenuRotation

}
