/*
 * Turns tags from the PhaseOne maker-note group into readable labels, values and descriptions.
 * Each public method first checks that the tag's owner group is MakerPhaseOne and returns null
 * otherwise, so a caller can try several maker modules in turn until one answers. labelToString
 * reads kLabelsPhaseOne. valueToString appends units to a few tags or maps enumerated codes
 * through kValuesPhaseOne. customDescription formats two timestamp tags as date strings. The two
 * static tables are only read, and all calls share them.
 */
using System.Collections.Generic;

using Rendering.Platform;
using Tools.Common;

namespace Tools.Metadata
{
  public static class MetaPhaseOne
  {
    public static string labelToString(MyExifTag theTag)
    {
      // The ContainsKey test runs before the indexer, so an unlisted tag number yields null
      // instead of throwing KeyNotFoundException.
      if (theTag.owner.exifGroup == MyExifGroup.MakerPhaseOne && kLabelsPhaseOne.ContainsKey(theTag.exifTag))
        return kLabelsPhaseOne[theTag.exifTag];

      return null;
    }

    public static string valueToString(MyExifTag theTag, int index)
    {
      if (theTag.owner.exifGroup != MyExifGroup.MakerPhaseOne)
        return null;

      // Both sensor temperature tags keep the tag's own formatting of the value and only get " C"
      // appended.
      if (theTag.exifTag == 0x210 || theTag.exifTag == 0x211)
        return theTag.valueToString(index, false) + " C";

      // Focal length is formatted the same way, with " mm" appended.
      if (theTag.exifTag == 0x403)
        return theTag.valueToString(index, false) + " mm";

      if (kValuesPhaseOne.ContainsKey(theTag.exifTag))
      {
        int value = theTag.getValueAsInt32(index);
        if (kValuesPhaseOne[theTag.exifTag].ContainsKey(value))
          return kValuesPhaseOne[theTag.exifTag][value];

        // An enumerated tag with an unlisted code still gets text: raw format code 4 is not in the
        // table, so it returns "4 <unknown>".
        return value.ToString() + " <unknown>";
      }

      return null;
    }

    public static string customDescription(MyExifTag theTag)
    {
      if (theTag.owner.exifGroup != MyExifGroup.MakerPhaseOne)
        return null;

      if (theTag.exifTag == 0x112 || theTag.exifTag == 0x212)
      {
        // Only component 0 is read, as an unsigned count of seconds after 1970-01-01, which is
        // then added to that base date.
        uint secondsAfterPosixEpoch = theTag.getValueAsUInt32(0);

        CmnDateTime utcDate = new CmnDateTime(1970, 1, 1); // 1st January 1970
        CmnTimeSpan utcTime = new CmnTimeSpan();
        utcTime.fromSeconds(secondsAfterPosixEpoch);
        utcDate.addTimeSpan(utcTime);

        // Fields are zero-padded to a fixed width, giving the form YYYY-MM-DD hh:mm:ss; a year of
        // 987 would print as "0987".
        return utcDate.year.ToString("D4") + "-" + utcDate.month.ToString("D2") +
          "-" + utcDate.dayOfMonth.ToString("D2") + " " + utcDate.hour.ToString("D2") +
          ":" + utcDate.minute.ToString("D2") + ":" + utcDate.second.ToString("D2");
      }

      return null;
    }

    /// <summary>
    /// Keys are PhaseOne tag numbers and values are display labels.
    /// </summary>
    private static Dictionary<int, string> kLabelsPhaseOne = new Dictionary<int, string>()
    {
      { 0x100, "Camera orientation" },
      { 0x102, "Serial number" },
      { 0x105, "ISO" },
      { 0x106, "Color matrix 1" },
      { 0x107, "WB_RGB levels" },
      { 0x108, "Sensor width" },
      { 0x109, "Sensor height" },
      { 0x10a, "Sensor left margin" },
      { 0x10b, "Sensor top margin" },
      { 0x10c, "Image width" },
      { 0x10d, "Image height" },
      { 0x10e, "Raw format" },
      { 0x10f, "Raw data" },
      { 0x110, "Sensor calibration" },
      { 0x112, "Date time original" },
      { 0x113, "Image number" },
      { 0x203, "Software" },
      { 0x204, "System" },
      { 0x210, "Sensor temperature" },
      { 0x211, "Sensor temperature 2" },
      { 0x212, "Unknown date?" },
      { 0x21c, "Strip offsets" },
      { 0x21d, "Black level" },
      { 0x222, "Split column" },
      { 0x223, "Black level data" },
      { 0x226, "Color matrix 2" },
      { 0x267, "AF adjustment" },
      { 0x301, "Firmware versions" },
      { 0x400, "Shutter speed value" },
      { 0x401, "Aperture value" },
      { 0x402, "Exposure compensation" },
      { 0x403, "Focal length" },
      { 0x410, "Camera model" },
      { 0x412, "Lens model" },
      { 0x414, "Max aperture value" },
      { 0x415, "Min aperture value" },
      { 0x455, "Viewfinder" }
    };

    /// <summary>
    /// Outer key is the tag number and inner key is the integer code read by getValueAsInt32. Only
    /// orientation and raw format are enumerated here.
    /// </summary>
    private static Dictionary<int, Dictionary<int, string>> kValuesPhaseOne = new Dictionary<int, Dictionary<int, string>>()
    {
      { 0x100, new Dictionary<int, string>()
      {
        { 0, "Horizontal (normal)" },
        { 1, "Rotate 90 CW" },
        { 2, "Rotate 270 CW" },
        { 3, "Rotate 180" }
      } },
      { 0x10e, new Dictionary<int, string>()
      {
        { 1, "RAW 1" },
        { 2, "RAW 2" },
        { 3, "IIQ L" },
        { 5, "IIQ S" },
        { 6, "IIQ Sv2" },
        { 8, "IIQ L16" }
      } }
    };
  }
}
