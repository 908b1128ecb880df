/*
 * Holds the settings of an image projection: its type, screen style, cube side and four angles in
 * degrees. It converts them to and from a space-separated key=value text. fromMathCoord3D fills
 * the fields from a MathCoord3D, turning its radian angles into degrees rounded to three decimals.
 * toString writes the type plus only the keys that type uses. fromString reads such text back,
 * updating only the fields whose keys appear with valid values. The constructor sets every number
 * to the kUndefined sentinel, so a field keeps that value until one of these methods sets it.
 */
using Rendering.Core;
using System;
using System.Globalization;

namespace Rendering.Mathe
{
    public class MathSpecs3D
    { 
        /// <summary>
        /// kRadianToDegrees is 180/pi; fromMathCoord3D uses it to store degrees.
        /// </summary>
        public const double kRadianToDegrees = 57.295779513082320;
        public const double kDegreesToRadian = 0.017453292519943295;

        /// <summary>
        /// As a cubeIndex this sentinel fails the side check in toString, so no side is written.
        /// </summary>
        public const int kUndefined = -1024;

        public MathUV360 uvType;
        public MathView360 screenView;

        public int cubeIndex;

        /// <summary>
        /// In toString, fov and bounds are written only for fisheye, overlap only for the two
        /// unstitched types, and angley only for flat360.
        /// </summary>
        public double sphereBounds;
        public double fieldOfView;
        public double stitchingOverlap;
        public double heightAngle;

        public MathSpecs3D()
        {
            uvType = MathUV360.none;
            screenView = MathView360.natural;
            cubeIndex = kUndefined;
            sphereBounds = kUndefined;
            fieldOfView = kUndefined;
            stitchingOverlap = kUndefined;
            heightAngle = kUndefined;
        }

        //---------------------------------------------------------------------

        public void fromMathCoord3D(MathCoord3D target)
        {
            uvType = target.uvType;
            screenView = target.screenView;

            cubeIndex = target.cubeIndex;
            
            int temp;

            // Each angle is converted to degrees, scaled by 1000, given 0.5 and truncated by the
            // int cast, then divided back, keeping three decimals. E.g. bounds of pi radians gives
            // 180000.5, which truncates to 180000 and is stored as 180.
            temp = (int)(target.sphereBounds * kRadianToDegrees * 1000.0 + 0.5); sphereBounds = temp / 1000.0;
            temp = (int)(target.fieldOfView * kRadianToDegrees * 1000.0 + 0.5); fieldOfView = temp / 1000.0;
            temp = (int)(target.stitchingOverlap * kRadianToDegrees * 1000.0 + 0.5); stitchingOverlap = temp / 1000.0;
            // The reciprocal of flatAngleY is taken as the radian angle. E.g. flatAngleY 0.5 gives
            // 2 radians, 114591.559 plus 0.5 truncates to 114592, stored as 114.592.
            temp = (int)(1.0 / target.flatAngleY * kRadianToDegrees * 1000.0 + 0.5); heightAngle = temp / 1000.0;
        }

        //---------------------------------------------------------------------

        private static string doubleToString(double value)
        {
            // Rounds to thousandths as in fromMathCoord3D, then splits the result into a whole
            // part and a thousandths count. E.g. 12.5 gives 12500, whole part 12, count 500.
            int temp = (int)(value * 1000.0 + 0.5);
            int integer = (int)(temp / 1000);
            int decimals = (int)(temp - integer * 1000);

            string result = integer.ToString(CultureInfo.InvariantCulture);

            if (decimals != 0)
            {
                string temp2 = decimals.ToString(CultureInfo.InvariantCulture);
                // Counts below 100 are zero-padded and keep their zeros, so 12.05 becomes
                // "12.050". Three-digit counts lose trailing zeros but keep at least two digits,
                // so 500 becomes "50" and 120 becomes "12". A whole value gets no point at all.
                if (temp2.Length < 3)
                {
                    while (temp2.Length < 3) temp2 = "0" + temp2;
                }
                else
                {
                    int right = temp2.Length - 1;
                    while (right > 1 && temp2[right] == '0') right--;
                    temp2 = temp2.Substring(0, right + 1);
                }
                result = result + "." + temp2;
            }

            return result;
        }

        //---------------------------------------------------------------------

        private static double doubleFromString(string theText, double defaultValue)
        {
            double result;
            // The invariant culture with Float style reads a point decimal and an exponent
            // whatever the current culture. Any failed parse, null or empty included, yields
            // defaultValue.
            if (double.TryParse(theText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            return defaultValue;
        }

        //---------------------------------------------------------------------

        public string toString()
        {
            // Each extra key is prefixed by one space so fromString's split recovers it. E.g. a
            // fisheye with fov 190 and bounds 180 gives "type=fisheye fov=190 bounds=180".
            string result = "type=";

            // Types not listed, including none, are written as "unknown", which fromString does
            // not accept as a type.
            switch (uvType)
            {
                case MathUV360.cubemap:
                    {
                        result += "cubemap";
                        // cubeIndex indexes the identifier table directly, so the side is only
                        // written when it holds one of the six valid sides.
                        if (cubeIndex >= 0 && cubeIndex < CoreCubeRef.kNumSides) result += " side=" + CoreCubeRef.kIdentifiers[cubeIndex];
                        break;
                    }
                case MathUV360.equiAngularCubemap:
                    {
                        result += "eac";
                        break;
                    }
                case MathUV360.equirectangular:
                    {
                        result += "equirectangular";
                        break;
                    }
                case MathUV360.elliptical:
                    {
                        result += "elliptical";
                        break;
                    }
                case MathUV360.fisheye:
                    {
                        result += "fisheye";
                        result += " fov=" + doubleToString(fieldOfView);
                        result += " bounds=" + doubleToString(sphereBounds);
                        break;
                    }
                case MathUV360.unstitchedHorz:
                    {
                        result += "stitch_horz";
                        result += " overlap=" + doubleToString(stitchingOverlap);
                        break;
                    }
                case MathUV360.unstitchedVert:
                    {
                        result += "stitch_vert";
                        result += " overlap=" + doubleToString(stitchingOverlap);
                        break;
                    }
                case MathUV360.flat360:
                    {
                        result += "2d";
                        result += " angley=" + doubleToString(heightAngle);
                        break;
                    }
                case MathUV360.screen:
                    {
                        result += "screen";
                        result += " style=";
                        switch (screenView)
                        {
                            case MathView360.natural: result += "natural"; break;
                            case MathView360.tinyPlanet: result += "tinyplanet"; break;
                            case MathView360.fisheye: result += "fisheye"; break;
                            case MathView360.globe: result += "globe"; break;
                            case MathView360.elliptical: result += "elliptical"; break;
                            case MathView360.equirectangular: result += "equirectangular"; break;
                            default: result += "unknown"; break;
                        }
                        break;
                    }
                default:
                    {
                        result += "unknown";
                        break;
                    }
            }

            return result;
        }

        //---------------------------------------------------------------------

        public bool fromString(string theText)
        {
            if (theText.Length == 0)
            {
                return false;
            }

            bool changes = false;

            // Splitting on single spaces turns a double space into an empty token; it has no '='
            // and is skipped.
            string[] items = theText.Split(' ');

            for (int j = 0; j < items.Length; j++)
            {
                int index = items[j].IndexOf('=');
                // A key is needed before the '=' and a value after it, so "type=" and "=eac" are
                // ignored. The value is everything after the first '=', so "fov=1=2" fails to
                // parse.
                if (index > 0 && index < items[j].Length - 1)
                {
                    string item1 = items[j].Substring(0, index);
                    string item2 = items[j].Substring(index + 1, items[j].Length - index - 1);

                    // Keys and values match only by exact, case-sensitive comparison, and unknown
                    // keys are ignored. A repeated key keeps its last valid value. Keys are read
                    // whatever the type, so "fov=90" alone sets fieldOfView and leaves uvType
                    // unchanged.
                    if (item1.Equals("type"))
                    {
                        bool done = true;
                        if (item2.Equals("cubemap"))
                        {
                            uvType = MathUV360.cubemap;
                        }
                        else if (item2.Equals("eac"))
                        {
                            uvType = MathUV360.equiAngularCubemap;
                        }
                        else if (item2.Equals("equirectangular"))
                        {
                            uvType = MathUV360.equirectangular;
                        }
                        else if (item2.Equals("elliptical"))
                        {
                            uvType = MathUV360.elliptical;
                        }
                        else if (item2.Equals("fisheye"))
                        {
                            uvType = MathUV360.fisheye;
                        }
                        else if (item2.Equals("stitch_horz"))
                        {
                            uvType = MathUV360.unstitchedHorz;
                        }
                        else if (item2.Equals("stitch_vert"))
                        {
                            uvType = MathUV360.unstitchedVert;
                        }
                        else if (item2.Equals("2d"))
                        {
                            uvType = MathUV360.flat360;
                        }
                        else if (item2.Equals("screen"))
                        {
                            uvType = MathUV360.screen;
                        }
                        else
                        {
                            // An unknown type name leaves uvType as it was and does not count as a
                            // change.
                            done = false;
                        }
                        if (done) { changes = true; }
                    }
                    else if (item1.Equals("side"))
                    {
                        int temp = CoreCubeRef.convertIdentifierToIndex(item2);
                        // Only indices 0 to 5 are stored; any other result leaves cubeIndex
                        // unchanged.
                        if (temp >= 0 && temp < 6)
                        {
                            cubeIndex = temp;
                            changes = true;
                        }
                    }
                    else if (item1.Equals("bounds"))
                    {
                        // The fallback -1 fails each range check below, so an unparsable value
                        // leaves its field unchanged. So does an out-of-range one such as
                        // bounds=400.
                        double temp = doubleFromString(item2, -1.0);
                        if (temp > 0.0 && temp <= 360.0)
                        {
                            sphereBounds = temp;
                            changes = true;
                        }
                    }
                    else if (item1.Equals("fov"))
                    {
                        double temp = doubleFromString(item2, -1.0);
                        if (temp > 0.0 && temp <= 360.0)
                        {
                            fieldOfView = temp;
                            changes = true;
                        }
                    }
                    else if (item1.Equals("overlap"))
                    {
                        double temp = doubleFromString(item2, -1.0);
                        // Overlap allows 0 up to 60; angley, below, needs 30 to 360.
                        if (temp >= 0.0 && temp <= 60.0)
                        {
                            stitchingOverlap = temp;
                            changes = true;
                        }
                    }
                    else if (item1.Equals("angley"))
                    {
                        double temp = doubleFromString(item2, -1.0);
                        if (temp >= 30.0 && temp <= 360.0)
                        {
                            heightAngle = temp;
                            changes = true;
                        }
                    }
                    else if (item1.Equals("style"))
                    {
                        bool done = true;
                        if (item2.Equals("natural"))
                        {
                            screenView = MathView360.natural;
                        }
                        else if (item2.Equals("tinyplanet"))
                        {
                            screenView = MathView360.tinyPlanet;
                        }
                        else if (item2.Equals("fisheye"))
                        {
                            screenView = MathView360.fisheye;
                        }
                        else if (item2.Equals("globe"))
                        {
                            screenView = MathView360.globe;
                        }
                        else if (item2.Equals("elliptical"))
                        {
                            screenView = MathView360.elliptical;
                        }
                        else if (item2.Equals("equirectangular"))
                        {
                            screenView = MathView360.equirectangular;
                        }
                        else
                        {
                            done = false;
                        }
                        if (done) { changes = true; }
                    }
                }
            }

            // True when at least one key set a field. Fields not named keep their previous values,
            // so parsing merges into the current settings instead of resetting them.
            return changes;
        }
    }

}
