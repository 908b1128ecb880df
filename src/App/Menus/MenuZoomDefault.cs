/*
 * Defines two default zoom menus. Values holds fit and fill choices, each also capped at 100 or
 * 200 percent, with a divider between the two groups; Values360 holds four zoom fractions. Each
 * menu has its own identifier and name tables and its own int and identifier lookups, which report
 * a miss as numValues or as the menu's count. kZoomScale360 gives the scale factor for each
 * Values360 entry.
 */
using System;
using Tools.Common;
using Tools.Platform;
namespace App.Menus
{

internal static class MenuZoomDefault
{
  public const int kNumValues = 7;
  public enum Values
  {
    fitInScreen,
    fit_cap_100,
    fit_cap_200,
    divider,
    fillScreen,
    fill_cap_100,
    fill_cap_200,
    numValues
  };
  public static string[] kIdentifiers =
  {
    "fit_in_screen", "fit_cap_100", "fit_cap_200", "_", "fill_screen", "fill_cap_100", "fill_cap_200", "num_values"
  };
  public const int kNumValues360 = 4;
  public enum Values360
  {
    zoom_100,
    zoom_50,
    zoom_33,
    zoom_25,
    numValues
  };
  public static string[] kIdentifiers360 =
  {
    "zoom_100", "zoom_50", "zoom_33", "zoom_25", "num_values"
  };
  /// <summary>
  /// Indexed by Values360: zoom_33 is 1/3, and the trailing 0.0 belongs to numValues.
  /// </summary>
  public static double[] kZoomScale360 =
  {
    1.0, 0.5, 1.0/3.0, 0.25, 0.0
  };
  public static int convertValueToInt(Values value)
  {
    return (int)value;
  }
  public static Values convertIntToValue(int value)
  {
    // Out-of-range ints, such as 7, give numValues.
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
  public static string[] localNames360 = new string[kNumValues360];
  public static void localize(CmnLocalize localizer)
  {
    if ((MySystem.platform == MySystem.platforms.ios) ||
        (MySystem.platform == MySystem.platforms.android) ||
        (MySystem.platform == MySystem.platforms.kindle))
    {
      localNames[0] = localizer.translate("Fit in screen");
    }
    else
    {
      localNames[0] = localizer.translate("Fit in window");
    }
    localNames[1] = localizer.translate("Max 100%");
    // The 200 label reuses the translated "Max 100%" with its digits replaced, so it depends on
    // the translation containing "100".
    localNames[2] = localizer.translate("Max 100%").Replace("100", "200");
    localNames[3] = "-";
    if ((MySystem.platform == MySystem.platforms.ios) ||
        (MySystem.platform == MySystem.platforms.android) ||
        (MySystem.platform == MySystem.platforms.kindle))
    {
      localNames[4] = localizer.translate("Fill screen");
    }
    else
    {
      localNames[4] = localizer.translate("Fill window");
    }
    localNames[5] = localizer.translate("Max 100%");
    localNames[6] = localizer.translate("Max 100%").Replace("100", "200");
    localNames360[0] = localizer.stringFromPercent(100.0, 0, 0, false);
    localNames360[1] = localizer.stringFromPercent(50.0, 0, 0, false);
    // 33.3 labels the one-third scale, and it is passed with 1, 1 where the other entries pass 0,
    // 0.
    localNames360[2] = localizer.stringFromPercent(33.3, 1, 1, false);
    localNames360[3] = localizer.stringFromPercent(25.0, 0, 0, false);
  }
  public static int convertValueToInt360(Values360 value)
  {
    return (int)value;
  }
  public static Values360 convertIntToValue360(int value)
  {
    // Out-of-range ints, such as 4, give Values360.numValues.
    return ((value >= 0) && (value < kNumValues360) ? (Values360)value : Values360.numValues);
  }
  public static int convertIdentifierToInt360(string identifier)
  {
    // Checks only the four 360 identifiers; a miss returns kNumValues360, which is 4.
    for (int i = 0; i < kNumValues360; i++)
    {
      if (identifier.Equals(kIdentifiers360[i]))
        return (int)i;
    }
    return kNumValues360;
  }
}
}
