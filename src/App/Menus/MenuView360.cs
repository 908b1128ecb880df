/*
 * Maps the 360 view styles between menu positions, text identifiers, MathView360 values and
 * localized names, and gives each style a zoom level. Every array follows the order of Values, and
 * kIdentifiers and kZoomLevels add one entry for numValues. The int and identifier lookups report
 * a miss as numValues or kNumValues, while both MathView360 conversions fall back to natural.
 */
using Rendering.Mathe;
using System;
using Tools.Common;
namespace App.Menus
{

internal static class MenuView360
{
  public const int kNumValues = 6;
  public enum Values
  {
    natural,
    tinyPlanet,
    fisheye,
    globe,
    elliptical,
    equirectangular,
    numValues
  };
  public static string[] kIdentifiers =
  {
    "natural", "tiny_planet", "fisheye", "globe", "elliptical", "equirectangular", "num_values"
  };
  /// <summary>
  /// Indexed by Values; the trailing 1.0 belongs to numValues, so indexing with it stays in range.
  /// </summary>
  public static double[] kZoomLevels =
  {
    1.0, 6.0, 10.0, 4.0, 5.0, 5.0, 1.0
  };
  public static int convertValueToInt(Values value)
  {
    return (int)value;
  }
  public static Values convertIntToValue(int value)
  {
    // Out-of-range ints, such as 6, give numValues.
    return ((value >= 0) && (value < kNumValues) ? (Values)value : Values.numValues);
  }
  public static int convertIdentifierToInt(string identifier)
  {
    // Uses a case-sensitive match, and an unknown identifier returns 6.
    for (int i = 0; i < kNumValues; i++)
    {
      if (identifier.Equals(kIdentifiers[i]))
        return (int)i;
    }
    return kNumValues;
  }
  public static MathView360 convertValueToView360(Values value)
  {
    switch (value)
    {
      case Values.natural:          return MathView360.natural;
      case Values.tinyPlanet:       return MathView360.tinyPlanet;
      case Values.fisheye:          return MathView360.fisheye;
      case Values.globe:            return MathView360.globe;
      case Values.elliptical:       return MathView360.elliptical;
      case Values.equirectangular:  return MathView360.equirectangular;
    }
    // numValues and any other unlisted value yield natural rather than an error.
    return MathView360.natural;
  }
  public static Values convertView360ToValue(MathView360 shaderStyle)
  {
    switch (shaderStyle)
    {
      case MathView360.natural:         return Values.natural;
      case MathView360.tinyPlanet:      return Values.tinyPlanet;
      case MathView360.fisheye:         return Values.fisheye;
      case MathView360.globe:           return Values.globe;
      case MathView360.elliptical:      return Values.elliptical;
      case MathView360.equirectangular: return Values.equirectangular;
    }
    return Values.natural;
  }
  public static string[] localNames = new string[kNumValues];
  /// <summary>
  /// Must run before localNames is read; the localizer supplies the translated text for all six
  /// entries.
  /// </summary>
  public static void localize(CmnLocalize localizer)
  {
    localNames[0] = localizer.translate("Natural");
    localNames[1] = localizer.translate("Tiny planet");
    localNames[2] = localizer.translate("Fisheye");
    localNames[3] = localizer.translate("Globe");
    localNames[4] = localizer.translate("Elliptical");
    localNames[5] = localizer.translate("Equirectangular");
  }
}
}
