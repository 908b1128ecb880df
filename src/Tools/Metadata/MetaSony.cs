/*
 * Turns maker-note EXIF tags of the MakerSony group into display text through lookup tables and a
 * few decoding rules. Every public method returns null or writes nothing unless the tag's owner is
 * in the MakerSony group. labelToString and valueToString also ask tagIsUnknown, which hides
 * several focus tags on camera models they are not decoded for. Most tags map straight through
 * kLabelsSony and kValuesSony, and a few are assembled from stored parts first. The Camera
 * settings tag (0x0114) is a byte block whose size selects one of three layouts; descCamSettings1,
 * 2 or 3 decodes it field by field, and the void customDescription writes the result under a
 * heading.
 */
using Rendering.Platform;
using System;
using System.Collections.Generic;

namespace Tools.Metadata
{
    /// <summary>
    /// Holds no mutable state. Every table is a static dictionary filled by its field initializer
    /// when the type is first used, and no method here writes to one afterwards, so the results do
    /// not depend on the order of calls.
    /// </summary>
    public static class MetaSony
    {
        /// <summary>
        /// Maps top-level maker-note tag numbers to labels. labelToString returns these names, and
        /// the void customDescription uses the 0x0114 entry as the heading of the settings block. A
        /// tag missing here gets a null label. The same text can sit under several numbers, for
        /// example "Quality" under 0x0102 and 0x202e and "Focus mode" under 0x201b, 0xb042 and
        /// 0xb04e, so a tag number cannot be recovered from a label.
        /// </summary>
        private static Dictionary<int, string> kLabelsSony = new Dictionary<int, string>()
        {
            { 0x0010, "Camera info" },
            { 0x0020, "Focus/More info" },
            { 0x0102, "Quality" },
            { 0x0104, "Flash exposure comp" },
            { 0x0105, "Teleconverter" },
            { 0x0112, "White balance fine tune" },
            { 0x0114, "Camera settings" },
            { 0x0115, "White balance" },
            { 0x0116, "Extra info" },
            { 0x0E00, "Print IM" },
            { 0x1000, "Multi-burst mode" },
            { 0x1001, "Multi-burst image width" },
            { 0x1002, "Multi-burst image height" },
            { 0x1003, "Panorama" },
            { 0x2001, "Preview image" },
            { 0x2002, "Rating" },
            { 0x2004, "Contrast" },
            { 0x2005, "Saturation" },
            { 0x2006, "Sharpness" },
            { 0x2007, "Brightness" },
            { 0x2008, "Long exposure noise reduction" },
            { 0x2009, "High ISO noise reduction" },
            { 0x200a, "HDR" },
            { 0x200b, "Multi-frame noise reduction" },
            { 0x200e, "Picture effect" },
            { 0x200f, "Soft skin effect" },
            { 0x2010, "Sont tag 2010" },
            { 0x2011, "Vignetting correction" },
            { 0x2012, "Lateral chromatic aberration" },
            { 0x2013, "Distortion correction setting" },
            { 0x2014, "WB shift AB GM" },
            { 0x2016, "Auto portrait framed" },
            { 0x2017, "Flash action" },
            { 0x201a, "Electronic front curtain shutter" },
            { 0x201b, "Focus mode" },
            { 0x201c, "AF area mode setting" },
            { 0x201d, "Flexible spot position" },
            { 0x201e, "AF point selected" },
            { 0x2020, "AF points used" },
            { 0x2021, "AF tracking" },
            { 0x2022, "Focal plane AF points used" },
            { 0x2023, "Multi-frame NR effect" },
            { 0x2026, "WB shift AB_GM precise" },
            { 0x2027, "Focus location" },
            { 0x2028, "Variable low pass filter" },
            { 0x2029, "RAW file type" },
            { 0x202a, "Focal plane AF points" },
            { 0x202b, "Priority set in AWB" },
            { 0x202c, "Metering mode 2" },
            { 0x202d, "Exposure standard adjustment" },
            { 0x202e, "Quality" },
            { 0x202f, "Pixel shift info" },
            { 0x2031, "Serial number" },
            { 0x2032, "Shadows" },
            { 0x2033, "Highlights" },
            { 0x2034, "Fade" },
            { 0x2035, "Sharpness range" },
            { 0x2036, "Clarity" },
            { 0x2037, "Focus frame size" },
            { 0x2039, "JPEG-HEIF switch" },
            { 0x3000, "Shot info and face detection" },
            { 0xb000, "File format" },
            { 0xb001, "Sony model ID" },
            { 0xb020, "Creative style" },
            { 0xb021, "Color temperature" },
            { 0xb022, "Color compensation filter" },
            { 0xb023, "Scene mode" },
            { 0xb024, "Zone matching" },
            { 0xb025, "Dynamic range optimizer" },
            { 0xb026, "Image stabilization" },
            { 0xb027, "Lens type" },
            { 0xb028, "Minolta maker note" },
            { 0xb029, "Color mode" },
            { 0xb02a, "Lens spec" },
            { 0xb02b, "Full image size" },
            { 0xb02c, "Preview image size" },
            { 0xb040, "Macro" },
            { 0xb041, "Exposure mode" },
            { 0xb042, "Focus mode" },
            { 0xb043, "AF area mode" },
            { 0xb044, "AF illuminator" },
            { 0xb047, "JPEG quality" },
            { 0xb048, "Flash level" },
            { 0xb049, "Release mode" },
            { 0xb04a, "Sequence number" },
            { 0xb04b, "Anti-blur" },
            { 0xb04e, "Focus mode" },
            { 0xb04f, "Dynamic range optimizer" },
            { 0xb050, "High ISO noise reduction 2" },
            { 0xb052, "Intelligent auto" },
            { 0xb054, "White balance" },
        };

        /// <summary>
        /// Labels for layout type 1 of the Camera settings block. They are keyed by 16-bit word
        /// index, not by byte offset: descCamSettings1 reads word n from bytes 2n and 2n+1, so ISO
        /// setting at 0x0016 is word 22 at bytes 44 and 45. A key present here makes a word count
        /// as known. That choice decides which of the two display flags governs the word and
        /// whether kValuesCamSettings1 is consulted for it.
        /// </summary>
        private static Dictionary<int, string> kLabelsCamSettings1 = new Dictionary<int, string>()
        {   // "CameraSettings"
            { 0x0000, "Exposure time" },
            { 0x0001, "F-number" },
            { 0x0002, "High speed sync" },
            { 0x0003, "Exposure compensation set" },
            { 0x0004, "Drive mode" },
            { 0x0005, "White balance setting" },
            { 0x0006, "White balance fine tune" },
            { 0x0007, "Color temperature set" },
            { 0x0008, "Color compensation filter set" },
            { 0x000c, "Color temperature custom" },
            { 0x000d, "Color compensation filter custom" },
            { 0x000f, "White balance" },
            { 0x0010, "Focus mode setting" },
            { 0x0011, "AF area mode" },
            { 0x0012, "AF point setting" },
            { 0x0013, "Flash mode" },
            { 0x0014, "Flash exposure comp set" },
            { 0x0015, "Metering mode" },
            { 0x0016, "ISO setting" },
            { 0x0018, "Dynamic range optimizer mode" },
            { 0x0019, "Dynamic range optimizer level" },
            { 0x001a, "Creative style" },
            { 0x001b, "ColorSpace" },
            { 0x001c, "Sharpness" },
            { 0x001d, "Contrast" },
            { 0x001e, "Saturation" },
            { 0x001f, "Zone matching value" },
            { 0x0022, "Brightness" },
            { 0x0023, "Flash control" },
            { 0x0028, "Priority setup shutter release" },
            { 0x0029, "AF illuminator" },
            { 0x002a, "AF with shutter" },
            { 0x002b, "Long exposure noise reduction" },
            { 0x002c, "High ISO noise reduction" },
            { 0x002d, "Image style" },
            { 0x002e, "Focus mode switch" },
            { 0x002f, "Shutter speed setting" },
            { 0x0030, "Aperture setting" },
            { 0x003c, "Exposure program" },
            { 0x003d, "Image stabilization setting" },
            { 0x003e, "Flash action" },
            { 0x003f, "Rotation" },
            { 0x0040, "AE lock" },
            { 0x004c, "Flash action 2" },
            { 0x004d, "Focus mode" },
            { 0x0050, "Battery state" },
            { 0x0051, "Battery level" },
            { 0x0053, "Focus status" },
            { 0x0054, "Sony image size" },
            { 0x0055, "Aspect ratio" },
            { 0x0056, "Quality" },
            { 0x0058, "Exposure level increments" },
            { 0x006a, "Red eye reduction" },
            { 0x009a, "Folder number" },
            { 0x009b, "Image number" },
        };

        /// <summary>
        /// Labels for layout type 2, also keyed by word index. The layout matches type 1 only for
        /// the first few words and then diverges: drive mode moves from word 4 to word 0x7e (126)
        /// and white balance setting from word 5 to word 4. Entries therefore cannot be copied
        /// between the two tables. Words 8, 9 and 10 are the three custom WB_RGB levels, which
        /// descCamSettings2 prints on one line under the label of word 8.
        /// </summary>
        private static Dictionary<int, string> kLabelsCamSettings2 = new Dictionary<int, string>()
        {   // "CameraSettings2"
            { 0x0000, "Exposure time" },
            { 0x0001, "F-number" },
            { 0x0002, "High speed sync" },
            { 0x0003, "Exposure compensation set" },
            { 0x0004, "White balance setting" },
            { 0x0005, "White balance fine tune" },
            { 0x0006, "Color temperature set" },
            { 0x0007, "Color compensation filter set" },
            { 0x0008, "Custom WB_RGB levels" },
            { 0x0009, "Custom WB_RGB levels 2" },
            { 0x000a, "Custom WB_RGB levels 3" },
            { 0x000b, "Color temperature custom" },
            { 0x000c, "Color compensation filter custom" },
            { 0x000e, "White balance" },
            { 0x000f, "Focus mode setting" },
            { 0x0010, "AF area mode" },
            { 0x0011, "AF point setting" },
            { 0x0012, "Flash exposure comp set" },
            { 0x0013, "Metering mode" },
            { 0x0014, "ISO setting" },
            { 0x0016, "Dynamic range optimizer mode" },
            { 0x0017, "Dynamic range optimizer level" },
            { 0x0018, "Creative style" },
            { 0x0019, "Sharpness" },
            { 0x001a, "Contrast" },
            { 0x001b, "Saturation" },
            { 0x001f, "Flash control" },
            { 0x0025, "Long exposure noise reduction" },
            { 0x0026, "High ISO noise reduction" },
            { 0x0027, "Image style" },
            { 0x0028, "Shutter speed setting" },
            { 0x0029, "Aperture setting" },
            { 0x003c, "Exposure program" },
            { 0x003d, "Image stabilization setting" },
            { 0x003e, "Flash action" },
            { 0x003f, "Rotation" },
            { 0x0040, "AE lock" },
            { 0x004c, "Flash action 2" },
            { 0x004d, "Focus mode" },
            { 0x0053, "Focus status" },
            { 0x0054, "Sony image size" },
            { 0x0055, "Aspect ratio" },
            { 0x0056, "Quality" },
            { 0x0058, "Exposure level increments" },
            { 0x007e, "Drive mode" },
            { 0x007f, "Flash mode" },
            { 0x0083, "Color space" },
        };

        /// <summary>
        /// Labels for layout type 3, keyed by byte offset because descCamSettings3 walks this block
        /// one byte at a time. Several names occur at more than one offset, such as AF button
        /// pressed at 0x83 and 0x283, or image number at 0x116, 0x314 and 0x400. descCamSettings3
        /// marks whole offset ranges as unknown according to the camera model, so a label here
        /// appears only where those model checks leave the offset known.
        /// </summary>
        private static Dictionary<int, string> kLabelsCamSettings3 = new Dictionary<int, string>()
        {   // "CameraSettings3"
            { 0x0000, "Shutter speed setting" },
            { 0x0001, "Aperture setting" },
            { 0x0002, "ISO setting" },
            { 0x0003, "Exposure compensation set" },
            { 0x0004, "Drive mode setting" },
            { 0x0005, "Exposure program" },
            { 0x0006, "Focus mode setting" },
            { 0x0007, "Metering mode" },
            { 0x0009, "Sony image size" },
            { 0x000a, "Aspect ratio" },
            { 0x000b, "Quality" },
            { 0x000c, "Dynamic range optimizer setting" },
            { 0x000d, "Dynamic range optimizer level" },
            { 0x000e, "Color space" },
            { 0x000f, "Creative style setting" },
            { 0x0010, "Contrast setting" },
            { 0x0011, "Saturation setting" },
            { 0x0012, "Sharpness setting" },
            { 0x0016, "White balance setting" },
            { 0x0017, "Color temperature setting" },
            { 0x0018, "Color compensation filter set" },
            { 0x0019, "Custom WB_RGB levels" },
            { 0x001b, "Custom WB_RGB levels 2" },
            { 0x001d, "Custom WB_RGB levels 3" },
            { 0x0020, "Flash mode" },
            { 0x0021, "Flash control" },
            { 0x0023, "Flash exposure comp set" },
            { 0x0024, "AF area mode" },
            { 0x0025, "Long exposure noise reduction" },
            { 0x0026, "High ISO noise reduction" },
            { 0x0027, "Smile shutter mode" },
            { 0x0028, "Red eye reduction" },
            { 0x002d, "HDR setting" },
            { 0x002e, "HDR level" },
            { 0x002f, "Viewing mode" },
            { 0x0030, "Face detection" },
            { 0x0031, "Smile shutter" },
            { 0x0032, "Sweep panorama size" },
            { 0x0033, "Sweep panorama direction" },
            { 0x0034, "Drive mode" },
            { 0x0035, "Multi-frame noise reduction" },
            { 0x0036, "Live view AF setting" },
            { 0x0038, "Panorama size 3D" },
            { 0x0083, "AF button pressed" },
            { 0x0084, "Live view metering" },
            { 0x0085, "Viewing mode 2" },
            { 0x0086, "AE lock" },
            { 0x0087, "Flash status built-in" },
            { 0x0088, "Flash status external" },
            { 0x008b, "Live view focus mode" },
            { 0x0099, "Lens mount" },
            { 0x010c, "Sequence number" },
            { 0x0114, "Folder number" },
            { 0x0116, "Image number" },
            { 0x0200, "Shot number since power-up 2" },
            { 0x0283, "AF button pressed" },
            { 0x0284, "Live view metering" },
            { 0x0285, "Viewing mode 2" },
            { 0x0286, "AE lock" },
            { 0x0287, "Flash status built-in" },
            { 0x0288, "Flash status external" },
            { 0x028b, "Live view focus mode" },
            { 0x030c, "Sequence number" },
            { 0x0314, "Image number" },
            { 0x0316, "Folder number" },
            { 0x03f0, "Lens E-mount version" },
            { 0x03f3, "Lens firmware version" },
            { 0x03f7, "Lens type 2" },
            { 0x0400, "Image number" },
            { 0x0402, "Folder number" },
        };

        /// <summary>
        /// Converts raw values to text for top-level tags, keyed first by tag number and then by
        /// value. Keys 0x1201c and 0x2201c are tag 0x201c with bit 16 or bit 17 added by
        /// valueToString, which gives two model groups their own AF area table. A key written as
        /// unchecked((int)0xffffffff) is -1 as a C# int, and 0xffff0000 becomes -65536, so each
        /// matches a signed int with those bits. Tag 0x200a holds settings (0 to 26) and outcomes
        /// (65536 upward) in one table, because customDescription adds 0x10000 to the outcome
        /// before the lookup.
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesSony = new Dictionary<int, Dictionary<int, string>>
        {
            { 0x0102, new Dictionary<int, string>
                      {
                          { 0x0000, "RAW" },
                          { 0x0001, "Super Fine" },
                          { 0x0002, "Fine" },
                          { 0x0003, "Standard" },
                          { 0x0004, "Economy" },
                          { 0x0005, "Extra Fine" },
                          { 0x0006, "RAW + JPEG/HEIF" },
                          { 0x0007, "Compressed RAW" },
                          { 0x0008, "Compressed RAW + JPEG" },
                          { 0x0009, "Light" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x0105, new Dictionary<int, string>
                      {
                          { 0x0000, "None" },
                          { 0x0004, "Minolta/Sony AF 1.4x APO (D) (0x04)" },
                          { 0x0005, "Minolta/Sony AF 2x APO (D) (0x05)" },
                          { 0x0048, "Minolta/Sony AF 2x APO (D)" },
                          { 0x0050, "Minolta AF 2x APO II" },
                          { 0x0060, "Minolta AF 2x APO" },
                          { 0x0088, "Minolta/Sony AF 1.4x APO (D)" },
                          { 0x0090, "Minolta AF 1.4x APO II" },
                          { 0x00a0, "Minolta AF 1.4x APO" }
                      }
            },
            { 0x0115, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto" },
                          { 0x0001, "Color temperature / color filter" },
                          { 0x0010, "Daylight" },
                          { 0x0020, "Cloudy" },
                          { 0x0030, "Shade" },
                          { 0x0040, "Tungsten" },
                          { 0x0050, "Flash" },
                          { 0x0060, "Fluorescent" },
                          { 0x0070, "Custom" },
                          { 0x0080, "Underwater" }
                      }
            },
            { 0x1000, new Dictionary<int, string>
                      {
                          { 0, "Off" },
                          { 1, "On" }
                      }
            },
            { 0x2008, new Dictionary<int, string>
                      {
                          { 0x00000000, "Off" },
                          { 0x00000001, "On (unused)" },
                          { 0x00010001, "On (dark subtracted)" },
                          { unchecked((int)0xffff0000), "Off (65535)" },
                          { unchecked((int)0xffff0001), "On (65535)" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x2009, new Dictionary<int, string>
                      {
                          { 0x00000000, "Off" },
                          { 0x00000001, "Low" },
                          { 0x00000002, "Normal" },
                          { 0x00000003, "High" },
                          { 0x00000100, "Auto" },
                          { 0x0000ffff, "n/a" }
                      }
            },
            { 0x200A, new Dictionary<int, string>
                      {
                          {0,       "Off"},
                          {1,       "Auto"},
                          {16,      "1.0 EV"},
                          {17,      "1.5 EV"},
                          {18,      "2.0 EV"},
                          {19,      "2.5 EV"},
                          {20,      "3.0 EV"},
                          {21,      "3.5 EV"},
                          {22,      "4.0 EV"},
                          {23,      "4.5 EV"},
                          {24,      "5.0 EV"},
                          {25,      "5.5 EV"},
                          {26,      "6.0 EV"},
                          {65536,   "Uncorrected image"},
                          {65537,   "HDR image (good)"},
                          {65538,   "HDR image (fail 1)"},
                          {65539,   "HDR image (fail 2)"},
                      }
            },
            { 0x200B, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" },
                          { 0x00ff, "n/a" }
                      }
            },
            { 0x200E, new Dictionary<int, string>
                      {
                          {0,   "Off"},
                          {1,   "Toy camera"},
                          {2,   "Pop color"},
                          {3,   "Posterization"},
                          {4,   "Posterization B/W"},
                          {5,   "Retro photo"},
                          {6,   "Soft high key"},
                          {7,   "Partial color (red)"},
                          {8,   "Partial color (green)"},
                          {9,   "Partial color (blue)"},
                          {10,   "Partial color (yellow)"},
                          {13,   "High contrast monochrome"},
                          {16,   "Toy camera (normal)"},
                          {17,   "Toy camera (cool)"},
                          {18,   "Toy camera (warm)"},
                          {19,   "Toy camera (green)"},
                          {20,   "Toy camera (magenta)"},
                          {32,   "Soft focus (low)"},
                          {33,   "Soft focus"},
                          {34,   "Soft focus (high)"},
                          {48,   "Miniature (auto)"},
                          {49,   "Miniature (top)"},
                          {50,   "Miniature (middle horizontal)"},
                          {51,   "Miniature (bottom)"},
                          {52,   "Miniature (left)"},
                          {53,   "Miniature (middle vertical)"},
                          {54,   "Miniature (right)"},
                          {64,   "HDR Painting (low)"},
                          {65,   "HDR Painting"},
                          {66,   "HDR painting (high)"},
                          {80,   "Rich-tone monochrome"},
                          {97,   "Water color"},
                          {98,   "Water color 2"},
                          {112,   "Illustration (low)"},
                          {113,   "Illustration"},
                          {114,   "Illustration (high)"},
                      }
            },
            { 0x200F, new Dictionary<int, string>
                      {
                          { 0, "Off" },
                          { 1, "Low" },
                          { 2, "Mid" },
                          { 3, "High" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x2011, new Dictionary<int, string>
                      {
                          { 0, "Off" },
                          { 2, "Auto" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x2012, new Dictionary<int, string>
                      {
                          { 0, "Off" },
                          { 2, "Auto" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x2013, new Dictionary<int, string>
                      {
                          { 0, "Off" },
                          { 2, "Auto" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x2016, new Dictionary<int, string>
                      {
                          { 0, "No" },
                          { 0x0001, "Yes" }
                      }
            },
            { 0x2017, new Dictionary<int, string>
                      {
                          { 0, "Did not fire" },
                          { 1, "Flash fired" },
                          { 2, "External flash fired" },
                          { 3, "Wireless controlled flash fired" }
                      }
            },
            { 0x201a, new Dictionary<int, string>
                      {
                          { 0, "Off" },
                          { 1, "On" }
                      }
            },
            { 0x201b, new Dictionary<int, string>
                      {
                          { 0x00, "Manual" },
                          { 0x02, "AF-S" },
                          { 0x03, "AF-C" },
                          { 0x04, "AF-A" },
                          { 0x06, "DMF" },
                          { 0x07, "AF-D" }
                      }
            },
            { 0x1201c, new Dictionary<int, string>
                      {
                          { 0, "Wide" },
                          { 4, "Local" },
                          { 8, "Zone" },
                          { 9, "Spot" }
                      }
            },
            { 0x2201c, new Dictionary<int, string>
                      {
                          { 0, "Wide" },
                          { 4, "Flexible spot" },
                          { 8, "Zone" },
                          { 9, "Center" },
                          { 12, "Expanded flexible spot" }
                      }
            },
            { 0x201c, new Dictionary<int, string>
                      {
                          { 0, "Wide" },
                          { 1, "Center" },
                          { 3, "Flexible spot" },
                          { 4, "Flexible spot (LA-EA4)" },
                          { 9, "Center (LA-EA4)" },
                          { 11, "Zone" },
                          { 12, "Expanded flexible spot" },
                      }
            },
            { 0x2021, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "Face tracking" },
                          { 0x02, "Lock on AF" }
                      }
            },
            { 0x2023, new Dictionary<int, string>
                      {
                          { 0x00, "Normal" },
                          { 0x01, "High" }
                      }
            },
            { 0x2028, new Dictionary<int, string>
                      {
                          { 0, "n/a" },
                          { 0x10000, "Off" },
                          { 0x10001, "Standard" },
                          { 0x10002, "High" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0x2029, new Dictionary<int, string>
                      {
                          { 0, "Compressed RAW" },
                          { 1, "Uncompressed RAW" },
                          { 2, "Lossless Compressed RAW" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0x202b, new Dictionary<int, string>
                      {
                          { 0, "Standard" },
                          { 1, "Ambience" },
                          { 2, "White" }
                      }
            },
            { 0x202c, new Dictionary<int, string>
                      {
                          { 0x0100, "Multi-segment" },
                          { 0x0200, "Center-weighted average" },
                          { 0x0301, "Spot (standard)" },
                          { 0x0302, "Spot (large)" },
                          { 0x0400, "Average" },
                          { 0x0500, "Highlight" }
                      }
            },
            { 0x202e, new Dictionary<int, string>
                      {
                          { 0, "n/a" },
                          { 1, "Standard" },
                          { 2, "Fine" },
                          { 3, "Extra fine" },
                          { 4, "Light" },
                          { 0x10000, "RAW" },
                          { 0x10001, "RAW + standard" },
                          { 0x10002, "RAW + fine" },
                          { 0x10003, "RAW + extra fine" },
                          { 0x10004, "RAW + light" },
                          { 0x20000, "S-size RAW" },
                          { 0x30000, "M-size RAW" },
                          { 0x30002, "M-size RAW + fine" },
                          { 0x30003, "M-size RAW + extra fine" }
                      }
            },
            { 0x2039, new Dictionary<int, string>
                      {
                          { 0, "JPEG" },
                          { 1, "HEIF" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb000, new Dictionary<int, string>
                      {
                          { 2, "JPEG" },
                          { 0x1000000, "SR2" },
                          { 0x2000000, "ARW 1.0" },
                          { 0x3000000, "ARW 2.0" },
                          { 0x3010000, "ARW 2.1" },
                          { 0x3020000, "ARW 2.2" },
                          { 0x3030000, "ARW 2.3" },
                          { 0x3030100, "ARW 2.3.1" },
                          { 0x3030200, "ARW 2.3.2" },
                          { 0x3030300, "ARW 2.3.3" },
                          { 0x3030500, "ARW 2.3.5" },
                          { 0x4000000, "ARW 4.0" },
                          { 0x4000100, "ARW 4.0.1" }
                      }
            },
            { 0xb001, new Dictionary<int, string>
                      {
                          { 2, "DSC-R1" },
                          { 256, "DSLR-A100" },
                          { 257, "DSLR-A900" },
                          { 258, "DSLR-A700" },
                          { 259, "DSLR-A200" },
                          { 260, "DSLR-A350" },
                          { 261, "DSLR-A300" },
                          { 262, "DSLR-A900 (APS-C mode)" },
                          { 263, "DSLR-A380/A390" },
                          { 264, "DSLR-A330" },
                          { 265, "DSLR-A230" },
                          { 266, "DSLR-A290" },
                          { 269, "DSLR-A850" },
                          { 270, "DSLR-A850 (APS-C mode)" },
                          { 273, "DSLR-A550" },
                          { 274, "DSLR-A500" },
                          { 275, "DSLR-A450" },
                          { 278, "NEX-5" },
                          { 279, "NEX-3" },
                          { 280, "SLT-A33" },
                          { 281, "SLT-A55 / SLT-A55V" },
                          { 282, "DSLR-A560" },
                          { 283, "DSLR-A580" },
                          { 284, "NEX-C3" },
                          { 285, "SLT-A35" },
                          { 286, "SLT-A65 / SLT-A65V" },
                          { 287, "SLT-A77 / SLT-A77V" },
                          { 288, "NEX-5N" },
                          { 289, "NEX-7" },
                          { 290, "NEX-VG20E" },
                          { 291, "SLT-A37" },
                          { 292, "SLT-A57" },
                          { 293, "NEX-F3" },
                          { 294, "SLT-A99 / SLT-A99V" },
                          { 295, "NEX-6" },
                          { 296, "NEX-5R" },
                          { 297, "DSC-RX100" },
                          { 298, "DSC-RX1" },
                          { 299, "NEX-VG900" },
                          { 300, "NEX-VG30E" },
                          { 302, "ILCE-3000 / ILCE-3500" },
                          { 303, "SLT-A58" },
                          { 305, "NEX-3N" },
                          { 306, "ILCE-7" },
                          { 307, "NEX-5T" },
                          { 308, "DSC-RX100M2" },
                          { 309, "DSC-RX10" },
                          { 310, "DSC-RX1R" },
                          { 311, "ILCE-7R" },
                          { 312, "ILCE-6000" },
                          { 313, "ILCE-5000" },
                          { 317, "DSC-RX100M3" },
                          { 318, "ILCE-7S" },
                          { 319, "ILCA-77M2" },
                          { 339, "ILCE-5100" },
                          { 340, "ILCE-7M2" },
                          { 341, "DSC-RX100M4" },
                          { 342, "DSC-RX10M2" },
                          { 344, "DSC-RX1RM2" },
                          { 346, "ILCE-QX1" },
                          { 347, "ILCE-7RM2" },
                          { 350, "ILCE-7SM2" },
                          { 353, "ILCA-68" },
                          { 354, "ILCA-99M2" },
                          { 355, "DSC-RX10M3" },
                          { 356, "DSC-RX100M5" },
                          { 357, "ILCE-6300" },
                          { 358, "ILCE-9" },
                          { 360, "ILCE-6500" },
                          { 362, "ILCE-7RM3" },
                          { 363, "ILCE-7M3" },
                          { 364, "DSC-RX0" },
                          { 365, "DSC-RX10M4" },
                          { 366, "DSC-RX100M6" },
                          { 367, "DSC-HX99" },
                          { 369, "DSC-RX100M5A" },
                          { 371, "ILCE-6400" },
                          { 372, "DSC-RX0M2" },
                          { 373, "DSC-HX95" },
                          { 374, "DSC-RX100M7" },
                          { 375, "ILCE-7RM4" },
                          { 376, "ILCE-9M2" },
                          { 378, "ILCE-6600" },
                          { 379, "ILCE-6100" },
                          { 380, "ZV-1" },
                          { 381, "ILCE-7C" },
                          { 382, "ZV-E10" },
                          { 383, "ILCE-7SM3" },
                          { 384, "ILCE-1" },
                          { 385, "ILME-FX3" },
                          { 386, "ILCE-7RM3A" },
                          { 387, "ILCE-7RM4A" },
                          { 388, "ILCE-7M4" },
                          { 389, "ZV-1F" },
                          { 390, "ILCE-7RM5" },
                          { 391, "ILME-FX30" },
                          { 393, "ZV-E1" },
                          { 394, "ILCE-6700" },
                          { 395, "ZV-1M2" }
                      }
            },
            { 0xb023, new Dictionary<int, string>
                      {
                          { 0x00, "Standard" },
                          { 0x01, "Portrait" },
                          { 0x02, "Text" },
                          { 0x03, "Night scene" },
                          { 0x04, "Sunset" },
                          { 0x05, "Sports" },
                          { 0x06, "Landscape" },
                          { 0x07, "Night portrait" },
                          { 0x08, "Macro" },
                          { 0x09, "Super macro" },
                          { 0x10, "Auto" },
                          { 0x11, "Night view / Portrait" },
                          { 0x12, "Sweep panorama" },
                          { 0x13, "Handheld night shot" },
                          { 0x14, "Anti motion blur" },
                          { 0x15, "Cont. priority AE" },
                          { 0x16, "Auto+" },
                          { 0x17, "3D sweep panorama" },
                          { 0x18, "Superior auto" },
                          { 0x19, "High sensitivity" },
                          { 0x1a, "Fireworks" },
                          { 0x1b, "Food" },
                          { 0x1c, "Pet" },
                          { 0x21, "HDR" },
                          { 0xffff, "n/a" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0xb024, new Dictionary<int, string>
                      {
                          { 0x00, "ISO setting used" },
                          { 0x01, "High key" },
                          { 0x02, "Low key" }
                      }
            },
            { 0xb025, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "Standard" },
                          { 0x02, "Advanced auto" },
                          { 0x03, "Auto" },
                          { 0x08, "Advanced Lv1" },
                          { 0x09, "Advanced Lv2" },
                          { 0x0a, "Advanced Lv3" },
                          { 0x0b, "Advanced Lv4" },
                          { 0x0c, "Advanced Lv5" },
                          { 0x10, "Lv1" },
                          { 0x11, "Lv2" },
                          { 0x12, "Lv3" },
                          { 0x13, "Lv4" },
                          { 0x14, "Lv5" }
                      }
            },
            { 0xb026, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "On" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0xb029, new Dictionary<int, string>
                      {
                          { 0x00, "Standard" },
                          { 0x01, "Vivid" },
                          { 0x02, "Portrait" },
                          { 0x03, "Landscape" },
                          { 0x04, "Sunset" },
                          { 0x05, "Night view / portrait" },
                          { 0x06, "B&W" },
                          { 0x07, "Adobe RGB" },
                          { 0x0c, "Neutral" },
                          { 0x0d, "Clear" },
                          { 0x0e, "Deep" },
                          { 0x0f, "Light" },
                          { 0x10, "Autumn leaves" },
                          { 0x11, "Sepia" },
                          { 0x12, "FL" },
                          { 0x13, "Vivid 2" },
                          { 0x14, "IN" },
                          { 0x15, "SH" },
                          { 0x64, "Neutral" },
                          { 0x65, "Clear" },
                          { 0x66, "Deep" },
                          { 0x67, "Light" },
                          { 0x68, "Night view" },
                          { 0x69, "Autumn leaves" },
                          { 0xff, "Off" },
                          { unchecked((int)0xffffffff), "n/a" }
                      }
            },
            { 0xb040, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "On" },
                          { 0x02, "Close Focus" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb041, new Dictionary<int, string>
                      {
                          { 0x00, "Program AE" },
                          { 0x01, "Portrait" },
                          { 0x02, "Beach" },
                          { 0x03, "Sports" },
                          { 0x04, "Snow" },
                          { 0x05, "Landscape" },
                          { 0x06, "Auto" },
                          { 0x07, "Aperture-priority AE" },
                          { 0x08, "Shutter speed priority AE" },
                          { 0x09, "Night scene / twilight" },
                          { 0x0a, "Hi-speed shutter" },
                          { 0x0b, "Twilight portrait" },
                          { 0x0c, "Soft snap / portrait" },
                          { 0x0d, "Fireworks" },
                          { 0x0e, "Smile shutter" },
                          { 0x0f, "Manual" },
                          { 0x12, "High sensitivity" },
                          { 0x13, "Macro" },
                          { 0x14, "Advanced sports shooting" },
                          { 0x1d, "Underwater" },
                          { 0x21, "Food" },
                          { 0x22, "Sweep panorama" },
                          { 0x23, "Handheld night shot" },
                          { 0x24, "Anti-motion blur" },
                          { 0x25, "Pet" },
                          { 0x26, "Backlight correction HDR" },
                          { 0x27, "Superior auto" },
                          { 0x28, "Background defocus" },
                          { 0x29, "Soft skin" },
                          { 0x2a, "3D image" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb042, new Dictionary<int, string>
                      {
                          { 0x01, "AF-S" },
                          { 0x02, "AF-C" },
                          { 0x04, "Permanent-AF" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb043, new Dictionary<int, string>
                      {
                          { 0x00, "Multi or default" },
                          { 0x01, "Center or multi" },
                          { 0x02, "Spot or center" },
                          { 0x03, "Flexible spot or spot" },
                          { 0x04, "Flexible spot" },
                          { 0x06, "Touch" },
                          { 0x0a, "Selective (for miniature effect)" },
                          { 0x0e, "Tracking" },
                          { 0x0f, "Face tracking" },
                          { 0xff, "Manual" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb044, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "Auto" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb047, new Dictionary<int, string>
                      {
                          { 0x00, "Standard" },
                          { 0x01, "Fine" },
                          { 0x02, "Extra fine" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb048, new Dictionary<int, string>
                      {
                          { unchecked((int)0xffff8000), "Low" },
                          { unchecked((int)0xfffffff7), "-9/3" },
                          { unchecked((int)0xfffffff8), "-8/3" },
                          { unchecked((int)0xfffffff9), "-7/3" },
                          { unchecked((int)0xfffffffa), "-6/3" },
                          { unchecked((int)0xfffffffb), "-5/3" },
                          { unchecked((int)0xfffffffc), "-4/3" },
                          { unchecked((int)0xfffffffd), "-3/3" },
                          { unchecked((int)0xfffffffe), "-2/3" },
                          { unchecked((int)0xffffffff), "-1/3" },
                          { 0x00, "Normal" },
                          { 0x01, "+1/3" },
                          { 0x02, "+2/3" },
                          { 0x03, "+3/3" },
                          { 0x04, "+4/3" },
                          { 0x05, "+5/3" },
                          { 0x06, "+6/3" },
                          { 0x09, "+9/3" },
                          { unchecked((int)0x00000080), "n/a" },
                          { unchecked((int)0x00007fff), "High" }
                      }
            },
            { 0xb049, new Dictionary<int, string>
                      {
                          { 0x00, "Normal" },
                          { 0x02, "Continuous" },
                          { 0x05, "Exposure bracketing" },
                          { 0x06, "White balance bracketing" },
                          { 0x08, "DRO bracketing" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb04a, new Dictionary<int, string>
                      {
                          { 0x00, "Single" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb04b, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "On (Continuous)" },
                          { 0x02, "On (Shooting)" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb04e, new Dictionary<int, string>
                      {
                          { 0x00, "Manual" },
                          { 0x02, "AF-S" },
                          { 0x03, "AF-C" },
                          { 0x05, "Semi-manual" },
                          { 0x06, "DMF" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb04f, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "Standard" },
                          { 0x02, "Plus" }
                      }
            },
            { 0xb050, new Dictionary<int, string>
                      {
                          { 0x00, "Normal" },
                          { 0x01, "High" },
                          { 0x02, "Low" },
                          { 0x03, "Off" },
                          { 0xffff, "n/a" }
                      }
            },
            { 0xb052, new Dictionary<int, string>
                      {
                          { 0x00, "Off" },
                          { 0x01, "On" },
                          { 0x02, "Advanced" }
                      }
            },
            { 0xb054, new Dictionary<int, string>
                      {
                          { 0x00, "Auto" },
                          { 0x04, "Custom" },
                          { 0x05, "Daylight" },
                          { 0x06, "Cloudy" },
                          { 0x07, "Cool white fluorescent" },
                          { 0x08, "Day white fluorescent" },
                          { 0x09, "Daylight fluorescent" },
                          { 0x0a, "Incandescent 2" },
                          { 0x0b, "Warm white fluorescent" },
                          { 0x0e, "Incandescent" },
                          { 0x0f, "Flash" },
                          { 0x11, "Underwater 1 (blue water)" },
                          { 0x12, "Underwater 2 (green water)" },
                          { 0x13, "Underwater auto" }
                      }
            },
        };

        /// <summary>
        /// Value tables for layout type 1, keyed by the same word index as kLabelsCamSettings1.
        /// descCamSettings1 uses them only for labelled words that none of its numeric branches
        /// (words 0, 1, 3, 20, 22, 47 and 48) has taken. The lookup runs on the adjusted value, so
        /// drive mode (word 4) is matched on its low byte only. A value missing from an inner table
        /// prints as the number followed by " &lt;unknown&gt;".
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesCamSettings1 = new Dictionary<int, Dictionary<int, string>>
        {
            { 0x0002, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            },
            { 0x0004, new Dictionary<int, string>
                      {
                          { 0x0001, "Single frame" },
                          { 0x0002, "Continuous high" },
                          { 0x0004, "Self-timer 10 sec" },
                          { 0x0005, "Self-timer 2 sec, mirror lock-up" },
                          { 0x0006, "Single-frame bracketing" },
                          { 0x0007, "Continuous bracketing" },
                          { 0x000a, "Remote commander" },
                          { 0x000b, "Mirror lock-up" },
                          { 0x0012, "Continuous low"},
                          { 0x0018, "White balance bracketing low" },
                          { 0x0019, "D-range optimizer bracketing low" },
                          { 0x0028, "White balance bracketing high" },
                          { 0x0029, "D-range optimizer bracketing high" }
                      }
            },
            { 0x0005, new Dictionary<int, string>
                      {
                          { 0x0002, "Auto" },
                          { 0x0004, "Daylight" },
                          { 0x0005, "Fluorescent" },
                          { 0x0006, "Tungsten" },
                          { 0x0007, "Flash" },
                          { 0x0010, "Cloudy" },
                          { 0x0011, "Shade" },
                          { 0x0012, "Color temperature / Color filter" },
                          { 0x0020, "Custom 1" },
                          { 0x0021, "Custom 2" },
                          { 0x0022, "Custom 3" }
                      }
            },
            { 0x000f, new Dictionary<int, string>
                      {
                          { 0x0002, "Auto" },
                          { 0x0004, "Daylight" },
                          { 0x0005, "Fluorescent" },
                          { 0x0006, "Tungsten" },
                          { 0x0007, "Flash" },
                          { 0x000c, "Color temperature" },
                          { 0x000d, "Color filter" },
                          { 0x000e, "Custom" },
                          { 0x0010, "Cloudy" },
                          { 0x0011, "Shade" }
                      }
            },
            { 0x0010, new Dictionary<int, string>
                      {
                          { 0x0000, "Manual" },
                          { 0x0001, "AF-S" },
                          { 0x0002, "AF-C" },
                          { 0x0003, "AF-A" },
                          { 0x0004, "DMF" }
                      }
            },
            { 0x0011, new Dictionary<int, string>
                      {
                          { 0x0000, "Wide" },
                          { 0x0001, "Local" },
                          { 0x0002, "Spot" }
                      }
            },
            { 0x0012, new Dictionary<int, string>
                      {
                          { 0x0001, "Center" },
                          { 0x0002, "Top" },
                          { 0x0003, "Upper-right" },
                          { 0x0004, "Right" },
                          { 0x0005, "Lower-right" },
                          { 0x0006, "Bottom" },
                          { 0x0007, "Lower-left" },
                          { 0x0008, "Left" },
                          { 0x0009, "Upper-left" },
                          { 0x000a, "Far right" },
                          { 0x000b, "Far left" }
                      }
            },
            { 0x0013, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto-flash" },
                          { 0x0002, "Rear sync" },
                          { 0x0003, "Wireless" },
                          { 0x0004, "Fill-flash" },
                          { 0x0005, "Flash off" },
                          { 0x0006, "Slow sync" }
                      }
            },
            { 0x0015, new Dictionary<int, string>
                      {
                          { 0x0001, "Multi-segment" },
                          { 0x0002, "Center-weighted average" },
                          { 0x0004, "Spot" }
                      }
            },
            { 0x0018, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "Standard" },
                          { 0x0002, "Advanced auto" },
                          { 0x0003, "Advanced level" }
                      }
            },
            { 0x001A, new Dictionary<int, string>
                      {
                          { 0x0001, "Standard" },
                          { 0x0002, "Vivid" },
                          { 0x0003, "Portrait" },
                          { 0x0004, "Landscape" },
                          { 0x0005, "Sunset" },
                          { 0x0006, "Night view / Portrait" },
                          { 0x0008, "B&W" },
                          { 0x0009, "Adobe RGB" },
                          { 0x000b, "Neutral" },
                          { 0x000c, "Clear" },
                          { 0x000d, "Deep" },
                          { 0x000e, "Light" },
                          { 0x000f, "Autumn leaves" },
                          { 0x0010, "Sepia" }
                      }
            },
            { 0x001b, new Dictionary<int, string>
                      {
                          { 0x0000, "sRGB" },
                          { 0x0001, "Adobe RGB" },
                          { 0x0005, "Adobe RGB (A700)" }
                      }
            },
            { 0x0023, new Dictionary<int, string>
                      {
                          { 0x0000, "ADI" },
                          { 0x0001, "Pre-flash TTL" },
                          { 0x0002, "Manual" }
                      }
            },
            { 0x0028, new Dictionary<int, string>
                      {
                          { 0x0000, "AF" },
                          { 0x0001, "Release" }
                      }
            },
            { 0x0029, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto" },
                          { 0x0001, "On" }
                      }
            },
            { 0x002A, new Dictionary<int, string>
                      {
                          { 0x0000, "On" },
                          { 0x0001, "Off" }
                      }
            },
            { 0x002B, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            },
            { 0x002C, new Dictionary<int, string>
                      {
                          { 0x0000, "Normal" },
                          { 0x0001, "Low" },
                          { 0x0002, "High" },
                          { 0x0003, "Off" }
                      }
            },
            { 0x002D, new Dictionary<int, string>
                      {
                          { 0x0001, "Standard" },
                          { 0x0002, "Vivid" },
                          { 0x0003, "Portrait" },
                          { 0x0004, "Landscape" },
                          { 0x0005, "Sunset" },
                          { 0x0007, "Night view / Portrait" },
                          { 0x0008, "B&W" },
                          { 0x0009, "Adobe RGB" },
                          { 0x000b, "Neutral" },
                          { 0x0081, "Style box 1" },
                          { 0x0082, "Style box 2" },
                          { 0x0083, "Style box 3" },
                          { 0x0084, "Style box 4" },
                          { 0x0085, "Style box 5" },
                          { 0x0086, "Style box 6" },
                          }
            },
            { 0x002e, new Dictionary<int, string>
                      {
                          { 0x0000, "AF" },
                          { 0x0001, "Manual" }
                      }
            },
            { 0x003c, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto" },
                          { 0x0001, "Manual" },
                          { 0x0002, "Program AE" },
                          { 0x0003, "Aperture-priority AE" },
                          { 0x0004, "Shutter speed priority AE" },
                          { 0x0008, "Program shift A" },
                          { 0x0009, "Program shift S" },
                          { 0x0010, "Portrait" },
                          { 0x0011, "Sports" },
                          { 0x0012, "Sunset" },
                          { 0x0013, "Night portrait" },
                          { 0x0014, "Landscape" },
                          { 0x0015, "Macro" },
                          { 0x0023, "Auto no flash" }
                      }
            },
            { 0x003d, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            },
            { 0x003e, new Dictionary<int, string>
                      {
                          { 0x0000, "Did not fire" },
                          { 0x0001, "Fired" },
                          { 0x0002, "External flash, did not fire" },
                          { 0x0003, "External flash, fired" }
                      }
            },
            { 0x003f, new Dictionary<int, string>
                      {
                          { 0x0000, "Horizontal (normal)" },
                          { 0x0001, "Rotate 90 CW" },
                          { 0x0002, "Rotate 270 CW" }
                      }
            },
            { 0x0040, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0002, "On" }
                      }
            },
            { 0x004c, new Dictionary<int, string>
                      {
                          { 0x0001, "Fired, auto-flash" },
                          { 0x0002, "Fired, fill-flash" },
                          { 0x0003, "Fired, rear sync" },
                          { 0x0004, "Fired, wireless" },
                          { 0x0005, "Did not fire" },
                          { 0x0006, "Fired, slow sync" },
                          { 0x0011, "Fired, Autoflash, red-eye reduction" },
                          { 0x0012, "Fired, fill-flash, red-eye reduction" },
                          { 0x0022, "Fired, fill-flash, HSS" }
                      }
            },
            { 0x004d, new Dictionary<int, string>
                      {
                          { 0x0000, "Manual" },
                          { 0x0001, "AF-S" },
                          { 0x0002, "AF-C" },
                          { 0x0003, "AF-A" },
                          { 0x0004, "DMF" }
                      }
            },
            { 0x0050, new Dictionary<int, string>
                      {
                          { 0x0002, "Empty" },
                          { 0x0003, "Very low" },
                          { 0x0004, "Low" },
                          { 0x0005, "Sufficient" },
                          { 0x0006, "Full" }
                      }
            },
            { 0x0053, new Dictionary<int, string>
                      {
                          { 0x0000, "Not confirmed" },
                          { 0x0004, "Not confirmed, Tracking" },
                          { 0x0001, "Confirmed" },
                          { 0x0002, "Failed" },
                          { 0x0003, "Confirmed, failed" },
                          { 0x0005, "Confirmed, tracking" },
                          { 0x0006, "Not confirmed, failed, tracking" },
                          { 0x0007, "Confirmed, failed, tracking" }
                      }
            },
            { 0x0054, new Dictionary<int, string>
                      {
                          { 0x0001, "Large" },
                          { 0x0002, "Medium" },
                          { 0x0003, "Small" }
                      }
            },
            { 0x0055, new Dictionary<int, string>
                      {
                          { 0x0001, "3:2" },
                          { 0x0002, "16:9" }
                      }
            },
            { 0x0056, new Dictionary<int, string>
                      {
                          { 0x0000, "RAW" },
                          { 0x0002, "CRAW" },
                          { 0x0010, "Extra fine" },
                          { 0x0020, "Fine" },
                          { 0x0022, "RAW + JPEG" },
                          { 0x0023, "CRAW + JPEG" },
                          { 0x0030, "Standard" }
                      }
            },
            { 0x0058, new Dictionary<int, string>
                      {
                          { 0x0021, "1/3 EV" },
                          { 0x0032, "1/2 EV" }
                      }
            },
            { 0x006a, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            }
        };

        /// <summary>
        /// Value tables for layout type 2 by word index, used by descCamSettings2 in the same way.
        /// Its numeric branches take words 0, 1, 3, 18, 20, 40 and 41 before this table is reached.
        /// Drive mode sits at word 0x7e here and is masked to its low byte before the lookup. Keys
        /// 0x0002 and 0x0004 mean different fields than the same keys in kValuesCamSettings1.
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesCamSettings2 = new Dictionary<int, Dictionary<int, string>>
        {
            { 0x0002, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            },
            { 0x0004, new Dictionary<int, string>
                      {
                          { 0x0002, "Auto" },
                          { 0x0004, "Daylight" },
                          { 0x0005, "Fluorescent" },
                          { 0x0006, "Tungsten" },
                          { 0x0007, "Flash" },
                          { 0x0010, "Cloudy" },
                          { 0x0011, "Shade" },
                          { 0x0012, "Color temperature / Color filter" },
                          { 0x0020, "Custom 1" },
                          { 0x0021, "Custom 2" },
                          { 0x0022, "Custom 3" }
                      }
            },
            { 0x000e, new Dictionary<int, string>
                      {
                          { 0x0002, "Auto" },
                          { 0x0004, "Daylight" },
                          { 0x0005, "Fluorescent" },
                          { 0x0006, "Tungsten" },
                          { 0x0007, "Flash" },
                          { 0x000c, "Color temperature" },
                          { 0x000d, "Color filter" },
                          { 0x000e, "Custom" },
                          { 0x0010, "Cloudy" },
                          { 0x0011, "Shade" }
                      }
            },
            { 0x000f, new Dictionary<int, string>
                      {
                          { 0x0000, "Manual" },
                          { 0x0001, "AF-S" },
                          { 0x0002, "AF-C" },
                          { 0x0003, "AF-A" }
                      }
            },
            { 0x0010, new Dictionary<int, string>
                      {
                          { 0x0000, "Wide" },
                          { 0x0001, "Local" },
                          { 0x0002, "Spot" }
                      }
            },
            { 0x0011, new Dictionary<int, string>
                      {
                          { 0x0001, "Center" },
                          { 0x0002, "Top" },
                          { 0x0003, "Upper-right" },
                          { 0x0004, "Right" },
                          { 0x0005, "Lower-right" },
                          { 0x0006, "Bottom" },
                          { 0x0007, "Lower-left" },
                          { 0x0008, "Left" },
                          { 0x0009, "Upper-left" }
                      }
            },
            { 0x0013, new Dictionary<int, string>
                      {
                          { 0x0001, "Multi-segment" },
                          { 0x0002, "Center-weighted average" },
                          { 0x0004, "Spot" }
                      }
            },
            { 0x0016, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "Standard" },
                          { 0x0002, "Advanced auto" },
                          { 0x0003, "Advanced level" }
                      }
            },
            { 0x0018, new Dictionary<int, string>
                      {
                          { 0x0001, "Standard" },
                          { 0x0002, "Vivid" },
                          { 0x0003, "Portrait" },
                          { 0x0004, "Landscape" },
                          { 0x0005, "Sunset" },
                          { 0x0006, "Night view / Portrait" },
                          { 0x0008, "B&W" }
                      }
            },
            { 0x001F, new Dictionary<int, string>
                      {
                          { 0x0000, "ADI" },
                          { 0x0001, "Pre-flash TTL" },
                          { 0x0002, "Manual" }
                      }
            },
            { 0x0025, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            },
            { 0x0026, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "Low" },
                          { 0x0002, "Normal" },
                          { 0x0003, "High" }
                      }
            },
            { 0x0027, new Dictionary<int, string>
                      {
                          { 0x0001, "Standard" },
                          { 0x0002, "Vivid" },
                          { 0x0003, "Portrait" },
                          { 0x0004, "Landscape" },
                          { 0x0005, "Sunset" },
                          { 0x0007, "Night view / Portrait" },
                          { 0x0008, "B&W" }
                      }
            },
            { 0x003C, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto" },
                          { 0x0001, "Manual" },
                          { 0x0002, "Program AE" },
                          { 0x0003, "Aperture-priority AE" },
                          { 0x0004, "Shutter speed priority AE" },
                          { 0x0008, "Program shift A" },
                          { 0x0009, "Program shift S" },
                          { 0x0010, "Portrait" },
                          { 0x0011, "Sports" },
                          { 0x0012, "Sunset" },
                          { 0x0013, "Night portrait" },
                          { 0x0014, "Landscape" },
                          { 0x0015, "Macro" },
                          { 0x0023, "Auto no flash" }
                      }
            },
            { 0x003D, new Dictionary<int, string>
                      {
                          { 0x0000, "Off" },
                          { 0x0001, "On" }
                      }
            },
            { 0x003E, new Dictionary<int, string>
                      {
                          { 0x0000, "Did not fire" },
                          { 0x0001, "Fired" },
                          { 0x0002, "External flash, did not fire" },
                          { 0x0003, "External flash, fired" }
                      }
            },
            { 0x003F, new Dictionary<int, string>
                      {
                          { 0x0000, "Horizontal (normal)" },
                          { 0x0001, "Rotate 90 CW" },
                          { 0x0002, "Rotate 270 CW" }
                      }
            },
            { 0x0040, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0002, "On" }
                      }
            },
            { 0x004c, new Dictionary<int, string>
                      {
                          { 0x0001, "Fired, auto-flash" },
                          { 0x0002, "Fired, fill-flash" },
                          { 0x0003, "Fired, rear Sync" },
                          { 0x0004, "Fired, wireless" },
                          { 0x0005, "Did not fire" },
                          { 0x0006, "Fired, slow Sync" },
                          { 0x0011, "Fired, auto-flash, red-eye reduction" },
                          { 0x0012, "Fired, fill-flash, red-eye reduction" },
                          { 0x0022, "Fired, fill-flash, HSS" }
                      }
            },
            { 0x004D, new Dictionary<int, string>
                      {
                          { 0x0000, "Manual" },
                          { 0x0001, "AF-S" },
                          { 0x0002, "AF-C" },
                          { 0x0003, "AF-A" }
                      }
            },
            { 0x0053, new Dictionary<int, string>
                      {
                          { 0x0000, "Not confirmed" },
                          { 0x0004, "Not confirmed, Tracking" },
                          { 0x0001, "Confirmed" },
                          { 0x0002, "Failed" },
                          { 0x0003, "Confirmed, failed" },
                          { 0x0005, "Confirmed, tracking" },
                          { 0x0006, "Not confirmed, failed, tracking" },
                          { 0x0007, "Confirmed, failed, tracking" }
                      }
            },
            { 0x0054, new Dictionary<int, string>
                      {
                          { 0x0001, "Large" },
                          { 0x0002, "Medium" },
                          { 0x0003, "Small" }
                      }
            },
            { 0x0055, new Dictionary<int, string>
                      {
                          { 0x0001, "3:2" },
                          { 0x0002, "16:9" }
                      }
            },
            { 0x0056, new Dictionary<int, string>
                      {
                          { 0x0000, "RAW" },
                          { 0x0002, "CRAW" },
                          { 0x0010, "Extra fine" },
                          { 0x0020, "Fine" },
                          { 0x0022, "RAW + JPEG" },
                          { 0x0023, "CRAW + JPEG" },
                          { 0x0030, "Standard" }
                      }
            },
            { 0x0058, new Dictionary<int, string>
                      {
                          { 0x0021, "1/3 EV" },
                          { 0x0032, "1/2 EV" }
                      }
            },
            { 0x007E, new Dictionary<int, string>
                      {
                          { 0x0001, "Single frame" },
                          { 0x0002, "Continuous high" },
                          { 0x0004, "Self-timer 10 sec" },
                          { 0x0005, "Self-timer 2 sec, mirror lock-up" },
                          { 0x0007, "Continuous bracketing" },
                          { 0x000a, "Remote commander" },
                          { 0x000b, "Continuous self-timer" }
                      }
            },
            { 0x007F, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto-flash" },
                          { 0x0002, "Rear sync" },
                          { 0x0003, "Wireless" },
                          { 0x0004, "Fill-flash" },
                          { 0x0005, "Flash Off" },
                          { 0x0006, "Slow sync" }
                      }
            },
            { 0x0083, new Dictionary<int, string>
                      {
                          { 0x0005, "Adobe RGB" },
                          { 0x0006, "sRGB"}
                      }
            }
        };

        /// <summary>
        /// Value tables for layout type 3, keyed by byte offset. Several fields pack two values
        /// into one byte. For white balance setting (0x16), the high nibble selects the light
        /// source and a low nibble of 0 to 6 stands for fine tune -3 to +3, so 0x43 prints "Cloudy
        /// (0)". The entries at 0x283 to 0x30c repeat those at 0x83 to 0x10c for the other model
        /// range. A miss at offset 2 or 268 (0x10c) prints the bare number, without "
        /// &lt;unknown&gt;".
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesCamSettings3 = new Dictionary<int, Dictionary<int, string>>
        {
            { 0x0002, new Dictionary<int, string>
                      {
                          { 0x0000, "Auto" },
                          { 0x00fe, "n/a" }
                      }
            },
            { 0x0004, new Dictionary<int, string>
                      {
                          { 0x0010, "Single frame" },
                          { 0x0021, "Continuous high" },
                          { 0x0022, "Continuous low" },
                          { 0x0030, "Speed priority continuous" },
                          { 0x0051, "Self-timer 10 sec" },
                          { 0x0052, "Self-timer 2 sec, mirror lock-up" },
                          { 0x0071, "Continuous bracketing 0.3 EV" },
                          { 0x0075, "Continuous bracketing 0.7 EV" },
                          { 0x0091, "White balance bracketing low" },
                          { 0x0092, "White balance bracketing high" },
                          { 0x00c0, "Remote commander" }
                      }
            },
            { 0x0005, new Dictionary<int, string>
                      {
                          { 0x0001, "Program AE" },
                          { 0x0002, "Aperture-priority AE" },
                          { 0x0003, "Shutter speed priority AE" },
                          { 0x0004, "Manual" },
                          { 0x0005, "Cont. priority AE" },
                          { 0x0010, "Auto" },
                          { 0x0011, "Auto (no flash)" },
                          { 0x0012, "Auto+" },
                          { 0x0031, "Portrait" },
                          { 0x0032, "Landscape" },
                          { 0x0033, "Macro" },
                          { 0x0034, "Sports" },
                          { 0x0035, "Sunset" },
                          { 0x0036, "Night view" },
                          { 0x0037, "Night view / Portrait" },
                          { 0x0038, "Handheld night shot" },
                          { 0x0039, "3D sweep panorama" },
                          { 0x0040, "Auto 2" },
                          { 0x0041, "Auto 2 (no flash)" },
                          { 0x0050, "Sweep panorama" },
                          { 0x0060, "Anti motion blur" },
                          { 0x0081, "Pop color" },
                          { 0x0082, "Posterization" },
                          { 0x0083, "Posterization B/W" },
                          { 0x0084, "Retro photo" },
                          { 0x0085, "High-key" },
                          { 0x0086, "Partial color red" },
                          { 0x0087, "Partial color green" },
                          { 0x0088, "Partial color blue" },
                          { 0x0089, "Partial color yellow" },
                          { 0x008a, "High contrast monochrome" },
                          { 0x0080, "Toy camera" }
                      }
            },
            { 0x0006, new Dictionary<int, string>
                      {
                          { 0x0011, "AF-S" },
                          { 0x0012, "AF-C" },
                          { 0x0013, "AF-A" },
                          { 0x0020, "Manual" },
                          { 0x0030, "DMF" }
                      }
            },
            { 0x0007, new Dictionary<int, string>
                      {
                          { 0x0001, "Multi-segment" },
                          { 0x0002, "Center-weighted average" },
                          { 0x0003, "Spot" }
                      }
            },
            { 0x0009, new Dictionary<int, string>
                      {
                          { 0x0015, "Large (3:2)" },
                          { 0x0016, "Medium (3:2)" },
                          { 0x0017, "Small (3:2)" },
                          { 0x0019, "Large (16:9)" },
                          { 0x001a, "Medium (16:9)" },
                          { 0x001b, "Small (16:9)" }
                      }
            },
            { 0x000A, new Dictionary<int, string>
                      {
                          { 0x0004, "3:2" },
                          { 0x0008, "16:9" }
                      }
            },
            { 0x000B, new Dictionary<int, string>
                      {
                          { 0x0002, "RAW" },
                          { 0x0004, "RAW + JPEG" },
                          { 0x0006, "Fine" },
                          { 0x0007, "Standard" },
                      }
            },
            { 0x000C, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0010, "On (Auto)" },
                          { 0x0011, "On (Manual)" }
                      }
            },
            { 0x000E, new Dictionary<int, string>
                      {
                          { 0x0001, "sRGB" },
                          { 0x0002, "Adobe RGB" }
                      }
            },
            { 0x000F, new Dictionary<int, string>
                      {
                          { 0x0010, "Standard" },
                          { 0x0020, "Vivid" },
                          { 0x0040, "Portrait" },
                          { 0x0050, "Landscape" },
                          { 0x0060, "B&W" },
                          { 0x00a0, "Sunset" }
                      }
            },
            { 0x0016, new Dictionary<int, string>
                      {
                          { 0x0010, "Auto (-3)" },
                          { 0x0011, "Auto (-2)" },
                          { 0x0012, "Auto (-1)" },
                          { 0x0013, "Auto (0)" },
                          { 0x0014, "Auto (+1)" },
                          { 0x0015, "Auto (+2)" },
                          { 0x0016, "Auto (+3)" },
                          { 0x0020, "Daylight (-3)" },
                          { 0x0021, "Daylight (-2)" },
                          { 0x0022, "Daylight (-1)" },
                          { 0x0023, "Daylight (0)" },
                          { 0x0024, "Daylight (+1)" },
                          { 0x0025, "Daylight (+2)" },
                          { 0x0026, "Daylight (+3)" },
                          { 0x0030, "Shade (-3)" },
                          { 0x0031, "Shade (-2)" },
                          { 0x0032, "Shade (-1)" },
                          { 0x0033, "Shade (0)" },
                          { 0x0034, "Shade (+1)" },
                          { 0x0035, "Shade (+2)" },
                          { 0x0036, "Shade (+3)" },
                          { 0x0040, "Cloudy (-3)" },
                          { 0x0041, "Cloudy (-2)" },
                          { 0x0042, "Cloudy (-1)" },
                          { 0x0043, "Cloudy (0)" },
                          { 0x0044, "Cloudy (+1)" },
                          { 0x0045, "Cloudy (+2)" },
                          { 0x0046, "Cloudy (+3)" },
                          { 0x0050, "Tungsten (-3)" },
                          { 0x0051, "Tungsten (-2)" },
                          { 0x0052, "Tungsten (-1)" },
                          { 0x0053, "Tungsten (0)" },
                          { 0x0054, "Tungsten (+1)" },
                          { 0x0055, "Tungsten (+2)" },
                          { 0x0056, "Tungsten (+3)" },
                          { 0x0060, "Fluorescent (-3)" },
                          { 0x0061, "Fluorescent (-2)" },
                          { 0x0062, "Fluorescent (-1)" },
                          { 0x0063, "Fluorescent (0)" },
                          { 0x0064, "Fluorescent (+1)" },
                          { 0x0065, "Fluorescent (+2)" },
                          { 0x0066, "Fluorescent (+3)" },
                          { 0x0070, "Flash (-3)" },
                          { 0x0071, "Flash (-2)" },
                          { 0x0072, "Flash (-1)" },
                          { 0x0073, "Flash (0)" },
                          { 0x0074, "Flash (+1)" },
                          { 0x0075, "Flash (+2)" },
                          { 0x0076, "Flash (+3)" },
                          { 0x00a3, "Custom" },
                          { 0x00f3, "Color temperature / Color filter" }
                      }
            },
            { 0x0020, new Dictionary<int, string>
                      {
                          { 0x0001, "Flash off" },
                          { 0x0010, "Auto-flash" },
                          { 0x0011, "Fill-flash" },
                          { 0x0012, "Slow sync" },
                          { 0x0013, "Rear sync" },
                          { 0x0014, "Wireless" }
                      }
            },
            { 0x0021, new Dictionary<int, string>
                      {
                          { 0x0001, "ADI Flash" },
                          { 0x0002, "Pre-flash TTL" }
                      }
            },
            { 0x0024, new Dictionary<int, string>
                      {
                          { 0x0001, "Wide" },
                          { 0x0002, "Spot" },
                          { 0x0003, "Local" },
                          { 0x0004, "Flexible" }
                      }
            },
            { 0x0025, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0010, "On" }
                      }
            },
            { 0x0026, new Dictionary<int, string>
                      {
                          { 0x0010, "Low" },
                          { 0x0011, "High" },
                          { 0x0013, "Auto" }
                      }
            },
            { 0x0027, new Dictionary<int, string>
                      {
                          { 0x0011, "Slight smile" },
                          { 0x0012, "Normal smile" },
                          { 0x0013, "Big smile" }
                      }
            },
            { 0x0028, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0010, "On" }
                      }
            },
            { 0x002d, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0010, "On (auto)" },
                          { 0x0011, "On (manual)" }
                      }
            },
            { 0x002E, new Dictionary<int, string>
                      {
                          { 0x0021, "1 EV"},
                          { 0x0022, "1.5 EV"},
                          { 0x0023, "2 EV"},
                          { 0x0024, "2.5 EV"},
                          { 0x0025, "3 EV"},
                          { 0x0026, "3.5 EV"},
                          { 0x0027, "4 EV"},
                          { 0x0028, "5 EV"},
                          { 0x0029, "6 EV"}
                      }
            },
            { 0x002F, new Dictionary<int, string>
                      {
                          { 0x0010, "Viewfinder"},
                          { 0x0021, "Focus check live view"},
                          { 0x0022, "Quick AF live view"}
                      }
            },
            { 0x0030, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0010, "On" }
                      }
            },
            { 0x0031, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0010, "On" }
                      }
            },
            { 0x0032, new Dictionary<int, string>
                      {
                          { 0x0001, "Standard" },
                          { 0x0002, "Wide" }
                      }
            },
            { 0x0033, new Dictionary<int, string>
                      {
                          { 0x0001, "Right" },
                          { 0x0002, "Left" },
                          { 0x0003, "Up" },
                          { 0x0004, "Down"}
                      }
            },
            { 0x0034, new Dictionary<int, string>
                      {
                          { 0x0010, "Single frame" },
                          { 0x0021, "Continuous high" },
                          { 0x0022, "Continuous low" },
                          { 0x0030, "Speed priority continuous" },
                          { 0x0051, "Self-timer 10 sec" },
                          { 0x0052, "Self-timer 2 sec, mirror lock-up" },
                          { 0x0071, "Continuous bracketing 0.3 EV" },
                          { 0x0075, "Continuous bracketing 0.7 EV" },
                          { 0x0091, "White balance bracketing low" },
                          { 0x0092, "White balance bracketing high" },
                          { 0x00c0, "Remote Commander" },
                          { 0x00d1, "Continuous - HDR" },
                          { 0x00d2, "Continuous - multi-frame NR" },
                          { 0x00d3, "Continuous - handheld night shot" },
                          { 0x00d4, "Continuous - anti motion blur" },
                          { 0x00d5, "Continuous - sweep panorama" },
                          { 0x00d6, "Continuous - 3D sweep panorama" }
                      }
            },
            { 0x0035, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0001, "Off" },
                          { 0x0010, "On" },
                          { 0x00ff, "None" }
                      }
            },
            { 0x0036, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0001, "Phase-detect AF" },
                          { 0x0002, "Contrast AF" }
                      }
            },
            { 0x0038, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0001, "Standard" },
                          { 0x0002, "Wide" },
                          { 0x0003, "16:9" }
                      }
            },
            { 0x0083, new Dictionary<int, string>
                      {
                          { 0x0001, "No" },
                          { 0x0010, "Yes" }
                      }
            },
            { 0x0084, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0010, "40 segment" },
                          { 0x0020, "1200-zone evaluative" }
                      }
            },
            { 0x0085, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0010, "Viewfinder" },
                          { 0x0021, "Focus check live view" },
                          { 0x0022, "Quick AF live view" }
                      }
            },
            { 0x0086, new Dictionary<int, string>
                      {
                          { 0x0001, "On" },
                          { 0x0002, "Off" }
                      }
            },
            { 0x0087, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0002, "On" }
                      }
            },
            { 0x0088, new Dictionary<int, string>
                      {
                          { 0x0001, "None" },
                          { 0x0002, "Off" },
                          { 0x0003, "On" }
                      }
            },
            { 0x008b, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0001, "AF" },
                          { 0x0010, "Manual" }
                      }
            },
            { 0x0099, new Dictionary<int, string>
                      {
                          { 0x0001, "Unknown" },
                          { 0x0010, "A-mount" },
                          { 0x0011, "E-mount" }
                      }
            },
            { 0x010C, new Dictionary<int, string>
                      {
                          { 0x0000, "Single" },
                          { 0x00ff, "n/a" }
                      }
            },
            { 0x0283, new Dictionary<int, string>
                      {
                          { 0x0001, "No" },
                          { 0x0010, "Yes" }
                      }
            },
            { 0x0284, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0010, "40 segment" },
                          { 0x0020, "1200-zone evaluative" }
                      }
            },
            { 0x0285, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0010, "Viewfinder" },
                          { 0x0021, "Focus check live view" },
                          { 0x0022, "Quick AF live view" }
                      }
            },
            { 0x0286, new Dictionary<int, string>
                      {
                          { 0x0001, "On" },
                          { 0x0002, "Off" }
                      }
            },
            { 0x0287, new Dictionary<int, string>
                      {
                          { 0x0001, "Off" },
                          { 0x0002, "On" }
                      }
            },
            { 0x0288, new Dictionary<int, string>
                      {
                          { 0x0001, "None" },
                          { 0x0002, "Off" },
                          { 0x0003, "On" }
                      }
            },
            { 0x028b, new Dictionary<int, string>
                      {
                          { 0x0000, "n/a" },
                          { 0x0001, "AF" },
                          { 0x0010, "Manual" }
                      }
            },
            { 0x030c, new Dictionary<int, string>
                      {
                          { 0x0000, "Single" },
                          { 0x00ff, "n/a" }
                      }
            }
        };

        /// <summary>
        /// Lens names for tag 0xb027, keyed by the signed int that the string customDescription
        /// reads from the tag's first value. Many names appear under two different numbers, for
        /// example keys 0x09f6 and 0x639d. Some entries name several candidate lenses joined by
        /// "or", so the text is not always a single identification. A number missing from the table
        /// prints as the number followed by " &lt;unknown&gt;".
        /// </summary>
        private static Dictionary<int, string> kLensType = new Dictionary<int, string>()
        {   // 0xb027
            { 0x00000000, "Minolta AF 28-85mm F3.5-4.5 New" },
            { 0x00000001, "Minolta AF 80-200mm F2.8 HS-APO G" },
            { 0x00000002, "Minolta AF 28-70mm F2.8 G" },
            { 0x00000003, "Minolta AF 28-80mm F4-5.6" },
            { 0x00000004, "Minolta AF 85mm F1.4G" },
            { 0x00000005, "Minolta AF 35-70mm F3.5-4.5 [II]" },
            { 0x00000006, "Minolta AF 24-85mm F3.5-4.5 [New]" },
            { 0x00000007, "Minolta AF 100-300mm F4.5-5.6 APO [New] or 100-400mm or Sigma Lens" },
            { 0x00000008, "Minolta AF 70-210mm F4.5-5.6 [II]" },
            { 0x00000009, "Minolta AF 50mm F3.5 Macro" },
            { 0x0000000a, "Minolta AF 28-105mm F3.5-4.5 [New]" },
            { 0x0000000b, "Minolta AF 300mm F4 HS-APO G" },
            { 0x0000000c, "Minolta AF 100mm F2.8 Soft Focus" },
            { 0x0000000d, "Minolta AF 75-300mm F4.5-5.6 (New or II)" },
            { 0x0000000e, "Minolta AF 100-400mm F4.5-6.7 APO" },
            { 0x0000000f, "Minolta AF 400mm F4.5 HS-APO G" },
            { 0x00000010, "Minolta AF 17-35mm F3.5 G" },
            { 0x00000011, "Minolta AF 20-35mm F3.5-4.5" },
            { 0x00000012, "Minolta AF 28-80mm F3.5-5.6 II" },
            { 0x00000013, "Minolta AF 35mm F1.4 G" },
            { 0x00000014, "Minolta/Sony 135mm F2.8 [T4.5] STF" },
            { 0x00000016, "Minolta AF 35-80mm F4-5.6 II" },
            { 0x00000017, "Minolta AF 200mm F4 Macro APO G" },
            { 0x00000018, "Minolta/Sony AF 24-105mm F3.5-4.5 (D) or Sigma or Tamron Lens" },
            { 0x00000019, "Minolta AF 100-300mm F4.5-5.6 APO (D) or Sigma Lens" },
            { 0x0000001b, "Minolta AF 85mm F1.4 G (D)" },
            { 0x0000001c, "Minolta/Sony AF 100mm F2.8 Macro (D) or Tamron Lens" },
            { 0x0000001d, "Minolta/Sony AF 75-300mm F4.5-5.6 (D)" },
            { 0x0000001e, "Minolta AF 28-80mm F3.5-5.6 (D) or Sigma Lens" },
            { 0x0000001f, "Minolta/Sony AF 50mm F2.8 Macro (D) or F3.5" },
            { 0x00000020, "Minolta/Sony AF 300mm F2.8 G or 1.5x Teleconverter" },
            { 0x00000021, "Minolta/Sony AF 70-200mm F2.8 G" },
            { 0x00000023, "Minolta AF 85mm F1.4 G (D) Limited" },
            { 0x00000024, "Minolta AF 28-100mm F3.5-5.6 (D)" },
            { 0x00000026, "Minolta AF 17-35mm F2.8-4 (D)" },
            { 0x00000027, "Minolta AF 28-75mm F2.8 (D)" },
            { 0x00000028, "Minolta/Sony AF DT 18-70mm F3.5-5.6 (D)" },
            { 0x00000029, "Minolta/Sony AF DT 11-18mm F4.5-5.6 (D) or Tamron Lens" },
            { 0x0000002a, "Minolta/Sony AF DT 18-200mm F3.5-6.3 (D)" },
            { 0x0000002b, "Sony 35mm F1.4 G (SAL35F14G)" },
            { 0x0000002c, "Sony 50mm F1.4 (SAL50F14)" },
            { 0x0000002d, "Carl Zeiss Planar T* 85mm F1.4 ZA (SAL85F14Z)" },
            { 0x0000002e, "Carl Zeiss Vario-Sonnar T* DT 16-80mm F3.5-4.5 ZA (SAL1680Z)" },
            { 0x0000002f, "Carl Zeiss Sonnar T* 135mm F1.8 ZA (SAL135F18Z)" },
            { 0x00000030, "Carl Zeiss Vario-Sonnar T* 24-70mm F2.8 ZA SSM (SAL2470Z) or Other Lens" },
            { 0x00000031, "Sony DT 55-200mm F4-5.6 (SAL55200)" },
            { 0x00000032, "Sony DT 18-250mm F3.5-6.3 (SAL18250)" },
            { 0x00000033, "Sony DT 16-105mm F3.5-5.6 (SAL16105)" },
            { 0x00000034, "Sony 70-300mm F4.5-5.6 G SSM (SAL70300G) or G SSM II or Tamron Lens" },
            { 0x00000035, "Sony 70-400mm F4-5.6 G SSM (SAL70400G)" },
            { 0x00000036, "Carl Zeiss Vario-Sonnar T* 16-35mm F2.8 ZA SSM (SAL1635Z) or ZA SSM II" },
            { 0x00000037, "Sony DT 18-55mm F3.5-5.6 SAM (SAL1855) or SAM II" },
            { 0x00000038, "Sony DT 55-200mm F4-5.6 SAM (SAL55200-2)" },
            { 0x00000039, "Sony DT 50mm F1.8 SAM (SAL50F18) or Tamron Lens or Commlite CM-EF-NEX adapter" },
            { 0x0000003a, "Sony DT 30mm F2.8 Macro SAM (SAL30M28)" },
            { 0x0000003b, "Sony 28-75mm F2.8 SAM (SAL2875)" },
            { 0x0000003c, "Carl Zeiss Distagon T* 24mm F2 ZA SSM (SAL24F20Z)" },
            { 0x0000003d, "Sony 85mm F2.8 SAM (SAL85F28)" },
            { 0x0000003e, "Sony DT 35mm F1.8 SAM (SAL35F18)" },
            { 0x0000003f, "Sony DT 16-50mm F2.8 SSM (SAL1650)" },
            { 0x00000040, "Sony 500mm F4 G SSM (SAL500F40G)" },
            { 0x00000041, "Sony DT 18-135mm F3.5-5.6 SAM (SAL18135)" },
            { 0x00000042, "Sony 300mm F2.8 G SSM II (SAL300F28G2)" },
            { 0x00000043, "Sony 70-200mm F2.8 G SSM II (SAL70200G2)" },
            { 0x00000044, "Sony DT 55-300mm F4.5-5.6 SAM (SAL55300)" },
            { 0x00000045, "Sony 70-400mm F4-5.6 G SSM II (SAL70400G2)" },
            { 0x00000046, "Carl Zeiss Planar T* 50mm F1.4 ZA SSM (SAL50F14Z)" },
            { 0x00000080, "Tamron or Sigma Lens (128)" },
            { 0x00000081, "Tamron Lens (129)" },
            { 0x00000083, "Tamron 20-40mm F2.7-3.5 SP Aspherical IF" },
            { 0x00000087, "Vivitar 28-210mm F3.5-5.6" },
            { 0x00000088, "Tokina EMZ M100 AF 100mm F3.5" },
            { 0x00000089, "Cosina 70-210mm F2.8-4 AF" },
            { 0x0000008a, "Soligor 19-35mm F3.5-4.5" },
            { 0x0000008b, "Tokina AF 28-300mm F4-6.3" },
            { 0x0000008e, "Cosina AF 70-300mm F4.5-5.6 MC" },
            { 0x00000092, "Voigtlander Macro APO-Lanthar 125mm F2.5 SL" },
            { 0x000000c2, "Tamron SP AF 17-50mm F2.8 XR Di II LD Aspherical [IF]" },
            { 0x000000ca, "Tamron SP AF 70-200mm F2.8 Di LD [IF] Macro" },
            { 0x000000cb, "Tamron SP 70-200mm F2.8 Di USD" },
            { 0x000000cc, "Tamron SP 24-70mm F2.8 Di USD" },
            { 0x000000d4, "Tamron 28-300mm F3.5-6.3 Di PZD" },
            { 0x000000d5, "Tamron 16-300mm F3.5-6.3 Di II PZD Macro" },
            { 0x000000d6, "Tamron SP 150-600mm F5-6.3 Di USD" },
            { 0x000000d7, "Tamron SP 15-30mm F2.8 Di USD" },
            { 0x000000d8, "Tamron SP 45mm F1.8 Di USD" },
            { 0x000000d9, "Tamron SP 35mm F1.8 Di USD" },
            { 0x000000da, "Tamron SP 90mm F2.8 Di Macro 1:1 USD (F017)" },
            { 0x000000dc, "Tamron SP 150-600mm F5-6.3 Di USD G2" },
            { 0x000000e0, "Tamron SP 90mm F2.8 Di Macro 1:1 USD (F004)" },
            { 0x000000ff, "Tamron Lens (255)" },
            { 0x0000074c, "Sigma MC-11 SA-E Mount Converter with not-supported Sigma lens" },
            { 0x000009f6, "Minolta AF 50mm F1.7" },
            { 0x000009f7, "Minolta AF 35-70mm F4 or Other Lens" },
            { 0x000009f8, "Minolta AF 28-85mm F3.5-4.5 or Other Lens" },
            { 0x000009f9, "Minolta AF 28-135mm F4-4.5 or Other Lens" },
            { 0x000009fa, "Minolta AF 35-105mm F3.5-4.5" },
            { 0x000009fb, "Minolta AF 70-210mm F4 Macro or Sigma Lens" },
            { 0x000009fc, "Minolta AF 135mm F2.8" },
            { 0x000009fd, "Minolta/Sony AF 28mm F2.8" },
            { 0x000009fe, "Minolta AF 24-50mm F4" },
            { 0x00000a00, "Minolta AF 100-200mm F4.5" },
            { 0x00000a01, "Minolta AF 75-300mm F4.5-5.6 or Sigma Lens" },
            { 0x00000a02, "Minolta AF 50mm F1.4 [New]" },
            { 0x00000a03, "Minolta AF 300mm F2.8 APO or Sigma Lens" },
            { 0x00000a04, "Minolta AF 50mm F2.8 Macro or Sigma Lens" },
            { 0x00000a05, "Minolta AF 600mm F4 APO" },
            { 0x00000a06, "Minolta AF 24mm F2.8 or Sigma Lens" },
            { 0x00000a0c, "Minolta/Sony AF 500mm F8 Reflex" },
            { 0x00000a12, "Minolta/Sony AF 16mm F2.8 Fisheye or Sigma Lens" },
            { 0x00000a13, "Minolta/Sony AF 20mm F2.8 or Tokina Lens" },
            { 0x00000a15, "Minolta AF 100mm F2.8 Macro [New] or Sigma or Tamron Lens" },
            { 0x00000a19, "Minolta AF 35-105mm F3.5-4.5 New or Tamron Lens" },
            { 0x00000a1c, "Minolta AF 70-210mm F3.5-4.5" },
            { 0x00000a1d, "Minolta AF 80-200mm F2.8 APO or Tokina Lens" },
            { 0x00000a1e, "Minolta AF 200mm F2.8 G APO + Minolta AF 1.4x APO or Other Lens + 1.4x" },
            { 0x00000a1f, "Minolta AF 35mm F1.4" },
            { 0x00000a20, "Minolta AF 85mm F1.4 G (D)" },
            { 0x00000a21, "Minolta AF 200mm F2.8 APO" },
            { 0x00000a22, "Minolta AF 3x-1x F1.7-2.8 Macro" },
            { 0x00000a24, "Minolta AF 28mm F2" },
            { 0x00000a25, "Minolta AF 35mm F2 [New]" },
            { 0x00000a26, "Minolta AF 100mm F2" },
            { 0x00000a29, "Minolta AF 200mm F2.8 G APO + Minolta AF 2x APO or Other Lens + 2x" },
            { 0x00000a2c, "Minolta AF 80-200mm F4.5-5.6" },
            { 0x00000a2d, "Minolta AF 35-80mm F4-5.6" },
            { 0x00000a2e, "Minolta AF 100-300mm F4.5-5.6" },
            { 0x00000a2f, "Minolta AF 35-80mm F4-5.6" },
            { 0x00000a30, "Minolta AF 300mm F2.8 HS-APO G" },
            { 0x00000a31, "Minolta AF 600mm F4 HS-APO G" },
            { 0x00000a34, "Minolta AF 200mm F2.8 HS-APO G" },
            { 0x00000a35, "Minolta AF 50mm F1.7 New" },
            { 0x00000a37, "Minolta AF 28-105mm F3.5-4.5 xi" },
            { 0x00000a38, "Minolta AF 35-200mm F4.5-5.6 xi" },
            { 0x00000a3a, "Minolta AF 28-80mm F4-5.6 xi" },
            { 0x00000a3b, "Minolta AF 80-200mm F4.5-5.6 xi" },
            { 0x00000a3c, "Minolta AF 28-70mm F2.8 G" },
            { 0x00000a3d, "Minolta AF 100-300mm F4.5-5.6 xi" },
            { 0x00000a40, "Minolta AF 35-80mm F4-5.6 Power Zoom" },
            { 0x00000a44, "Minolta AF 80-200mm F2.8 HS-APO G" },
            { 0x00000a45, "Minolta AF 85mm F1.4 New" },
            { 0x00000a47, "Minolta AF 100-300mm F4.5-5.6 APO" },
            { 0x00000a48, "Minolta AF 24-50mm F4 New" },
            { 0x00000a4e, "Minolta AF 50mm F2.8 Macro New" },
            { 0x00000a4f, "Minolta AF 100mm F2.8 Macro" },
            { 0x00000a51, "Minolta/Sony AF 20mm F2.8 New" },
            { 0x00000a52, "Minolta AF 24mm F2.8 New" },
            { 0x00000a54, "Minolta AF 100-400mm F4.5-6.7 APO" },
            { 0x00000a66, "Minolta AF 50mm F1.4 New" },
            { 0x00000a6b, "Minolta AF 35mm F2 New" },
            { 0x00000a6c, "Minolta AF 28mm F2 New" },
            { 0x00000a70, "Minolta AF 24-105mm F3.5-4.5 (D)" },
            { 0x00000be6, "Metabones Canon EF Speed Booster" },
            { 0x000011d7, "Tokina 70-210mm F4-5.6" },
            { 0x000011d8, "Tokina AF 35-200mm F4-5.6 Zoom SD" },
            { 0x000011da, "Tamron AF 35-135mm F3.5-4.5" },
            { 0x000011db, "Vivitar 70-210mm F4.5-5.6" },
            { 0x000011de, "2x Teleconverter or Tamron or Tokina Lens" },
            { 0x000011df, "1.4x Teleconverter" },
            { 0x000011e9, "Tamron SP AF 300mm F2.8 LD IF" },
            { 0x000011ea, "Tamron SP AF 35-105mm F2.8 LD Aspherical IF" },
            { 0x000011eb, "Tamron AF 70-210mm F2.8 SP LD" },
            { 0x000012cc, "Metabones Canon EF Speed Booster Ultra" },
            { 0x000017e6, "Canon EF Adapter" },
            { 0x00001980, "Sigma 16mm F2.8 Filtermatic Fisheye" },
            { 0x00001999, "E-Mount, T-Mount, Other Lens or no lens" },
            { 0x00004900, "Sigma MC-11 SA-E Mount Converter with not-supported Sigma lens" },
            { 0x0000639d, "Minolta AF 50mm F1.7" },
            { 0x000063a7, "Minolta AF 35-70mm F4 or Other Lens" },
            { 0x000063b1, "Minolta AF 28-85mm F3.5-4.5 or Other Lens" },
            { 0x000063bb, "Minolta AF 28-135mm F4-4.5 or Other Lens" },
            { 0x000063c5, "Minolta AF 35-105mm F3.5-4.5" },
            { 0x000063cf, "Minolta AF 70-210mm F4 Macro or Sigma Lens" },
            { 0x000063d9, "Minolta AF 135mm F2.8" },
            { 0x000063e3, "Minolta/Sony AF 28mm F2.8" },
            { 0x000063ed, "Minolta AF 24-50mm F4" },
            { 0x00006401, "Minolta AF 100-200mm F4.5" },
            { 0x0000640b, "Minolta AF 75-300mm F4.5-5.6 or Sigma Lens" },
            { 0x00006415, "Minolta AF 50mm F1.4 [New]" },
            { 0x0000641f, "Minolta AF 300mm F2.8 APO or Sigma Lens" },
            { 0x00006429, "Minolta AF 50mm F2.8 Macro or Sigma Lens" },
            { 0x00006433, "Minolta AF 600mm F4 APO" },
            { 0x0000643d, "Minolta AF 24mm F2.8 or Sigma Lens" },
            { 0x00006479, "Minolta/Sony AF 500mm F8 Reflex" },
            { 0x000064b5, "Minolta/Sony AF 16mm F2.8 Fisheye or Sigma Lens" },
            { 0x000064bf, "Minolta/Sony AF 20mm F2.8 or Tokina Lens" },
            { 0x000064d3, "Minolta AF 100mm F2.8 Macro [New] or Sigma or Tamron Lens" },
            { 0x000064fb, "Beroflex 35-135mm F3.5-4.5" },
            { 0x00006502, "Minolta AF 35-105mm F3.5-4.5 New or Tamron Lens" },
            { 0x00006519, "Minolta AF 70-210mm F3.5-4.5" },
            { 0x00006523, "Minolta AF 80-200mm F2.8 APO or Tokina Lens" },
            { 0x0000652d, "Minolta AF 200mm F2.8 G APO + Minolta AF 1.4x APO or Other Lens + 1.4x" },
            { 0x00006537, "Minolta AF 35mm F1.4" },
            { 0x00006541, "Minolta AF 85mm F1.4 G (D)" },
            { 0x0000654b, "Minolta AF 200mm F2.8 APO" },
            { 0x00006555, "Minolta AF 3x-1x F1.7-2.8 Macro" },
            { 0x00006569, "Minolta AF 28mm F2" },
            { 0x00006573, "Minolta AF 35mm F2 [New]" },
            { 0x0000657d, "Minolta AF 100mm F2" },
            { 0x0000659b, "Minolta AF 200mm F2.8 G APO + Minolta AF 2x APO or Other Lens + 2x" },
            { 0x000065b9, "Minolta AF 80-200mm F4.5-5.6" },
            { 0x000065c3, "Minolta AF 35-80mm F4-5.6" },
            { 0x000065cd, "Minolta AF 100-300mm F4.5-5.6" },
            { 0x000065d7, "Minolta AF 35-80mm F4-5.6" },
            { 0x000065e1, "Minolta AF 300mm F2.8 HS-APO G" },
            { 0x000065eb, "Minolta AF 600mm F4 HS-APO G" },
            { 0x00006609, "Minolta AF 200mm F2.8 HS-APO G" },
            { 0x00006613, "Minolta AF 50mm F1.7 New" },
            { 0x00006627, "Minolta AF 28-105mm F3.5-4.5 xi" },
            { 0x00006631, "Minolta AF 35-200mm F4.5-5.6 xi" },
            { 0x00006645, "Minolta AF 28-80mm F4-5.6 xi" },
            { 0x0000664f, "Minolta AF 80-200mm F4.5-5.6 xi" },
            { 0x00006659, "Minolta AF 28-70mm F2.8 G" },
            { 0x00006663, "Minolta AF 100-300mm F4.5-5.6 xi" },
            { 0x00006681, "Minolta AF 35-80mm F4-5.6 Power Zoom" },
            { 0x000066a9, "Minolta AF 80-200mm F2.8 HS-APO G" },
            { 0x000066b3, "Minolta AF 85mm F1.4 New" },
            { 0x000066c7, "Minolta AF 100-300mm F4.5-5.6 APO" },
            { 0x000066d1, "Minolta AF 24-50mm F4 New" },
            { 0x0000670d, "Minolta AF 50mm F2.8 Macro New" },
            { 0x00006717, "Minolta AF 100mm F2.8 Macro" },
            { 0x0000672b, "Minolta/Sony AF 20mm F2.8 New" },
            { 0x00006735, "Minolta AF 24mm F2.8 New" },
            { 0x00006749, "Minolta AF 100-400mm F4.5-6.7 APO" },
            { 0x000067fd, "Minolta AF 50mm F1.4 New" },
            { 0x0000682f, "Minolta AF 35mm F2 New" },
            { 0x00006839, "Minolta AF 28mm F2 New" },
            { 0x00006861, "Minolta AF 24-105mm F3.5-4.5 (D)" },
            { 0x00007700, "Metabones Canon EF Speed Booster" },
            { 0x0000b267, "Tokina 70-210mm F4-5.6" },
            { 0x0000b271, "Tokina AF 35-200mm F4-5.6 Zoom SD" },
            { 0x0000b285, "Tamron AF 35-135mm F3.5-4.5" },
            { 0x0000b28f, "Vivitar 70-210mm F4.5-5.6" },
            { 0x0000b2ad, "2x Teleconverter or Tamron or Tokina Lens" },
            { 0x0000b2b7, "1.4x Teleconverter" },
            { 0x0000b31b, "Tamron SP AF 300mm F2.8 LD IF" },
            { 0x0000b325, "Tamron SP AF 35-105mm F2.8 LD Aspherical IF" },
            { 0x0000b32f, "Tamron AF 70-210mm F2.8 SP LD" },
            { 0x0000bc00, "Metabones Canon EF Speed Booster Ultra" },
            { 0x0000ef00, "Canon EF Adapter" },
            { 0x0000ff00, "Sigma 16mm F2.8 Filtermatic Fisheye" },
            { 0x0000ffff, "E-Mount, T-Mount, Other Lens or no lens" }
        };

        /// <summary>
        /// Lens and adapter names for the 16-bit field at byte offset 1015 (0x3f7) of settings
        /// layout type 3. descCamSettings3 consults this table only when that offset counts as
        /// known, and its model checks allow that only for models starting with "NEX-". On every
        /// other model, and for a value absent from the table, the number is printed as it is,
        /// without " &lt;unknown&gt;".
        /// </summary>
        private static Dictionary<int, string> kLensType2 = new Dictionary<int, string>()
        {   // 0x03f7
            { 0x00000000, "Unknown E-mount lens or other lens" },
            { 0x00000001, "Sony LA-EA1 or Sigma MC-11 Adapter" },
            { 0x00000002, "Sony LA-EA2 Adapter" },
            { 0x00000003, "Sony LA-EA3 Adapter" },
            { 0x00000006, "Sony LA-EA4 Adapter" },
            { 0x00000007, "Sony LA-EA5 Adapter" },
            { 0x0000002c, "Metabones Canon EF Smart Adapter" },
            { 0x0000004e, "Metabones Canon EF Smart Adapter Mark III or Other Adapter" },
            { 0x000000b8, "Metabones Canon EF Speed Booster Ultra" },
            { 0x000000ea, "Metabones Canon EF Smart Adapter Mark IV" },
            { 0x000000ef, "Metabones Canon EF Speed Booster" },
            { 0x00006011, "LA-EA4r MonsterAdapter" },
            { 0x00008010, "Sony E 16mm F2.8" },
            { 0x00008011, "Sony E 18-55mm F3.5-5.6 OSS" },
            { 0x00008012, "Sony E 55-210mm F4.5-6.3 OSS" },
            { 0x00008013, "Sony E 18-200mm F3.5-6.3 OSS" },
            { 0x00008014, "Sony E 30mm F3.5 Macro" },
            { 0x00008015, "Sony E 24mm F1.8 ZA or Samyang AF 50mm F1.4" },
            { 0x00008016, "Sony E 50mm F1.8 OSS or Samyang AF 14mm F2.8" },
            { 0x00008017, "Sony E 16-70mm F4 ZA OSS" },
            { 0x00008018, "Sony E 10-18mm F4 OSS" },
            { 0x00008019, "Sony E PZ 16-50mm F3.5-5.6 OSS" },
            { 0x0000801a, "Sony FE 35mm F2.8 ZA or Samyang Lens" },
            { 0x0000801b, "Sony FE 24-70mm F4 ZA OSS" },
            { 0x0000801c, "Sony FE 85mm F1.8 or Viltrox PFU RBMH 85mm F1.8" },
            { 0x0000801d, "Sony E 18-200mm F3.5-6.3 OSS LE" },
            { 0x0000801e, "Sony E 20mm F2.8" },
            { 0x0000801f, "Sony E 35mm F1.8 OSS" },
            { 0x00008020, "Sony E PZ 18-105mm F4 G OSS" },
            { 0x00008021, "Sony FE 12-24mm F4 G" },
            { 0x00008022, "Sony FE 90mm F2.8 Macro G OSS" },
            { 0x00008023, "Sony E 18-50mm F4-5.6" },
            { 0x00008024, "Sony FE 24mm F1.4 GM" },
            { 0x00008025, "Sony FE 24-105mm F4 G OSS" },
            { 0x00008027, "Sony E PZ 18-200mm F3.5-6.3 OSS" },
            { 0x00008028, "Sony FE 55mm F1.8 ZA" },
            { 0x0000802a, "Sony FE 70-200mm F4 G OSS" },
            { 0x0000802b, "Sony FE 16-35mm F4 ZA OSS" },
            { 0x0000802c, "Sony FE 50mm F2.8 Macro" },
            { 0x0000802d, "Sony FE 28-70mm F3.5-5.6 OSS" },
            { 0x0000802e, "Sony FE 35mm F1.4 ZA" },
            { 0x0000802f, "Sony FE 24-240mm F3.5-6.3 OSS" },
            { 0x00008030, "Sony FE 28mm F2" },
            { 0x00008031, "Sony FE PZ 28-135mm F4 G OSS" },
            { 0x00008033, "Sony FE 100mm F2.8 STF GM OSS" },
            { 0x00008034, "Sony E PZ 18-110mm F4 G OSS" },
            { 0x00008035, "Sony FE 24-70mm F2.8 GM" },
            { 0x00008036, "Sony FE 50mm F1.4 ZA" },
            { 0x00008037, "Sony FE 85mm F1.4 GM or Samyang AF 85mm F1.4" },
            { 0x00008038, "Sony FE 50mm F1.8" },
            { 0x0000803a, "Sony FE 21mm F2.8 (SEL28F20 + SEL075UWC)" },
            { 0x0000803b, "Sony FE 16mm F3.5 Fisheye (SEL28F20 + SEL057FEC)" },
            { 0x0000803c, "Sony FE 70-300mm F4.5-5.6 G OSS" },
            { 0x0000803d, "Sony FE 100-400mm F4.5-5.6 GM OSS" },
            { 0x0000803e, "Sony FE 70-200mm F2.8 GM OSS" },
            { 0x0000803f, "Sony FE 16-35mm F2.8 GM" },
            { 0x00008050, "Sony FE 400mm F2.8 GM OSS" },
            { 0x00008051, "Sony E 18-135mm F3.5-5.6 OSS" },
            { 0x00008052, "Sony FE 135mm F1.8 GM" },
            { 0x00008053, "Sony FE 200-600mm F5.6-6.3 G OSS" },
            { 0x00008054, "Sony FE 600mm F4 GM OSS" },
            { 0x00008055, "Sony E 16-55mm F2.8 G" },
            { 0x00008056, "Sony E 70-350mm F4.5-6.3 G OSS" },
            { 0x00008057, "Sony FE C 16-35mm T3.1 G" },
            { 0x0000805a, "Sony FE 35mm F1.8" },
            { 0x0000805b, "Sony FE 20mm F1.8 G" },
            { 0x0000805c, "Sony FE 12-24mm F2.8 GM" },
            { 0x0000805e, "Sony FE 50mm F1.2 GM" },
            { 0x0000805f, "Sony FE 14mm F1.8 GM" },
            { 0x00008060, "Sony FE 28-60mm F4-5.6" },
            { 0x00008061, "Sony FE 35mm F1.4 GM" },
            { 0x00008062, "Sony FE 24mm F2.8 G" },
            { 0x00008063, "Sony FE 40mm F2.5 G" },
            { 0x00008064, "Sony FE 50mm F2.5 G" },
            { 0x00008067, "Sony FE PZ 16-35mm F4 G" },
            { 0x00008069, "Sony E PZ 10-20mm F4 G" },
            { 0x0000806a, "Sony FE 70-200mm F2.8 GM OSS II" },
            { 0x0000806b, "Sony FE 24-70mm F2.8 GM II" },
            { 0x0000806c, "Sony E 11mm F1.8" },
            { 0x0000806d, "Sony E 15mm F1.4 G" },
            { 0x0000806e, "Sony FE 20-70mm F4 G" },
            { 0x0000806f, "Sony FE 50mm F1.4 GM" },
            { 0x00008074, "Sony FE 70-200mm F4 Macro G OSS II" },
            { 0x00008130, "Sony FE 70-200mm F2.8 GM OSS + 1.4X Teleconverter" },
            { 0x00008131, "Sony FE 70-200mm F2.8 GM OSS + 2X Teleconverter" },
            { 0x00008134, "Sony FE 100mm F2.8 STF GM OSS (macro mode)" },
            { 0x00008135, "Sony FE 100-400mm F4.5-5.6 GM OSS + 1.4X Teleconverter" },
            { 0x00008136, "Sony FE 100-400mm F4.5-5.6 GM OSS + 2X Teleconverter" },
            { 0x00008137, "Sony FE 400mm F2.8 GM OSS + 1.4X Teleconverter" },
            { 0x00008138, "Sony FE 400mm F2.8 GM OSS + 2X Teleconverter" },
            { 0x00008139, "Sony FE 200-600mm F5.6-6.3 G OSS + 1.4X Teleconverter" },
            { 0x0000813a, "Sony FE 200-600mm F5.6-6.3 G OSS + 2X Teleconverter" },
            { 0x0000813b, "Sony FE 600mm F4 GM OSS + 1.4X Teleconverter" },
            { 0x0000813c, "Sony FE 600mm F4 GM OSS + 2X Teleconverter" },
            { 0x0000813d, "Sony FE 70-200mm F2.8 GM OSS II + 1.4X Teleconverter" },
            { 0x0000813e, "Sony FE 70-200mm F2.8 GM OSS II + 2X Teleconverter" },
            { 0x0000813f, "Sony FE 70-200mm F4 Macro G OSS II + 1.4X Teleconverter" },
            { 0x00008140, "Sony FE 70-200mm F4 Macro G OSS II + 2X Teleconverter" },
            { 0x0000c031, "Zeiss Touit 12mm F2.8" },
            { 0x0000c032, "Zeiss Touit 32mm F1.8" },
            { 0x0000c033, "Zeiss Touit 50mm F2.8 Macro" },
            { 0x0000c040, "Zeiss Batis 25mm F2" },
            { 0x0000c041, "Zeiss Batis 85mm F1.8" },
            { 0x0000c042, "Zeiss Batis 18mm F2.8" },
            { 0x0000c043, "Zeiss Batis 135mm F2.8" },
            { 0x0000c044, "Zeiss Batis 40mm F2 CF" },
            { 0x0000c050, "Zeiss Loxia 50mm F2" },
            { 0x0000c051, "Zeiss Loxia 35mm F2" },
            { 0x0000c052, "Zeiss Loxia 21mm F2.8" },
            { 0x0000c053, "Zeiss Loxia 85mm F2.4" },
            { 0x0000c054, "Zeiss Loxia 25mm F2.4" },
            { 0x0000c130, "Tamron E 18-200mm F3.5-6.3 Di III VC" },
            { 0x0000c131, "Tamron 28-75mm F2.8 Di III RXD" },
            { 0x0000c132, "Tamron 17-28mm F2.8 Di III RXD" },
            { 0x0000c133, "Tamron 35mm F2.8 Di III OSD M1:2" },
            { 0x0000c134, "Tamron 24mm F2.8 Di III OSD M1:2" },
            { 0x0000c135, "Tamron 20mm F2.8 Di III OSD M1:2" },
            { 0x0000c136, "Tamron 70-180mm F2.8 Di III VXD" },
            { 0x0000c137, "Tamron 28-200mm F2.8-5.6 Di III RXD" },
            { 0x0000c138, "Tamron 70-300mm F4.5-6.3 Di III RXD" },
            { 0x0000c139, "Tamron 17-70mm F2.8 Di III-A VC RXD" },
            { 0x0000c13a, "Tamron 150-500mm F5-6.7 Di III VC VXD" },
            { 0x0000c13b, "Tamron 11-20mm F2.8 Di III-A RXD" },
            { 0x0000c13c, "Tamron 18-300mm F3.5-6.3 Di III-A VC VXD" },
            { 0x0000c13d, "Tamron 35-150mm F2-F2.8 Di III VXD" },
            { 0x0000c13e, "Tamron 28-75mm F2.8 Di III VXD G2" },
            { 0x0000c13f, "Tamron 50-400mm F4.5-6.3 Di III VC VXD" },
            { 0x0000c140, "Tamron 20-40mm F2.8 Di III VXD" },
            { 0x0000c141, "Tokina atx-m 85mm F1.8 FE or Viltrox lens" },
            { 0x0000c230, "Tokina FiRIN 20mm F2 FE AF" },
            { 0x0000c231, "Tokina FiRIN 100mm F2.8 FE MACRO" },
            { 0x0000c232, "Tokina atx-m 11-18mm F2.8 E" },
            { 0x0000c530, "Sigma 30mm F1.4 DC DN | C" },
            { 0x0000c531, "Sigma 50mm F1.4 DG HSM | A" },
            { 0x0000c532, "Sigma 18-300mm F3.5-6.3 DC MACRO OS HSM | C + MC-11" },
            { 0x0000c533, "Sigma 18-35mm F1.8 DC HSM | A + MC-11" },
            { 0x0000c534, "Sigma 24-35mm F2 DG HSM | A + MC-11" },
            { 0x0000c535, "Sigma 24mm F1.4 DG HSM | A + MC-11" },
            { 0x0000c536, "Sigma 150-600mm F5-6.3 DG OS HSM | C + MC-11" },
            { 0x0000c537, "Sigma 20mm F1.4 DG HSM | A + MC-11" },
            { 0x0000c538, "Sigma 35mm F1.4 DG HSM | A" },
            { 0x0000c539, "Sigma 150-600mm F5-6.3 DG OS HSM | S + MC-11" },
            { 0x0000c53a, "Sigma 120-300mm F2.8 DG OS HSM | S + MC-11" },
            { 0x0000c53c, "Sigma 24-105mm F4 DG OS HSM | A + MC-11" },
            { 0x0000c53d, "Sigma 17-70mm F2.8-4 DC MACRO OS HSM | C + MC-11" },
            { 0x0000c53f, "Sigma 50-100mm F1.8 DC HSM | A + MC-11" },
            { 0x0000c543, "Sigma 85mm F1.4 DG HSM | A" },
            { 0x0000c545, "Sigma 100-400mm F5-6.3 DG OS HSM | C + MC-11" },
            { 0x0000c547, "Sigma 16mm F1.4 DC DN | C" },
            { 0x0000c54b, "Sigma 105mm F1.4 DG HSM | A" },
            { 0x0000c54c, "Sigma 56mm F1.4 DC DN | C" },
            { 0x0000c550, "Sigma 70-200mm F2.8 DG OS HSM | S + MC-11" },
            { 0x0000c551, "Sigma 70mm F2.8 DG MACRO | A" },
            { 0x0000c552, "Sigma 45mm F2.8 DG DN | C" },
            { 0x0000c553, "Sigma 35mm F1.2 DG DN | A" },
            { 0x0000c554, "Sigma 14-24mm F2.8 DG DN | A" },
            { 0x0000c555, "Sigma 24-70mm F2.8 DG DN | A" },
            { 0x0000c556, "Sigma 100-400mm F5-6.3 DG DN OS | C" },
            { 0x0000c559, "Sigma 85mm F1.4 DG DN | A" },
            { 0x0000c55a, "Sigma 105mm F2.8 DG DN MACRO | A" },
            { 0x0000c55b, "Sigma 65mm F2 DG DN | C" },
            { 0x0000c55c, "Sigma 35mm F2 DG DN | C" },
            { 0x0000c55d, "Sigma 24mm F3.5 DG DN | C" },
            { 0x0000c55e, "Sigma 28-70mm F2.8 DG DN | C" },
            { 0x0000c55f, "Sigma 150-600mm F5-6.3 DG DN OS | S" },
            { 0x0000c560, "Sigma 35mm F1.4 DG DN | A" },
            { 0x0000c561, "Sigma 90mm F2.8 DG DN | C" },
            { 0x0000c562, "Sigma 24mm F2 DG DN | C" },
            { 0x0000c563, "Sigma 18-50mm F2.8 DC DN | C" },
            { 0x0000c564, "Sigma 20mm F2 DG DN | C" },
            { 0x0000c565, "Sigma 16-28mm F2.8 DG DN | C" },
            { 0x0000c566, "Sigma 20mm F1.4 DG DN | A" },
            { 0x0000c567, "Sigma 24mm F1.4 DG DN | A" },
            { 0x0000c568, "Sigma 60-600mm F4.5-6.3 DG DN OS | S" },
            { 0x0000c569, "Sigma 50mm F2 DG DN | C" },
            { 0x0000c56a, "Sigma 17mm F4 DG DN | C" },
            { 0x0000c56b, "Sigma 50mm F1.4 DG DN | A" },
            { 0x0000c56c, "Sigma 14mm F1.4 DG DN | A" },
            { 0x0000c570, "Sigma 23mm F1.4 DC DN | C" },
            { 0x0000c730, "Voigtlander SUPER WIDE-HELIAR 15mm F4.5 III" },
            { 0x0000c731, "Voigtlander HELIAR-HYPER WIDE 10mm F5.6" },
            { 0x0000c732, "Voigtlander ULTRA WIDE-HELIAR 12mm F5.6 III" },
            { 0x0000c733, "Voigtlander MACRO APO-LANTHAR 65mm F2 Aspherical" },
            { 0x0000c734, "Voigtlander NOKTON 40mm F1.2 Aspherical" },
            { 0x0000c735, "Voigtlander NOKTON classic 35mm F1.4" },
            { 0x0000c736, "Voigtlander MACRO APO-LANTHAR 110mm F2.5" },
            { 0x0000c737, "Voigtlander COLOR-SKOPAR 21mm F3.5 Aspherical" },
            { 0x0000c738, "Voigtlander NOKTON 50mm F1.2 Aspherical" },
            { 0x0000c739, "Voigtlander NOKTON 21mm F1.4 Aspherical" },
            { 0x0000c73a, "Voigtlander APO-LANTHAR 50mm F2 Aspherical" },
            { 0x0000c73b, "Voigtlander NOKTON 35mm F1.2 Aspherical SE" },
            { 0x0000c73e, "Voigtlander APO-LANTHAR 35mm F2 Aspherical" },
            { 0x0000c930, "Samyang AF 50mm F1.4" },
            { 0x0000c931, "Samyang AF 14mm F2.8 or Samyang AF 35mm F2.8" },
            { 0x0000c933, "Samyang AF 35mm F1.4" },
            { 0x0000c934, "Samyang AF 45mm F1.8" },
            { 0x0000c936, "Samyang AF 18mm F2.8 or Samyang AF 35mm F1.8" },
            { 0x0000c938, "Samyang AF 75mm F1.8" },
            { 0x0000c939, "Samyang AF 35mm F1.8" },
            { 0x0000c93a, "Samyang AF 24mm F1.8" },
            { 0x0000c93b, "Samyang AF 12mm F2.0" },
            { 0x0000c93c, "Samyang AF 24-70mm F2.8" },
            { 0x0000c93d, "Samyang AF 50mm F1.4 II" },
            { 0x0000c93e, "Samyang AF 135mm F1.8" }
        };

        /// <summary>
        /// Formats a raw shutter field as text. Raw value v becomes the argument v/8 - 6 for
        /// MyExifTag.apexToShutter: v = 48 passes 0.0, and each step of 8 in v moves the argument
        /// by 1.0. The returned number is handled as a denominator, so small results are inverted
        /// and the rest get a "1/" prefix. Every branch except Bulb appends the text that
        /// MyExifTag.storedValueText builds from the raw number.
        /// </summary>
        private static string shutterSpeedText(int value)
        {
            // Zero is answered as Bulb before any conversion, so this case carries no
            // storedValueText suffix. Without this check, v = 0 would pass -6.0 to apexToShutter.
            if (value == 0)
                return "Bulb";

            // Speeds below one second are printed as their reciprocal, and speeds between about 1/3
            // and 1 second are printed as "1/n", both rounded to 4 decimals. Everything else falls
            // through to the "1/n" form using a rounded integer.
            double speed = MyExifTag.apexToShutter(value / 8.0 - 6.0);
            // Example: a result of 0.25 prints "4", with no "1/" before it. double.ToString uses
            // the current culture, so four-decimal values such as 1/0.3 = 3.3333 print with that
            // culture's decimal separator.
            if (speed < 0.999)
                return Math.Round(1.0 / speed, 4).ToString() + MyExifTag.storedValueText(value.ToString());
            // Both bounds are strict, so a result of 1.6 prints "1/1.6". A result between 0.999
            // and 1.01, or 2.99 and above, falls through to the integer form below.
            if (speed < 2.99 && speed > 1.01)
                return "1/" + Math.Round(speed, 4).ToString() + MyExifTag.storedValueText(value.ToString());

            // The int cast truncates toward zero, so adding 0.5 (or -0.5 for a negative result)
            // rounds half away from zero. For example, 249.6 becomes 250, 2.99 becomes 3 and 1.005
            // becomes 1.
            int denominator = (int)(speed + (speed < 0.0 ? -0.5 : 0.5));
            // The rounded value is printed as a denominator in this branch, so 250 gives "1/250"
            // and 1 gives "1/1".
            return "1/" + denominator.ToString() + MyExifTag.storedValueText(value.ToString());
        }

        /// <summary>
        /// Decodes layout type 1 of the Camera settings block into one line of text per shown word.
        /// The block is read as big-endian 16-bit words. Each word gets a label from
        /// kLabelsCamSettings1, or "n &lt;unknown&gt;" if it has none, then an adjustment chosen by
        /// its index, and finally a numeric rendering or a kValuesCamSettings1 lookup. flags bit
        /// 0x100 shows labelled words and bit 0x200 shows unlabelled ones. The method returns an
        /// empty string when neither bit is set.
        /// </summary>
        private static string descCamSettings1(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            // The two bits are independent. With both set, every word in the block is printed;
            // with neither set, the loop appends nothing.
            bool showKnown = (flags & 0x100) != 0;
            bool showUnknown = (flags & 0x200) != 0;
            string result = "";
            // Total bytes divided by 2 with integer division, so an odd trailing byte is ignored.
            // A 280-byte block yields 140 words and a 364-byte block yields 182, so words 154 and
            // 155 (folder and image number) exist only in the larger size.
            int count = theTag.numComponents * theTag.bytesPerComponent / 2;

            for (int index = 0; index < count; index++)
            {
                // Known means the word has a label. The same flag later gates the value-table
                // lookup, so a word with a value table but no label would print as a plain number.
                bool known = kLabelsCamSettings1.ContainsKey(index);
                // A word that fails the filter adds nothing at all, not even a line break, so the
                // output lists only the selected words.
                if (!(known && showKnown || !known && showUnknown))
                    continue;

                // styleTagLabel opens the label and styleTagNormal switches back before the value.
                // An unlabelled word shows its decimal index, so word 9 prints as "9 <unknown>:".
                if (known)
                    result += styleTagLabel + kLabelsCamSettings1[index] + ":" + styleTagNormal + " ";
                else
                    result += styleTagLabel + index.ToString() + " <unknown>:" + styleTagNormal + " ";

                // The high byte comes first, so bytes 0x01 0x2C give 300. The shift binds tighter
                // than |, so this is (b0 << 8) | b1, which lies in 0 to 65535 before any
                // adjustment.
                int value = theTag.rawData[index * 2] << 8 | theTag.rawData[index * 2 + 1];
                // Adjustments by index: word 4 keeps its low byte; words 6, 8 and 13 become
                // signed, so 254 gives -2 while 128 stays 128; words 7 and 12 are multiplied by
                // 100, so 55 gives 5500; words 28 to 31 and 34 lose 10, so 10 prints 0 and 12
                // prints 2; words 154 and 155 keep their low 10 bits (0 to 1023). The indexes are
                // disjoint, so at most one adjustment applies.
                if (index == 4)
                    value &= 0xff;
                else if ((index == 6 || index == 8 || index == 13) && value > 128)
                    value -= 256;
                else if (index == 7 || index == 12)
                    value *= 100;
                else if (index == 28 || index == 29 || index == 30 || index == 31 || index == 34)
                    value -= 10;
                else if (index == 154 || index == 155)
                    value &= 0x3ff;

                // The adjustment chain above does not touch words 0 and 47, so shutterSpeedText
                // receives the raw word, including the 0 that means Bulb.
                if (index == 0 || index == 47)
                {
                    result += shutterSpeedText(value);
                }
                else if (index == 1 || index == 48)
                {
                    // The aperture argument is v/8 - 1, so v = 8 passes 0.0 and v = 24 passes 2.0.
                    // Words 1 and 48 are not adjusted above.
                    double aperture = MyExifTag.apexToAperture(value / 8.0 - 1.0);
                    // "F1" is fixed-point with one decimal, so a result of 5.66 prints 5.7, using
                    // the current culture's separator.
                    result += aperture.ToString("F1") + MyExifTag.storedValueText(value.ToString());
                }
                else if (index == 3 || index == 20)
                {
                    // 128 means zero compensation and 24 raw units make one step. So 152 prints
                    // 1.0, 116 prints -0.5 and 140 prints 0.5. With one decimal, a third of a step
                    // such as 136 shows as 0.3.
                    double compensation = (value - 128) / 24.0;
                    result += compensation.ToString("F1") + MyExifTag.storedValueText(value.ToString());
                }
                else if (index == 22)
                {
                    // A zero ISO word means automatic ISO, and it prints as "Auto" without the
                    // storedValueText suffix.
                    if (value == 0)
                    {
                        result += "Auto";
                    }
                    else
                    {
                        // ISO uses the same argument as shutter speed, v/8 - 6, and multiplies the
                        // result by 100; v = 48 passes 0.0.
                        double iso = MyExifTag.apexToShutter(value / 8.0 - 6.0) * 100.0;
                        // Truncation after adding ±0.5 rounds half away from zero, so 99.6 becomes
                        // 100 rather than 99.
                        int isoRounded = (int)(iso + (iso < 0.0 ? -0.5 : 0.5));
                        result += isoRounded.ToString() + MyExifTag.storedValueText(value.ToString());
                    }
                }
                else if (known && kValuesCamSettings1.ContainsKey(index))
                {
                    // The lookup uses the adjusted value, so an inner table's keys must match
                    // values after masking or sign conversion. A miss prints the number followed
                    // by " <unknown>".
                    if (kValuesCamSettings1[index].ContainsKey(value))
                        result += kValuesCamSettings1[index][value];
                    else
                        result += value.ToString() + " <unknown>";
                }
                else
                {
                    // Fallback for words without a value table, and for every unlabelled word: the
                    // adjusted number, with " K" after colour temperature words 7 and 12 (so 55
                    // stored prints "5500 K") and "%" after battery level at word 81.
                    result += value.ToString();
                    if (index == 7 || index == 12)
                        result += " K";
                    else if (index == 81)
                        result += "%";
                }
                // Each printed word ends its own line in this layout.
                result += "\n";
            }
            return result;
        }

        /// <summary>
        /// Decodes layout type 2 with the same scheme as descCamSettings1: big-endian 16-bit words,
        /// flag bits 0x100 and 0x200, and the kLabelsCamSettings2 and kValuesCamSettings2 tables.
        /// It uses its own word indexes for adjustments and numeric fields. Words 8, 9 and 10 (the
        /// custom WB_RGB levels) share one output line: only word 8 prints a label, and words 8 and
        /// 9 end with a space instead of a line break.
        /// </summary>
        private static string descCamSettings2(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            // The flag bits mean the same as in descCamSettings1: 0x100 shows labelled words and
            // 0x200 shows unlabelled ones.
            bool showKnown = (flags & 0x100) != 0;
            bool showUnknown = (flags & 0x200) != 0;
            string result = "";
            // Integer division again. A 332-byte block gives 166 words, indexes 0 to 165, so the
            // highest labelled word, 0x83 (131), lies inside it.
            int count = theTag.numComponents * theTag.bytesPerComponent / 2;

            for (int index = 0; index < count; index++)
            {
                // The filter runs before the word is read, so a hidden word neither touches
                // rawData nor adds text.
                bool known = kLabelsCamSettings2.ContainsKey(index);
                if (!(known && showKnown || !known && showUnknown))
                    continue;

                // Words 9 and 10 print no label, so their values follow word 8's on the same line,
                // for example "Custom WB_RGB levels: 512 256 300". All three words are labelled,
                // so the flags show or hide them together.
                if (index != 9 && index != 10)
                {
                    if (known)
                        result += styleTagLabel + kLabelsCamSettings2[index] + ":" + styleTagNormal + " ";
                    else
                        result += styleTagLabel + index.ToString() + " <unknown>:" + styleTagNormal + " ";
                }

                // Same big-endian read as in type 1: the byte pair at 2*index and 2*index+1.
                int value = theTag.rawData[index * 2] << 8 | theTag.rawData[index * 2 + 1];
                // Adjustments for this layout: words 5, 7 and 12 become signed (200 gives -56, 128
                // is unchanged); words 6 and 11 are multiplied by 100 to give kelvin; words 25 to
                // 27 lose 10; word 126 (drive mode) keeps its low byte, so 0x0102 matches key 2,
                // "Continuous high".
                if ((index == 5 || index == 7 || index == 12) && value > 128)
                    value -= 256;
                else if (index == 6 || index == 11)
                    value *= 100;
                else if (index == 25 || index == 26 || index == 27)
                    value -= 10;
                else if (index == 126)
                    value &= 0xff;

                // In this layout the shutter fields are words 0 and 40, aperture is at 1 and 41,
                // compensation at 3 and 18, and ISO at 20. Each uses the same formula as in type
                // 1.
                if (index == 0 || index == 40)
                {
                    result += shutterSpeedText(value);
                }
                else if (index == 1 || index == 41)
                {
                    // The argument is v/8 - 1, so v = 16 passes 1.0.
                    double aperture = MyExifTag.apexToAperture(value / 8.0 - 1.0);
                    result += aperture.ToString("F1") + MyExifTag.storedValueText(value.ToString());
                }
                else if (index == 3 || index == 18)
                {
                    // (v - 128) / 24: 104 prints -1.0 and 176 prints 2.0.
                    double compensation = (value - 128) / 24.0;
                    result += compensation.ToString("F1") + MyExifTag.storedValueText(value.ToString());
                }
                else if (index == 20)
                {
                    // Zero means automatic ISO, as in type 1.
                    if (value == 0)
                    {
                        result += "Auto";
                    }
                    else
                    {
                        double iso = MyExifTag.apexToShutter(value / 8.0 - 6.0) * 100.0;
                        // Rounds half away from zero before the int conversion.
                        int isoRounded = (int)(iso + (iso < 0.0 ? -0.5 : 0.5));
                        result += isoRounded.ToString() + MyExifTag.storedValueText(value.ToString());
                    }
                }
                else if (known && kValuesCamSettings2.ContainsKey(index))
                {
                    // A hit prints the table text. A miss prints the adjusted number followed by "
                    // <unknown>", so drive mode is reported by its low byte only.
                    if (kValuesCamSettings2[index].ContainsKey(value))
                        result += kValuesCamSettings2[index][value];
                    else
                        result += value.ToString() + " <unknown>";
                }
                else
                {
                    // Plain number for words without a value table.
                    result += value.ToString();
                    // Colour temperature words 6 and 11 were multiplied by 100 above, so 60 stored
                    // prints "6000 K". This layout has no percentage field.
                    if (index == 6 || index == 11)
                        result += " K";
                }
                // The space after words 8 and 9 keeps the three WB_RGB levels on one line; word 10
                // and all other words end with a line break.
                result += (index == 8 || index == 9) ? " " : "\n";
            }
            return result;
        }

        /// <summary>
        /// Decodes layout type 3, which is addressed by byte offset, unlike types 1 and 2. Most
        /// fields are one unsigned byte. A fixed list of offsets is read as a 16- or 32-bit value,
        /// and skip then makes the loop pass over the next byte. Whether an offset counts as known
        /// depends on kLabelsCamSettings3 and on the camera model, because the model checks hide
        /// whole offset ranges. Otherwise the method follows descCamSettings1: the flag bits filter
        /// the fields, numeric fields are converted, and the rest come from kValuesCamSettings3 or
        /// kLensType2.
        /// </summary>
        private static string descCamSettings3(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            // Same meaning as in the other two decoders: 0x100 selects known fields and 0x200
            // selects unknown ones.
            bool showKnown = (flags & 0x100) != 0;
            bool showUnknown = (flags & 0x200) != 0;
            // The model string of the tag's owner decides which offset ranges count as known for
            // this block.
            string model = theTag.owner.cameraModel;
            // Exact string matches against three model strings, so a model string with any extra
            // text is not treated as part of this family.
            bool isA450Family = model.Equals("DSLR-A450") || model.Equals("DSLR-A500") || model.Equals("DSLR-A550");
            // A prefix test that includes the dash.
            bool isNex = model.StartsWith("NEX-");
            string result = "";
            // Counts the bytes still to pass over after a multi-byte field. Each 16- or 32-bit
            // read below sets it to 1, and the next iteration of the loop consumes it.
            int skip = 0;
            // Unlike the word layouts, this count is the byte size itself. Both the 1536-byte and
            // the 2048-byte block reach offset 1026, the highest labelled offset.
            int count = theTag.numComponents * theTag.bytesPerComponent;

            // The loop index is a byte offset. Multi-byte reads do not change it; they set skip
            // instead.
            for (int offset = 0; offset < count; offset++)
            {
                // This byte belongs to the previous multi-byte field, so it adds no output and is
                // not checked against the label table.
                if (skip != 0)
                {
                    skip--;
                    continue;
                }

                // The model checks below start from the label table and can only turn a labelled
                // offset into an unknown one; they never make an unlabelled offset known.
                bool known = kLabelsCamSettings3.ContainsKey(offset);
                // On the three models in isA450Family, offsets 50 to 512 count as unlabelled, so
                // those models show the copies at 0x283 to 0x316 and at 0x400/0x402. On all other
                // models the branch below drops those copies and the 0x83 to 0x116 labels stay in
                // use.
                if (isA450Family)
                {
                    if (offset >= 50 && offset <= 512)
                        known = false;
                }
                else
                {
                    // For models outside the A450 family, the range 643 to 790 (0x283 to 0x316) is
                    // hidden.
                    if (offset >= 643 && offset <= 790)
                        known = false;
                    // The image and folder numbers at 0x400 and 0x402 are shown only for the A450
                    // family.
                    if (offset == 1024 || offset == 1026)
                        known = false;
                }
                // Models starting with "NEX-" also drop the live view AF setting (54) and the live
                // view and AF-button fields at 131 to 134 and 139.
                if (isNex)
                {
                    if (offset == 54 || offset == 131 || offset == 132 || offset == 133 || offset == 134 || offset == 139)
                        known = false;
                }
                else
                {
                    // Every model not starting with "NEX-" drops the lens E-mount version, lens
                    // firmware version and lens type 2 fields, so these are decoded only for
                    // models with that prefix.
                    if (offset == 1008 || offset == 1011 || offset == 1015)
                        known = false;
                }

                // Only fields that pass the filter are read, so skip is set only for multi-byte
                // fields that are printed.
                if (!(known && showKnown || !known && showUnknown))
                    continue;

                // Offsets 27 and 29 print no label, so their values continue the line started by
                // the "Custom WB_RGB levels" label of offset 25.
                if (offset != 27 && offset != 29)
                {
                    if (known)
                        result += styleTagLabel + kLabelsCamSettings3[offset] + ":" + styleTagNormal + " ";
                    else
                        result += styleTagLabel + offset.ToString() + " <unknown>:" + styleTagNormal + " ";
                }

                int value;
                // Field widths: 25, 27 and 29 are big-endian 16-bit words read straight from
                // rawData; 276 and 278 are two views of one 32-bit value; 788/1024 and 790/1026
                // are 16-bit values masked to 14 and 10 bits; 1008, 1011 and 1015 are full 16-bit
                // values. Each of these sets skip to 1, and every other offset is a single byte.
                if (offset == 25 || offset == 27 || offset == 29)
                {
                    // Example: bytes 0x02 0x00 at offsets 25 and 26 give 512, and offset 26 is
                    // then skipped.
                    value = theTag.rawData[offset] << 8 | theTag.rawData[offset + 1];
                    // Makes the next iteration pass over offset + 1.
                    skip = 1;
                }
                else if (offset == 276)
                {
                    // The folder number is bits 14 to 23 of the 32-bit value at 276: shift right
                    // by 14, then keep 10 bits. For the value 0x00064005, 0x64005 >> 14 is 25, so
                    // folder 25.
                    value = ((int)theTag.getValueULong(276, true) >> 14) & 0x3ff;
                    // Only one byte is skipped, so offset 277 is passed over but offset 278 is
                    // still visited. That visit reads the same 32-bit value at 276 again.
                    skip = 1;
                }
                else if (offset == 278)
                {
                    // The image number is the low 14 bits of that same value, so 0x00064005 gives
                    // image 5.
                    value = (int)theTag.getValueULong(276, true) & 0x3fff;
                    skip = 1;
                }
                else if (offset == 788 || offset == 1024)
                {
                    // Image number variants at 788 and 1024.
                    value = theTag.getValueUShort(offset, true);
                    // The 14-bit mask keeps 0 to 16383, so 0xC00A becomes 10.
                    value &= 0x3fff;
                    skip = 1;
                }
                else if (offset == 790 || offset == 1026)
                {
                    // Folder number variants at 790 and 1026.
                    value = theTag.getValueUShort(offset, true);
                    // The 10-bit mask keeps 0 to 1023, so 0x0465 becomes 0x065, which is 101.
                    value &= 0x3ff;
                    skip = 1;
                }
                else if (offset == 1008 || offset == 1011 || offset == 1015)
                {
                    // Lens fields are read unmasked.
                    value = theTag.getValueUShort(offset, true);
                    // The whole 16-bit value is printed, or for offset 1015 used as the kLensType2
                    // key.
                    skip = 1;
                }
                else
                {
                    // Default case: one unsigned byte at this offset, in the range 0 to 255.
                    value = theTag.getValueUByte(offset);
                }

                // The colour temperature setting at offset 23 is stored in hundreds of kelvin, so
                // 55 becomes 5500. It has no value table, so the fallback branch below prints
                // "5500 K".
                if (offset == 23)
                    value *= 100;

                // These conversions use the same formulas as the word layouts, but here shutter,
                // aperture and ISO come from single bytes, so the raw input stays within 0 to 255.
                if (offset == 0)
                {
                    // Raw 0 prints as Bulb.
                    result += shutterSpeedText(value);
                }
                else if (offset == 1)
                {
                    // The argument is v/8 - 1, as in the word layouts.
                    double aperture = MyExifTag.apexToAperture(value / 8.0 - 1.0);
                    result += aperture.ToString("F1") + MyExifTag.storedValueText(value.ToString());
                }
                else if (offset == 2 && value != 0 && value < 254)
                {
                    // The argument is v/8 - 6, so raw 48 passes 0.0. The ±0.5 before the cast
                    // rounds half away from zero.
                    double iso = MyExifTag.apexToShutter(value / 8.0 - 6.0) * 100.0;
                    int isoRounded = (int)(iso + (iso < 0.0 ? -0.5 : 0.5));
                    result += isoRounded.ToString() + MyExifTag.storedValueText(value.ToString());
                }
                else if (offset == 3 || offset == 35)
                {
                    double compensation = (value - 128) / 24.0;
                    result += compensation.ToString("F1") + MyExifTag.storedValueText(value.ToString());
                }
                else if (known && kValuesCamSettings3.ContainsKey(offset))
                {
                    // Only offsets that are known and have a value table reach this lookup;
                    // offsets hidden by the model checks print as plain numbers instead.
                    if (kValuesCamSettings3[offset].ContainsKey(value))
                    {
                        result += kValuesCamSettings3[offset][value];
                    }
                    else
                    {
                        // The number is printed first, and the suffix is added below.
                        result += value.ToString();
                        // At offset 268 (sequence number) the table covers only "Single" and
                        // "n/a", so other counts print bare, as at offset 2.
                        if (offset != 2 && offset != 268)
                            result += " <unknown>";
                    }
                }
                else if (offset == 1015 && known && kLensType2.ContainsKey(value))
                {
                    // Reached only on models starting with "NEX-", because only there does offset
                    // 1015 stay known. A value missing from kLensType2 goes to the plain-number
                    // branch.
                    result += kLensType2[value];
                }
                else
                {
                    // Plain number for every other field, including unknown ones and the masked
                    // image and folder numbers.
                    result += value.ToString();
                    // Kelvin suffix for the colour temperature setting, which was multiplied by
                    // 100 above.
                    if (offset == 23)
                        result += " K";
                }

                // The space after offsets 25 and 27 joins the three WB_RGB values on one line;
                // offset 29 ends that line.
                if (offset == 25 || offset == 27)
                    result += " ";
                else
                    result += "\n";
            }
            return result;
        }

        /// <summary>
        /// Returns true for seven compact-model prefixes, matched case-sensitively with StartsWith.
        /// tagIsUnknown uses it to keep tags 0x201b, 0x2021, 0x201c and 0x201d decoded on these
        /// models while hiding them on other models starting with "DSC-".
        /// </summary>
        private static bool isNewerCompact(string model)
        {
            return model.StartsWith("DSC-RX10M4") || model.StartsWith("DSC-RX100M6") || model.StartsWith("DSC-RX100M7")
                || model.StartsWith("DSC-RX100M5A") || model.StartsWith("DSC-HX95") || model.StartsWith("DSC-HX99")
                || model.StartsWith("DSC-RX0M2");
        }

        /// <summary>
        /// Decides by camera model whether one of seven focus-related tags (0x201b to 0x2022) is
        /// treated as undecodable; labelToString and valueToString then return null for that tag.
        /// Only the model string of the tag's owner is tested, always by prefix, and no tag value
        /// is read. Every other tag number returns false.
        /// </summary>
        private static bool tagIsUnknown(MyExifTag theTag)
        {
            string model = theTag.owner.cameraModel;

            // Focus mode and AF tracking are hidden only on "DSC-" models outside the
            // isNewerCompact list. Every model without the "DSC-" prefix keeps them.
            if (theTag.exifTag == 0x201b || theTag.exifTag == 0x2021)
            {
                if (!model.StartsWith("DSC-"))
                    return false;
                if (isNewerCompact(model))
                    return false;
                return true;
            }
            // AF area mode is kept for the "SLT-", "HV", "NEX-", "ILCE-", "ILME-", "ZV-" and
            // "ILCA-" prefixes and for the newer compacts; all other models, including "DSLR-",
            // hide it. For the models that keep it, valueToString later picks one of three tables
            // by model.
            if (theTag.exifTag == 0x201c)
            {
                // The "HV" prefix has no dash, unlike the others, so any model string starting
                // with those two letters matches.
                if (model.StartsWith("SLT-") || model.StartsWith("HV") || model.StartsWith("NEX-") || model.StartsWith("ILCE-")
                    || model.StartsWith("ILME-") || model.StartsWith("ZV-") || model.StartsWith("ILCA-"))
                    return false;
                if (isNewerCompact(model))
                    return false;
                return true;
            }
            // Flexible spot position is kept for "NEX-", "ILCE-", "ILME-" and "ZV-" models and for
            // the newer compacts; "SLT-", "ILCA-" and "DSLR-" models hide it.
            if (theTag.exifTag == 0x201d)
            {
                if (model.StartsWith("NEX-") || model.StartsWith("ILCE-") || model.StartsWith("ILME-") || model.StartsWith("ZV-"))
                    return false;
                if (isNewerCompact(model))
                    return false;
                return true;
            }
            // AF point selected is kept only for the "ILCA-", "NEX-", "ILCE-" and "ILME-"
            // prefixes. "ZV-" and all "DSC-" models hide it, with no compact exception.
            if (theTag.exifTag == 0x201e)
            {
                if (model.StartsWith("ILCA-") || model.StartsWith("NEX-") || model.StartsWith("ILCE-") || model.StartsWith("ILME-"))
                    return false;
                return true;
            }
            // AF points used: the two "ILCA-" model strings tested first keep the tag. After that,
            // any model that starts with neither "ILCA-" nor "DSC-" keeps it. The tag is hidden
            // for the remaining "ILCA-" models and for all "DSC-" models.
            if (theTag.exifTag == 0x2020)
            {
                if (model.StartsWith("ILCA-68") || model.StartsWith("ILCA-77M2"))
                    return false;
                if (!model.StartsWith("ILCA-") && !model.StartsWith("DSC-"))
                    return false;
                return true;
            }
            // Focal plane AF points used is kept only for the four "ILCE-" prefixes listed and
            // hidden on every other model.
            if (theTag.exifTag == 0x2022)
            {
                if (model.StartsWith("ILCE-5100") || model.StartsWith("ILCE-6000") || model.StartsWith("ILCE-7M2") || model.StartsWith("ILCE-7RM2"))
                    return false;
                return true;
            }
            // All other tag numbers are never hidden.
            return false;
        }

        /// <summary>
        /// Returns the label of a maker-note tag, or null when tagIsUnknown hides it, when the
        /// owner is outside the MakerSony group, or when kLabelsSony has no entry for the tag.
        /// </summary>
        public static string labelToString(MyExifTag theTag)
        {
            // The model gating runs first, so a hidden tag gets no label even though kLabelsSony
            // holds one. This call reads the owner's camera model before the group is checked.
            if (tagIsUnknown(theTag))
                return null;

            if (theTag.owner.exifGroup == MyExifGroup.MakerSony && kLabelsSony.ContainsKey(theTag.exifTag))
                return kLabelsSony[theTag.exifTag];

            return null;
        }

        /// <summary>
        /// Returns text for one stored value of a tag; index is passed to getValueAsInt32 to choose
        /// which value. It returns null when the tag is outside the MakerSony group, is hidden by
        /// tagIsUnknown, or has no kValuesSony table after the key remap below. A table hit returns
        /// its text and a miss returns the number followed by " &lt;unknown&gt;".
        /// </summary>
        public static string valueToString(MyExifTag theTag, int index)
        {
            // Unlike labelToString, the group test runs before the model gating here.
            if (theTag.owner.exifGroup != MyExifGroup.MakerSony)
                return null;
            if (tagIsUnknown(theTag))
                return null;

            // The key starts as the tag number and is widened below only for AF area mode, so that
            // one tag number can select one of three tables.
            int key = theTag.exifTag;
            // These prefixes have no dash: "SLT" and "HV" add bit 16 (key 0x1201c, where value 4
            // is "Local"), and "ILCA" adds bit 17 (key 0x2201c, where value 4 is "Flexible spot").
            // Other models keep key 0x201c, which has its own text for 4. Every plain tag key in
            // kValuesSony is below 0x10000, so the widened keys cannot clash with them.
            if (theTag.exifTag == 0x201c)
            {
                string model = theTag.owner.cameraModel;
                if (model.StartsWith("SLT") || model.StartsWith("HV"))
                    key |= 0x10000;
                else if (model.StartsWith("ILCA"))
                    key |= 0x20000;
            }

            // Colour temperature has no kValuesSony entry, so only 0 ("Auto") and -1 ("n/a") get
            // text; any other temperature falls through to the final return null.
            if (theTag.exifTag == 0xb021)
            {
                // The value is read as a signed int, so an all-ones stored value compares equal to
                // -1.
                int temperature = theTag.getValueAsInt32(index);
                if (temperature == 0)
                    return "Auto";
                if (temperature == -1)
                    return "n/a";
            }

            // Lookup by the possibly widened key. A tag without a table returns null rather than "
            // <unknown>".
            if (kValuesSony.ContainsKey(key))
            {
                // A signed 32-bit read, so all-ones values match the -1 keys built with unchecked
                // casts in kValuesSony.
                int value = theTag.getValueAsInt32(index);
                if (kValuesSony[key].ContainsKey(value))
                    return kValuesSony[key][value];
                // A miss keeps the raw number visible, for example "37 <unknown>".
                return value.ToString() + " <unknown>";
            }
            return null;
        }

        /// <summary>
        /// Returns a one-line description for tags whose value has to be assembled before the
        /// lookup, or null when nothing here applies. Camera settings and the Minolta maker note
        /// return the placeholder "&lt;metadata&gt;"; the void overload below writes the settings
        /// block in full. HDR is split into setting and outcome, variable low pass filter and
        /// quality are joined from two halves, file format is built from four bytes, and lens type
        /// goes through kLensType. The split and join rules need exactly 4 bytes, and any other
        /// size, or a join miss, gives null.
        /// </summary>
        public static string customDescription(MyExifTag theTag)
        {
            // Tags of other groups get null, just as in the other public methods.
            if (theTag.owner.exifGroup != MyExifGroup.MakerSony)
                return null;

            // These two tags return the placeholder before any size or value is examined.
            if (theTag.exifTag == 0x0114 || theTag.exifTag == 0xb028)
                return "<metadata>";

            // Total stored bytes. HDR, low pass filter, quality and file format are decoded only
            // when this is exactly 4.
            int size = theTag.bytesPerComponent * theTag.numComponents;

            // The ContainsKey test holds for 0x200a as kValuesSony is built, so in practice the
            // size decides whether HDR is split.
            if (theTag.exifTag == 0x200a && kValuesSony.ContainsKey(theTag.exifTag) && size == 4)
            {
                Dictionary<int, string> values = kValuesSony[theTag.exifTag];
                string result = "";
                // Setting part: 0 is Off, 1 is Auto, and 16 to 26 are 1.0 to 6.0 EV in 0.5 EV
                // steps, so 20 is "3.0 EV". A miss prints the bare number, without " <unknown>".
                int setting = theTag.getValueUShort(0, false);
                if (values.ContainsKey(setting))
                    result += values[setting];
                else
                    result += setting.ToString();
                // Setting and outcome share one line, separated by "; ".
                result += "; ";
                int outcome = theTag.getValueUShort(1, false);
                // Adding 0x10000 moves the outcome into the 65536 to 65539 band of the same table.
                // Outcome 1 becomes 65537, "HDR image (good)", and outcome 0 reads "Uncorrected
                // image" instead of the setting text "Off".
                if (values.ContainsKey(outcome | 0x10000))
                    result += values[outcome | 0x10000];
                else
                    result += outcome.ToString();
                // For example, setting 18 and outcome 1 give "2.0 EV; HDR image (good)".
                return result;
            }

            // Variable low pass filter and quality are two 16-bit parts joined as the high and low
            // halves of one key.
            if (theTag.exifTag == 0x2028 || theTag.exifTag == 0x202e)
            {
                // A size other than 4 skips the join, and the method ends with null.
                if (kValuesSony.ContainsKey(theTag.exifTag) && size == 4)
                {
                    // The first part becomes the high 16 bits: parts 1 and 2 give 0x10002, which
                    // is "High" for 0x2028 and "RAW + fine" for 0x202e.
                    int value = theTag.getValueShort(0, false) << 16 | theTag.getValueShort(1, false);
                    // A miss is not reported as unknown; control continues through the remaining
                    // checks and returns null.
                    if (kValuesSony[theTag.exifTag].ContainsKey(value))
                        return kValuesSony[theTag.exifTag][value];
                }
            }

            // File format needs exactly 4 bytes.
            if (theTag.exifTag == 0xb000 && kValuesSony.ContainsKey(theTag.exifTag) && size == 4)
            {
                // The bytes are combined most significant first: bytes 3, 3, 0, 0 give 0x03030000,
                // and bytes 0, 0, 0, 2 give 2, the "JPEG" entry.
                int format = theTag.getValueByte(0) << 24 | theTag.getValueByte(1) << 16 | theTag.getValueByte(2) << 8 | theTag.getValueByte(3);
                // A miss returns null.
                if (kValuesSony[theTag.exifTag].ContainsKey(format))
                    return kValuesSony[theTag.exifTag][format];
            }

            if (theTag.exifTag == 0xb027)
            {
                // Lens type reads the first value as a signed int with no size check.
                int lens = theTag.getValueAsInt32(0);
                // A miss returns the number followed by " <unknown>", so this tag never yields
                // null once its group matches.
                if (kLensType.ContainsKey(lens))
                    return kLensType[lens];
                return lens.ToString() + " <unknown>";
            }

            return null;
        }

        /// <summary>
        /// Writes the decoded Camera settings block (tag 0x0114) into dataFile under a heading.
        /// Other tags and other groups write nothing. The byte size selects the layout: 280 or 364
        /// bytes are type 1, 332 type 2, 1536 or 2048 type 3, and any other size is reported as an
        /// unknown type followed by its byte count. flags and the style strings are passed
        /// unchanged to descCamSettings1, 2 or 3.
        /// </summary>
        public static void customDescription(MyExifTag theTag, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
        {
            // Tags outside the MakerSony group add nothing to dataFile.
            if (theTag.owner.exifGroup != MyExifGroup.MakerSony)
                return;

            // The ContainsKey test holds for 0x0114 as kLabelsSony is built; that entry supplies
            // the heading text "Camera settings".
            if (theTag.exifTag == 0x0114 && kLabelsSony.ContainsKey(theTag.exifTag))
            {
                // -1 marks an unrecognised size, which the heading reports as "(unknown type)".
                int settingsType;
                // Byte size, the same product of component count and width that the decoders use.
                int size = theTag.bytesPerComponent * theTag.numComponents;
                // Only these five exact sizes are decoded; for example, a 336-byte block is left
                // undecoded.
                if (size == 280 || size == 364)
                    settingsType = 1;
                else if (size == 332)
                    settingsType = 2;
                else if (size == 1536 || size == 2048)
                    settingsType = 3;
                else
                    settingsType = -1;

                // Opens the section with a line break so that the heading starts on its own line.
                dataFile.appendNewLine();
                // Heading style followed by the label, so a 332-byte block reads "Camera settings
                // (type 2)".
                dataFile.appendString(styleTagHeading + kLabelsSony[theTag.exifTag]);
                // For example " (type 3)" for a 2048-byte block and " (unknown type)" for 500
                // bytes.
                dataFile.appendString(settingsType < 0 ? " (unknown type)" : " (type " + settingsType.ToString() + ")");
                // styleTagNormal closes the heading style before the line breaks.
                dataFile.appendString(styleTagNormal);
                // Two line breaks leave an empty line between the heading and the first field.
                dataFile.appendNewLine();
                dataFile.appendNewLine();

                // Each layout writes its whole text in one append and returns. If flags select
                // neither known nor unknown fields, the heading is still written and the body is
                // empty.
                if (settingsType == 1)
                {
                    dataFile.appendString(descCamSettings1(theTag, flags, styleTagNormal, styleTagLabel));
                    return;
                }
                if (settingsType == 2)
                {
                    dataFile.appendString(descCamSettings2(theTag, flags, styleTagNormal, styleTagLabel));
                    return;
                }
                if (settingsType == 3)
                {
                    dataFile.appendString(descCamSettings3(theTag, flags, styleTagNormal, styleTagLabel));
                    return;
                }
                // An unrecognised size gets only its byte count, for example "500 bytes", and the
                // block is not decoded.
                dataFile.appendString(size.ToString() + " bytes");
            }
        }
    }
}
