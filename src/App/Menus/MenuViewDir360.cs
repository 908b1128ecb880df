/*
 * Lists the entries of the 360 view direction menu: six directions, a divider and two actions on
 * the forward direction. The identifier and localized name tables follow the same order as Values.
 */
using System;
using Tools.Common;
namespace App.Menus
{

internal static class MenuViewDir360
{
  public const int kNumValues = 9;
  public enum Values
  {
    ahead,
    behind,
    up,
    down,
    left,
    right,
    /// <summary>
    /// The divider takes slot 6 in every table; its identifier is "_" and its name is a plain "-"
    /// that is not translated.
    /// </summary>
    divider,
    setForward,
    restoreForward,
    numValues
  };
  public static string[] kIdentifiers =
  {
    "ahead", "behind", "up", "down", "left", "right", "_", "set", "restore", "num_values"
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
    // A miss returns kNumValues, which is 9.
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
    localNames[0] = localizer.translate("Forward");
    localNames[1] = localizer.translate("Behind");
    localNames[2] = localizer.translate("Up");
    localNames[3] = localizer.translate("Down");
    localNames[4] = localizer.translate("Left");
    localNames[5] = localizer.translate("Right");
    localNames[6] = "-";
    localNames[7] = localizer.translate("Set current direction as forward");
    localNames[8] = localizer.translate("Restore the default forward direction");
  }
}
}
