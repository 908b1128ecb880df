/*
 * Maps the five length units between menu positions, Doc.DocUnits.DocUnit values, text identifiers
 * and localized display names. Values, kUnits, kIdentifiers and localNames share one index order,
 * with numValues and the last identifier standing for an invalid entry. localize must run before
 * localNames is read; until then its entries are null.
 */
using System;
namespace App.Menus
{

internal static class MenuUnits
{
  public const int kNumValues = 5;
  public enum Values
  {
    millimeters,
    centimeters,
    points,
    picas,
    inches,
    numValues
  };
  /// <summary>
  /// Indexed by Values, and it matches convertValueToUnit entry for entry.
  /// </summary>
  public static Doc.DocUnits.DocUnit[] kUnits =
  {
    Doc.DocUnits.DocUnit.mm, Doc.DocUnits.DocUnit.cm,
    Doc.DocUnits.DocUnit.point, Doc.DocUnits.DocUnit.pica,
    Doc.DocUnits.DocUnit.inch
  };
  public static string[] kIdentifiers =
  {
    "mm", "cm", "point", "pica", "inch", "num_values"
  };
  public static Doc.DocUnits.DocUnit convertValueToUnit(Values value)
  {
    switch (value)
    {
      case Values.millimeters:  return Doc.DocUnits.DocUnit.mm;
      case Values.centimeters:  return Doc.DocUnits.DocUnit.cm;
      case Values.points:       return Doc.DocUnits.DocUnit.point;
      case Values.picas:        return Doc.DocUnits.DocUnit.pica;
      case Values.inches:       return Doc.DocUnits.DocUnit.inch;
      // Unknown values map to numUnits, and convertUnitToValue maps those back to numValues.
      default:                  return Doc.DocUnits.DocUnit.numUnits;
    }
  }
  public static Values convertUnitToValue(Doc.DocUnits.DocUnit value)
  {
    switch (value)
    {
      case Doc.DocUnits.DocUnit.mm:     return Values.millimeters;
      case Doc.DocUnits.DocUnit.cm:     return Values.centimeters;
      case Doc.DocUnits.DocUnit.point:  return Values.points;
      case Doc.DocUnits.DocUnit.pica:   return Values.picas;
      case Doc.DocUnits.DocUnit.inch:   return Values.inches;
      default:                          return Values.numValues;
    }
  }
  public static int convertValueToInt(Values value)
  {
    return (int)value;
  }
  public static Values convertIntToValue(int value)
  {
    // Out-of-range ints, such as -1 or 5, give numValues.
    return ((value >= 0) && (value < kNumValues) ? (Values)value : Values.numValues);
  }
  public static int convertIdentifierToInt(string identifier)
  {
    // Uses a case-sensitive exact match over the five real identifiers. A miss, including
    // "num_values", returns kNumValues, and a null identifier throws.
    for (int i = 0; i < kNumValues; i++)
    {
      if (identifier.Equals(kIdentifiers[i]))
        return (int)i;
    }
    return kNumValues;
  }
  public static string[] localNames = new string[kNumValues];
  public static void localize()
  {
    // The menu is filled with full unit names, not abbreviations.
    bool abbrev = false;
    localNames[0] = App.Doc.DocUnits.getUnitName(App.Doc.DocUnits.DocUnit.mm, abbrev);
    localNames[1] = App.Doc.DocUnits.getUnitName(App.Doc.DocUnits.DocUnit.cm, abbrev);
    localNames[2] = App.Doc.DocUnits.getUnitName(App.Doc.DocUnits.DocUnit.point, abbrev);
    localNames[3] = App.Doc.DocUnits.getUnitName(App.Doc.DocUnits.DocUnit.pica, abbrev);
    localNames[4] = App.Doc.DocUnits.getUnitName(App.Doc.DocUnits.DocUnit.inch, abbrev);
  }
}

}
