/*
 * Lists the print menu entries with their stored identifiers and localized names, and converts
 * between enum values, ints and identifiers. localNames has one slot more than there are entries,
 * and the extra slot holds the label for the print command itself.
 */
using System;

namespace App.Menus {

//=====================================
// MenuPrint
//=====================================
internal static class MenuPrint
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
	/// No match returns kNumValues (7).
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
		localNames[(int) Values.printerSettings] = localizer.translate("Printer settings...");
		localNames[(int) Values.orientation] = localizer.translate("Orientation");
		localNames[(int) Values.pictureSize] = localizer.translate("Picture size");
		localNames[(int) Values.units] = localizer.translate("Units");
		localNames[(int) Values.margins] = localizer.translate("Margins");
		localNames[(int) Values.dpi] = localizer.translate("DPI");
		localNames[(int) Values.exitPrinting] = localizer.translate("Exit printing");
		// Index 7 (kNumValues) is the extra slot, outside the menu values, and holds the "Print"
		// label.
		localNames[kNumValues] = localizer.translate("Print");
	}

	public enum Values
	{
		printerSettings,
		orientation,
		pictureSize,
		units,
		margins,
		dpi,
		exitPrinting,
		numValues
	}

	public static readonly String[] kIdentifiers = {
		"printer_settings", "orientation", "picture_size", "units", "margins", "dpi", "exit_printing", "num_values"
	};

	/// <summary>
	/// Sized kNumValues + 1 to make room for the "Print" label written at index kNumValues.
	/// </summary>
	public static readonly String[] localNames = new String[kNumValues + 1];
}	// MenuPrint

}
