/*
 * Lists the zoom menu entries, from fit and fill through fixed percentages to the initial zoom.
 * The identifier and localized name tables follow the same order as Values.
 */
using System;
using Tools.Common;
using Tools.Platform;
namespace App.Menus
{

internal static class MenuZoom
{
  public const int kNumValues = 9;
  public enum Values
  {
    fitInScreen,
    fillScreen,
    scale25,
    scale50,
    scale100,
    scale200,
    scale400,
    divider,
    zoomDefault,
    numValues
  };
  public static string[] kIdentifiers =
  {
    "fit_in_screen", "fill_screen", "percent_25", "percent_50", "percent_100", "percent_200",
    "percent_400", "_", "zoom_default", "num_values"
  };
  public static int convertValueToInt(Values value)
  {
    return (int)value;
  }
  public static Values convertIntToValue(int value)
  {
    // Out-of-range ints, such as 9, give numValues.
    return ((value >= 0) && (value < kNumValues) ? (Values)value : Values.numValues);
  }
  public static int convertIdentifierToInt(string identifier)
  {
    for (int i = 0; i < kNumValues; i++)
    {
      if (identifier.Equals(kIdentifiers[i]))
        return (int)i;
    }
    return kNumValues;
  }
  public static string[] localNames = new string[kNumValues];
  public static void localize(CmnLocalize localizer)
  {
    // On iOS, Android and Kindle the fit and fill entries refer to the screen; on all other
    // platforms they refer to the window.
    if ((MySystem.platform == MySystem.platforms.ios) ||
        (MySystem.platform == MySystem.platforms.android) ||
        (MySystem.platform == MySystem.platforms.kindle))
    {
      localNames[0] = localizer.translate("Fit in screen");
      localNames[1] = localizer.translate("Fill screen");
    }
    else
    {
      localNames[0] = localizer.translate("Fit in window");
      localNames[1] = localizer.translate("Fill window");
    }
    // The percent labels come from the localizer's percent formatter with the same arguments for
    // each, so they share one format.
    localNames[2] = localizer.stringFromPercent(25.0, 0, 0, false);
    localNames[3] = localizer.stringFromPercent(50.0, 0, 0, false);
    localNames[4] = localizer.stringFromPercent(100.0, 0, 0, false);
    localNames[5] = localizer.stringFromPercent(200.0, 0, 0, false);
    localNames[6] = localizer.stringFromPercent(400.0, 0, 0, false);
    // Slot 7 is the divider, shown as a plain "-".
    localNames[7] = "-";
    localNames[8] = "Initial zoom";
  }
}
}
