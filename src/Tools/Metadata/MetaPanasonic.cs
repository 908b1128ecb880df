/*
 * Turns Panasonic EXIF tags from three owner groups (RawPanasonic, MakerPanasonic and
 * PanasonicCamera) into readable labels and values. Static dictionaries map tag numbers to names
 * and, for each tag, integer values to text; the methods here only read them. labelToString picks
 * a label table by the tag's owner group. valueToString formats one component by index, either by
 * scaling or by a table lookup. customDescription decodes whole-tag layouts that depend on raw
 * bytes, several components or the camera model, such as version bytes, face records and
 * timestamps. Each method returns null when it has nothing Panasonic-specific to say, including
 * for tags of any other group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rendering.Platform;
using Rendering;

namespace Tools.Metadata {
    /// <summary>
    /// Has no instance state: every member is static. The three public methods share the lookup
    /// tables below, and each picks a table by the tag's owner group first and by its tag number
    /// second.
    /// </summary>
    public static class MetaPanasonic {
        /// <summary>
        /// Label table for tags whose owner group is RawPanasonic, keyed by tag number; for example
        /// 0x120 gives "Camera IFD". Numbers missing from this table, such as 0xC or 0xD, get no
        /// label from this class.
        /// </summary>
        private static Dictionary<int, string> kLabelsPanasonicRAW = new Dictionary<int, string>() {
            { 0x1, "Panasonic raw version" },
            { 0x2, "Sensor width" },
            { 0x3, "Sensor height" },
            { 0x4, "Sensor top border" },
            { 0x5, "Sensor left border" },
            { 0x6, "Sensor bottom border" },
            { 0x7, "Sensor right border" },
            { 0x8, "Samples per pixel" },
            { 0x9, "CFA pattern" },
            { 0xA, "Bits per sample" },
            { 0xB, "Compression" },
            { 0xE, "Linearity limit red" },
            { 0xF, "Linearity limit green" },
            { 0x10, "Linearity limit blue" },
            { 0x11, "Red balance" },
            { 0x12, "Blue balance" },
            { 0x13, "WB info" },
            { 0x17, "ISO" },
            { 0x18, "High ISO multiplier red" },
            { 0x19, "High ISO multiplier green" },
            { 0x1A, "High ISO multiplier blue" },
            { 0x1B, "Noise reduction params" },
            { 0x1C, "Black level red" },
            { 0x1D, "Black level green" },
            { 0x1E, "Black level blue" },
            { 0x24, "WB red level" },
            { 0x25, "WB green level" },
            { 0x26, "WB blue level" },
            { 0x27, "WB info 2" },
            { 0x2D, "Raw format" },
            { 0x2E, "Jpg from raw" },
            { 0x2F, "Crop top" },
            { 0x30, "Crop left" },
            { 0x31, "Crop bottom" },
            { 0x32, "Crop right" },
            { 0x118, "Raw data offset" },
            { 0x119, "Distortion info" },
            { 0x11C, "Gamma" },
            { 0x120, "Camera IFD" },
            { 0x121, "Multishot" },
            { 0x127, "Jpg from raw 2" }
        };

        /// <summary>
        /// Label table for the PanasonicCamera group. labelToString only consults it when the tag's
        /// owner group matches, so a number here never names a tag of another group.
        /// </summary>
        private static Dictionary<int, string> kLabelsPanasonicCam = new Dictionary<int, string>() {
            { 0x1001, "Multishot on" },
            { 0x1100, "Focus step near" },
            { 0x1101, "Focus step count" },
            { 0x1102, "Flash fired" },
            { 0x1105, "Zoom position" },
            { 0x1200, "Lens attached" },
            { 0x1201, "Lens type make" },
            { 0x1202, "Lens type model" },
            { 0x1203, "Focal length in 35mm format" },
            { 0x1301, "Aperture value" },
            { 0x1302, "Shutter speed value" },
            { 0x1303, "Sensitivity value" },
            { 0x1305, "High ISO mode" },
            { 0x1412, "Faces detected" },
            { 0x3200, "WB_CFA0 level daylight" },
            { 0x3201, "WB_CFA1 level daylight" },
            { 0x3202, "WB_CFA2 level daylight" },
            { 0x3203, "WB_CFA3 level daylight" },
            { 0x3300, "White balance set" },
            { 0x3420, "WB_Red level auto" },
            { 0x3421, "WB_Blue level auto" },
            { 0x3501, "Orientation" },
            { 0x3600, "White balance detected" }
        };

        /// <summary>
        /// Label table for the MakerPanasonic group. Several tag numbers share one label; for
        /// example 0x3B, 0x3E, 0x8008 and 0x8009 all read "Text stamp". A label alone therefore
        /// does not identify the tag number.
        /// </summary>
        private static Dictionary<int, string> kLabelsPanasonic = new Dictionary<int, string>() {
            { 0x0001, "Image quality" },
            { 0x0002, "Firmware version" },
            { 0x0003, "White balance" },
            { 0x0007, "Focus mode" },
            { 0x000F, "AF area mode" },
            { 0x001A, "Image stabilization" },
            { 0x001C, "Macro mode" },
            { 0x001F, "Shooting mode" },
            { 0x0020, "Audio" },
            { 0x0021, "Data dump" },
            { 0x0023, "White balance bias" },
            { 0x0024, "Flash bias" },
            { 0x0025, "Internal serial number" },
            { 0x0026, "Panasonic EXIF version" },
            { 0x0027, "Video frame rate" },
            { 0x0028, "Color effect" },
            { 0x0029, "Time since power on" },
            { 0x002A, "Burst mode" },
            { 0x002B, "Sequence number" },
            { 0x002C, "Contrast mode" },
            { 0x002D, "Noise reduction" },
            { 0x002E, "Self timer" },
            { 0x0030, "Rotation" },
            { 0x0031, "AF assist lamp" },
            { 0x0032, "Color mode" },
            { 0x0033, "Baby age" },
            { 0x0034, "Optical zoom mode" },
            { 0x0035, "Conversion lens" },
            { 0x0036, "Travel day" },
            { 0x0038, "Battery level" },
            { 0x0039, "Contrast" },
            { 0x003A, "World time location" },
            { 0x003B, "Text stamp" },
            { 0x003C, "Program ISO" },
            { 0x003D, "Advanced scene type" },
            { 0x003E, "Text stamp" },
            { 0x003F, "Faces detected" },
            { 0x0040, "Saturation" },
            { 0x0041, "Sharpness" },
            { 0x0042, "Film mode" },
            { 0x0043, "JPEG quality" },
            { 0x0044, "Color temp kelvin" },
            { 0x0045, "Bracket settings" },
            { 0x0046, "WB shift AB" },
            { 0x0047, "WB shift GM" },
            { 0x0048, "Flash curtain " },
            { 0x0049, "Long exposure noise reduction" },
            { 0x004B, "Panasonic image width" },
            { 0x004C, "Panasonic image height" },
            { 0x004D, "AF point position" },
            { 0x004E, "Face det info" },
            { 0x0051, "Lens type" },
            { 0x0052, "Lens serial number" },
            { 0x0053, "Accessory type" },
            { 0x0054, "Accessory serial number" },
            { 0x0059, "Transform" },
            { 0x005D, "Intelligent exposure" },
            { 0x0060, "Lens firmware version" },
            { 0x0061, "Face rec info" },
            { 0x0062, "Flash warning" },
            { 0x0063, "Recognized face flags?" },
            { 0x0065, "Title" },
            { 0x0066, "Baby name" },
            { 0x0067, "Location" },
            { 0x0069, "Country" },
            { 0x006B, "State" },
            { 0x006D, "City" },
            { 0x006F, "Landmark" },
            { 0x0070, "Intelligent resolution" },
            { 0x0076, "HDR shot" },
            { 0x0077, "Burst speed" },
            { 0x0079, "Intelligent D-range" },
            { 0x007C, "Clear retouch" },
            { 0x0080, "City 2" },
            { 0x0086, "Manometer pressure" },
            { 0x0089, "Photo style" },
            { 0x008A, "Shading compensation" },
            { 0x008B, "WB shift intelligent auto" },
            { 0x008C, "Accelerometer Z" },
            { 0x008D, "Accelerometer X" },
            { 0x008E, "Accelerometer Y" },
            { 0x008F, "Camera orientation" },
            { 0x0090, "Roll angle" },
            { 0x0091, "Pitch angle" },
            { 0x0092, "WB shift creative control" },
            { 0x0093, "Sweep panorama direction" },
            { 0x0094, "Sweep panorama field of view" },
            { 0x0096, "Timer recording" },
            { 0x009D, "Internal ND filter" },
            { 0x009E, "HDR" },
            { 0x009F, "Shutter type" },
            { 0x00A1, "Filter effect" },
            { 0x00A3, "Clear retouch value" },
            { 0x00A7, "Output LUT" },
            { 0x00AB, "Touch AE" },
            { 0x00AC, "Monochrome filter effect" },
            { 0x00AD, "Highlight shadow" },
            { 0x00AF, "Time stamp" },
            { 0x00B3, "Video burst resolution" },
            { 0x00B4, "Multi exposure" },
            { 0x00B9, "Red eye removal" },
            { 0x00BB, "Video burst mode" },
            { 0x00BC, "Diffraction correction" },
            { 0x00BD, "Focus bracket" },
            { 0x00BE, "Long exposure NR used" },
            { 0x00BF, "Post focus merging" },
            { 0x00C1, "Video preburst" },
            { 0x00C4, "Lens type make" },
            { 0x00C5, "Lens type model" },
            { 0x00CA, "Sensor type" },
            { 0x00D1, "ISO" },
            { 0x00D2, "Monochrome grain effect" },
            { 0x00D6, "Noise reduction strength" },
            { 0x00E4, "Lens type model" },
            { 0x00E8, "Minimum ISO" },
            { 0x00EE, "Dynamic range boost" },
            { 0x0E00, "Print IM" },
            { 0x2003, "Time info" },
            { 0x8000, "Maker note version" },
            { 0x8001, "Scene mode" },
            { 0x8002, "Highlight warning" },
            { 0x8003, "Dark focus environment" },
            { 0x8004, "WB red level" },
            { 0x8005, "WB green level" },
            { 0x8006, "WB blue level" },
            { 0x8008, "Text stamp" },
            { 0x8009, "Text stamp" },
            { 0x8010, "Baby age" },
            { 0x8012, "Transform" }
        };

        /// <summary>
        /// Value tables for RawPanasonic tags. The outer key is the tag number, and the inner
        /// dictionary maps the integer read by getValueAsInt32 to its text. For tag 0xB, a raw
        /// value of 0x880A becomes "Panasonic RAW 2". A value missing from the inner table is shown
        /// as the number followed by " &lt;unknown&gt;".
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesPanasonicRAW = new Dictionary<int, Dictionary<int, string>>() {
            { 9, new Dictionary<int, string>() {
                { 0x0, "n/a" },
                { 0x1, "[Red,Green] [Green,Blue]" },
                { 0x2, "[Green,Red] [Blue,Green]" },
                { 0x3, "[Green,Blue] [Red,Green]" },
                { 0x4, "[Blue,Green] [Green,Red]" }
            } },
            { 0xB, new Dictionary<int, string>() {
                { 0x860C, "Panasonic RAW 1" },
                { 0x880A, "Panasonic RAW 2" },
                { 0x880C, "Panasonic RAW 3" },
                { 0x880E, "Panasonic RAW 4" }
            } },
            { 0x121, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x10000, "Pixel shift" }
            } }
        };

        /// <summary>
        /// Value tables for PanasonicCamera tags, used the same way as the RAW tables; for example
        /// tag 0x1305 maps 1 to "On" and 2 to "Off". Tags 0x1203 and 0x1303 have no entry here
        /// because valueToString formats them in earlier branches.
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesPanasonicCam = new Dictionary<int, Dictionary<int, string>>() {
            { 0x1001, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "Yes" }
            } },
            { 0x1102, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "Yes" }
            } },
            { 0x1200, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "Yes" }
            } },
            { 0x1305, new Dictionary<int, string>() {
                { 0x1, "On" },
                { 0x2, "Off" }
            } },
            { 0x1412, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "Yes" }
            } },
            { 0x3501, new Dictionary<int, string>() {
                { 0x1, "Horizontal (normal)" },
                { 0x2, "Mirror horizontal" },
                { 0x3, "Rotate 180" },
                { 0x4, "Mirror vertical" },
                { 0x5, "Mirror horizontal and rotate 270 CW" },
                { 0x6, "Rotate 90 CW" },
                { 0x7, "Mirror horizontal and rotate 90 CW" },
                { 0x8, "Rotate 270 CW" }
            } }
        };

        /// <summary>
        /// Value tables for MakerPanasonic tags. Keys 0x1002C, 0x2002C and 0x3002C are tag 0x2C
        /// plus 0x10000, 0x20000 or 0x30000. They are contrast-mode tables that customDescription
        /// picks by camera model; since there is no plain 0x2C key, valueToString never reaches
        /// them. The 0xA1 table uses single-bit keys, matched against a rational's denominator when
        /// the tag is stored that way. Inner tables that hold an empty-text entry make
        /// valueToString return null rather than "&lt;unknown&gt;" for unmatched values.
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> kValuesPanasonic = new Dictionary<int, Dictionary<int, string>>() {
            { 0x1, new Dictionary<int, string>() {
                { 0x1, "TIFF" },
                { 0x2, "High" },
                { 0x3, "Normal" },
                { 0x6, "Very High" },
                { 0x7, "RAW" },
                { 0x9, "Motion Picture" },
                { 0xB, "Full HD Movie" },
                { 0xC, "4K Movie" }
            } },
            { 0x3, new Dictionary<int, string>() {
                { 0x1, "Auto" },
                { 0x2, "Daylight" },
                { 0x3, "Cloudy" },
                { 0x4, "Incandescent" },
                { 0x5, "Manual" },
                { 0x8, "Flash" },
                { 0xA, "Black & White" },
                { 0xB, "Manual 2" },
                { 0xC, "Shade" },
                { 0xD, "Kelvin" },
                { 0xE, "Manual 3" },
                { 0xF, "Manual 4" },
                { 0x13, "Auto (cool)" }
            } },
            { 0x7, new Dictionary<int, string>() {
                { 0x1, "Auto" },
                { 0x2, "Manual" },
                { 0x4, "Auto, Focus button" },
                { 0x5, "Auto, Continuous" },
                { 0x6, "AF-S" },
                { 0x7, "AF-C" },
                { 0x8, "AF-F" }
            } },
            { 0xF, new Dictionary<int, string>() {
                { 0x1, "9-area" },
                { 0x10, "3-area (high speed)" },
                { 0x17, "23-area" },
                { 0x31, "49-area" },
                { 0xFF, "225-area" },
                { 0x100, "Spot Focusing" },
                { 0x101, "5-area" },
                { 0x1000, "1-area" },
                { 0x1010, "1-area (high speed)" },
                { 0x2000, "Tracking" },
                { 0x2001, "3-area (left)?" },
                { 0x2002, "3-area (center)?" },
                { 0x2003, "3-area (right)?" },
                { 0x4000, "Face Detect" },
                { 0x4001, "Face Detect (animal detect on)" },
                { 0x4002, "Face Detect (animal detect off)" },
                { 0x8000, "Pinpoint focus" },
                { 0xF000, "Tracking" }
            } },
            { 0x1A, new Dictionary<int, string>() {
                { 0x2, "On, Optical" },
                { 0x3, "Off" },
                { 0x4, "On, Mode 2" },
                { 0x5, "On, Optical Panning" },
                { 0x6, "On, Body-only" },
                { 0x7, "On, Body-only Panning" },
                { 0x9, "Dual IS" },
                { 0xA, "Dual IS Panning" },
                { 0xB, "Dual2 IS" },
                { 0xC, "Dual2 IS Panning" }
            } },
            { 0x1C, new Dictionary<int, string>() {
                { 0x1, "On" },
                { 0x2, "Off" },
                { 0x101, "Tele-macro" },
                { 0x201, "Macro zoom" }
            } },
            { 0x1F, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Normal" },
                { 0x2, "Portrait" },
                { 0x3, "Scenery" },
                { 0x4, "Sports" },
                { 0x5, "Night portrait" },
                { 0x6, "Program" },
                { 0x7, "Aperture priority" },
                { 0x8, "Shutter priority" },
                { 0x9, "Macro" },
                { 0xA, "Spot" },
                { 0xB, "Manual" },
                { 0xC, "Movie preview" },
                { 0xD, "Panning" },
                { 0xE, "Simple" },
                { 0xF, "Color effects" },
                { 0x10, "Self portrait" },
                { 0x11, "Economy" },
                { 0x12, "Fireworks" },
                { 0x13, "Party" },
                { 0x14, "Snow" },
                { 0x15, "Night scenery" },
                { 0x16, "Food" },
                { 0x17, "Baby" },
                { 0x18, "Soft skin" },
                { 0x19, "Candlelight" },
                { 0x1A, "Starry night" },
                { 0x1B, "High sensitivity" },
                { 0x1C, "Panorama assist" },
                { 0x1D, "Underwater" },
                { 0x1E, "Beach" },
                { 0x1F, "Aerial photo" },
                { 0x20, "Sunset" },
                { 0x21, "Pet" },
                { 0x22, "Intelligent ISO" },
                { 0x23, "Clipboard" },
                { 0x24, "High-speed continuous shooting" },
                { 0x25, "Intelligent auto" },
                { 0x27, "Multi-aspect" },
                { 0x29, "Transform" },
                { 0x2A, "Flash burst" },
                { 0x2B, "Pin hole" },
                { 0x2C, "Film grain" },
                { 0x2D, "My color" },
                { 0x2E, "Photo frame" },
                { 0x30, "Movie" },
                { 0x33, "HDR" },
                { 0x34, "Peripheral defocus" },
                { 0x37, "Handheld night shot" },
                { 0x39, "3D" },
                { 0x3B, "Creative control" },
                { 0x3C, "Intelligent auto plus" },
                { 0x3E, "Panorama" },
                { 0x3F, "Glass through" },
                { 0x40, "HDR" },
                { 0x42, "Digital filter" },
                { 0x43, "Clear portrait" },
                { 0x44, "Silky skin" },
                { 0x45, "Backlit softness" },
                { 0x46, "Clear in backlight" },
                { 0x47, "Relaxing tone" },
                { 0x48, "Sweet child's face" },
                { 0x49, "Distinct scenery" },
                { 0x4A, "Bright blue sky" },
                { 0x4B, "Romantic sunset glow" },
                { 0x4C, "Vivid sunset glow" },
                { 0x4D, "Glistening water" },
                { 0x4E, "Clear nightscape" },
                { 0x4F, "Cool night sky" },
                { 0x50, "Warm glowing nightscape" },
                { 0x51, "Artistic nightscape" },
                { 0x52, "Glittering illuminations" },
                { 0x53, "Clear night portrait" },
                { 0x54, "Soft image of a flower" },
                { 0x55, "Appetizing food" },
                { 0x56, "Cute dessert" },
                { 0x57, "Freeze animal motion" },
                { 0x58, "Clear sports shot" },
                { 0x59, "Monochrome" },
                { 0x5A, "Creative control" },
                { 0x5C, "Handheld night shot" }
            } },
            { 0x20, new Dictionary<int, string>() {
                { 0x1, "Yes" },
                { 0x2, "No" },
                { 0x3, "Stereo" }
            } },
            { 0x28, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "Warm" },
                { 0x3, "Cool" },
                { 0x4, "Black & White" },
                { 0x5, "Sepia" },
                { 0x6, "Happy" },
                { 0x8, "Vivid" }
            } },
            { 0x2A, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "On" },
                { 0x2, "Auto Exposure Bracketing (AEB)" },
                { 0x3, "Focus Bracketing" },
                { 0x4, "Unlimited" },
                { 0x8, "White Balance Bracketing" },
                { 0x11, "On (with flash)" },
                { 0x12, "Aperture Bracketing" }
            } },
            { 0x1002C, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x1, "Low" },
                { 0x2, "High" },
                { 0x5, "Normal 2" },
                { 0x6, "Medium Low" },
                { 0x7, "Medium High" },
                { 0xD, "High Dynamic" },
                { 0x18, "Dynamic Range (film-like)" },
                { 0x2E, "Match Filter Effects Toy" },
                { 0x37, "Match Photo Style L. Monochrome" },
                { 0x100, "Low" },
                { 0x110, "Normal" },
                { 0x120, "High" }
            } },
            { 0x2002C, new Dictionary<int, string>() {
                { 0x0, "-2" },
                { 0x1, "-1" },
                { 0x2, "Normal" },
                { 0x3, "+1" },
                { 0x4, "+2" },
                { 0x5, "Normal 2" },
                { 0x7, "Nature (Color Film)" },
                { 0x9, "Expressive" },
                { 0xC, "Smooth (Color Film) or Pure (My Color)" },
                { 0x11, "Dynamic (B&W Film)" },
                { 0x16, "Smooth (B&W Film)" },
                { 0x19, "High Dynamic" },
                { 0x1A, "Retro" },
                { 0x1B, "Dynamic (Color Film)" },
                { 0x1C, "Low Key" },
                { 0x1D, "Toy Effect" },
                { 0x20, "Vibrant (Color Film) or Expressive (My Color)" },
                { 0x21, "Elegant (My Color)" },
                { 0x25, "Nostalgic (Color Film)" },
                { 0x29, "Dynamic Art (My Color)" },
                { 0x2A, "Retro (My Color)" },
                { 0x2D, "Cinema" },
                { 0x2F, "Dynamic Mono" },
                { 0x32, "Impressive Art" },
                { 0x33, "Cross Process" },
                { 0x64, "High Dynamic 2" },
                { 0x65, "Retro 2" },
                { 0x66, "High Key 2" },
                { 0x67, "Low Key 2" },
                { 0x68, "Toy Effect 2" },
                { 0x6B, "Expressive 2" },
                { 0x70, "Sepia" },
                { 0x75, "Miniature" },
                { 0x7A, "Dynamic Monochrome" },
                { 0x7F, "Old Days" },
                { 0x84, "Dynamic Monochrome 2" },
                { 0x87, "Impressive Art 2" },
                { 0x88, "Cross Process 2" },
                { 0x89, "Toy Pop" },
                { 0x8A, "Fantasy" },
                { 0x100, "Normal 3" },
                { 0x110, "Standard" },
                { 0x120, "High" }
            } },
            { 0x3002C, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x1, "-2" },
                { 0x2, "+2" },
                { 0x5, "-1" },
                { 0x6, "+1" }
            } },
            { 0x2D, new Dictionary<int, string>() {
                { 0x0, "Standard" },
                { 0x1, "Low (-1)" },
                { 0x2, "High (+1)" },
                { 0x3, "Lowest (-2)" },
                { 0x4, "Highest (+2)" },
                { 0x5, "+5" },
                { 0x6, "+6" },
                { 0xFFFB, "-5" },
                { 0xFFFC, "-4" },
                { 0xFFFD, "-3" },
                { 0xFFFE, "-2" },
                { 0xFFFF, "-1" }
            } },
            { 0x2E, new Dictionary<int, string>() {
                { 0x0, "Off (0)" },
                { 0x1, "Off" },
                { 0x2, "10 s" },
                { 0x3, "2 s" },
                { 0x4, "10 s / 3 pictures" },
                { 0x102, "2 s after shutter pressed" },
                { 0x10A, "10 s after shutter pressed" },
                { 0x30A, "3 photos after 10 s" }
            } },
            { 0x30, new Dictionary<int, string>() {
                { 0x1, "Horizontal (normal)" },
                { 0x3, "Rotate 180" },
                { 0x6, "Rotate 90 CW" },
                { 0x8, "Rotate 270 CW" }
            } },
            { 0x31, new Dictionary<int, string>() {
                { 0x1, "Fired" },
                { 0x2, "Enabled but not used" },
                { 0x3, "Disabled but required" },
                { 0x4, "Disabled and not required" }
            } },
            { 0x32, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x1, "Natural" },
                { 0x2, "Vivid" }
            } },
            { 0x34, new Dictionary<int, string>() {
                { 0x1, "Standard" },
                { 0x2, "Extended" }
            } },
            { 0x35, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "Wide" },
                { 0x3, "Telephoto" },
                { 0x4, "Macro" }
            } },
            { 0x36, new Dictionary<int, string>() {
                { 0xFFFF, "n/a" },
                { 0x77694177, "" }
            } },
            { 0x38, new Dictionary<int, string>() {
                { 0x1, "Full" },
                { 0x2, "Medium" },
                { 0x3, "Low" },
                { 0x4, "Near empty" },
                { 0x7, "Near full" },
                { 0x8, "Medium low" },
                { 0x100, "n/a" }
            } },
            { 0x39, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x77694177, "" }
            } },
            { 0x3A, new Dictionary<int, string>() {
                { 0x1, "Home" },
                { 0x2, "Destination" }
            } },
            { 0x3B, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "On" }
            } },
            { 0x3C, new Dictionary<int, string>() {
                { -1, "n/a" },
                { 0xFFFE, "Intelligent ISO" },
                { 0xFFFF, "n/a" },
                { 0x77694177, "" }
            } },
            { 0x3E, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "On" }
            } },
            { 0x40, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x77694177, "" }
            } },
            { 0x41, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x77694177, "" }
            } },
            { 0x42, new Dictionary<int, string>() {
                { 0x0, "n/a" },
                { 0x1, "Standard (color)" },
                { 0x2, "Dynamic (color)" },
                { 0x3, "Nature (color)" },
                { 0x4, "Smooth (color)" },
                { 0x5, "Standard (B&W)" },
                { 0x6, "Dynamic (B&W)" },
                { 0x7, "Smooth (B&W)" },
                { 0xA, "Nostalgic" },
                { 0xB, "Vibran" }
            } },
            { 0x43, new Dictionary<int, string>() {
                { 0x0, "n/a (movie)" },
                { 0x2, "High" },
                { 0x3, "Standard" },
                { 0x6, "Very high" },
                { 0xFF, "n/a (RAW only)" }
            } },
            { 0x45, new Dictionary<int, string>() {
                { 0x0, "No bracket" },
                { 0x1, "3 Images, Sequence 0/-/+" },
                { 0x2, "3 Images, Sequence -/0/+" },
                { 0x3, "5 Images, Sequence 0/-/+" },
                { 0x4, "5 Images, Sequence -/0/+" },
                { 0x5, "7 Images, Sequence 0/-/+" },
                { 0x6, "7 Images, Sequence -/0/+" }
            } },
            { 0x48, new Dictionary<int, string>() {
                { 0x0, "n/a" },
                { 0x1, "1st" },
                { 0x2, "2nd" }
            } },
            { 0x49, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "On" }
            } },
            { 0x5D, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Low" },
                { 0x2, "Standard" },
                { 0x3, "High" }
            } },
            { 0x62, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "Yes" }
            } },
            { 0x70, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Low" },
                { 0x2, "Standard" },
                { 0x3, "High" },
                { 0x4, "Extended" }
            } },
            { 0x76, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x3, "On" }
            } },
            { 0x79, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Low" },
                { 0x2, "Standard" },
                { 0x3, "High" }
            } },
            { 0x7C, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "On" }
            } },
            { 0x89, new Dictionary<int, string>() {
                { 0x0, "Auto" },
                { 0x1, "Standard or custom" },
                { 0x2, "Vivid" },
                { 0x3, "Natural" },
                { 0x4, "Monochrome" },
                { 0x5, "Scenery" },
                { 0x6, "Portrait" },
                { 0x8, "Cinelike D" },
                { 0x9, "Cinelike V" },
                { 0xB, "L. monochrome" },
                { 0xC, "Like709" },
                { 0xF, "L. monochrome D" },
                { 0x11, "V-log" },
                { 0x12, "Cinelike D2" }
            } },
            { 0x8A, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "On" }
            } },
            { 0x8F, new Dictionary<int, string>() {
                { 0x0, "Normal" },
                { 0x1, "Rotate CW" },
                { 0x2, "Rotate 180" },
                { 0x3, "Rotate CCW" },
                { 0x4, "Tilt upwards" },
                { 0x5, "Tilt downwards" }
            } },
            { 0x93, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Left to right" },
                { 0x2, "Right to left" },
                { 0x3, "Top to bottom" },
                { 0x4, "Bottom to top" }
            } },
            { 0x96, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Time lapse" },
                { 0x2, "Stop-motion animation" },
                { 0x3, "Focus bracketing" }
            } },
            { 0x9E, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x64, "1 EV" },
                { 0xC8, "2 EV" },
                { 0x12C, "3 EV" },
                { 0x8064, "1 EV (auto)" },
                { 0x80C8, "2 EV (auto)" },
                { 0x812C, "3 EV (auto)" }
            } },
            { 0x9F, new Dictionary<int, string>() {
                { 0x0, "Mechanical" },
                { 0x1, "Electronic" },
                { 0x2, "Hybrid" }
            } },
            { 0xA1, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Expressive" },
                { 0x2, "Retro" },
                { 0x4, "High key" },
                { 0x8, "Sepia" },
                { 0x10, "High dynamic" },
                { 0x20, "Miniature effect" },
                { 0x400, "Dynamic monochrome" },
                { 0x100000, "Sunshine" },
                { 0x8000000, "Silky monochrome" },
                { 0x4000, "One point color" },
                { 0x800, "Soft focus" },
                { 0x200000, "Bleach bypass" },
                { 0x100, "Low key" },
                { 0x8000, "Star filter" },
                { 0x2000000, "Monochrome" },
                { 0x1000, "Impressive art" },
                { 0x400000, "Toy pop" },
                { 0x200, "Toy effect" },
                { 0x80000, "Old days" },
                { 0x4000000, "Rough monochrome" },
                { 0x2000, "Cross process" },
                { 0x800000, "Fantasy" }
            } },
            { 0xAB, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "On" }
            } },
            { 0xAC, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Yellow" },
                { 0x2, "Orange" },
                { 0x3, "Red" },
                { 0x4, "Green" }
            } },
            { 0xB3, new Dictionary<int, string>() {
                { 0x1, "Off or 4K" },
                { 0x4, "6K" }
            } },
            { 0xB4, new Dictionary<int, string>() {
                { 0x0, "n/a" },
                { 0x1, "Off" },
                { 0x2, "On" }
            } },
            { 0xB9, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "On" }
            } },
            { 0xBB, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x4, "Post focus" },
                { 0x18, "4K burst" },
                { 0x28, "4K burst (start/stop)" },
                { 0x48, "4K pre-burst" },
                { 0x108, "Loop recording" },
                { 0x408, "Focus stacking" },
                { 0x810, "6K burst" },
                { 0x820, "6K burst (start/stop)" },
                { 0x1001, "High resolution mode" }
            } },
            { 0xBC, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Auto" }
            } },
            { 0xBE, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "Yes" }
            } },
            { 0xC1, new Dictionary<int, string>() {
                { 0x0, "No" },
                { 0x1, "4K or 6K" }
            } },
            { 0xCA, new Dictionary<int, string>() {
                { 0x0, "Multi-aspect" },
                { 0x1, "Standard" }
            } },
            { 0xD2, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Low" },
                { 0x2, "Standard" },
                { 0x3, "High" }
            } },
            { 0xEE, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "On" }
            } },
            { 0x8001, new Dictionary<int, string>() {
                { 0x0, "Off" },
                { 0x1, "Normal" },
                { 0x2, "Portrait" },
                { 0x3, "Scenery" },
                { 0x4, "Sports" },
                { 0x5, "Night portrait" },
                { 0x6, "Program" },
                { 0x7, "Aperture priority" },
                { 0x8, "Shutter priority" },
                { 0x9, "Macro" },
                { 0xA, "Spot" },
                { 0xB, "Manual" },
                { 0xC, "Movie preview" },
                { 0xD, "Panning" },
                { 0xE, "Simple" },
                { 0xF, "Color effects" },
                { 0x10, "Self portrait" },
                { 0x11, "Economy" },
                { 0x12, "Fireworks" },
                { 0x13, "Party" },
                { 0x14, "Snow" },
                { 0x15, "Night scenery" },
                { 0x16, "Food" },
                { 0x17, "Baby" },
                { 0x18, "Soft skin" },
                { 0x19, "Candlelight" },
                { 0x1A, "Starry night" },
                { 0x1B, "High sensitivity" },
                { 0x1C, "Panorama assist" },
                { 0x1D, "Underwater" },
                { 0x1E, "Beach" },
                { 0x1F, "Aerial photo" },
                { 0x20, "Sunset" },
                { 0x21, "Pet" },
                { 0x22, "Intelligent ISO" },
                { 0x23, "Clipboard" },
                { 0x24, "High-speed continuous shooting" },
                { 0x25, "Intelligent auto" },
                { 0x27, "Multi-aspect" },
                { 0x29, "Transform" },
                { 0x2A, "Flash burst" },
                { 0x2B, "Pin hole" },
                { 0x2C, "Film grain" },
                { 0x2D, "My color" },
                { 0x2E, "Photo frame" },
                { 0x30, "Movie" },
                { 0x33, "HDR" },
                { 0x34, "Peripheral defocus" },
                { 0x37, "Handheld night shot" },
                { 0x39, "3D" },
                { 0x3B, "Creative control" },
                { 0x3C, "Intelligent auto plus" },
                { 0x3E, "Panorama" },
                { 0x3F, "Glass through" },
                { 0x40, "HDR" },
                { 0x42, "Digital filter" },
                { 0x43, "Clear portrait" },
                { 0x44, "Silky skin" },
                { 0x45, "Backlit softness" },
                { 0x46, "Clear in backlight" },
                { 0x47, "Relaxing tone" },
                { 0x48, "Sweet child's face" },
                { 0x49, "Distinct scenery" },
                { 0x4A, "Bright blue sky" },
                { 0x4B, "Romantic sunset glow" },
                { 0x4C, "Vivid sunset glow" },
                { 0x4D, "Glistening water" },
                { 0x4E, "Clear nightscape" },
                { 0x4F, "Cool night sky" },
                { 0x50, "Warm glowing nightscape" },
                { 0x51, "Artistic nightscape" },
                { 0x52, "Glittering illuminations" },
                { 0x53, "Clear night portrait" },
                { 0x54, "Soft image of a flower" },
                { 0x55, "Appetizing food" },
                { 0x56, "Cute dessert" },
                { 0x57, "Freeze animal motion" },
                { 0x58, "Clear sports shot" },
                { 0x59, "Monochrome" },
                { 0x5A, "Creative control" },
                { 0x5C, "Handheld night shot" }
            } },
            { 0x8002, new Dictionary<int, string>() {
                { 0x0, "Disabled" },
                { 0x1, "No" },
                { 0x2, "Yes" }
            } },
            { 0x8003, new Dictionary<int, string>() {
                { 0x1, "No" },
                { 0x2, "Yes" }
            } },
            { 0x8008, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "On" }
            } },
            { 0x8009, new Dictionary<int, string>() {
                { 0x1, "Off" },
                { 0x2, "On" }
            } }
        };

        /// <summary>
        /// Returns the display name of a Panasonic tag. It returns null when the owner group is not
        /// one of the three Panasonic groups, or when the tag number is missing from that group's
        /// label table.
        /// </summary>
        public static string labelToString(MyExifTag theTag) {
            // Each branch tests the group before the table, so a tag number is only looked up
            // among its own group's labels. For example, 0x1 in MakerPanasonic gives "Image
            // quality", while 0x1 in RawPanasonic gives "Panasonic raw version".
            if (theTag.owner.exifGroup == MyExifGroup.RawPanasonic && kLabelsPanasonicRAW.ContainsKey(theTag.exifTag))
                return kLabelsPanasonicRAW[theTag.exifTag];
            else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && kLabelsPanasonic.ContainsKey(theTag.exifTag))
                return kLabelsPanasonic[theTag.exifTag];
            else if (theTag.owner.exifGroup == MyExifGroup.PanasonicCamera && kLabelsPanasonicCam.ContainsKey(theTag.exifTag))
                return kLabelsPanasonicCam[theTag.exifTag];
            // Null means no Panasonic label was found; unknown numbers are never turned into
            // placeholder names here.
            return null;
        } // labelToString

        /// <summary>
        /// Formats the component at position index of a Panasonic tag, or returns null when no rule
        /// applies. Branches are tried in a fixed order: the special scaled tags, then the RAW,
        /// camera and maker-note value tables, then the maker-note accelerometer and angle tags.
        /// The first branch that matches decides the result.
        /// </summary>
        public static string valueToString(MyExifTag theTag, int index) {
            // The following applies to Panasonic metadata (only)...
            if (theTag.owner.exifGroup != MyExifGroup.RawPanasonic &&
                theTag.owner.exifGroup != MyExifGroup.MakerPanasonic &&
                theTag.owner.exifGroup != MyExifGroup.PanasonicCamera)
                return null;
#pragma warning disable CS0652 // Comparison to integral constant is useless
            // Focal length in 35mm format (camera tag 0x1203) keeps the tag's own value text and
            // only gains a " mm" suffix. It is checked before the table branches, so a table entry
            // added for 0x1203 would never be used.
            if (theTag.owner.exifGroup == MyExifGroup.PanasonicCamera && theTag.exifTag == 0x1203)
                return theTag.valueToString(index) + " mm";
            else if ((theTag.owner.exifGroup == MyExifGroup.RawPanasonic && theTag.exifTag == 0x11C) ||
                (theTag.owner.exifGroup == MyExifGroup.PanasonicCamera && theTag.exifTag == 0x1303)) {
                // Gamma (RAW 0x11C) and Sensitivity value (camera 0x1303) share one rule: the
                // stored integer is treated as a fixed-point number with 8 fractional bits.
                var aValue = theTag.getValueAsInt32(index);
                // Dividing as a double keeps the fraction: a stored 563 becomes 2.19921875, and
                // 256 becomes 1. Integer division would drop everything after the point.
                var aVal = (double)aValue / 256;
                // The scaled number is followed by the raw integer passed through storedValueText,
                // so the user sees both the derived value and the stored one.
                return aVal.ToString() + MyExifTag.storedValueText(aValue.ToString());
            } else if (theTag.owner.exifGroup == MyExifGroup.RawPanasonic && kValuesPanasonicRAW.ContainsKey(theTag.exifTag)) {
                // Only RawPanasonic tags with an inner table (0x9, 0xB and 0x121) reach this
                // branch, since the Gamma branch above has already taken 0x11C.
                var aValue = theTag.getValueAsInt32(index);
                // Once the tag has a table, this group never falls through to null: the value
                // either matches or is reported as "<number> <unknown>".
                if (kValuesPanasonicRAW[theTag.exifTag].ContainsKey(aValue))
                    return kValuesPanasonicRAW[theTag.exifTag][aValue];
                else
                    return aValue.ToString() + " <unknown>";
            } else if (theTag.owner.exifGroup == MyExifGroup.PanasonicCamera && kValuesPanasonicCam.ContainsKey(theTag.exifTag)) {
                // Same lookup for PanasonicCamera tags; for example, Orientation (0x3501) with
                // value 6 gives "Rotate 90 CW", and value 9 gives "9 <unknown>".
                var aValue = theTag.getValueAsInt32(index);
                if (kValuesPanasonicCam[theTag.exifTag].ContainsKey(aValue))
                    return kValuesPanasonicCam[theTag.exifTag][aValue];
                else
                    return aValue.ToString() + " <unknown>";
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && kValuesPanasonic.ContainsKey(theTag.exifTag)) {
                // The lookup value is normally the component read as Int32. Filter effect (0xA1)
                // stored as a rational uses its denominator instead.
                int aValue;
                // Only the data format decides this: an 0xA1 tag stored as an integer type takes
                // the else branch and is read like any other tag.
                if (theTag.exifTag == 0xA1 && (theTag.dataFormat == MyExifType.unsigned_rational || theTag.dataFormat == MyExifType.signed_rational)) {
                    theTag.getValueURational(index, false, out var aNumer, out var aDenom);
                    // The denominator is cast to int and matched against the single-bit keys of
                    // the 0xA1 table, so a denominator of 0x400 gives "Dynamic monochrome".
                    aValue = (int)aDenom;
                } else
                    aValue = theTag.getValueAsInt32(index);
                // A matching value returns the table text unchanged.
                if (kValuesPanasonic[theTag.exifTag].ContainsKey(aValue))
                    return kValuesPanasonic[theTag.exifTag][aValue];
                else {
                    // For an unmatched value, tables that hold an entry with empty text (tags
                    // 0x36, 0x39, 0x3C, 0x40 and 0x41) skip the "<unknown>" result. They fall
                    // through to the checks below, which return null for these tags. Every other
                    // table reports the number followed by " <unknown>".
                    if (!kValuesPanasonic[theTag.exifTag].ContainsValue(""))
                        return aValue.ToString() + " <unknown>";
                }
            }
#pragma warning restore CS0652
            // Maker-note tags with no value table end up here. The accelerometer and angle tags
            // are numeric and formatted directly; every other tag returns null.
            if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic) {
                // Accelerometer Z, X and Y (0x8C, 0x8D and 0x8E) print the value from
                // getValueShort as is, with no scaling.
                if (theTag.exifTag == 0x8C || theTag.exifTag == 0x8D || theTag.exifTag == 0x8E) // Panasonic accelerometer data
                    return theTag.getValueShort(index).ToString();
                else if (theTag.exifTag == 0x90 || theTag.exifTag == 0x91) { // Panasonic angle data
                    // Roll angle (0x90) and pitch angle (0x91) are stored as integers scaled by
                    // 10.
                    var aValue = theTag.getValueShort(index);
                    // Pitch has its sign flipped before scaling: a stored 25 shows as 2.5 for roll
                    // and -2.5 for pitch. Dividing by 10.0 rather than 10 keeps the decimal digit.
                    return ((theTag.exifTag == 0x91 ? -aValue : aValue) / 10.0).ToString();
                }
            }
            // no match
            return null;
        } // valueToString

        /// <summary>
        /// Builds descriptions for Panasonic tags whose text depends on raw bytes, several
        /// components or the camera model, rather than on one mapped integer. It returns null for
        /// non-Panasonic groups and for every case that no branch handles. Several branches check
        /// the byte size first and let other sizes fall through to null.
        /// </summary>
        public static string customDescription(MyExifTag theTag) {
            // The following applies to Panasonic metadata (only)...
            if (theTag.owner.exifGroup != MyExifGroup.RawPanasonic &&
                theTag.owner.exifGroup != MyExifGroup.MakerPanasonic &&
                theTag.owner.exifGroup != MyExifGroup.PanasonicCamera)
                return null;

#pragma warning disable CS0652 // Comparison to integral constant is useless
            // The label and comment name RAW tag 0x120 an IFD holding camera metadata, so a fixed
            // marker takes the place of its numeric value.
            if (theTag.owner.exifGroup == MyExifGroup.RawPanasonic && theTag.exifTag == 0x120) // IFD with Panasonic camera metadata 
                return "<metadata>";
            // Firmware version (0x2) and lens firmware version (0x60) are handled only when they
            // hold exactly 4 bytes. Other sizes match no later branch and end with null.
            if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic) {
                if ((theTag.exifTag == 0x2 || theTag.exifTag == 0x60) && theTag.numComponents * theTag.bytesPerComponent == 4) {
                    if ((theTag.rawData[0] >= 0x30 && theTag.rawData[0] <= 0x39)) // not binary?
                        return ((char)theTag.rawData[0]).ToString() + "." + ((char)theTag.rawData[1]).ToString() + "." +
                            ((char)theTag.rawData[2]).ToString() + "." + ((char)theTag.rawData[3]).ToString();
                    else
                        return (theTag.rawData[0]).ToString() + "." + (theTag.rawData[1]).ToString() + "." +
                            (theTag.rawData[2]).ToString() + "." + (theTag.rawData[3]).ToString();
                }
            }
            // AF area mode (0xF) is decoded here only when it holds exactly 2 bytes. The
            // ContainsKey test always succeeds for 0xF because its table exists.
            if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0xF && kValuesPanasonic.ContainsKey(theTag.exifTag) && theTag.numComponents * theTag.bytesPerComponent == 2) {
                // The two raw bytes are joined high byte first, taken straight from rawData. Bytes
                // 0x20 0x00 give 0x2000 ("Tracking"), and bytes 0x00 0x10 give 0x10 ("3-area (high
                // speed)").
                var aValue = (theTag.rawData[0] << 8) | theTag.rawData[1];
                // An unmatched pair is shown as its two decimal bytes followed by " <unknown>",
                // not as the combined number.
                if (kValuesPanasonic[theTag.exifTag].ContainsKey(aValue)) {
                    // For value 1, on a camera whose model equals "DMC-FZ10" exactly, the
                    // spot-mode text is returned instead of the table's "9-area". Other models
                    // fall through to the table.
                    if (aValue == 1 || aValue == 10)
                        if (theTag.owner.cameraModel.Equals("DMC-FZ10"))
                            return (aValue == 1) ? "Spot mode on" : "Spot mode off";
                    return kValuesPanasonic[theTag.exifTag][aValue];
                } else
                    return theTag.rawData[0].ToString() + " " + theTag.rawData[1].ToString() + " <unknown>";
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0x29) {
                // Time since power on (0x29) is read from component 0 as hundredths of a second,
                // then split into hours, minutes, seconds and hundredths.
                var aValue = theTag.getValueAsInt32(0);
                var aCS = aValue % 100;
                var aS = (aValue / 100) % 60;
                var aM = ((aValue / 100) / 60) % 60;
                // Hours are not wrapped, so they can exceed 99 and widen the field. Example:
                // 370512 gives 12 hundredths and 3705 seconds, hence 45 seconds and 61 minutes,
                // hence 1 minute and 1 hour, printed as "01:01:45.12".
                var aH = ((aValue / 100) / 60) / 60;
                return aH.ToString("D2") + ":" + aM.ToString("D2") + ":" + aS.ToString("D2") + "." + aCS.ToString("D2");
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0x2C) {
                // Contrast mode (0x2C) uses a different value table depending on the camera model.
                // The tables are stored in kValuesPanasonic under 0x2C plus 0x10000, 0x20000 or
                // 0x30000.
                var aValue = theTag.getValueAsInt32(0);
                // Models ending in DMC-G2 or containing DMC-GF use the 0x2002C table; for example,
                // value 3 there means "+1".
                if (theTag.owner.cameraModel.EndsWith("DMC-G2") || theTag.owner.cameraModel.Contains("DMC-GF")) {
                    if (kValuesPanasonic.ContainsKey(theTag.exifTag + 0x20000) && kValuesPanasonic[theTag.exifTag + 0x20000].ContainsKey(aValue))
                        return kValuesPanasonic[theTag.exifTag + 0x20000][aValue];
                } else if (theTag.owner.cameraModel.EndsWith("DMC-TZ10") || theTag.owner.cameraModel.EndsWith("DMC-ZS7")) {
                    // Models ending in DMC-TZ10 or DMC-ZS7 use the 0x3002C table, where for
                    // example 1 means "-2" and 5 means "-1".
                    if (kValuesPanasonic.ContainsKey(theTag.exifTag + 0x30000) && kValuesPanasonic[theTag.exifTag + 0x30000].ContainsKey(aValue))
                        return kValuesPanasonic[theTag.exifTag + 0x30000][aValue];
                } else if (!theTag.owner.cameraModel.EndsWith("DMC-FX10") &&
                    !theTag.owner.cameraModel.EndsWith("DMC-G1") &&
                    !theTag.owner.cameraModel.EndsWith("DMC-L1") &&
                    !theTag.owner.cameraModel.EndsWith("DMC-L10") &&
                    !theTag.owner.cameraModel.EndsWith("DMC-LC80") &&
                    !theTag.owner.cameraModel.Contains("DC-")) {
                    // All other models use the 0x1002C table, except the five listed endings and
                    // any model containing "DC-"; those excluded models get no table at all.
                    if (kValuesPanasonic.ContainsKey(theTag.exifTag + 0x10000) && kValuesPanasonic[theTag.exifTag + 0x10000].ContainsKey(aValue))
                        return kValuesPanasonic[theTag.exifTag + 0x10000][aValue];
                }
                // Any model or value without a matching entry yields null for this tag. This
                // includes every excluded model, whatever the value.
                return null;
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0x4E && theTag.numComponents * theTag.bytesPerComponent >= 2) {
                // Face det info: the first 2-byte value is the face count, followed by four 2-byte
                // values (8 bytes) per face. aN is how many whole face records fit after the
                // count; for example, 26 bytes give (26 - 2) / 8 = 3.
                var aN = ((theTag.numComponents * theTag.bytesPerComponent) - 2) / 8;
                // The stored count can exceed aN. The loop stops at whichever is smaller, so a
                // count of 5 in a 26-byte tag prints 3 faces and never reads past the data.
                var aInt = theTag.getValueUShort(0);
                // anIndex counts 2-byte values; index 0 is the count, so faces start at 1.
                var anIndex = 1;
                // Every line, the first included, begins with a newline, so the result is a block
                // of lines rather than one line of text.
                var aRes = "\nNum face positions: " + aInt;
                for (var j = 1; j <= aInt && j <= aN; j++) {
                    aRes += "\nFace " + j + " position:";
                    // Each face prints its four position values in stored order. anIndex advances
                    // by one per value, so the next face starts four values later.
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                }
                // With a count of 0, only the count line is returned.
                return aRes;
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0x61 && theTag.numComponents * theTag.bytesPerComponent >= 2) {
                // Face rec info: the first 2-byte value is the count and the header is 4 bytes. It
                // is followed by 48-byte records, each a 20-byte name, four 2-byte position values
                // and a 20-byte age. aN counts whole records; for example, 100 bytes give (100 -
                // 4) / 48 = 2.
                var aN = ((theTag.numComponents * theTag.bytesPerComponent) - 4) / 48;
                var aInt = theTag.getValueUShort(0);
                // anIndex counts 2-byte values; starting at 2 skips the 4-byte header.
                var anIndex = 2;
                var aRes = "\nNum faces recognized: " + aInt;
                for (var j = 1; j <= aInt && j <= aN; j++) {
                    // anIndexB turns the 2-byte index into a byte offset into rawData, needed for
                    // the text fields that are read byte by byte.
                    var anIndexB = anIndex * 2;
                    var aLen = 0;
                    // The name is read up to its first zero byte or 20 bytes, whichever comes
                    // first. A name that fills all 20 bytes has no terminator and is cut at 20.
                    while (aLen < 20 && theTag.rawData[anIndexB + aLen] != 0)
                        aLen++;
                    aRes += "\nRecognized face " + j + " name: ";
                    // A name whose first byte is zero prints "<nil>" instead of an empty string.
                    if (aLen != 0)
                        aRes += Encoding.ASCII.GetString(theTag.rawData, anIndexB, aLen);
                    else
                        aRes += "<nil>";
                    // Skips the whole 20-byte name field (10 two-byte values), whatever the text
                    // length was, so the position values are found at a fixed offset.
                    anIndex += 10;
                    aRes += "\nRecognized face " + j + " position:";
                    // Four position values follow the name, one 2-byte value each, printed in
                    // stored order.
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    aRes += " " + theTag.getValueUShort(anIndex);
                    anIndex++;
                    // Recomputes the byte offset of the age field, which starts right after the
                    // four position values.
                    anIndexB = anIndex * 2;
                    aLen = 0;
                    // The age is read with the same rule as the name: stop at the first zero byte
                    // or at 20 bytes.
                    while (aLen < 20 && theTag.rawData[anIndexB + aLen] != 0)
                        aLen++;
                    aRes += "\nRecognized face " + j + " age: ";
                    if (aLen != 0)
                        aRes += Encoding.ASCII.GetString(theTag.rawData, anIndexB, aLen);
                    else
                        aRes += "<nil>";
                    // Skips the 20-byte age field, so each record advances anIndex by 24 values
                    // (10 + 4 + 10), which is exactly 48 bytes.
                    anIndex += 10;
                }
                // As with the face positions, every line begins with a newline, and a count of 0
                // returns only the count line.
                return aRes;
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0xBF && theTag.numComponents == 2) {
                // Post focus merging (0xBF) with exactly 2 components: only the all-zero pair gets
                // a description. Any other pair falls through to the null at the end.
                var aVal1 = theTag.getValueAsInt32(0);
                var aVal2 = theTag.getValueAsInt32(1);
                if (aVal1 == 0 && aVal2 == 0)
                    return "Post-focus auto-merging or none";
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0xD1 && theTag.numComponents * theTag.bytesPerComponent == 4 && theTag.getValueULong(0) == 0xFFFFFFFF) {
                // ISO (0xD1) stored as 4 bytes equal to 0xFFFFFFFF is shown as "n/a". Other ISO
                // values fall through to null.
                return "n/a";
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.exifTag == 0x2003 && theTag.numComponents * theTag.bytesPerComponent >= 18) {
                // Time info (0x2003) needs at least 18 bytes. Bytes 0 to 7 form the date and time,
                // with each byte printed as two hex digits, so a byte 0x45 shows as "45" and bytes
                // 0 and 1 together give the year. The 2-byte value at index 8 (bytes 16 and 17) is
                // the time-lapse shot number.
                var aRes = "Panasonic date-time: ";
                aRes += theTag.rawData[0].ToString("X2") + theTag.rawData[1].ToString("X2") + "-" + theTag.rawData[2].ToString("X2") + "-" + theTag.rawData[3].ToString("X2") + " " +
                    theTag.rawData[4].ToString("X2") + ":" + theTag.rawData[5].ToString("X2") + ":" + theTag.rawData[6].ToString("X2") + "." + theTag.rawData[7].ToString("X2");
                aRes += "\nTime-lapse shot number: " + theTag.getValueUShort(8);
                return aRes;
            } else if (theTag.owner.exifGroup == MyExifGroup.MakerPanasonic && theTag.numComponents != 0 &&
                (theTag.exifTag == 0x33 || theTag.exifTag == 0x8010)) {
                // Baby age (0x33 and 0x8010) is read as ASCII once empty tags have been excluded.
                // A value starting with "99" is shown as "<not set>"; any other value falls
                // through to null.
                var aString = theTag.getValueAscii();
                if (aString.StartsWith("99"))
                    return "<not set>";
            }
#pragma warning restore CS0652

            // no match
            return null;
        } // customDescription
    }
}
