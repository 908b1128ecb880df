/*
 * Turns maker-note tags of the MakerMinolta group into readable labels and values, using fixed
 * lookup tables keyed either by tag ID or by entry position. Each public describe method first
 * checks the tag's group. For a few tags it then ORs bit 0x10000 or 0x20000 onto the tag ID, based
 * on the camera make or model, so that model-specific table entries are chosen. Camera-settings
 * tags are expanded entry by entry by private decoders, one per block layout. Each decoder picks a
 * label for each position and decodes the number (APEX shutter and aperture, ISO, offsets, packed
 * time fields, bit sets), falling back to the raw number plus "<unknown>". Separately,
 * formatRawMetadata walks a ToolData tree and replaces coded values with text, marking each node
 * it has visited.
 */
using System;
using System.Collections.Generic;
using Rendering.Platform;
using Rendering.Tools;

namespace Tools.Metadata
{
    /// <summary>
    /// All members are static. The lookup dictionaries are filled once by their initializers and no
    /// method here writes to them, so the only outputs are the returned or appended text and the
    /// ToolData nodes that formatRawMetadata edits.
    /// </summary>
    public static class MetaMinolta
    {
        /// <summary>
        /// Maps maker-note tag IDs to display labels for labelToString and for the heading written
        /// by the expanding customDescription. Keys above 0xFFFF never come from a file: they are a
        /// tag ID with bit 0x10000 ORed in for certain models. So 0x10103 labels tag 0x103 on names
        /// containing "dimage" with "a2" or "7hi", and 0x10114 labels tag 0x114 on "a100" models.
        /// IDs absent from the map get no label (null).
        /// </summary>
        static Dictionary<int, string> kLabelsMinolta = new Dictionary<int, string>
        {
            { 0x0000, "Maker note version" },
            { 0x0001, "Minolta camera settings old" },
            { 0x0003, "Minolta camera settings" },
            { 0x0004, "Minolta camera settings 7D" },
            { 0x0010, "Camera info A100" },
            { 0x0018, "IS info A100" },
            { 0x0020, "WB info A100" },
            { 0x0040, "Compressed image size" },
            { 0x0081, "Preview image" },
            { 0x0088, "Preview image start" },
            { 0x0089, "Preview image length" },
            { 0x0100, "Scene mode" },
            { 0x0101, "Color mode" },
            { 0x0102, "Minolta quality" },
            { 0x10103, "Minolta quality" },
            { 0x0103, "Minolta image size" },
            { 0x0104, "Flash exposure comp" },
            { 0x0105, "Teleconverter" },
            { 0x0107, "Image stabilization" },
            { 0x0109, "Raw and Jpg recording" },
            { 0x010A, "Zone matching" },
            { 0x010B, "Color temperature" },
            { 0x010C, "Lens type" },
            { 0x0111, "Color compensation filter" },
            { 0x0112, "White balanceFine tune" },
            { 0x0113, "Image stabilization" },
            { 0x0114, "Minolta camera settings 5D" },
            { 0x10114, "Camera settings A100" },
            { 0x0115, "White balance" },
            { 0x0E00, "Print IM" },
            { 0x0F00, "Minolta camera settings 2" }
        };
        /// <summary>
        /// Labels for the camera-settings block in tags 0x01 and 0x03, keyed by the zero-based
        /// position of each 4-byte entry as walked by descCamSettings, not by tag ID. Positions
        /// with no key here (for example 0, 15, 24 and 25) count as unknown and are printed only
        /// when flag bit 0x200 is set. Positions 51 and 52 are also demoted to unknown unless entry
        /// 37 held 5.
        /// </summary>
        static Dictionary<int, string> kLabelsCamSettings = new Dictionary<int, string>
        {
            { 1, "Exposure mode" },
            { 2, "Flash mode" },
            { 3, "White balance" },
            { 4, "Minolta image size" },
            { 5, "Minolta quality" },
            { 6, "Drive mode" },
            { 7, "Metering mode" },
            { 8, "ISO" },
            { 9, "Exposure time" },
            { 10, "F number" },
            { 11, "Macro mode" },
            { 12, "Digital zoom" },
            { 13, "Exposure compensation" },
            { 14, "Bracket step" },
            { 16, "Interval length" },
            { 17, "Interval number" },
            { 18, "Focal length" },
            { 19, "Focus distance" },
            { 20, "Flash fired" },
            { 21, "Minolta date" },
            { 22, "Minolta time" },
            { 23, "Max aperture" },
            { 26, "File number memory" },
            { 27, "Last file number" },
            { 28, "Color balance red" },
            { 29, "Color balance green" },
            { 30, "Color balance blue" },
            { 31, "Saturation" },
            { 32, "Contrast" },
            { 33, "Sharpness" },
            { 34, "Subject program" },
            { 35, "Flash exposure comp" },
            { 36, "ISO setting" },
            { 37, "Minolta model ID" },
            { 38, "Interval mode" },
            { 39, "Folder name" },
            { 40, "Color mode" },
            { 41, "Color filter" },
            { 42, "BW filter" },
            { 43, "Internal flash" },
            { 44, "Brightness" },
            { 45, "Spot focus point X" },
            { 46, "Spot focus point Y" },
            { 47, "Wide focus zone" },
            { 48, "Focus mode" },
            { 49, "Focus area" },
            { 50, "DEC position" },
            { 51, "Color profile" },
            { 52, "Data imprint" },
            { 0x3f, "Flash metering" }
        };
        /// <summary>
        /// Labels for the tag 0x04 block, keyed by the position of each 16-bit entry as walked by
        /// descCamSettings7D. Keys mix decimal and hex: 0x3f is entry 63, 0x47 is entry 71 and 0x48
        /// is entry 72, which the decoder treats as signed colour temperature, aperture and
        /// shutter. Positions 45 and 0x4a carry the same label.
        /// </summary>
        static Dictionary<int, string> kLabelsCamSettings7D = new Dictionary<int, string>
        {
            { 0,  "Exposure mode" },
            { 2,  "Minolta image size" },
            { 3,  "Minolta quality" },
            { 4,  "White balance" },
            { 14, "Focus mode" },
            { 16, "AF points" }, // note: sometimes more than one bit is set
            { 21, "Flash" },
            { 22, "Flash mode" },
            { 28, "ISO setting" },
            { 30, "Exposure compensation" },
            { 37, "Color space" },
            { 38, "Sharpness" },
            { 39, "Contrast" },
            { 40, "Saturation" },
            { 45, "Free memory card images" },
            { 0x3f, "Color temperature" },
            { 0x40, "Hue adjustment" },
            { 0x46, "Rotation" },
            { 0x47, "F number" },
            { 0x48, "Exposure time" },
            { 0x4a, "Free memory card images" },
            { 0x5e, "Image number" },
            { 0x60, "Noise reduction" },
            { 0x62, "Image number 2" },
            { 0x71, "Image stabilization" },
            { 0x75, "Zone matching on" }
        };
        /// <summary>
        /// Labels for tag 0x114 on models whose lower-cased name does not contain "a100", keyed by
        /// 16-bit entry position as walked by descCamSettings5D. Several labels repeat at two
        /// positions: 0x49 and 0x6e (both read as signed, but only 0x6e is scaled by 100), 0x50 and
        /// 0x65 (rotation, each with its own value table), and 0x37 and 0x54.
        /// </summary>
        static Dictionary<int, string> kLabelsCamSettings5D = new Dictionary<int, string>
        {
            { 0x0A, "Exposure mode" },
            { 0x0C, "Minolta image size" },
            { 0x0D, "Minolta quality" },
            { 0x0E, "White balance" },
            { 0x1F, "Flash" },
            { 0x20, "Flash mode" },
            { 0x25, "Metering mode" },
            { 0x26, "ISO setting" },
            { 0x2F, "Color space" },
            { 0x30, "Sharpness" },
            { 0x31, "Contrast" },
            { 0x32, "Saturation" },
            { 0x35, "Exposure time" },
            { 0x36, "F number" },
            { 0x37, "Free memory card images" },
            { 0x49, "Color temperature" },
            { 0x4a, "Hue adjustment" },
            { 0x50, "Rotation" },
            { 0x53, "Exposure compensation" },
            { 0x54, "Free memory card images" },
            { 0x65, "Rotation" },
            { 0x6e, "Color temperature" },
            { 0x71, "Picture finish" },
            { 0xae, "Image number" },
            { 0xb0, "Noise reduction" },
            { 0xbd, "Image stabilization" },
        };

        /// <summary>
        /// Labels for tag 0x114 when the model contains "a100", keyed by 16-bit entry position as
        /// walked by descCamSettingsA100. Entries 81, 82, 84, 85 and 86 have no value table of
        /// their own; the decoder looks their values up in entry 80's indicator table, while 83
        /// keeps its own.
        /// </summary>
        static Dictionary<int, string> kLabelsCamSettingsA100 = new Dictionary<int, string>
        {
            { 0,   "Exposure mode" },
            { 1,   "Exposure compensation setting" },
            { 5,   "High speed sync" },
            { 6,   "Shutter speed setting" },
            { 7,   "Aperture setting" },
            { 8,   "Exposure time" },
            { 9,   "F number" },
            { 10,  "Drive mode 2" },
            { 11,  "White balance" },
            { 12,  "Focus mode" },
            { 13,  "AF point selected" },
            { 14,  "AF area mode" },
            { 15,  "Flash mode" },
            { 16,  "Flash exposure comp set" },
            { 18,  "Metering mode" },
            { 19,  "ISO setting" },
            { 20,  "Zone matching mode" },
            { 21,  "Dynamic range optimizer" },
            { 22,  "Color mode" },
            { 23,  "Color space" },
            { 24,  "Sharpness" },
            { 25,  "Contrast" },
            { 26,  "Saturation" },
            { 28,  "Flash metering" },
            { 29,  "Priority setup shutter release" },
            { 30,  "Drive mode" },
            { 31,  "Self timer time" },
            { 32,  "Continuous bracketing" },
            { 33,  "Single frame bracketing" },
            { 34,  "White balance bracketing" },
            { 35,  "White balance setting" },
            { 36,  "Preset white balance" },
            { 37, "Color temperature setting" },
            { 38, "Custom WB setting" },
            { 39, "Dynamic range optimizer setting" },
            { 50, "Free memory card images" },
            { 52, "Custom WB red level" },
            { 53, "Custom WB green level" },
            { 54, "Custom WB blue level" },
            { 55, "Custom WB error" },
            { 56, "White balance fine tune" },
            { 57, "Color temperature" },
            { 58, "Color compensation filter" },
            { 59, "Sony image size" },
            { 60, "Sony quality" },
            { 61, "Instant playback time" },
            { 62, "Instant playback setup" },
            { 63, "Noise reduction" },
            { 64, "Eye start AF" },
            { 65, "RedEyeReduction" },
            { 66, "FlashDefault" },
            { 67, "Auto bracket order" },
            { 68, "Focus hold button" },
            { 69, "AEL button" },
            { 70, "Control dial set" },
            { 71, "Exposure compensation mode" },
            { 72, "AF assist" },
            { 73, "Card shutter lock" },
            { 74, "Lens shutter lock" },
            { 75, "AF area illumination" },
            { 76, "Monitor display off" },
            { 77, "Record display" },
            { 78, "Play display" },
            { 80, "Exposure indicator" },
            { 81, "AEL exposure indicator" },
            { 82, "Exposure bracketing indicator last" },
            { 83, "Metering off scale indicator" },
            { 84, "Flash exposure indicator" },
            { 85, "Flash exposure indicator next" },
            { 86, "Flash exposure indicator last" },
            { 87, "Image stabilization" },
            { 88, "Focus mode switch" },
            { 89, "Flash type" },
            { 90, "Rotation" },
            { 91, "AE lock" },
            { 94, "Color temperature" },
            { 95, "Color compensation filter" },
            { 96, "Battery state" },
        };

        /// <summary>
        /// Lens names keyed by the integer in the first component of tag 0x10c, looked up by the
        /// short customDescription overload. Some IDs are shared by more than one lens, so their
        /// text names the alternatives. An ID missing here is shown as the number followed by
        /// "&lt;unknown&gt;"; for example 21 gives "21 &lt;unknown&gt;".
        /// </summary>
        static Dictionary<int, string> kLensType = new Dictionary<int, string>
        {
            { 0,  "Minolta AF 28-85mm F3.5-4.5 New" },
            { 1, "Minolta AF 80-200mm F2.8 HS-APO G" },
            { 2, "Minolta AF 28-70mm F2.8 G" },
            { 3, "Minolta AF 28-80mm F4-5.6" },
            { 4, "Minolta AF 85mm F1.4G" },
            { 5, "Minolta AF 35-70mm F3.5-4.5 [II]" },
            { 6, "Minolta AF 24-85mm F3.5-4.5 [New]" },
            { 7, "Minolta AF 100-300mm F4.5-5.6 APO [New] or 100-400mm or Sigma Lens" },
            { 8, "Minolta AF 70-210mm F4.5-5.6 [II]" },
            { 9, "Minolta AF 50mm F3.5 Macro" },
            { 10, "Minolta AF 28-105mm F3.5-4.5 [New]" },
            { 11, "Minolta AF 300mm F4 HS-APO G" },
            { 12, "Minolta AF 100mm F2.8 Soft Focus" },
            { 13, "Minolta AF 75-300mm F4.5-5.6 (New or II)" },
            { 14, "Minolta AF 100-400mm F4.5-6.7 APO" },
            { 15, "Minolta AF 400mm F4.5 HS-APO G" },
            { 16, "Minolta AF 17-35mm F3.5 G" },
            { 17, "Minolta AF 20-35mm F3.5-4.5" },
            { 18, "Minolta AF 28-80mm F3.5-5.6 II" },
            { 19, "Minolta AF 35mm F1.4 G" },
            { 20, "Minolta/Sony 135mm F2.8 [T4.5] STF" },
            { 22, "Minolta AF 35-80mm F4-5.6 II" },
            { 23, "Minolta AF 200mm F4 Macro APO G" },
            { 24, "Minolta/Sony AF 24-105mm F3.5-4.5 (D) or Sigma or Tamron Lens" },
            { 25, "Minolta AF 100-300mm F4.5-5.6 APO (D) or Sigma Lens" },
            { 27, "Minolta AF 85mm F1.4 G (D)" },
            { 28, "Minolta/Sony AF 100mm F2.8 Macro (D) or Tamron Lens" },
            { 29, "Minolta/Sony AF 75-300mm F4.5-5.6 (D)" },
            { 30, "Minolta AF 28-80mm F3.5-5.6 (D) or Sigma Lens" },
            { 31, "Minolta/Sony AF 50mm F2.8 Macro (D) or F3.5" },
            { 32, "Minolta/Sony AF 300mm F2.8 G or 1.5x Teleconverter" },
            { 33, "Minolta/Sony AF 70-200mm F2.8 G" },
            { 35, "Minolta AF 85mm F1.4 G (D) Limited" },
            { 36, "Minolta AF 28-100mm F3.5-5.6 (D)" },
            { 38, "Minolta AF 17-35mm F2.8-4 (D)" },
            { 39, "Minolta AF 28-75mm F2.8 (D)" },
            { 40, "Minolta/Sony AF DT 18-70mm F3.5-5.6 (D)" },
            { 41, "Minolta/Sony AF DT 11-18mm F4.5-5.6 (D) or Tamron Lens" },
            { 42, "Minolta/Sony AF DT 18-200mm F3.5-6.3 (D)" },
            { 43, "Sony 35mm F1.4 G (SAL35F14G)" },
            { 44, "Sony 50mm F1.4 (SAL50F14)" },
            { 45, "Carl Zeiss Planar T* 85mm F1.4 ZA (SAL85F14Z)" },
            { 46, "Carl Zeiss Vario-Sonnar T* DT 16-80mm F3.5-4.5 ZA (SAL1680Z)" },
            { 47, "Carl Zeiss Sonnar T* 135mm F1.8 ZA (SAL135F18Z)" },
            { 48, "Carl Zeiss Vario-Sonnar T* 24-70mm F2.8 ZA SSM (SAL2470Z) or Other Lens" },
            { 49, "Sony DT 55-200mm F4-5.6 (SAL55200)" },
            { 50, "Sony DT 18-250mm F3.5-6.3 (SAL18250)" },
            { 51, "Sony DT 16-105mm F3.5-5.6 (SAL16105)" },
            { 52, "Sony 70-300mm F4.5-5.6 G SSM (SAL70300G) or G SSM II or Tamron Lens" },
            { 53, "Sony 70-400mm F4-5.6 G SSM (SAL70400G)" },
            { 54, "Carl Zeiss Vario-Sonnar T* 16-35mm F2.8 ZA SSM (SAL1635Z) or ZA SSM II" },
            { 55, "Sony DT 18-55mm F3.5-5.6 SAM (SAL1855) or SAM II" },
            { 56, "Sony DT 55-200mm F4-5.6 SAM (SAL55200-2)" },
            { 57, "Sony DT 50mm F1.8 SAM (SAL50F18) or Tamron Lens or Commlite CM-EF-NEX adapter" },
            { 58, "Sony DT 30mm F2.8 Macro SAM (SAL30M28)" },
            { 59, "Sony 28-75mm F2.8 SAM (SAL2875)" },
            { 60, "Carl Zeiss Distagon T* 24mm F2 ZA SSM (SAL24F20Z)" },
            { 61, "Sony 85mm F2.8 SAM (SAL85F28)" },
            { 62, "Sony DT 35mm F1.8 SAM (SAL35F18)" },
            { 63, "Sony DT 16-50mm F2.8 SSM (SAL1650)" },
            { 64, "Sony 500mm F4 G SSM (SAL500F40G)" },
            { 65, "Sony DT 18-135mm F3.5-5.6 SAM (SAL18135)" },
            { 66, "Sony 300mm F2.8 G SSM II (SAL300F28G2)" },
            { 67, "Sony 70-200mm F2.8 G SSM II (SAL70200G2)" },
            { 68, "Sony DT 55-300mm F4.5-5.6 SAM (SAL55300)" },
            { 69, "Sony 70-400mm F4-5.6 G SSM II (SAL70400G2)" },
            { 70, "Carl Zeiss Planar T* 50mm F1.4 ZA SSM (SAL50F14Z)" },
            { 128,  "Tamron or Sigma Lens (128)" },
            { 129, "Tamron Lens (129)" },
            { 131, "Tamron 20-40mm F2.7-3.5 SP Aspherical IF" },
            { 135, "Vivitar 28-210mm F3.5-5.6" },
            { 136, "Tokina EMZ M100 AF 100mm F3.5" },
            { 137, "Cosina 70-210mm F2.8-4 AF" },
            { 138, "Soligor 19-35mm F3.5-4.5" },
            { 139, "Tokina AF 28-300mm F4-6.3" },
            { 142, "Cosina AF 70-300mm F4.5-5.6 MC" },
            { 146, "Voigtlander Macro APO-Lanthar 125mm F2.5 SL" },
            { 194, "Tamron SP AF 17-50mm F2.8 XR Di II LD Aspherical [IF]" },
            { 202, "Tamron SP AF 70-200mm F2.8 Di LD [IF] Macro" },
            { 203, "Tamron SP 70-200mm F2.8 Di USD" },
            { 204, "Tamron SP 24-70mm F2.8 Di USD" },
            { 212, "Tamron 28-300mm F3.5-6.3 Di PZD" },
            { 213, "Tamron 16-300mm F3.5-6.3 Di II PZD Macro" },
            { 214, "Tamron SP 150-600mm F5-6.3 Di USD" },
            { 215, "Tamron SP 15-30mm F2.8 Di USD" },
            { 216, "Tamron SP 45mm F1.8 Di USD" },
            { 217, "Tamron SP 35mm F1.8 Di USD" },
            { 218, "Tamron SP 90mm F2.8 Di Macro 1:1 USD (F017)" },
            { 220, "Tamron SP 150-600mm F5-6.3 Di USD G2" },
            { 224, "Tamron SP 90mm F2.8 Di Macro 1:1 USD (F004)" },
            { 255, "Tamron Lens (255)" },
            { 18688, "Sigma MC-11 SA-E Mount Converter with not-supported Sigma lens" },
            { 25501, "Minolta AF 50mm F1.7" },
            { 25511, "Minolta AF 35-70mm F4 or Other Lens" },
            { 25521, "Minolta AF 28-85mm F3.5-4.5 or Other Lens" },
            { 25531, "Minolta AF 28-135mm F4-4.5 or Other Lens" },
            { 25541, "Minolta AF 35-105mm F3.5-4.5" },
            { 25551, "Minolta AF 70-210mm F4 Macro or Sigma Lens" },
            { 25561, "Minolta AF 135mm F2.8" },
            { 25571, "Minolta/Sony AF 28mm F2.8" },
            { 25581, "Minolta AF 24-50mm F4" },
            { 25601, "Minolta AF 100-200mm F4.5" },
            { 25611, "Minolta AF 75-300mm F4.5-5.6 or Sigma Lens" },
            { 25621, "Minolta AF 50mm F1.4 [New]" },
            { 25631, "Minolta AF 300mm F2.8 APO or Sigma Lens" },
            { 25641, "Minolta AF 50mm F2.8 Macro or Sigma Lens" },
            { 25651, "Minolta AF 600mm F4 APO" },
            { 25661, "Minolta AF 24mm F2.8 or Sigma Lens" },
            { 25721, "Minolta/Sony AF 500mm F8 Reflex" },
            { 25781, "Minolta/Sony AF 16mm F2.8 Fisheye or Sigma Lens" },
            { 25791, "Minolta/Sony AF 20mm F2.8 or Tokina Lens" },
            { 25811, "Minolta AF 100mm F2.8 Macro [New] or Sigma or Tamron Lens" },
            { 25851, "Beroflex 35-135mm F3.5-4.5" },
            { 25858, "Minolta AF 35-105mm F3.5-4.5 New or Tamron Lens" },
            { 25881, "Minolta AF 70-210mm F3.5-4.5" },
            { 25891, "Minolta AF 80-200mm F2.8 APO or Tokina Lens" },
            { 25901, "Minolta AF 200mm F2.8 G APO + Minolta AF 1.4x APO or Other Lens + 1.4x" },
            { 25911, "Minolta AF 35mm F1.4" },
            { 25921, "Minolta AF 85mm F1.4 G (D)" },
            { 25931, "Minolta AF 200mm F2.8 APO" },
            { 25941, "Minolta AF 3x-1x F1.7-2.8 Macro" },
            { 25961, "Minolta AF 28mm F2" },
            { 25971, "Minolta AF 35mm F2 [New]" },
            { 25981, "Minolta AF 100mm F2" },
            { 26011, "Minolta AF 200mm F2.8 G APO + Minolta AF 2x APO or Other Lens + 2x" },
            { 26041, "Minolta AF 80-200mm F4.5-5.6" },
            { 26051, "Minolta AF 35-80mm F4-5.6" },
            { 26061, "Minolta AF 100-300mm F4.5-5.6" },
            { 26071, "Minolta AF 35-80mm F4-5.6" },
            { 26081, "Minolta AF 300mm F2.8 HS-APO G" },
            { 26091, "Minolta AF 600mm F4 HS-APO G" },
            { 26121, "Minolta AF 200mm F2.8 HS-APO G" },
            { 26131, "Minolta AF 50mm F1.7 New" },
            { 26151, "Minolta AF 28-105mm F3.5-4.5 xi" },
            { 26161, "Minolta AF 35-200mm F4.5-5.6 xi" },
            { 26181, "Minolta AF 28-80mm F4-5.6 xi" },
            { 26191, "Minolta AF 80-200mm F4.5-5.6 xi" },
            { 26201, "Minolta AF 28-70mm F2.8 G" },
            { 26211, "Minolta AF 100-300mm F4.5-5.6 xi" },
            { 26241, "Minolta AF 35-80mm F4-5.6 Power Zoom" },
            { 26281, "Minolta AF 80-200mm F2.8 HS-APO G" },
            { 26291, "Minolta AF 85mm F1.4 New" },
            { 26311, "Minolta AF 100-300mm F4.5-5.6 APO" },
            { 26321, "Minolta AF 24-50mm F4 New" },
            { 26381, "Minolta AF 50mm F2.8 Macro New" },
            { 26391, "Minolta AF 100mm F2.8 Macro" },
            { 26411, "Minolta/Sony AF 20mm F2.8 New" },
            { 26421, "Minolta AF 24mm F2.8 New" },
            { 26441, "Minolta AF 100-400mm F4.5-6.7 APO" },
            { 26621, "Minolta AF 50mm F1.4 New" },
            { 26671, "Minolta AF 35mm F2 New" },
            { 26681, "Minolta AF 28mm F2 New" },
            { 26721, "Minolta AF 24-105mm F3.5-4.5 (D)" },
            { 30464, "Metabones Canon EF Speed Booster" },
            { 45671, "Tokina 70-210mm F4-5.6" },
            { 45681, "Tokina AF 35-200mm F4-5.6 Zoom SD" },
            { 45701, "Tamron AF 35-135mm F3.5-4.5" },
            { 45711, "Vivitar 70-210mm F4.5-5.6" },
            { 45741, "2x Teleconverter or Tamron or Tokina Lens" },
            { 45751, "1.4x Teleconverter" },
            { 45851, "Tamron SP AF 300mm F2.8 LD IF" },
            { 45861, "Tamron SP AF 35-105mm F2.8 LD Aspherical IF" },
            { 45871, "Tamron AF 70-210mm F2.8 SP LD" },
            { 48128, "Metabones Canon EF Speed Booster Ultra" },
            { 61184, "Canon EF Adapter" },
            { 65280, "Sigma 16mm F2.8 Filtermatic Fisheye" },
            { 65535, "E-Mount, T-Mount, Other Lens or no lens" }
        };

        /// <summary>
        /// Value names for top-level maker-note tags: the outer key is the tag ID as adjusted by
        /// valueToString, the inner key the component value from getValueAsInt32. The 0x00010000 +
        /// 0x0101 entry is chosen when the make or model contains "sony". The 0x00010000 + 0x0103
        /// entry serves tag 0x103 on the "dimage" A2/7Hi names, where that tag is labelled as
        /// quality, so it repeats the codes of 0x0102. The -1 key matches a stored value that
        /// converts to -1.
        /// </summary>
        static Dictionary<int, Dictionary<int, string>> kValuesMinolta = new Dictionary<int, Dictionary<int, string>>
        {
            {
                0x0100, new Dictionary<int, string>
                {
                    { 0, "Standard" },
                    { 1, "Portrait" },
                    { 2, "Text" },
                    { 3, "Night Scene" },
                    { 4, "Sunset" },
                    { 5, "Sports" },
                    { 6, "Landscape" },
                    { 7, "Night Portrait" },
                    { 8, "Macro" },
                    { 9, "Super Macro" },
                    { 0x10, "Auto" },
                    { 0x11, "Night View/Portrait" },
                    { 0x12, "Sweep Panorama" },
                    { 0x13, "Handheld Night Shot" },
                    { 0x14, "Anti Motion Blur" },
                    { 0x15, "Cont. Priority AE" },
                    { 0x16, "Auto+" },
                    { 0x17, "3D Sweep Panorama" },
                    { 0x18, "Superior Auto" },
                    { 0x19, "High Sensitivity" },
                    { 0x1A, "Fireworks" },
                    { 0x1B, "Food" },
                    { 0x1C, "Pet" },
                    { 0x21, "HDR" },
                    { 0xffff, "n/a" }
                }
            },
            {
                0x0101, new Dictionary<int, string>
                {
                    { 0, "Natural color" },
                    { 1, "Black & White" },
                    { 2, "Vivid color" },
                    { 3, "Solarization" },
                    { 4, "Adobe RGB" },
                    { 5, "Sepia" },
                    { 9, "Natural" },
                    { 12, "Portrait" },
                    { 13, "Natural sRGB" },
                    { 14, "Natural+ sRGB" },
                    { 15, "Landscape" },
                    { 16, "Evening" },
                    { 17, "Night scene" },
                    { 18, "Night portrait" },
                    { 0x84, "Embed Adobe RGB" }
                }
            },
            {
                0x00010000 + 0x0101, new Dictionary<int, string>
                {
                    { 0, "Standard" },
                    { 1, "Vivid" },
                    { 2, "Portrait" },
                    { 3, "Landscape" },
                    { 4, "Sunset" },
                    { 5, "Night view/portrait" },
                    { 6, "B&W" },
                    { 7, "Adobe RGB" },
                    { 12, "Neutral" },
                    { 13, "Clear" },
                    { 14, "Deep" },
                    { 15, "Light" },
                    { 16, "Autumn leaves" },
                    { 17, "Sepia" },
                    { 18, "FL" },
                    { 19, "Vivid 2" },
                    { 20, "IN" },
                    { 21, "SH" },
                    { 100, "Neutral" },
                    { 101, "Clear" },
                    { 102, "Deep" },
                    { 103, "Light" },
                    { 104, "Night view" },
                    { 105, "Autumn leaves" },
                    { 255, "Off" },
                    { -1, "n/a" }
                }
            },
            {
                0x0102, new Dictionary<int, string>
                {
                    { 0, "Raw" },
                    { 1, "Super Fine" },
                    { 2, "Fine" },
                    { 3, "Standard" },
                    { 4, "Economy" },
                    { 5, "Extra fine" }
                }
            },
            {
                0x00010000 + 0x0103, new Dictionary<int, string>
                {
                    { 0, "Raw" },
                    { 1, "Super Fine" },
                    { 2, "Fine" },
                    { 3, "Standard" },
                    { 4, "Economy" },
                    { 5, "Extra fine" }
                }
            },
            {
                0x0103, new Dictionary<int, string>
                {
                    { 1, "1600 x 1200" },
                    { 2, "1280 x 960" },
                    { 3, "640 x 480" },
                    { 5, "2560 x 1920" },
                    { 6, "2272 x 1704" },
                    { 7, "2048 x 1536" }
                }
            },
            {
                0x0105, new Dictionary<int, string>
                {
                    { 0, "None" },
                    { 4, "Minolta/Sony AF 1.4x APO (D) (0x04)" },
                    { 5, "Minolta/Sony AF 2x APO (D) (0x05)" },
                    { 0x48, "Minolta/Sony AF 2x APO (D)" },
                    { 0x50, "Minolta AF 2x APO II" },
                    { 0x60, "Minolta AF 2x APO" },
                    { 0x88, "Minolta/Sony AF 1.4x APO (D)" },
                    { 0x90, "Minolta AF 1.4x APO II" },
                    { 0xa0, "Minolta AF 1.4x APO" }
                }
            },
            {
                0x0107, new Dictionary<int, string>
                {
                    { 1, "Off" },
                    { 5, "On" }
                }
            },
            {
                0x0109, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                0x010A, new Dictionary<int, string>
                {
                    { 0, "ISO setting used" },
                    { 1, "High key" },
                    { 2, "Low key" }
                }
            },
            {
                0x0113, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                0x0115, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "Color temperature/color filter" },
                    { 0x10, "Daylight" },
                    { 0x20, "Cloudy" },
                    { 0x30, "Shade" },
                    { 0x40, "Tungsten" },
                    { 0x50, "Flash" },
                    { 0x60, "Fluorescent" },
                    { 0x70, "Custom" }
                }
            }
        };

        /// <summary>
        /// Value names for descCamSettings, keyed by entry position and then by entry value. The
        /// inner keys are uint because that decoder reads each 4-byte entry with getValueULong, so
        /// the lookup takes the uint without a cast. Positions that have their own branch in the
        /// decoder (8, 9, 10, 13, 18, 19, 21 to 23, 28 to 32 and 35) never reach this table.
        /// </summary>
        static Dictionary<int, Dictionary<uint, string>> kValuesCamSettings = new Dictionary<int, Dictionary<uint, string>>
        {
            {
                1, new Dictionary<uint, string>
                {
                    { 0, "Program" },
                    { 1, "Aperture priority" },
                    { 2, "Shutter priority" },
                    { 3, "Manual" }
                }
            },
            {
                2, new Dictionary<uint, string>
                {
                    { 0, "Fill flash" },
                    { 1, "Red-eye reduction" },
                    { 2, "Rear flash sync" },
                    { 3, "Wireless" },
                    { 4, "Off?" }
                }
            },
            {
                4, new Dictionary<uint, string>
                {
                    { 0, "Full" },
                    { 1, "1600 x 1200" },
                    { 2, "1280 x 960" },
                    { 3, "640 x 480" },
                    { 6, "2080 x 1560" },
                    { 7, "2560 x 1920" },
                    { 8, "3264 x 2176" }
                }
            },
            {
                5, new Dictionary<uint, string>
                {
                    { 0, "Raw" },
                    { 1, "Super fine" },
                    { 2, "Fine" },
                    { 3, "Standard" },
                    { 4, "Economy" },
                    { 5, "Extra fine" }
                }
            },
            {
                6, new Dictionary<uint, string>
                {
                    { 0, "Single" },
                    { 1, "Continuous" },
                    { 2, "Self-timer" },
                    { 4, "Bracketing" },
                    { 5, "Interval" },
                    { 6, "UHS continuous" },
                    { 7, "HS continuous" }
                }
            },
            {
                7, new Dictionary<uint, string>
                {
                    { 0, "Multi-segment" },
                    { 1, "Center-weighted average" },
                    { 2, "Spot" }
                }
            },
            {
                11, new Dictionary<uint, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                12, new Dictionary<uint, string>
                {
                    { 0, "Off" },
                    { 1, "Electronic magnification" },
                    { 2, "2x" }
                }
            },
            {
                14, new Dictionary<uint, string>
                {
                    { 0, "1/3 EV" },
                    { 1, "2/3 EV" },
                    { 2, "1 EV" }
                }
            },
            {
                20, new Dictionary<uint, string>
                {
                    { 0, "No" },
                    { 1, "Yes" }
                }
            },
            {
                26, new Dictionary<uint, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                33, new Dictionary<uint, string>
                {
                    { 0, "Hard" },
                    { 1, "Normal" },
                    { 2, "Soft" }
                }
            },
            {
                34, new Dictionary<uint, string>
                {
                    { 0, "None" },
                    { 1, "Portrait" },
                    { 2, "Text" },
                    { 3, "Night portrait" },
                    { 4, "Sunset" },
                    { 5, "Sports action" }
                }
            },
            {
                36, new Dictionary<uint, string>
                {
                    { 0, "100" },
                    { 1, "200" },
                    { 2, "400" },
                    { 3, "800" },
                    { 4, "Auto" },
                    { 5, "64" }
                }
            },
            {
                37, new Dictionary<uint, string>
                {
                    { 0, "DiMAGE 7, X1, X21 or X31" },
                    { 1, "DiMAGE 5" },
                    { 2, "DiMAGE S304" },
                    { 3, "DiMAGE S404" },
                    { 4, "DiMAGE 7i" },
                    { 5, "DiMAGE 7Hi" },
                    { 6, "DiMAGE A1" },
                    { 7, "DiMAGE A2 or S414" }
                }
            },
            {
                38, new Dictionary<uint, string>
                {
                    { 0, "Still image" },
                    { 1, "Time-lapse movie" }
                }
            },
            {
                39, new Dictionary<uint, string>
                {
                    { 0, "Standard form" },
                    { 1, "Data form" }
                }
            },
            {
                40, new Dictionary<uint, string>
                {
                    { 0, "Natural color" },
                    { 1, "Black & White" },
                    { 2, "Vivid color" },
                    { 3, "Solarization" },
                    { 4, "Adobe RGB" }
                }
            },
            {
                43, new Dictionary<uint, string>
                {
                    { 0, "No" },
                    { 1, "Fired" }
                }
            },
            {
                47, new Dictionary<uint, string>
                {
                    { 0, "No zone" },
                    { 1, "Center zone (horizontal orientation)" },
                    { 2, "Center zone (vertical orientation)" },
                    { 3, "Left zone" },
                    { 4, "Right zone" }
                }
            },
            {
                48, new Dictionary<uint, string>
                {
                    { 0, "AF" },
                    { 1, "MF" }
                }
            },
            {
                49, new Dictionary<uint, string>
                {
                    { 0, "Wide focus (normal)" },
                    { 1, "Spot focus" }
                }
            },
            {
                50, new Dictionary<uint, string>
                {
                    { 0, "Exposure" },
                    { 1, "Contrast" },
                    { 2, "Saturation" },
                    { 3, "Filter" }
                }
            },
            {
                51, new Dictionary<uint, string>
                {
                    { 0, "Not embedded" },
                    { 1, "Embedded" }
                }
            },
            {
                52, new Dictionary<uint, string>
                {
                    { 0, "None" },
                    { 1, "YYYY/MM/DD" },
                    { 2, "MM/DD/HH:MM" },
                    { 3, "Text" },
                    { 4, "Text + ID#" }
                }
            },
            {
                0x3f, new Dictionary<uint, string>
                {
                    { 0, "ADI (Advanced Distance Integration)" },
                    { 1, "Pre-flash TTL" },
                    { 2, "Manual flash control" }
                }
            }
        };

        /// <summary>
        /// Value names for descCamSettings7D, keyed by 16-bit entry position. Entry 0x10 differs
        /// from the rest: its keys are single bits from 1 to 0x100. The decoder walks the stored
        /// value bit by bit and joins the name of every set bit, so this table also bounds which
        /// bits can be named. Key 117 is position 0x75.
        /// </summary>
        static Dictionary<int, Dictionary<int, string>> kValuesCamSettings7D = new Dictionary<int, Dictionary<int, string>>
        {
            {
                0x0, new Dictionary<int, string>
                {
                    { 0, "Program" },
                    { 1, "Aperture priority" },
                    { 2, "Shutter priority" },
                    { 3, "Manual" },
                    { 4, "Auto" },
                    { 5, "Program-shift A" },
                    { 6, "Program-shift S" }
                }
            },
            {
                0x2, new Dictionary<int, string>
                {
                    { 0, "Large" },
                    { 1, "Medium" },
                    { 2, "Small" }
                }
            },
            {
                0x3, new Dictionary<int, string>
                {
                    { 0, "RAW" },
                    { 0x10, "Fine" },
                    { 0x20, "Normal" },
                    { 0x22, "RAW + JPEG" },
                    { 0x30, "Economy" }
                }
            },
            {
                0x4, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "Daylight" },
                    { 2, "Shade" },
                    { 3, "Cloudy" },
                    { 4, "Tungsten" },
                    { 5, "Fluorescent" },
                    { 0x100, "Kelvin" },
                    { 0x200, "Manual" }
                }
            },
            {
                0xe, new Dictionary<int, string>
                {
                    { 0, "AF-S" },
                    { 1, "AF-C" },
                    { 3, "Manual" },
                    { 4, "AF-A" }
                }
            },
            {
                0x10, new Dictionary<int, string>
                {
                    { 0, "(none)" },
                    { 1, "Center" },
                    { 2, "Top" },
                    { 4, "Top-right" },
                    { 8, "Right" },
                    { 0x10, "Bottom-right" },
                    { 0x20, "Bottom" },
                    { 0x40, "Bottom-left" },
                    { 0x80, "Left" },
                    { 0x100, "Top-left" }
                }
            },
            {
                0x15, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                0x16, new Dictionary<int, string>
                {
                    { 0, "Normal" },
                    { 1, "Red-eye reduction" },
                    { 2, "Rear flash sync" }
                }
            },
            {
                0x1c, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "100" },
                    { 3, "200" },
                    { 4, "400" },
                    { 5, "800" },
                    { 6, "1600" },
                    { 7, "3200" }
                }
            },
            {
                0x25, new Dictionary<int, string>
                {
                    { 0, "Natural sRGB" },
                    { 1, "Natural+ sRGB" },
                    { 4, "Adobe RGB" }
                }
            },
            {
                0x46, new Dictionary<int, string>
                {
                    { 0x48, "Horizontal (normal)" },
                    { 0x4c, "Rotate 90 CW" },
                    { 0x52, "Rotate 270 CW" }
                }
            },
            {
                0x60, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                0x71, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                117, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            }
        };

        /// <summary>
        /// Value names for descCamSettings5D, keyed by 16-bit entry position; 176 and 189 are
        /// positions 0xb0 and 0xbd written in decimal. Entries 0x50 and 0x65 both describe rotation
        /// but use different codes: 0x48, 0x4c and 0x52 in one, 0, 1 and 2 in the other.
        /// </summary>
        static Dictionary<int, Dictionary<int, string>> kValuesCamSettings5D = new Dictionary<int, Dictionary<int, string>>
        {
            {
            0x0A, new Dictionary<int, string>
            {
                { 0, "Program" },
                { 1, "Aperture priority" },
                { 2, "Shutter priority" },
                { 3, "Manual" },
                { 4, "Auto?" },
                { 0x1023, " Connected Copying?" }
            }
            },
            {
                0x0C, new Dictionary<int, string>
                {
                    { 0, "Large" },
                    { 1, "Medium" },
                    { 2, "Small" }
                }
            },
            {
                0x0D, new Dictionary<int, string>
                {
                    { 0, "RAW" },
                    { 0x10, "Fine" },
                    { 0x20, "Normal" },
                    { 0x22, "RAW + JPEG" },
                    { 0x30, "Economy" }
                }
            },
            {
                0x0E, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "Daylight" },
                    { 2, "Shade" },
                    { 3, "Cloudy" },
                    { 4, "Tungsten" },
                    { 5, "Fluorescent" },
                    { 6, "Flash" },
                    { 0x100, "Kelvin" },
                    { 0x200, "Manual" }
                }
            },
            {
                0x1f, new Dictionary<int, string>
                {
                    { 0, "Did not fire" },
                    { 1, "Fired" }
                }
            },
            {
                0x20, new Dictionary<int, string>
                {
                    { 0, "Normal" },
                    { 1, "Red-eye reduction" },
                    { 2, "Rear flash sync" }
                }
            },
            {
                0x25, new Dictionary<int, string>
                {
                    { 0, "Multi-segment" },
                    { 1, "Center-weighted average" },
                    { 2, "Spot" }
                }
            },
            {
                0x26, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "100" },
                    { 3, "200" },
                    { 4, "400" },
                    { 5, "800" },
                    { 6, "1600" },
                    { 7, "3200" },
                    { 8, "200 (Zone Matching High)" },
                    { 10, "80 (Zone Matching Low)" }
                }
            },
            {
                0x2F, new Dictionary<int, string>
                {
                    { 0, "Natural sRGB" },
                    { 1, "Natural+ sRGB" },
                    { 2, "Monochrome" },
                    { 4, "Adobe RGB (ICC)" },
                    { 5, "Adobe RGB" }
                }
            },
            {
                0x50, new Dictionary<int, string>
                {
                    { 0x48, "Horizontal (normal)" },
                    { 0x4c, "Rotate 90 CW" },
                    { 0x52, "Rotate 270 CW" }
                }
            },
            {
                0x65, new Dictionary<int, string>
                {
                    { 0, "Horizontal (normal)" },
                    { 1, "Rotate 90 CW" },
                    { 2, "Rotate 270 CW" }
                }
            },
            {
                0x71, new Dictionary<int, string>
                {
                    { 0, "Natural" },
                    { 1, "Natural+" },
                    { 2, "Portrait" },
                    { 3, "Wind scene" },
                    { 4, "Evening scene" },
                    { 5, "Night scene" },
                    { 6, "Night portrait" },
                    { 7, "Monochrome" },
                    { 8, "Adobe RGB" },
                    { 9, "Adobe RGB (ICC)" }
                }
            },
            {
                176, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                189, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            }
        };

        /// <summary>
        /// Value names for descCamSettingsA100, keyed by 16-bit entry position. Entry 80 maps
        /// indicator codes onto EV text, with 128 as 0 and each step from 120 to 136 a third or
        /// half stop; it also serves positions 81, 82, 84, 85 and 86. Entries 32, 33 and 34 reuse
        /// the bracketing codes listed under entry 10, split by kind.
        /// </summary>
        static Dictionary<int, Dictionary<int, string>> kValuesCamSettingsA100 = new Dictionary<int, Dictionary<int, string>>
        {
            {
                0, new Dictionary<int, string>
                {
                    { 0, "Program" },
                    { 1, "Aperture priority" },
                    { 2, "Shutter priority" },
                    { 3, "Manual" },
                    { 4, "Auto" },
                    { 5, "Program shift A" },
                    { 6, "Program shift S" },
                    { 0x1013, "Portrait" },
                    { 0x1023, "Sports" },
                    { 0x1033, "Sunset" },
                    { 0x1043, "Night view/portrait" },
                    { 0x1053, "Landscape" },
                    { 0x1083, "Macro" }
                }
            },
            {
                5, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                10, new Dictionary<int, string>
                {
                    { 0, "Self-timer 10 sec" },
                    { 1, "Continuous" },
                    { 4, "Self-timer 2 sec" },
                    { 5, "Single frame" },
                    { 0x08, "White balance bracketing low" },
                    { 0x09, "White balance bracketing high" },
                    { 0x302, "Single-frame bracketing low" },
                    { 0x303, "Continous bracketing low" },
                    { 0x702, "Single-frame bracketing high" },
                    { 0x703, "Continuous bracketing high" }
                }
            },
            {
                11, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "Daylight" },
                    { 2, "Shade" },
                    { 3, "Cloudy" },
                    { 4, "Tungsten" },
                    { 5, "Fluorescent" },
                    { 6, "Flash" },
                    { 0x100, "Kelvin" },
                    { 0x200, "Manual" }
                }
            },
            {
                12, new Dictionary<int, string>
                {
                    { 0, "AF-S" },
                    { 1, "AF-C" },
                    { 4, "AF-A" },
                    { 5, "Manual" },
                    { 6, "DMF" }
                }
            },
            {
                13, new Dictionary<int, string>
                {
                    { 1, "Center" },
                    { 2, "Top" },
                    { 3, "Top-right" },
                    { 4, "Right" },
                    { 5, "Bottom-right" },
                    { 6, "Bottom" },
                    { 7, "Bottom-left" },
                    { 8, "Left" },
                    { 9, "Top-left" }
                }
            },
            {
                14, new Dictionary<int, string>
                {
                    { 0, "Wide" },
                    { 1, "Local" },
                    { 2, "Spot" }
                }
            },
            {
                15, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 2, "Rear sync" },
                    { 3, "Wireless" },
                    { 4, "Fill flash" }
                }
            },
            {
                18, new Dictionary<int, string>
                {
                    { 0, "Multi-segment" },
                    { 1, "Center-weighted average" },
                    { 2, "Spot" }
                }
            },
            {
                19, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 48, "100" },
                    { 56, "200" },
                    { 64, "400" },
                    { 72, "800" },
                    { 80, "1600" },
                    { 174, "80 (Zone Matching Low)" },
                    { 184, "200 (Zone Matching High)" }
                }
            },
            {
                20, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "Standard" },
                    { 2, "Advanced" }
                }
            },
            {
                21, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "Standard" },
                    { 2, "Advanced" }
                }
            },
            {
                22, new Dictionary<int, string>
                {
                    { 0, "Standard" },
                    { 1, "Vivid" },
                    { 2, "Portrait" },
                    { 3, "Landscape" },
                    { 4, "Sunset" },
                    { 5, "Night scene" },
                    { 7, "B&W" },
                    { 8, "Adobe RGB" }
                }
            },
            {
                23, new Dictionary<int, string>
                {
                    { 0, "sRGB" },
                    { 2, "B&W" },
                    { 5, "Adobe RGB" }
                }
            },
            {
                28, new Dictionary<int, string>
                {
                    { 0, "ADI (Advanced Distance Integration)" },
                    { 1, "Pre-flash TTL" }
                }
            },
            {
                29, new Dictionary<int, string>
                {
                    { 0, "AF" },
                    { 1, "Release" }
                }
            },
            {
                30, new Dictionary<int, string>
                {
                    { 0, "Single Frame" },
                    { 1, "Continuous" },
                    { 2, "Self-timer" },
                    { 3, "Continuous Bracketing" },
                    { 4, "Single-Frame Bracketing" },
                    { 5, "White Balance Bracketing" }
                }
            },
            {
                31, new Dictionary<int, string>
                {
                    { 0, "10 s" },
                    { 4, "2 s" }
                }
            },
            {
                32, new Dictionary<int, string>
                {
                    { 0x303, "Low" },
                    { 0x703, "High" }
                }
            },
            {
                33, new Dictionary<int, string>
                {
                    { 0x302, "Low" },
                    { 0x702, "High" }
                }
            },
            {
                34, new Dictionary<int, string>
                {
                    { 0x08, "Low" },
                    { 0x09, "High" }
                }
            },
            {
                35, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "Preset" },
                    { 2, "Custom" },
                    { 3, "Color temperature / color filter" },
                    { 0x8001, "Preset" },
                    { 0x8002, "Custom" },
                    { 0x8003, "Color temperature / color filter" }
                }
            },
            {
                36, new Dictionary<int, string>
                {
                    { 1, "Daylight" },
                    { 2, "Cloudy" },
                    { 3, "Shade" },
                    { 4, "Tungsten" },
                    { 5, "Fluorescent" },
                    { 6, "Flash" }
                }
            },
            {
                37, new Dictionary<int, string>
                {
                    { 0, "Temperature" },
                    { 2, "Color filter" }
                }
            },
            {
                38, new Dictionary<int, string>
                {
                    { 0, "Setup" },
                    { 1, "Recall" }
                }
            },
            {
                39, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "Standard" },
                    { 2, "Advanced" }
                }
            },
            {
                55, new Dictionary<int, string>
                {
                    { 0, "OK" },
                    { 1, "Error" }
                }
            },
            {
                59, new Dictionary<int, string>
                {
                    { 0, "Standard" },
                    { 1, "Medium" },
                    { 2, "Small" }
                }
            },
            {
                60, new Dictionary<int, string>
                {
                    { 0, "RAW" },
                    { 32, "Fine" },
                    { 34, "RAW + JPEG" },
                    { 48, "Standard" }
                }
            },
            {
                62, new Dictionary<int, string>
                {
                    { 0, "Image and information" },
                    { 1, "Image only" },
                    { 3, "Image and histogram" }
                }
            },
            {
                63, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                64, new Dictionary<int, string>
                {
                    { 0, "On" },
                    { 1, "Off" }
                }
            },
            {
                65, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                66, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 1, "Fill Flash" }
                }
            },
            {
                67, new Dictionary<int, string>
                {
                    { 0, "0 - +" },
                    { 1, "- 0 +" }
                }
            },
            {
                68, new Dictionary<int, string>
                {
                    { 0, "Focus Hold" },
                    { 1, "DOF Preview" }
                }
            },
            {
                69, new Dictionary<int, string>
                {
                    { 0, "Hold" },
                    { 1, "Toggle" },
                    { 2, "Spot hold" },
                    { 3, "Spot toggle" }
                }
            },
            {
                70, new Dictionary<int, string>
                {
                    { 0, "Shutter Speed" },
                    { 1, "Aperture" }
                }
            },
            {
                71, new Dictionary<int, string>
                {
                    { 0, "Ambient and flash" },
                    { 1, "Ambient only" }
                }
            },
            {
                72, new Dictionary<int, string>
                {
                    { 0, "On" },
                    { 1, "Off" }
                }
            },
            {
                73, new Dictionary<int, string>
                {
                    { 0, "On" },
                    { 1, "Off" }
                }
            },
            {
                74, new Dictionary<int, string>
                {
                    { 0, "On" },
                    { 1, "Off" }
                }
            },
            {
                75, new Dictionary<int, string>
                {
                    { 0, "0.3 s" },
                    { 1, "0.6 s" },
                    { 2, "Off" }
                }
            },
            {
                76, new Dictionary<int, string>
                {
                    { 0, "Automatic" },
                    { 1, "Manual" }
                }
            },
            {
                77, new Dictionary<int, string>
                {
                    { 0, "Auto rotate" },
                    { 1, "Horizontal" }
                }
            },
            {
                78, new Dictionary<int, string>
                {
                    { 0, "Auto rotate" },
                    { 1, "Manual rotate" }
                }
            },
            {
                80, new Dictionary<int, string>
                {
                    { 0, "Not indicated" },
                    { 1, "Under scale" },
                    { 119, "Bottom of scale" },
                    { 120, "-2.0" },
                    { 121, "-1.7" },
                    { 122, "-1.5" },
                    { 123, "-1.3" },
                    { 124, "-1.0" },
                    { 125, "-0.7" },
                    { 126, "-0.5" },
                    { 127, "-0.3" },
                    { 128, "0" },
                    { 129, "+0.3" },
                    { 130, "+0.5" },
                    { 131, "+0.7" },
                    { 132, "+1.0" },
                    { 133, "+1.3" },
                    { 134, "+1.5" },
                    { 135, "+1.7" },
                    { 136, "+2.0" },
                    { 253, "Top of scale" },
                    { 254, "Over scale" }
                }
            },
            {
                83, new Dictionary<int, string>
                {
                    { 0, "Within range" },
                    { 1, "Under/over range" },
                    { 255, "Out of range" }
                }
            },
            {
                87, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                88, new Dictionary<int, string>
                {
                    { 0, "AF" },
                    { 1, "MF" }
                }
            },
            {
                89, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "Built-in" },
                    { 2, "External" }
                }
            },
            {
                90, new Dictionary<int, string>
                {
                    { 0, "Horizontal (normal)" },
                    { 1, "Rotate 90 CW" },
                    { 2, "Rotate 270 CW" }
                }
            },
            {
                91, new Dictionary<int, string>
                {
                    { 0, "Off" },
                    { 1, "On" }
                }
            },
            {
                96, new Dictionary<int, string>
                {
                    { 3, "Very low" },
                    { 4, "Low" },
                    { 5, "Half full" },
                    { 6, "Sufficient power remaining" }
                }
            }
        };

        /// <summary>
        /// Names for coded values in the branch of formatRawMetadata whose parent node has userData
        /// 0. The outer key is the child node's userData and the inner key its integer value; for
        /// example, child index 0x17 with value 1 becomes "RGGB".
        /// </summary>
        static Dictionary<int, Dictionary<int, string>> kValuesPRD = new Dictionary<int, Dictionary<int, string>>
        {
            {
                0x12, new Dictionary<int, string>
                {
                    { 82, "Padded" },
                    { 89, "Linear" }
                }
            },
            {
                0x17, new Dictionary<int, string>
                {
                    { 1, "RGGB" },
                    { 4, "GBRG" }
                }
            }
        };

        /// <summary>
        /// Same role as kValuesPRD, for parents whose userData is 2. Child indices 58 and 0x4A have
        /// identical value names. Index 0x6 uses the same ISO codes as entry 19 of
        /// kValuesCamSettingsA100, so 56 becomes "200".
        /// </summary>
        static Dictionary<int, Dictionary<int, string>> kValuesRIF = new Dictionary<int, Dictionary<int, string>>
        {
            {
                0x5, new Dictionary<int, string>
                {
                    { 0, "None" },
                    { 1, "Portrait" },
                    { 2, "Text" },
                    { 3, "Night Portrait" },
                    { 4, "Sunset" },
                    { 5, "Sports" }
                }
            },
            {
                0x6, new Dictionary<int, string>
                {
                    { 0, "Auto" },
                    { 48, "100" },
                    { 56, "200" },
                    { 64, "400" },
                    { 72, "800" },
                    { 80, "1600" },
                    { 174, "80 (Zone Matching Low)" },
                    { 184, "200 (Zone Matching High)" }
                }
            },
            {
                0x7, new Dictionary<int, string>
                {
                    { 0, "Natural color" },
                    { 1, "Black & white" },
                    { 2, "Vivid color" },
                    { 3, "Solarization" },
                    { 4, "Adobe RGB" },
                    { 5, "Sepia" },
                    { 9, "Natural" },
                    { 12, "Portrait" },
                    { 13, "Natural sRGB" },
                    { 14, "Natural+ sRGB" },
                    { 15, "Landscape" },
                    { 16, "Evening" },
                    { 17, "Night scene" },
                    { 18, "Night portrait" },
                    { 0x84, "Embed Adobe RGB" }
                }
            },
            {
                58, new Dictionary<int, string>
                {
                    { 0, "ISO Setting Used" },
                    { 1, "High Key" },
                    { 2, "Low Key" }
                }
            },
            {
                0x4A, new Dictionary<int, string>
                {
                    { 0, "ISO Setting Used" },
                    { 1, "High Key" },
                    { 2, "Low Key" }
                }
            }
        };

        /// <summary>
        /// Formats a coded shutter speed. The stored value is shifted by 48 and divided by 8 to
        /// give an APEX figure, which MyExifTag.apexToShutter turns into a number this method
        /// treats as the denominator of the exposure time. The raw stored number is appended
        /// afterwards. All four camera-settings decoders use this method.
        /// </summary>
        static string stringShutter(int value)
        {
            // Each step of 8 in the stored value is one APEX unit: stored 48 gives APEX 0, 56
            // gives 1 and 40 gives -1.
            double shutter = MyExifTag.apexToShutter((value - 48) / 8.0);
            string s;
            // A denominator below 0.999 means an exposure longer than one second, so it is
            // inverted and printed as plain seconds without "1/"; a denominator of 0.25 prints
            // "4".
            if (shutter < 0.999)  // slow speeds
            {
                double dbl = Math.Round(1.0 / shutter, 4);
                s = dbl.ToString();
            }
            else if (shutter < 2.99 && shutter > 1.01)
            {
                // Denominators between 1.01 and 2.99 keep up to four decimals so fractional speeds
                // are not rounded away; 2.5 prints "1/2.5". A value in the narrow 0.999 to 1.01
                // band fails both tests and falls to the integer branch, printing "1/1".
                s = "1/" + Math.Round(shutter, 4);
            }
            else {
                // Larger denominators are rounded to the nearest whole number by adding 0.5 before
                // truncating, so 124.6 becomes 125 and prints "1/125".
                int itmp = (int)(shutter + 0.5);
                s = "1/" + itmp;
            }
            // The stored code is appended after whichever form was chosen, so the coded input
            // stays visible next to the decoded speed.
            s += MyExifTag.storedValueText(value.ToString());
            return (s);
        }

        /// <summary>
        /// Converts a coded ISO: 2 raised to (value − 48) / 8, times 100, rounded by adding 0.5 and
        /// truncating, with the raw code appended. Stored 48 gives 100, 56 gives 200, 64 gives 400
        /// and 40 gives 50. Only descCamSettings uses this method, for position 8.
        /// </summary>
        static string stringISO(int value)
        {
            string s = ((int)(Math.Pow(2, (value - 48) / 8.0) * 100 + 0.5)).ToString() +
                        MyExifTag.storedValueText(value.ToString());
            return (s);
        }

        /// <summary>
        /// Formats an aperture: the stored value minus 8, divided by 8, goes to
        /// MyExifTag.apexToAperture, and the result is rounded to two decimals. Whole numbers print
        /// with one decimal so they read as f-numbers (4 prints "4.0"); other results use default
        /// formatting (5.657 prints "5.66"). The raw code is appended.
        /// </summary>
        static string stringAperture(int value)
        {
            double aperture = MyExifTag.apexToAperture((value - 8) / 8.0);
            aperture = Math.Round(aperture, 2);
            string s = (aperture == (int)aperture ? aperture.ToString("F1") : aperture.ToString()) +
                        MyExifTag.storedValueText(value.ToString());
            return (s);
        }

        /// <summary>
        /// Expands the 4-byte-entry camera-settings block of tags 0x01 and 0x03 into lines of
        /// label, colon, value and newline, each label wrapped in styleTagLabel and styleTagNormal.
        /// The flags decide which entries appear. Each printed entry is decoded by a
        /// position-specific branch, else through kValuesCamSettings, else as the plain number.
        /// Returns an empty string when no entry qualifies or the tag holds fewer than four bytes.
        /// </summary>
        static string descCamSettings(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            // Bit 0x100 of flags turns on output for positions that have a label; with neither bit
            // set the method returns an empty string.
            bool doLabels = (flags & 0x100) != 0;
            // Bit 0x200 turns on positions without a label, and the two switches are independent.
            // With only 0x200 set, the output lists just the unlabelled positions, each named by
            // its index followed by "<unknown>".
            bool doUnknown = (flags & 0x200) != 0;
            // Holds the value read at position 37 and starts at uint.MaxValue as a "not seen"
            // marker. It is set only while position 37 is being printed, so if the flags filter
            // that position out it keeps the marker.
            uint shutterSpeedSetting = uint.MaxValue;
            string dataFile = "";
            // Each entry is 4 bytes, so the entry count is the tag's total byte size divided by 4,
            // rounded down. Fifty-eight 4-byte components give 58 entries, while 230 bytes would
            // give 57 and leave the trailing 2 unread.
            int n = theTag.numComponents * theTag.bytesPerComponent / 4;
            for (int i = 0; i < n; i++)
            {
                bool isKnownIndex = kLabelsCamSettings.ContainsKey(i);
                // Positions 51 and 52 count as labelled only when the value captured at 37 equals
                // 5. The loop visits 37 before 51, so that value is already known here. With any
                // other value, or when 37 was not printed, they are treated as unknown and appear
                // only under bit 0x200.
                if (i == 51 || i == 52)
                {
                    if (shutterSpeedSetting != 5)
                        isKnownIndex = false;
                }
                // An entry is written when its kind is enabled: labelled positions need bit 0x100,
                // the rest bit 0x200. The && operators bind tighter than ||, so the test reads as
                // two independent cases.
                if (isKnownIndex && doLabels || !isKnownIndex && doUnknown)
                {
                    if (isKnownIndex)
                        dataFile += styleTagLabel + kLabelsCamSettings[i] + ":" + styleTagNormal + " ";
                    else
                        dataFile += styleTagLabel + i + " <unknown>:" + styleTagNormal + " ";
                    // Every entry is read as an unsigned 32-bit number. The branches below divide
                    // it or cast it to int, and a branch that needs negative results, such as 35,
                    // converts to int before subtracting.
                    uint value = theTag.getValueULong(i, false);
                    // Position 37's value is remembered for the later test on 51 and 52, and it is
                    // still printed below through the normal table lookup.
                    if (i == 37)
                        shutterSpeedSetting = value;
                    // Entries 28 to 30 are scaled by 256, so a stored 256 prints 1 and 384 prints
                    // 1.5.
                    if (i >= 28 && i <= 30)  // WB/color balance entries listed separately
                        dataFile += (value / 256.0);
                    else if (i == 31 || i == 32)  // saturation and contrast stored with an offset
                    {
                        // This check compares the whole model string, case-sensitively, unlike the
                        // lower-cased Contains tests elsewhere in this class. Only "DiMAGE A1" and
                        // "DiMAGE A2" use an offset of 5; every other model uses 3.
                        bool adjustDimageIndex = theTag.owner.cameraModel.Equals("DiMAGE A1") || theTag.owner.cameraModel.Equals("DiMAGE A2");
                        // The centre value prints as "Normal". On other models a stored 3 gives
                        // "Normal" and 4 gives 1, while on the two named models a stored 4 gives
                        // -1. Casting to int before subtracting lets values below the offset go
                        // negative instead of wrapping.
                        int val = (int)value - (adjustDimageIndex ? 5 : 3);
                        dataFile += (val == 0 ? "Normal" : val.ToString());
                    }
                    else if (i == 19)  // focus distance in meters
                        dataFile += (value / 1000.0) + " m";
                    else if (i == 8)
                        dataFile += stringISO((int)value);
                    else if (i == 9)
                        dataFile += stringShutter((int)value);
                    else if (i == 10 || i == 23)
                        dataFile += stringAperture((int)value);
                    else if (i == 13)
                    {
                        // Exposure compensation in thirds of a stop, offset by 2 EV: stored 6
                        // gives 0, 7 gives +1/3 and 0 gives -2. Dividing by 3.0 promotes the
                        // unsigned value to double, so fractions are kept.
                        double dblVal = value / 3.0 - 2.0;
                        dataFile += MyExifTag.stringExposureComp(dblVal) + MyExifTag.storedValueText(value.ToString());
                    }
                    else if (i == 35)
                    {
                        // Flash compensation uses a different coding, thirds of a stop centred on
                        // 6. The cast to int before subtracting makes a stored 3 give -1 instead
                        // of wrapping as an unsigned number.
                        double dblVal = ((int)value - 6) / 3.0;
                        dataFile += MyExifTag.stringExposureComp(dblVal) + MyExifTag.storedValueText(value.ToString());
                    }
                    else if (i == 18)
                        dataFile += (value / 256.0).ToString("F1") + " mm" + MyExifTag.storedValueText(value.ToString());
                    else if (i == 21)  // date
                    {
                        // The date is packed into one 32-bit value: the year in the top 16 bits,
                        // the month in bits 8 to 15 and the day in the low 8 bits. D4 and D2 pad
                        // with zeros to give a YYYY-MM-DD form.
                        uint year = value >> 16;
                        uint month = (value >> 8) & 0xff;
                        uint day = value & 0xff;
                        dataFile += year.ToString("D4") + "-" + month.ToString("D2") + "-" + day.ToString("D2");
                    }
                    else if (i == 22)  // time
                    {
                        // Time uses the same packing with hour, minute and second; 0x000E1E05
                        // gives 14:30:05.
                        uint hour = value >> 16;
                        uint minute = (value >> 8) & 0xff;
                        uint second = value & 0xff;
                        dataFile += hour.ToString("D2") + ":" + minute.ToString("D2") + ":" + second.ToString("D2");
                    }
                    else if (isKnownIndex && kValuesCamSettings.ContainsKey(i))
                    {
                        // The table is consulted only for labelled positions that own a value
                        // table. A value missing from that table prints as the number followed by
                        // "<unknown>", such as "9 <unknown>".
                        if (kValuesCamSettings[i].ContainsKey(value))
                            dataFile += kValuesCamSettings[i][value];
                        else
                            dataFile += value + " <unknown>";
                    }
                    else
                        dataFile += value;
                    // Every printed entry ends with a newline, so the result has one line per
                    // entry and the caller appends it as one block after the heading.
                    dataFile += "\n";
                }
            }
            return dataFile;
        }

        /// <summary>
        /// Expands the tag 0x04 block, made of 16-bit entries, into label and value lines using the
        /// same flag bits and line form as descCamSettings. Values are taken from the tag's raw
        /// bytes, high byte first, rather than through a typed accessor. Dedicated decoding covers
        /// an AF-point bit set, APEX shutter and aperture, compensation in 1/24 EV, offset-by-10
        /// picture settings, colour temperature in hundreds, and image numbers counted from one.
        /// </summary>
        static string descCamSettings7D(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            bool doLabels = (flags & 0x100) != 0;
            bool doUnknown = (flags & 0x200) != 0;
            string dataFile = "";
            // Entries are 2 bytes, so the count is the byte size halved and rounded down. This
            // keeps every rawData[i * 2 + 1] index below that byte size, and an odd trailing byte
            // is ignored.
            int n = theTag.numComponents * theTag.bytesPerComponent / 2;
            for (int i = 0; i < n; i++)
            {
                bool isKnownIndex = kLabelsCamSettings7D.ContainsKey(i);
                if (isKnownIndex && doLabels || !isKnownIndex && doUnknown)
                {
                    if (isKnownIndex)
                        dataFile += styleTagLabel + kLabelsCamSettings7D[i] + ":" + styleTagNormal + " ";
                    else
                        dataFile += styleTagLabel + i + " <unknown>:" + styleTagNormal + " ";
                    int value;
                    // Positions 30 and 63 can be negative, so the big-endian 16-bit word is cast
                    // through short before widening. Bytes 0xFF 0xF4 give -12 here but 65524 in
                    // the unsigned path.
                    if (i == 30 || i == 63)  // signed
                        value = (short)(theTag.rawData[i * 2] << 8 | theTag.rawData[i * 2 + 1]);
                    else
                        value = theTag.rawData[i * 2] << 8 | theTag.rawData[i * 2 + 1];
                    // Only a non-zero AF-point value takes the bit walk. Zero falls through to the
                    // ordinary table lookup further down and prints "(none)".
                    if (i == 16 && value != 0 && isKnownIndex && kValuesCamSettings7D.ContainsKey(i))  // AF points used: flags
                    {
                        // Set after the first name is written; from then on each further name is
                        // preceded by ", ".
                        bool firstOutput = false;
                        // k is the table key for the bit currently in the low position of value:
                        // value shifts right while k doubles. The walk stops when no bits remain
                        // or k reaches a key absent from the table, which is 0x200, so bits above
                        // 0x100 are never named. Example: 0x0005 gives "Center, Top-right". A
                        // value with only higher bits set prints nothing before the newline.
                        for (int k = 1; value != 0 && kValuesCamSettings7D[i].ContainsKey(k); value >>= 1, k <<= 1)
                        {
                            if ((value & 0x1) != 0)
                            {
                                if (firstOutput)
                                    dataFile += ", ";
                                firstOutput = true;
                                dataFile += kValuesCamSettings7D[i][k];
                            }
                        }
                    }
                    else if (i == 72)  // shutter speed
                        dataFile += stringShutter(value);
                    else if (i == 71)  // aperture
                        dataFile += stringAperture(value);
                    else if (i == 30)  // exposure compensation
                    {
                        // This block codes exposure compensation in steps of 1/24 EV, so stored 24
                        // gives +1 and the signed -12 gives -0.5.
                        double dblVal = value / 24.0;
                        dataFile += MyExifTag.stringExposureComp(dblVal) + MyExifTag.storedValueText(value.ToString());
                    }
                    else if ((i == 38) || (i == 39) || (i == 40) || (i == 64))  // contrast, saturation, sharpness, hue
                        dataFile += (value == 10 ? "Normal" : (value - 10).ToString());
                    else if (i == 63)  // color temperature
                        dataFile += (value * 100).ToString();
                    else if ((i == 94) || (i == 98))
                        dataFile += (value + 1).ToString();  // image numbers
                    else if (isKnownIndex && kValuesCamSettings7D.ContainsKey(i))
                    {
                        // Same fallback as the 4-byte decoder: the table name when the value is
                        // listed, otherwise the number plus "<unknown>". Positions without a table
                        // print the bare number.
                        if (kValuesCamSettings7D[i].ContainsKey(value))
                            dataFile += kValuesCamSettings7D[i][value];
                        else
                            dataFile += value + " <unknown>";
                    }
                    else
                        dataFile += value;
                    dataFile += "\n";
                }
            }
            return dataFile;
        }

        /// <summary>
        /// Expands tag 0x114 for models without "a100" in their lower-cased name. It uses the same
        /// 16-bit big-endian reading, flag bits and line form as descCamSettings7D, but a different
        /// map of positions. Shutter is at 53 and aperture at 54. Exposure compensation is at 83,
        /// picture settings at 48 to 50 and 74, colour temperature at 110, and an image number at
        /// 174.
        /// </summary>
        static string descCamSettings5D(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            bool doLabels = (flags & 0x100) != 0;
            bool doUnknown = (flags & 0x200) != 0;
            string dataFile = "";
            // Two bytes per entry with the count rounded down, so an odd trailing byte is not read
            // and every index stays below the byte size.
            int n = theTag.numComponents * theTag.bytesPerComponent / 2;
            for (int i = 0; i < n; i++)
            {
                bool isKnownIndex = kLabelsCamSettings5D.ContainsKey(i);
                if (isKnownIndex && doLabels || !isKnownIndex && doUnknown)
                {
                    if (isKnownIndex)
                        dataFile += styleTagLabel + kLabelsCamSettings5D[i] + ":" + styleTagNormal + " ";
                    else
                        dataFile += styleTagLabel + i + " <unknown>:" + styleTagNormal + " ";
                    int value;
                    // Positions 73 and 110 are read as signed 16-bit values. Only 110 is
                    // multiplied by 100 below; 73, also labelled colour temperature, has no rule
                    // or table and prints its signed number as is.
                    if (i == 73 || i == 110)  // signed
                        value = (short)(theTag.rawData[i * 2] << 8 | theTag.rawData[i * 2 + 1]);
                    else
                        value = theTag.rawData[i * 2] << 8 | theTag.rawData[i * 2 + 1];
                    // Shutter and aperture go through the same formatters as in the other
                    // decoders, so the same stored code gives the same text in every block.
                    if (i == 53)  // shutter speed
                        dataFile += stringShutter(value);
                    else if (i == 54)  // aperture
                        dataFile += stringAperture(value);
                    else if ((i == 48) || (i == 49) || (i == 50) || (i == 74))  // contrast, saturation, sharpness, hue
                        dataFile += (value == 10 ? "Normal" : (value - 10).ToString());
                    else if (i == 83)  // exposure compensation
                    {
                        // Here exposure compensation is stored in hundredths of a stop, offset by
                        // 300: stored 300 gives 0, 350 gives +0.5 and 200 gives -1.
                        double dblVal = value / 100.0 - 3.0;
                        dataFile += MyExifTag.stringExposureComp(dblVal) + MyExifTag.storedValueText(value.ToString());
                    }
                    else if (i == 110)  // color temperature
                        dataFile += (value * 100).ToString();
                    else if (i == 174)
                        dataFile += (value + 1).ToString();  // image numbers
                    else if (isKnownIndex && kValuesCamSettings5D.ContainsKey(i))
                    {
                        // A position with a value table but an unlisted code, such as rotation
                        // 0x50 holding 0, prints "0 <unknown>".
                        if (kValuesCamSettings5D[i].ContainsKey(value))
                            dataFile += kValuesCamSettings5D[i][value];
                        else
                            dataFile += value + " <unknown>";
                    }
                    else
                        dataFile += value;
                    dataFile += "\n";
                }
            }
            return dataFile;
        }

        /// <summary>
        /// Expands tag 0x114 when the model contains "a100", using the same 16-bit big-endian
        /// reading, flag bits and line form as the other 16-bit decoders. Besides the shared
        /// shutter, aperture and offset-by-10 rules, it prints exposure compensation as a plain
        /// number and colour temperature at two positions. It adds a seconds unit at 61 and routes
        /// the indicator positions 81 to 86, other than 83, through entry 80's value table.
        /// </summary>
        static string descCamSettingsA100(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            bool doLabels = (flags & 0x100) != 0;
            bool doUnknown = (flags & 0x200) != 0;
            string dataFile = "";
            int n = theTag.numComponents * theTag.bytesPerComponent / 2;
            for (int i = 0; i < n; i++)
            {
                bool isKnownIndex = kLabelsCamSettingsA100.ContainsKey(i);
                if (isKnownIndex && doLabels || !isKnownIndex && doUnknown)
                {
                    // origIndex selects the value table, while i still selects the label and the
                    // bytes to read, so several positions can share one table.
                    int origIndex = i;
                    // Positions 81, 82, 84, 85 and 86 use entry 80's indicator scale; 83 is
                    // excluded because it has its own table. Example: position 84 holding 130
                    // prints "+0.5".
                    if (i >= 81 && i <= 86 && i != 83)
                        origIndex = 80;
                    if (isKnownIndex)
                        dataFile += styleTagLabel + kLabelsCamSettingsA100[i] + ":" + styleTagNormal + " ";
                    else
                        dataFile += styleTagLabel + i + " <unknown>:" + styleTagNormal + " ";
                    int value;
                    // Positions 56, 58 and 95 can be negative and go through short, so a raw
                    // 0xFFFE there becomes -2, not 65534.
                    if (i == 56 || i == 58 || i == 95)  // signed
                        value = (short)(theTag.rawData[i * 2] << 8 | theTag.rawData[i * 2 + 1]);
                    else
                        value = theTag.rawData[i * 2] << 8 | theTag.rawData[i * 2 + 1];
                    // Both the setting positions (6, 7) and the actual-value positions (8, 9) use
                    // the APEX formatters.
                    if (i == 8 || i == 6)  // shutter speed
                        dataFile += stringShutter(value);
                    else if (i == 9 || i == 7)  // aperture
                        dataFile += stringAperture(value);
                    else if ((i == 1 || i == 16))  // exposure compensation
                    {
                        // Coded in hundredths of a stop offset by 300, like the 5D block, but
                        // printed with default double formatting and no compensation helper: 350
                        // prints "0.5" and 250 prints "-0.5".
                        double dblVal = value / 100.0 - 3.0;
                        dataFile += dblVal.ToString() + MyExifTag.storedValueText(value.ToString());
                    }
                    else if ((i == 24) || (i == 25) || (i == 26))  // contrast, saturation, sharpness
                        dataFile += (value == 10 ? "Normal" : (value - 10).ToString());
                    else if (i == 57 || i == 94)
                        dataFile += (value * 100).ToString();  // color temperature
                    else if (isKnownIndex && kValuesCamSettingsA100.ContainsKey(origIndex))
                    {
                        // The value tables are keyed by origIndex, but the isKnownIndex test uses
                        // i, so a position that borrows a table must also have its own label to be
                        // decoded; 81 to 86 all do.
                        if (kValuesCamSettingsA100[origIndex].ContainsKey(value))
                            dataFile += kValuesCamSettingsA100[origIndex][value];
                        else
                            dataFile += value + " <unknown>";
                    }
                    else
                    {
                        // Positions with neither a rule nor a table print the raw number; for 61
                        // the unit " s" is added.
                        dataFile += value;
                        if (i == 61)
                            dataFile += " s";
                    }
                    dataFile += "\n";
                }
            }
            return dataFile;
        }

        /// <summary>
        /// Returns the display label for a tag of the MakerMinolta group. It returns null when the
        /// tag belongs to another group, has no label, or is one of the "a100"-only tags on another
        /// model. Some tag IDs are first combined with a model-specific bit so that the variant
        /// keys of kLabelsMinolta apply.
        /// </summary>
        public static string labelToString(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == MyExifGroup.MakerMinolta)
            {
                int exifTag = theTag.exifTag;
                // exifTag is a local copy, so adding a variant bit never changes the tag itself.
                if (exifTag == 0x103)
                {
                    // The model is lower-cased once so the Contains tests below ignore case.
                    string modelChange = theTag.owner.cameraModel.ToLower();
                    // Names containing "dimage" together with "a2" or "7hi" get bit 0x10000,
                    // selecting the quality label at 0x10103. Names containing "a200" get bit
                    // 0x20000 instead, and the lookup below uses that combined key. The "dimage"
                    // test runs first, so it wins for a name that matches both.
                    if ((modelChange.Contains("dimage") && (modelChange.Contains("a2") || modelChange.Contains("7hi"))))
                        exifTag |= 0x010000;
                    else if (modelChange.Contains("a200"))
                        exifTag |= 0x020000;
                }
                else if (exifTag == 0x10 || exifTag == 0x18 || exifTag == 0x20 || exifTag == 0x113)
                {
                    // Tags 0x10, 0x18, 0x20 and 0x113 are labelled only for models whose name
                    // contains "a100"; for any other model the method returns null at once.
                    if (!theTag.owner.cameraModel.ToLower().Contains("a100"))
                        return (null);
                }
                else if (exifTag == 0x114 && theTag.owner.cameraModel.ToLower().Contains("a100"))
                    exifTag |= 0x010000;
                // A 0x114 tag on an "a100" model was turned into 0x10114 above, giving "Camera
                // settings A100" instead of the 5D label. IDs not in the table fall through to
                // null.
                if (kLabelsMinolta.ContainsKey(exifTag))
                    return kLabelsMinolta[exifTag];
            }
            return null;
        }

        /// <summary>
        /// Returns the name of one component value of a MakerMinolta tag, found in kValuesMinolta
        /// after the same model-dependent tag adjustment as labelToString plus one more for colour
        /// modes. It returns null for other groups, for tags without a value table, and for
        /// "a100"-only tags on other models. A value missing from the tag's table gives the number
        /// followed by "&lt;unknown&gt;".
        /// </summary>
        public static string valueToString(MyExifTag theTag, int index)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerMinolta)
                return null;
            int exifTag = theTag.exifTag;
            // Tag 0x101 switches to the table at 0x10101 when either the make or the model
            // contains "sony" in any case; otherwise the colour-mode names at 0x0101 apply.
            if (exifTag == 0x101)
            {
                if (theTag.owner.cameraMake.ToLower().Contains("sony") ||
                            theTag.owner.cameraModel.ToLower().Contains("sony"))
                    exifTag |= 0x10000;
            }
            // Same model tests as in labelToString. The "dimage" A2/7Hi names map 0x103 to the
            // quality codes at 0x10103, so a stored 2 reads "Fine" instead of "1280 x 960". Tags
            // given the 0x20000 variant find no table below and return null.
            if (exifTag == 0x103)
            {
                string modelChange = theTag.owner.cameraModel.ToLower();
                if ((modelChange.Contains("dimage") && (modelChange.Contains("a2") || modelChange.Contains("7hi"))))
                    exifTag |= 0x010000;
                else if (modelChange.Contains("a200"))
                    exifTag |= 0x020000;
            }
            else if (exifTag == 0x10 || exifTag == 0x18 || exifTag == 0x20 || exifTag == 0x113)
            {
                // Mirrors labelToString, so these "a100"-only tags produce neither label nor value
                // on other models.
                if (!theTag.owner.cameraModel.ToLower().Contains("a100"))
                    return (null);
            }
            if (kValuesMinolta.ContainsKey(exifTag))
            {
                // index picks which component of the tag is read, so a multi-component tag can be
                // described one element at a time.
                int value = theTag.getValueAsInt32(index);
                // Example: tag 0x0107 holding 5 gives "On", while holding 3 gives "3 <unknown>".
                if (kValuesMinolta[exifTag].ContainsKey(value))
                    return (kValuesMinolta[exifTag][value]);
                else
                    return (value + " <unknown>");
            }
            // Tags with no value table return null; this includes the camera-settings and
            // lens-type tags that customDescription handles.
            return null;
        }

        /// <summary>
        /// Gives a one-line description for a MakerMinolta tag whose value needs more than a table
        /// lookup. The camera-settings tags return the placeholder "&lt;metadata&gt;" (the same
        /// four tags the other overload expands), and the lens-type tag returns a lens name. Other
        /// tags and other groups give null.
        /// </summary>
        public static string customDescription(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerMinolta)
                return null;
            // 0x114 returns the placeholder for every model, since the other overload expands both
            // its A100 and 5D layouts.
            if (theTag.exifTag == 0x01 || theTag.exifTag == 0x03 || theTag.exifTag == 0x04 || theTag.exifTag == 0x114) // camera settings, camset7D, camset5D
                return "<metadata>";
            else if (theTag.exifTag == 0x10c) // lens type
            {
                // Only the first component is read, so a stored 21 returns "21 <unknown>" and a
                // listed ID returns its lens text.
                int value = theTag.getValueAsInt32(0);
                if (kLensType.ContainsKey(value))
                    return (kLensType[value]);
                else
                    return (value + " <unknown>");
            }
            return null;
        }

        /// <summary>
        /// Appends a heading and the decoded entries of a camera-settings tag to dataFile, and does
        /// nothing for other groups or other tags. The heading text comes from kLabelsMinolta,
        /// wrapped in styleTagHeading and styleTagNormal and followed by a blank line. flags,
        /// styleTagNormal and styleTagLabel are passed unchanged to the decoder chosen for the tag.
        /// </summary>
        public static void customDescription(MyExifTag theTag, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerMinolta)
                return;
            // Tags 0x01 and 0x03 share one 4-byte-entry layout and decoder. The ContainsKey test
            // guards the label lookup, and both IDs are present in kLabelsMinolta.
            if ((theTag.exifTag == 0x01 || theTag.exifTag == 0x03) && kLabelsMinolta.ContainsKey(theTag.exifTag))
            {
                // The sequence of a newline, the heading and two newlines puts the heading on its
                // own line, separated from the entry lines by one empty line.
                dataFile.appendNewLine();
                dataFile.appendString(styleTagHeading + kLabelsMinolta[theTag.exifTag] + styleTagNormal);
                dataFile.appendNewLine();
                dataFile.appendNewLine();
                dataFile.appendString(descCamSettings(theTag, flags, styleTagNormal, styleTagLabel));
            }
            // Tag 0x04 holds the 16-bit layout read by descCamSettings7D.
            if (theTag.exifTag == 0x04 && kLabelsMinolta.ContainsKey(theTag.exifTag))
            {
                dataFile.appendNewLine();
                dataFile.appendString(styleTagHeading + kLabelsMinolta[theTag.exifTag] + styleTagNormal);
                dataFile.appendNewLine();
                dataFile.appendNewLine();
                dataFile.appendString(descCamSettings7D(theTag, flags, styleTagNormal, styleTagLabel));
            }
            // Tag 0x114 has two layouts chosen by model name: any model containing "a100", in any
            // case, uses the A100 decoder and heading; all others use the 5D ones.
            if (theTag.exifTag == 0x114 && kLabelsMinolta.ContainsKey(theTag.exifTag))
            {
                bool a100 = theTag.owner.cameraModel.ToLower().Contains("a100");
                // ORing in 0x10000 for "a100" models selects the heading at key 0x10114. The
                // ContainsKey test above checked only the plain 0x114 key, but 0x10114 is also in
                // the table.
                int exifTag = theTag.exifTag | (a100 ? 0x010000 : 0);
                dataFile.appendNewLine();
                dataFile.appendString(styleTagHeading + kLabelsMinolta[exifTag] + styleTagNormal);
                dataFile.appendNewLine();
                dataFile.appendNewLine();
                if (a100)
                    dataFile.appendString(descCamSettingsA100(theTag, flags, styleTagNormal, styleTagLabel));
                else
                    dataFile.appendString(descCamSettings5D(theTag, flags, styleTagNormal, styleTagLabel));
            }
        }

        /// <summary>
        /// Replaces coded numbers with text in a two-level ToolData tree. Each child of rawMetadata
        /// carries an image kind in userData, and each grandchild carries in userData the index of
        /// its value table. Matching grandchildren have their value replaced by the table name.
        /// Every visited node's userData is then set to -1, so a second call finds nothing left to
        /// convert.
        /// </summary>
        public static void formatRawMetadata(ToolData rawMetadata)
        {
            int n1 = rawMetadata.getSubNum();
            for (int i1 = 0; i1 < n1; i1++)
            {
                ToolData theData = rawMetadata.getSubData(i1);
                // Only kinds 0 and 2 have tables (kValuesPRD and kValuesRIF). Kind 1 passes the
                // range test but matches neither branch, so its children are only marked.
                int imageType = theData.userData;   // 0: PRD; 2: RIF
                if (imageType >= 0 && imageType <= 2)
                {
                    int n2 = theData.getSubNum();
                    for (int i2 = 0; i2 < n2; i2++)
                    {
                        ToolData subData = theData.getSubData(i2);
                        // A negative index marks a node with no table, or one already handled, and
                        // such a node is left untouched.
                        int index = subData.userData;   // index into kValuesXXX
                        if (index >= 0)
                        {
                            // The result is compared with the same int.MaxValue passed in, so that
                            // number counts as no usable value and skips the lookup; a node that
                            // really holds int.MaxValue is treated the same way.
                            int bits = subData.getValueInt(int.MaxValue);
                            if (bits != int.MaxValue)
                            {
                                // A value is replaced only when both the index and the number
                                // appear in the kind's table; otherwise the original value stays.
                                // Example: kind 2, index 0x6 and value 56 becomes "200".
                                if (imageType == 0 && kValuesPRD.ContainsKey(index) && kValuesPRD[index].ContainsKey(bits))
                                    subData.value = kValuesPRD[index][bits];
                                else if (imageType == 2 && kValuesRIF.ContainsKey(index) && kValuesRIF[index].ContainsKey(bits))
                                    subData.value = kValuesRIF[index][bits];
                            }
                            // The node is marked even when no name was found, so an unknown code
                            // is not looked up again.
                            subData.userData = -1;
                        }
                    }
                }
                // Every child of rawMetadata is marked here, including kinds outside 0 to 2 that
                // were never examined.
                theData.userData = -1;
            }
        }
    }
}
