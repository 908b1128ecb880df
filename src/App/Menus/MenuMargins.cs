/*
 * Builds the margin menu: an "Edit margins" item, a divider and eight preset margins. Each
 * preset's size comes from a per-unit table indexed by the menu position. getName formats an
 * entry's label from that table and the document unit.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuMargins
//=====================================
internal static class MenuMargins
{
	public const int kNumValues = 10;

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
	/// Searches the first ten identifiers; no match returns kNumValues (10).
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
	/// menuIndex indexes the tables directly, so it must lie between 0 and 9. The first two
	/// positions return 0, and a unit without a case also returns 0.
	/// </summary>
	public static double getValue(int menuIndex, App.Doc.DocUnits.DocUnit theUnit)
	{
		switch (theUnit)
		{
			case App.Doc.DocUnits.DocUnit.mm:
				return kMarginsMm[menuIndex];
			case App.Doc.DocUnits.DocUnit.cm:
				return kMarginsCm[menuIndex];
			case App.Doc.DocUnits.DocUnit.point:
				return kMarginsPoint[menuIndex];
			case App.Doc.DocUnits.DocUnit.pica:
				return kMarginsPica[menuIndex];
			case App.Doc.DocUnits.DocUnit.inch:
				return kMarginsInch[menuIndex];
		}

		return 0;
	}

	/// <summary>
	/// editMargins and the divider get fixed labels; every other index is shown as its number
	/// followed by the unit label. For example, m3 in cm is index 4, which reads 1 from kMarginsCm.
	/// </summary>
	public static String getName(Tools.Common.CmnLocalize localizer, int menuIndex, App.Doc.DocUnits.DocUnit theUnit)
	{
		if (menuIndex == (int) Values.editMargins)
		{
			return localizer.translate("Edit margins");
		}
		if (menuIndex == (int) Values.divider)
		{
			return "-";
		}

		double value = getValue(menuIndex, theUnit);
		return localizer.stringFromDouble(value, 0, 3, false) + App.Doc.DocUnits.getUnitLabel(theUnit, true);
	}

	public enum Values
	{
		editMargins,
		divider,
		m1,
		m2,
		m3,
		m4,
		m5,
		m6,
		m7,
		m8,
		numValues
	}

	public static readonly String[] kIdentifiers = {
		"edit", "_", "m1", "m2", "m3", "m4", "m5", "m6", "m7", "m8", "num_values"
	};

	/// <summary>
	/// Each table has ten entries in Values order, with zeros in the editMargins and divider slots.
	/// </summary>
	private static readonly double[] kMarginsMm = { 0.0, 0.0, 5, 7.5, 10, 12.5, 15, 20, 25, 30 };
	private static readonly double[] kMarginsCm = { 0.0, 0.0, 0.5, 0.75, 1, 1.25, 1.5, 2, 2.5, 3 };
	private static readonly double[] kMarginsPoint = { 0.0, 0.0, 15, 20, 25, 30, 40, 50, 60, 75 };
	private static readonly double[] kMarginsPica = { 0.0, 0.0, 1.25, 1.5, 2, 3, 4, 5, 6, 7 };
	/// <summary>
	/// Thirds are given as 1.0/3 and 2.0/3 so they stay exact to double precision.
	/// </summary>
	private static readonly double[] kMarginsInch = { 0.0, 0.0, 0.2, 0.25, 1.0/3, 0.5, 2.0/3, 0.75, 1.0, 1.25 };

};	// MenuMargins
}
