/*
 * Lists the slideshow options and the ten slide intervals in seconds. Besides the option names,
 * localize builds a localized label for each interval.
 */
using System;

namespace App.Menus {

//=====================================
// MenuSlideshow
//=====================================
internal static class MenuSlideshow
{
	public const int kNumValues = 3;
	/// <summary>
	/// Length of kIntervals and localIntervals.
	/// </summary>
	public const int kNumIntervals = 10;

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
		localNames[(int) Values.shuffle] = localizer.translate("Shuffle");
		localNames[(int) Values.subFolders] = localizer.translate("Include subfolders");
		localNames[(int) Values.interval] = localizer.translate("Interval");

		// The one-second label is translated on its own, since it uses the singular form.
		localIntervals[0] = localizer.translate("1 second");
		// The translated "7 seconds" serves as a template: every "7" in it is replaced by the
		// interval. For example, i = 5 gives "10 seconds". If a translation has no "7", every
		// label is the same text.
		String secondsString = localizer.translate("7 seconds");
		for (int i = 1; i < kNumIntervals; i++)
		{
			localIntervals[i] = secondsString.Replace("7", kIntervals[i].ToString());
		}
	}

	public enum Values
	{
		shuffle,
		subFolders,
		interval,
		numValues
	}

	public static readonly String[] kIdentifiers = {
		"shuffle", "subfolders", "interval", "num_values"
	};

	/// <summary>
	/// Interval lengths in seconds; index 0 (one second) is labeled separately.
	/// </summary>
	public static readonly int[] kIntervals = { 1, 2, 3, 4, 5, 10, 15, 20, 30, 60 };

	public static readonly String[] localNames = new String[kNumValues];
	public static readonly String[] localIntervals = new String[kNumIntervals];

}	// MenuSlideshow

}
