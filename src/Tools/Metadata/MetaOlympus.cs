/*
 * Turns Olympus maker-note EXIF tags into readable text, using static lookup tables keyed by tag
 * number, one set per directory group. Each of the three public methods first reads the group of
 * the directory that owns the tag (theTag.owner.exifGroup) and the tag number, then consults only
 * that group's tables. labelToString gives a tag name. valueToString renders one component picked
 * by index. customDescription renders a whole multi-component tag and returns null when it has
 * nothing to add. The tables are filled by their initializers and only read afterwards in this
 * class, so the methods share no changing state and need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rendering.Platform;

namespace Tools.Metadata
{
	using MetaExif = Rendering.Platform.MyExifTag;

/// <summary>
/// Stateless helpers for Olympus maker notes. It holds label and value tables for the main
/// maker-note group (MakerOlympus and OlympusMainInfo are treated alike) and for seven sub-groups:
/// Equipment, Camera, RawDev, RawDev2, ImageProc, Focus and RawInfo. The same tag number can mean
/// different things in different groups, so a lookup is only valid in the table of the tag's own
/// group. A few value tables also hold synthetic keys built by the methods below, not raw tag
/// values.
/// </summary>
public static class MetaOlympus {

	// ------------------------------------------------------------ 
	// Metadata - Main Info

	static private Dictionary<int,string> kLabelsOlympus = new Dictionary<int,string> {
		{ 0x0000, "Maker note version" },
		{ 0x0001, "Minolta camera settings old" },
		{ 0x0003, "Minolta camera settings" },
		{ 0x0040, "Compressed image size" },
		{ 0x0081, "Preview image data" },
		{ 0x0088, "Preview image start" },
		{ 0x0089, "Preview image length" },
		{ 0x0100, "Thumbnail image" },
		{ 0x0104, "Body firmware version" },
		{ 0x0200, "Special mode" },
		{ 0x0201, "Quality" },
		{ 0x0202, "Macro" },
		{ 0x0203, "BW mode" },
		{ 0x0204, "Digital zoom" },
		{ 0x0205, "Focal plane diagonal" },
		{ 0x0206, "Lens distortion params" },
		{ 0x0207, "Camera type" },
		{ 0x0208, "Text info" },
		{ 0x0209, "Camera ID" },
		{ 0x020B, "Epson image width" },
		{ 0x020C, "Epson image height" },
		{ 0x020D, "Epson software" },
		{ 0x0280, "Preview image" },
		{ 0x0300, "Pre-capture frames" },
		{ 0x0301, "White board" },
		{ 0x0302, "One-touch WB" },
		{ 0x0303, "White balance bracket" },
		{ 0x0304, "White balance bias" },
		{ 0x0400, "Sensor area" },
		{ 0x0401, "Black level" },
		{ 0x0403, "Scene mode" },
		{ 0x0404, "Serial number" },
		{ 0x0405, "Firmware" },
		{ 0x0E00, "Print IM" },
		{ 0x0F00, "Data dump" },
		{ 0x0F01, "Data dump 2" },
		{ 0x0F04, "Zoomed preview start" },
		{ 0x0F05, "Zoomed preview length" },
		{ 0x0F06, "Zoomed preview size" },

		{ 0x1000, "Shutter speed value" },
		{ 0x1001, "ISO value" },
		{ 0x1002, "Aperture value" },
		{ 0x1003, "Brightness value" },
		{ 0x1004, "Flash mode" },
		{ 0x1005, "Flash device" },
		{ 0x1006, "Exposure compensation" },
		{ 0x1007, "Sensor temperature" },	  // SensorTemperature
		{ 0x1008, "Lens temperature" },	 // LensTemperature
		{ 0x1009, "Light condition" },
		{ 0x100A, "Focus range" },
		{ 0x100C, "Manual focus distance" },
		{ 0x100D, "Zoom step count" },
		{ 0x100E, "Focus step count" },
		{ 0x100F, "Sharpness" },
		{ 0x1010, "Flash charge level" },
		{ 0x1011, "Color matrix" },
		{ 0x1012, "Black level" },
		{ 0x1013, "Color temperature BG?" },
		{ 0x1014, "Color temperature RG?" },
		{ 0x1015, "WB mode" },			   // WhiteBalanceMode
		{ 0x1017, "Red balance" },
		{ 0x1018, "Blue balance" },
		{ 0x1019, "Color matrix number" },
		{ 0x101A, "Serial number" },
		{ 0x101B, "External flash AE 1_0?" },
		{ 0x101C, "External flash AE 2_0?" },
		{ 0x101D, "Internal flash AE 1_0?" },
		{ 0x101E, "Internal flash AE 2_0?" },
		{ 0x101F, "External flash AE 1?" },
		{ 0x1020, "External flash AE 2?" },
		{ 0x1021, "Internal flash AE 1?" },
		{ 0x1022, "Internal flash AE 2?" },
		{ 0x1023, "Flash exposure comp" },
		{ 0x1024, "Internal flash table" },
		{ 0x1025, "External flash G value" },
		{ 0x1026, "External flash bounce" },
		{ 0x1027, "External flash zoom" },
		{ 0x1028, "External flash mode" },
		{ 0x1029, "Contrast" },
		{ 0x102A, "Sharpness factor" },
		{ 0x102B, "Color control" },
		{ 0x102C, "Valid bits" },
		{ 0x102D, "Coring filter" },
		{ 0x102E, "Olympus image width" },
		{ 0x102F, "Olympus image height" },
		{ 0x1030, "Scene detect" },
		{ 0x1031, "Scene area?" },		  // SceneArea
		{ 0x1033, "Scene detect data?" },   // SceneDetectData
		{ 0x1034, "Compression ratio" },
		{ 0x1035, "Preview image valid" },
		{ 0x1036, "Preview image start" },
		{ 0x1037, "Preview image length" },
		{ 0x1038, "AF result" },
		{ 0x1039, "CCD scan mode" },
		{ 0x103A, "Noise reduction" },
		{ 0x103B, "Focus step infinity" },	// InfinityFocusStep
		{ 0x103C, "Focus step near" },		// NearFocusStep
		{ 0x103D, "Light value center" },	 // LightValueCenter
		{ 0x103E, "Light value periphery" },  // LightValuePeriphery
		{ 0x103F, "Field count?" },		   // FieldCount

		{ 0x2010, "Equipment" },
		{ 0x2020, "Camera settings" },
		{ 0x2030, "Raw development" },
		{ 0x2031, "Raw dev 2" },
		{ 0x2040, "Image processing" },
		{ 0x2050, "Focus info" },

		{ 0x2100, "Olympus 2100" },
		{ 0x2200, "Olympus 2200" },
		{ 0x2300, "Olympus 2300" },
		{ 0x2400, "Olympus 2400" },
		{ 0x2500, "Olympus 2500" },
		{ 0x2600, "Olympus 2600" },
		{ 0x2700, "Olympus 2700" },
		{ 0x2800, "Olympus 2800" },
		{ 0x2900, "Olympus 2900" },

		{ 0x3000, "Raw info" },
		{ 0x4000, "Main info" },
		{ 0x5000, "Unknown info" },
	};

	// Equipment info
	
	static private Dictionary<int,string> kLabelsOlympusEquip = new Dictionary<int,string> {
		{ 0x0000, "Equipment version" },
		{ 0x0100, "Camera type 2" },
		{ 0x0101, "Serial number" },
		{ 0x0102, "Internal serial number" },
		{ 0x0103, "Focal plane diagonal" },
		{ 0x0104, "Body firmware version" },
		{ 0x0201, "Lens type" },
		{ 0x0202, "Lens serial number" },
		{ 0x0203, "Lens model" },
		{ 0x0204, "Lens firmware version" },
		{ 0x0205, "Max aperture at min focal" },
		{ 0x0206, "Max aperture at max focal" },
		{ 0x0207, "Min focal length" },
		{ 0x0208, "Max focal length" },
		{ 0x020A, "Max aperture" },
		{ 0x020B, "Lens properties" },
		{ 0x0301, "Extender" },
		{ 0x0302, "Extender serial number" },
		{ 0x0303, "Extender model" },
		{ 0x0304, "Extender firmware version" },
		{ 0x0403, "Conversion lens" },
		{ 0x1000, "Flash type" },
		{ 0x1001, "Flash model" },
		{ 0x1002, "Flash firmware version" },
		{ 0x1003, "Flash serial number" },
	};

	// Camera Settings

	static private Dictionary<int,string> kLabelsOlympusCam = new Dictionary<int,string> {
		{ 0x0000, "Camera settings version" },
		{ 0x0100, "Preview image valid" },
		{ 0x0101, "Preview image start" },
		{ 0x0102, "Preview image length" },
		{ 0x0200, "Exposure mode" },
		{ 0x0201, "AE lock" },
		{ 0x0202, "Metering mode" },
		{ 0x0203, "Exposure shift" },
		{ 0x0204, "ND filter" },
		{ 0x0300, "Macro mode" },
		{ 0x0301, "Focus mode" },
		{ 0x0302, "Focus process" },
		{ 0x0303, "AF search" },
		{ 0x0304, "AF areas" },
		{ 0x0305, "AF point selected" },
		{ 0x0306, "AF fine tune" },
		{ 0x0307, "AF fine tune adj" },
		{ 0x0308, "Focus bracket step size" },
		{ 0x0309, "AI subject tracking mode" },
		{ 0x0400, "Flash mode" },
		{ 0x0401, "Flash exposure comp" },
		{ 0x0403, "Flash remote control" },
		{ 0x0404, "Flash control mode" },
		{ 0x0405, "Flash intensity" },
		{ 0x0406, "Manual flash strength" },
		{ 0x0500, "White balance 2" },
		{ 0x0501, "White balance temperature" },
		{ 0x0502, "White balance bracket" },
		{ 0x0503, "Custom saturation" }, // (OM-D)
		{ 0x0504, "Modified saturation" }, // (E-M5)
		{ 0x0505, "Contrast setting" },
		{ 0x0506, "Sharpness setting" },
		{ 0x0507, "Color space" }, // Colour space
		{ 0x0509, "Scene mode" },
		{ 0x050A, "Noise reduction" },
		{ 0x050B, "Distortion correction" },
		{ 0x050C, "Shading compensation" },
		{ 0x050D, "Compression factor" },
		{ 0x050F, "Gradation" },
		{ 0x0520, "Picture mode" },
		{ 0x0521, "Picture mode saturation" },
		{ 0x0522, "Picture mode hue?" },
		{ 0x0523, "Picture mode contrast" },
		{ 0x0524, "Picture mode sharpness" },
		{ 0x0525, "Picture mode BW filter" },
		{ 0x0526, "Picture mode tone" },
		{ 0x0527, "Noise filter" },
		{ 0x0529, "Art filter" },
		{ 0x052C, "Magic filter" },
		{ 0x052D, "Picture mode effect" },
		{ 0x052E, "Tone level" },
		{ 0x052F, "Art filter effect" },
		{ 0x0532, "Color creator effect" }, // Colour creator
		{ 0x0537, "Monochrome profile settings" },
		{ 0x0538, "Film grain effect" },
		{ 0x0539, "Color profile settings" },
		{ 0x053A, "Monochrome vignetting" },
		{ 0x053B, "Monochrome color" },
		{ 0x0600, "Drive mode" },
		{ 0x0601, "Panorama mode" },
		{ 0x0603, "Image quality 2" },
		{ 0x0604, "Image stabilization" },
		{ 0x0804, "Stacked image" },
		{ 0x0900, "Manometer pressure" },
		{ 0x0901, "Manometer reading" },
		{ 0x0902, "Extended WB detect" },
		{ 0x0903, "Roll angle" },			// (tag label is just "Roll"?)
		{ 0x0904, "Pitch angle" },			// (tag label is just "Pitch"?)
		{ 0x0908, "Date time UTC" },
	};

	// Raw development

	static private Dictionary<int,string> kLabelsOlympusDev = new Dictionary<int,string> {
		{ 0x0000, "Raw dev version" },
		{ 0x0100, "Raw dev exposure bias value" },
		{ 0x0101, "Raw dev white balance value" },
		{ 0x0102, "Raw dev WB fine adjustment" },
		{ 0x0103, "Raw dev gray point" },
		{ 0x0104, "Raw dev saturation emphasis" },
		{ 0x0105, "Raw dev memory color emphasis" },
		{ 0x0106, "Raw dev contrast value" },
		{ 0x0107, "Raw dev sharpness value" },
		{ 0x0108, "Raw dev color space" },
		{ 0x0109, "Raw dev engine" },
		{ 0x010A, "Raw dev noise reduction" },
		{ 0x010B, "Raw dev edit status " },
		{ 0x010C, "Raw dev settings" },
	};

	/// <summary>
	/// Read only when the group is OlympusRawDev2. Its numbers overlap kLabelsOlympusDev but are
	/// shifted from it: 0x0101 is "White balance" here and "white balance value" there, and 0x0109
	/// is colour space here and engine there. The two tables must stay separate, and
	/// kValuesOlympusDev2 must follow this numbering rather than the RawDev one.
	/// </summary>
	static private Dictionary<int,string> kLabelsOlympusDev2 = new Dictionary<int,string> {
		{ 0x0000, "Raw dev version" },
		{ 0x0100, "Raw dev exposure bias value" },
		{ 0x0101, "Raw dev White balance" },
		{ 0x0102, "Raw dev White balance value" },
		{ 0x0103, "Raw dev WB fine adjustment" },
		{ 0x0104, "Raw dev gray point" },
		{ 0x0105, "Raw dev contrast value" },
		{ 0x0106, "Raw dev sharpness value" },
		{ 0x0107, "Raw dev saturation emphasis" },
		{ 0x0108, "Raw dev memory color emphasis" },
		{ 0x0109, "Raw dev color space" },
		{ 0x010A, "Raw dev noise reduction" },
		{ 0x010B, "Raw dev engine" },
		{ 0x010C, "Raw dev PictureMode" },
		{ 0x010D, "Raw dev PM saturation" },
		{ 0x010E, "Raw dev PM contrast" },
		{ 0x010F, "Raw dev PM sharpness" },
		{ 0x0110, "Raw dev PM BW filter" },
		{ 0x0111, "Raw dev PM picture tone" },
		{ 0x0112, "Raw dev gradation" },
		{ 0x0113, "Raw dev saturation 3" },
		{ 0x0119, "Raw dev auto gradation" },
		{ 0x0120, "Raw dev PM noise filter" },
		{ 0x0121, "Raw dev art filter" },
	};

	// Image processing

	static private Dictionary<int,string> kLabelsOlympusImg = new Dictionary<int,string> {
		{ 0x0000, "Image processing version" },
		{ 0x0100, "WB_RB levels" },
		{ 0x0102, "WB_RB levels 3000K" },
		{ 0x0103, "WB_RB levels 3300K" },
		{ 0x0104, "WB_RB levels 3600K" },
		{ 0x0105, "WB_RB levels 3900K" },
		{ 0x0106, "WB_RB levels 4000K" },
		{ 0x0107, "WB_RB levels 4300K" },
		{ 0x0108, "WB_RB levels 4500K" },
		{ 0x0109, "WB_RB levels 4800K" },
		{ 0x010A, "WB_RB levels 5300K" },
		{ 0x010B, "WB_RB levels 6000K" },
		{ 0x010C, "WB_RB levels 6600K" },
		{ 0x010D, "WB_RB levels 7500K" },
		{ 0x010E, "WB_RB levels CWB1" },
		{ 0x010F, "WB_RB levels CWB2" },
		{ 0x0110, "WB_RB levels CWB3" },
		{ 0x0111, "WB_RB levels CWB4" },
		{ 0x0113, "WB_G level 3000K" },
		{ 0x0114, "WB_G level 3300K" },
		{ 0x0115, "WB_G level 3600K" },
		{ 0x0116, "WB_G level 3900K" },
		{ 0x0117, "WB_G level 4000K" },
		{ 0x0118, "WB_G level 4300K" },
		{ 0x0119, "WB_G level 4500K" },
		{ 0x011A, "WB_G level 4800K" },
		{ 0x011B, "WB_G level 5300K" },
		{ 0x011C, "WB_G level 6000K" },
		{ 0x011D, "WB_G level 6600K" },
		{ 0x011E, "WB_G level 7500K" },
		{ 0x011F, "WB_G level" },

		{ 0x0200, "Color matrix" },

		{ 0x0300, "Enhancer" },
		{ 0x0301, "Enhancer values" },
		{ 0x0310, "Coring filter" },
		{ 0x0311, "Coring values" },

		{ 0x0600, "Black level 2" },
		{ 0x0610, "Gain base" },
		{ 0x0611, "Valid bits" },
		{ 0x0612, "Crop left" },  // <-- cropLeft
		{ 0x0613, "Crop top" },   // <-- cropTop
		{ 0x0614, "Crop width" }, // <-- cropWidth
		{ 0x0615, "Crop height" },// <-- cropHeight
		{ 0x0635, "Unknown block 1?" },
		{ 0x0636, "Unknown block 2?" },
		{ 0x0805, "Sensor calibration" },
		{ 0x1010, "Noise reduction 2" },
		{ 0x1011, "Distortion correction 2" },
		{ 0x1012, "Shading compensation 2" },
		{ 0x101C, "Multiple exposure mode" },
		{ 0x1103, "Unknown block 3?" },
		{ 0x1104, "Unknown block 4?" },
		{ 0x1112, "Aspect ratio" },
		{ 0x1113, "Aspect frame" },

		{ 0x1200, "Faces detected" },
		{ 0x1201, "Face detect area" },
		{ 0x1202, "Max faces" },
		{ 0x1203, "Face detect frame size" },
		{ 0x1207, "Face detect frame crop" },

		{ 0x1306, "Camera temperature" },

		{ 0x1900, "Keystone compensation" },
		{ 0x1901, "Keystone direction" },  // 0x00=Vertical, 0x01=Horizontal
		{ 0x1906, "Keystone value" },
	};

	// Focus info

	static private Dictionary<int,string> kLabelsOlympusFocus = new Dictionary<int,string> {
		{ 0x0000, "Focus info version" },

		{ 0x0209, "Auto focus?" },
		{ 0x0210, "Scene detect" },
		{ 0x0211, "Scene area?" },			// SceneArea
		{ 0x0212, "Scene detect data?" },	  // SceneDetectData

		{ 0x0300, "Zoom step count" },
		{ 0x0301, "Focus step count" },
		{ 0x0303, "Focus step infinity" },
		{ 0x0304, "Focus step near" },
		{ 0x0305, "Focus distance" },
		{ 0x0308, "AF point" },
		{ 0x031B, "AF point details" },
		{ 0x0328, "AF info" },

		{ 0x1201, "External flash" },
		{ 0x1203, "External flash guide number?" },
		{ 0x1204, "External flash bounce" },
		{ 0x1205, "External flash zoom" },
		{ 0x1208, "Internal flash" },
		{ 0x1209, "Manual flash" },
		{ 0x120A, "Macro LED" },

		{ 0x1500, "Sensor temperature" },
		{ 0x1600, "Image stabilization" },
	};

	// Raw information

	static private Dictionary<int,string> kLabelsOlympusRaw = new Dictionary<int,string> {
		{ 0x0000, "Raw info version" },

		{ 0x0100, "WB_RB levels used" },
		{ 0x0110, "WB_RB levels auto" },
		{ 0x0120, "WB_RB levels shade" },
		{ 0x0121, "WB_RB levels cloudy" },
		{ 0x0122, "WB_RB levels fine weather" },
		{ 0x0123, "WB_RB levels tungsten" },
		{ 0x0124, "WB_RB levels evening sunlight" },
		{ 0x0130, "WB_RB levels daylight fluor" },
		{ 0x0131, "WB_RB levels day white fluor" },
		{ 0x0132, "WB_RB levels cool white fluor" },
		{ 0x0133, "WB_RB levels white fluorescent" },

		{ 0x0200, "Color matrix 2" },

		{ 0x0310, "Coring filter" },
		{ 0x0311, "Coring values" },

		{ 0x0600, "Black level 2" },
		{ 0x0601, "YCbCr coefficients" },
		{ 0x0611, "Valid pixel depth" },
		{ 0x0612, "Crop left" },  // <-- cropLeft
		{ 0x0613, "Crop top" },   // <-- cropTop
		{ 0x0614, "Crop width" }, // <-- cropWidth
		{ 0x0615, "Crop height" },// <-- cropHeight

		{ 0x1000, "Light source" },
		{ 0x1001, "White balance comp" },
		{ 0x1010, "Saturation setting" },
		{ 0x1011, "Hue setting" },
		{ 0x1012, "Contrast setting" },
		{ 0x1013, "Sharpness setting" },

		{ 0x2000, "CM exposure compensation" },
		{ 0x2001, "CM white balance" },
		{ 0x2002, "CM white balance comp" },
		{ 0x2010, "CM white balance gray point" },
		{ 0x2020, "CM saturation" },
		{ 0x2021, "CM hue" },
		{ 0x2022, "CM contrast" },
		{ 0x2023, "CM sharpness" },
	};

	// ------------------------------------------------------------
	// User-presentable values for (select) tags

	// Core

	static private Dictionary<int, Dictionary<int,string>> kValuesOlympus = new Dictionary<int, Dictionary<int,string>> {
		{ 0x0202, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" }, { 0x0002, "Super macro" } } },

		{ 0x0203, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" }, { 0x0006, "(none)" } } },

		{ 0x0302, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" }, { 0x0006, "On (preset)" } } },

		{ 0x0403, new Dictionary<int,string> {
			{ 0x0000, "Normal" }, { 0x0001, "Standard" }, { 0x0002, "Auto" },
			{ 0x0003, "Intelligent auto" }, { 0x0004, "Portrait" }, { 0x0005, "Landscape + portrait" },
			{ 0x0006, "Landscape" }, { 0x0007, "Night Scene" }, { 0x0008, "Night + portrait" },
			{ 0x0009, "Sport" }, { 0x000a, "Self portrait" }, { 0x000b, "Indoor" },
			{ 0x000c, "Beach & snow" }, { 0x000d, "Beach" }, { 0x000e, "Snow" },
			{ 0x000f, "Self portrait + self timer" }, { 0x0010, "Sunset" }, { 0x0011, "Cuisine" },
			{ 0x0012, "Documents" }, { 0x0013, "Candle" }, { 0x0014, "Fireworks" },
			{ 0x0015, "Available light" }, { 0x0016, "Vivid" }, { 0x0017, "Underwater wide 1" },
			{ 0x0018, "Underwater macro" }, { 0x0019, "Museum" }, { 0x001a, "Behind glass" },
			{ 0x001b, "Auction" }, { 0x001c, "Shoot & select 1" }, { 0x001d, "Shoot & select 2" },
			{ 0x001e, "Underwater wide 2" }, { 0x001f, "Digital image stabilization" },
			{ 0x0020, "Face portrait" }, { 0x0021, "Pet" }, { 0x0022, "Smile shot" },
			{ 0x0023, "Quick shutter" }, { 0x002B, "Hand-held starlight" }, { 0x0064, "Panorama" },
			{ 0x0065, "Magic filter" }, { 0x0067, "HDR" } } },

		{ 0x1004, new Dictionary<int,string> {
			{ 0x0002, "On" }, { 0x0003, "Off" } } },

		{ 0x1005, new Dictionary<int,string> {
			{ 0x0000, "None" }, { 0x0001, "Internal" }, { 0x0004, "External" }, { 0x0005, "Internal + external" } } },

		{ 0x100A, new Dictionary<int,string> {
			{ 0x0000, "Normal" }, { 0x0001, "Macro" } } },

		{ 0x100B, new Dictionary<int,string> {
			{ 0x0000, "Auto" }, { 0x0001, "Manual" } } },

		{ 0x1015, new Dictionary<int,string> {
			{ 0x0001, "Auto" }, { 0x0100, "Auto" }, { 0x0102, "Auto (2)" }, { 0x0104, "Auto (4)" },
			{ 0x0202, "3000 Kelvin" }, { 0x0203, "3700 Kelvin" }, { 0x0204, "4000 Kelvin" },
			{ 0x0205, "4500 Kelvin" }, { 0x0206, "5500 Kelvin" }, { 0x0207, "6500 Kelvin" },
			{ 0x0208, "7500 Kelvin" }, { 0x0300, "One-touch" } } },

		{ 0x1026, new Dictionary<int,string> {
			{ 0x0000, "No" }, { 0x0001, "Yes" } } },

		{ 0x1029, new Dictionary<int,string> {
			{ 0x0000, "High" }, { 0x0001, "Normal" }, { 0x0002, "Low" } } },

		{ 0x1035, new Dictionary<int,string> {
			{ 0x0000, "No" }, { 0x0001, "Yes" } } },

		{ 0x1039, new Dictionary<int,string> {
			{ 0x0000, "Interlaced" }, { 0x0001, "Progressive" } } },

		{ 0x103A, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },
	};


	/// <summary>
	/// Equipment value tables. Keys under 0x0201 (lens type) are 24-bit numbers that
	/// customDescription builds from bytes 0, 2 and 3 of the raw data. For example, bytes 02 ?? 10
	/// 10 give 0x021010, "Lumix G 14mm F2.5 Asph.". Keys under 0x0301 are 16-bit numbers built from
	/// bytes 0 and 2. Keys under 0x1000 and 0x1001 are plain component values that valueToString
	/// reads with getValueAsInt32.
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusEquip = new Dictionary<int, Dictionary<int,string>> {
		{ 0x0201, new Dictionary<int,string> {
			{ 0x000000, "None" }, { 0x000100, "Olympus Zuiko Digital ED 50mm F2.0 Macro" },
			{ 0x000101, "Olympus Zuiko Digital 40-150mm F3.5-4.5" }, { 0x000110, "Olympus M.Zuiko Digital ED 14-42mm F3.5-5.6" },
			{ 0x000200, "Olympus Zuiko Digital ED 150mm F2.0" }, { 0x000210, "Olympus M.Zuiko Digital 17mm F2.8 Pancake" },
			{ 0x000300, "Olympus Zuiko Digital ED 300mm F2.8" }, { 0x000310, "Olympus M.Zuiko Digital ED 14-150mm F4.0-5.6 [II]" },
			{ 0x000410, "Olympus M.Zuiko Digital ED 9-18mm F4.0-5.6" }, { 0x000500, "Olympus Zuiko Digital 14-54mm F2.8-3.5" },
			{ 0x000501, "Olympus Zuiko Digital Pro ED 90-250mm F2.8" }, { 0x000510, "Olympus M.Zuiko Digital ED 14-42mm F3.5-5.6 L" },
			{ 0x000600, "Olympus Zuiko Digital ED 50-200mm F2.8-3.5" }, { 0x000601, "Olympus Zuiko Digital ED 8mm F3.5 Fisheye" },
			{ 0x000610, "Olympus M.Zuiko Digital ED 40-150mm F4.0-5.6" }, { 0x000700, "Olympus Zuiko Digital 11-22mm F2.8-3.5" },
			{ 0x000701, "Olympus Zuiko Digital 18-180mm F3.5-6.3" }, { 0x000710, "Olympus M.Zuiko Digital ED 12mm F2.0" },
			{ 0x000801, "Olympus Zuiko Digital 70-300mm F4.0-5.6" }, { 0x000810, "Olympus M.Zuiko Digital ED 75-300mm F4.8-6.7" },
			{ 0x000910, "Olympus M.Zuiko Digital 14-42mm F3.5-5.6 II" }, { 0x1001, "Kenko Tokina Reflex 300mm F6.3 MF Macro" },
			{ 0x1010, "Olympus M.Zuiko Digital ED 12-50mm F3.5-6.3 EZ" }, { 0x1110, "Olympus M.Zuiko Digital 45mm F1.8" },
			{ 0x1210, "Olympus M.Zuiko Digital ED 60mm F2.8 Macro" }, { 0x1310, "Olympus M.Zuiko Digital 14-42mm F3.5-5.6 II R" },
			{ 0x1410, "Olympus M.Zuiko Digital ED 40-150mm F4.0-5.6 R" }, { 0x1500, "Olympus Zuiko Digital ED 7-14mm F4.0" },
			{ 0x1510, "Olympus M.Zuiko Digital ED 75mm F1.8" }, { 0x1610, "Olympus M.Zuiko Digital 17mm F1.8" },
			{ 0x1700, "Olympus Zuiko Digital Pro ED 35-100mm F2.0" }, { 0x1800, "Olympus Zuiko Digital 14-45mm F3.5-5.6" },
			{ 0x1810, "Olympus M.Zuiko Digital ED 75-300mm F4.8-6.7 II" }, { 0x1910, "Olympus M.Zuiko Digital ED 12-40mm F2.8 Pro" },
			{ 0x2000, "Olympus Zuiko Digital 35mm F3.5 Macro" }, { 0x2010, "Olympus M.Zuiko Digital ED 40-150mm F2.8 Pro" },
			{ 0x2110, "Olympus M.Zuiko Digital ED 14-42mm F3.5-5.6 EZ" }, { 0x2200, "Olympus Zuiko Digital 17.5-45mm F3.5-5.6" },
			{ 0x2210, "Olympus M.Zuiko Digital 25mm F1.8" }, { 0x2300, "Olympus Zuiko Digital ED 14-42mm F3.5-5.6" },
			{ 0x2310, "Olympus M.Zuiko Digital ED 7-14mm F2.8 Pro" }, { 0x2400, "Olympus Zuiko Digital ED 40-150mm F4.0-5.6" },
			{ 0x2410, "Olympus M.Zuiko Digital ED 300mm F4.0 IS Pro" }, { 0x2510, "Olympus M.Zuiko Digital ED 8mm F1.8 Fisheye Pro" },
			{ 0x2610, "Olympus M.Zuiko Digital ED 12-100mm F4.0 IS Pro" }, { 0x2710, "Olympus M.Zuiko Digital ED 30mm F3.5 Macro" },
			{ 0x2810, "Olympus M.Zuiko Digital ED 25mm F1.2 Pro" }, { 0x2910, "Olympus M.Zuiko Digital ED 17mm F1.2 Pro" },
			{ 0x3000, "Olympus Zuiko Digital ED 50-200mm F2.8-3.5 SWD" }, { 0x3010, "Olympus M.Zuiko Digital ED 45mm F1.2 Pro" },
			{ 0x3100, "Olympus Zuiko Digital ED 12-60mm F2.8-4.0 SWD" }, { 0x3200, "Olympus Zuiko Digital ED 14-35mm F2.0 SWD" },
			{ 0x3210, "Olympus M.Zuiko Digital ED 12-200mm F3.5-6.3" }, { 0x3300, "Olympus Zuiko Digital 25mm F2.8" },
			{ 0x3310, "Olympus M.Zuiko Digital 150-400mm F4.5 TC1.25x IS Pro" }, { 0x3400, "Olympus Zuiko Digital ED 9-18mm F4.0-5.6" },
			{ 0x3410, "Olympus M.Zuiko Digital ED 12-45mm F4.0 Pro" }, { 0x3500, "Olympus Zuiko Digital 14-54mm F2.8-3.5 II" },
			{ 0x3510, "Olympus M.Zuiko 100-400mm F5.0-6.3" }, { 0x3610, "Olympus M.Zuiko Digital ED 8-25mm F4 Pro" },
			{ 0x3710, "Olympus M.Zuiko Digital ED 40-150mm F4.0 Pro" }, { 0x3910, "Olympus M.Zuiko Digital ED 90mm F3.5 Macro IS Pro" },
			{ 0x010100, "Sigma 18-50mm F3.5-5.6 DC" }, { 0x010110, "Sigma 30mm F2.8 EX DN" },
			{ 0x010200, "Sigma 55-200mm F4.0-5.6 DC" }, { 0x010210, "Sigma 19mm F2.8 EX DN" },
			{ 0x010300, "Sigma 18-125mm F3.5-5.6 DC" }, { 0x010310, "Sigma 30mm F2.8 DN | A" },
			{ 0x010400, "Sigma 18-125mm F3.5-5.6 DC" }, { 0x010410, "Sigma 19mm F2.8 DN | A" },
			{ 0x010500, "Sigma 30mm F1.4 EX DC HSM" }, { 0x010510, "Sigma 60mm F2.8 DN | A" },
			{ 0x010600, "Sigma APO 50-500mm F4.0-6.3 EX DG HSM" }, { 0x010610, "Sigma 30mm F1.4 DC DN | C" },
			{ 0x010700, "Sigma Macro 105mm F2.8 EX DG" }, { 0x010710, "Sigma 16mm F1.4 DC DN | C (017)" },
			{ 0x010800, "Sigma APO Macro 150mm F2.8 EX DG HSM" }, { 0x010900, "Sigma 18-50mm F2.8 EX DC Macro" },
			{ 0x011000, "Sigma 24mm F1.8 EX DG Aspherical Macro" }, { 0x011100, "Sigma APO 135-400mm F4.5-5.6 DG" },
			{ 0x011200, "Sigma APO 300-800mm F5.6 EX DG HSM" }, { 0x011300, "Sigma 30mm F1.4 EX DC HSM" },
			{ 0x011400, "Sigma APO 50-500mm F4.0-6.3 EX DG HSM" }, { 0x011500, "Sigma 10-20mm F4.0-5.6 EX DC HSM" },
			{ 0x011600, "Sigma APO 70-200mm F2.8 II EX DG Macro HSM" }, { 0x011700, "Sigma 50mm F1.4 EX DG HSM" },
			{ 0x020100, "Leica D Vario Elmarit 14-50mm F2.8-3.5 Asph." }, { 0x020110, "Lumix G Vario 14-45mm F3.5-5.6 Asph. Mega OIS" },
			{ 0x020200, "Leica D Summilux 25mm F1.4 Asph." }, { 0x020210, "Lumix G Vario 45-200mm F4.0-5.6 Mega OIS" },
			{ 0x020300, "Leica D Vario Elmar 14-50mm F3.8-5.6 Asph. Mega OIS" },
			{ 0x020301, "Leica D Vario Elmar 14-50mm F3.8-5.6 Asph." },
			{ 0x020310, "Lumix G Vario HD 14-140mm F4.0-5.8 Asph. Mega OIS" },
			{ 0x020400, "Leica D Vario Elmar 14-150mm F3.5-5.6" }, { 0x020410, "Lumix G Vario 7-14mm F4.0 Asph." },
			{ 0x020510, "Lumix G 20mm F1.7 Asph." },
			{ 0x020610, "Leica DG Macro-Elmarit 45mm F2.8 Asph. Mega OIS" },
			{ 0x020710, "Lumix G Vario 14-42mm F3.5-5.6 Asph. Mega OIS" },
			{ 0x020810, "Lumix G Fisheye 8mm F3.5" }, { 0x020910, "Lumix G Vario 100-300mm F4.0-5.6 Mega OIS" },
			{ 0x021010, "Lumix G 14mm F2.5 Asph." }, { 0x021110, "Lumix G 12.5mm F12 3D" },
			{ 0x021210, "Leica DG Summilux 25mm F1.4 Asph." },
			{ 0x021310, "Lumix G X Vario PZ 45-175mm F4.0-5.6 Asph. Power OIS" },
			{ 0x021410, "Lumix G X Vario PZ 14-42mm F3.5-5.6 Asph. Power OIS" },
			{ 0x021510, "Lumix G X Vario 12-35mm F2.8 Asph. Power OIS" },
			{ 0x021610, "Lumix G Vario 45-150mm F4.0-5.6 Asph. Mega OIS" },
			{ 0x021710, "Lumix G X Vario 35-100mm F2.8 Power OIS" },
			{ 0x021810, "Lumix G Vario 14-42mm F3.5-5.6 II Asph. Mega OIS" },
			{ 0x021910, "Lumix G Vario 14-140mm F3.5-5.6 Asph. Power OIS" },
			{ 0x022010, "Lumix G Vario 12-32mm F3.5-5.6 Asph. Mega OIS" },
			{ 0x022110, "Leica DG Nocticron 42.5mm F1.2 Asph. Power OIS" },
			{ 0x022210, "Leica DG Summilux 15mm F1.7 Asph." },
			{ 0x022310, "Lumix G Vario 35-100mm F4.0-5.6 Asph. Mega OIS" },
			{ 0x022410, "Lumix G Macro 30mm F2.8 Asph. Mega OIS" },
			{ 0x022510, "Lumix G 42.5mm F1.7 Asph. Power OIS" },
			{ 0x022610, "Lumix G 25mm F1.7 Asph." },
			{ 0x022710, "Leica DG Vario-Elmar 100-400mm F4.0-6.3 Asph. Power OIS" },
			{ 0x022810, "Lumix G Vario 12-60mm F3.5-5.6 Asph. Power OIS" },
			{ 0x022910, "Leica DG Summilux 12mm F1.4 Asph." },
			{ 0x023010, "Leica DG Vario-Elmarit 12-60mm F2.8-4 Asph. Power OIS" },
			{ 0x023110, "Lumix G Vario 45-200mm F4.0-5.6 II" },
			{ 0x023210, "Lumix G Vario 100-300mm F4.0-5.6 II" },
			{ 0x023310, "Lumix G X Vario 12-35mm F2.8 II Asph. Power OIS" },
			{ 0x023410, "Lumix G Vario 35-100mm F2.8 II" },
			{ 0x023510, "Leica DG Vario-Elmarit 8-18mm F2.8-4 Asph." },
			{ 0x023610, "Leica DG Elmarit 200mm F2.8 Power OIS" },
			{ 0x023710, "Leica DG Vario-Elmarit 50-200mm F2.8-4 Asph. Power OIS" },
			{ 0x023810, "Leica DG Vario-Summilux 10-25mm F1.7 Asph." },
			{ 0x024010, "Leica DG Vario-Summilux 25-50mm F1.7 Asph." },
			{ 0x030100, "Leica D Vario Elmarit 14-50mm F2.8-3.5 Asph." }, { 0x030200, "Leica D Summilux 25mm F1.4 Asph." },
			{ 0x050110, "Tamron 14-150mm F3.5-5.8 Di III" }, { 0x240110, "Venus Optics Laowa 50mm F2.8 2x Macro" },
		} },

		{ 0x0301, new Dictionary<int,string> {
			{ 0x00, "None" }, { 0x04, "Olympus Zuiko Digital EC-14 1.4x Teleconverter" },
			{ 0x08, "Olympus EX-25 Extension Tube" }, { 0x10, "Olympus Zuiko Digital EC-20 2.0x Teleconverter" } } },

		{ 0x1000, new Dictionary<int,string> {
			{ 0x0000, "None" }, { 0x0002, "Simple E-System" }, { 0x0003, "E-System" }, { 0x0004, "E-System (body powered)" } } },

		{ 0x1001, new Dictionary<int,string> {
			{ 0x0000, "None" }, { 0x0001, "FL-20" }, { 0x0002, "FL-50" }, { 0x0003, "RF-11" },
			{ 0x0004, "TF-22" }, { 0x0005, "FL-36" }, { 0x0006, "FL-50R" },
			{ 0x0007, "FL-36R" }, { 0x0009, "FL-14" }, { 0x000B, "FL-600R" }, { 0x000D, "FL-LM3" }, { 0x000F, "FL-900R" } } },
	};

	/// <summary>
	/// Camera-settings value tables. Keys 0x10301 and 0x10309 are not tag numbers: valueToString
	/// ORs 0x10000 into 0x0301 or 0x0309 when it renders component 1, so the second component gets
	/// its own table. Entries under 0x10301, 0x0400 and 0x050A are single bits that are joined as
	/// flag lists. Keys under 0x0804 are built as type&lt;&lt;8 | count, and "*" in a name is
	/// replaced by the image count. The 0x0529 art-filter names are also used for 0x052C/0x052F
	/// component 0 and for RawDev2 tag 0x0121. The 0x052C and 0x052F entries must stay present,
	/// because the ContainsKey check in valueToString gates their later components.
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusCam = new Dictionary<int, Dictionary<int,string>> {
		{ 0x0100, new Dictionary<int,string> {
			{ 0x0000, "No" }, { 0x0001, "Yes" } } },

		{ 0x0200, new Dictionary<int,string> {
			{ 0x0001, "Manual" }, { 0x0002, "Program" }, { 0x0003, "Aperture-priority AE" },
			{ 0x0004, "Shutter speed priority AE" }, { 0x0005, "Program-shift" } } },

		{ 0x0201, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x0202, new Dictionary<int,string> {
			{ 0x0002, "Center-weighted average" }, { 0x0003, "Spot" }, { 0x0005, "ESP" },
			{ 0x0105, "Pattern + AF" }, { 0x0203, "Spot + highlight control" }, { 0x0403, "Spot + shadow control" } } },

		{ 0x0204, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x0300, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" }, { 0x0002, "Super macro" } } },

		{ 0x0301, new Dictionary<int,string> {
			{ 0x0000, "Single AF" }, { 0x0001, "Sequential shooting AF" }, { 0x0002, "Continuous AF" },
			{ 0x0003, "Multi AF" }, { 0x0004, "Face Detect" }, { 0x000A, "MF" } } },

		{ 0x10301, new Dictionary<int,string> {
			{ 0x0000, "| (none)" }, { 0x0001, "S-AF" }, { 0x0002, "?" }, { 0x0004, "C-AF" },
			{ 0x0008, "?" }, { 0x0010, "MF" }, { 0x0020, "Face Detect" }, { 0x0040, "Imager AF" },
			{ 0x0080, "Live View Magnification Frame" }, { 0x0100, "AF sensor" }, { 0x0200, "Starry Sky AF" } } },

		{ 0x0302, new Dictionary<int,string> {
			{ 0x0000, "AF not used" }, { 0x0001, "AF used" } } },

		{ 0x0303, new Dictionary<int,string> {
			{ 0x0000, "Not ready" }, { 0x0001, "Ready" } } },

		{ 0x0306, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x0309, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "Motorsports" }, { 0x0002, "Airplanes" },
			{ 0x0003, "Trains" }, { 0x0004, "Birds" }, { 0x0005, "Dogs & Cats" } } },

		{ 0x10309, new Dictionary<int,string> {
			{ 0x0000, "Object not found" }, { 0x0001, "Object found" } } },

		{ 0x0400, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" }, { 0x0002, "Fill-in" }, { 0x0004, "Red-eye" },
			{ 0x0008, "Slow-sync" }, { 0x0010, "Forced On" }, { 0x0020, "2nd Curtain" } } },

		{ 0x0403, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "Channel 1, low" }, { 0x0002, "Channel 2, low" },
			{ 0x0003, "Channel 3, low" }, { 0x0004, "Channel 4, low" }, { 0x0009, "Channel 1, mid" },
			{ 0x000A, "Channel 2, mid" }, { 0x000B, "Channel 3, mid" }, { 0x000C, "Channel 4, mid" },
			{ 0x0011, "Channel 1, high" }, { 0x0012, "Channel 2, high" }, { 0x0013, "Channel 3, high" },
			{ 0x0014, "Channel 4, high" } } },

		{ 0x0404, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0003, "TTL" }, { 0x0004, "Auto" }, { 0x0005, "Manual" } } },

		{ 0x0500, new Dictionary<int,string> {
			{ 0x0000, "Auto" }, { 0x0001, "Auto (Keep Warm Color Off)" },
			{ 0x0010, "7500K (Fine Weather with Shade)" }, { 0x0011, "6000K (Cloudy)" },
			{ 0x0012, "5300K (Fine Weather)" }, { 0x0014, "3000K (Tungsten light)" },
			{ 0x0015, "3600K (Tungsten light-like)" }, { 0x0016, "Auto Setup" },
			{ 0x0017, "5500K (Flash)" }, { 0x0021, "6600K (Daylight fluorescent)" },
			{ 0x0022, "4500K (Neutral white fluorescent)" }, { 0x0023, "4000K (Cool white fluorescent)" },
			{ 0x0024, "White Fluorescent" }, { 0x0030, "3600K (Tungsten light-like)" },
			{ 0x0043, "Underwater" }, { 0x0100, "One-touch WB 1" }, { 0x0101, "One-touch WB 2" },
			{ 0x0102, "One-touch WB 3" }, { 0x0103, "One-touch WB 4" }, { 0x0200, "Custom WB 1" },
			{ 0x0201, "Custom WB 2" }, { 0x0202, "Custom WB 3" }, { 0x0203, "Custom WB 4" } } },

		{ 0x0504, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "CM1 (red enhance)" }, { 0x0002, "CM2 (green enhance)" },
			{ 0x0003, "CM3 (blue enhance)" }, { 0x0004, "CM4 (skin tones)" } } },

		{ 0x0507, new Dictionary<int,string> {
			{ 0x0000, "sRGB" }, { 0x0001, "Adobe RGB" }, { 0x0002, "Pro Photo RGB" } } },

		{ 0x0509, new Dictionary<int,string> {
			{ 0x0000, "Standard" }, { 0x0006, "Auto" }, { 0x0007, "Sport" }, { 0x0008, "Portrait" },
			{ 0x0009, "Landscape + portrait" }, { 0x000A, "Landscape" }, { 0x000B, "Night scene" },
			{ 0x000C, "Self portrait" }, { 0x000D, "Panorama" }, { 0x000E, "2 in 1" },
			{ 0x000F, "Movie" }, { 0x0010, "Landscape + portrait" }, { 0x0011, "Night + portrait" },
			{ 0x0012, "Indoor" }, { 0x0013, "Fireworks" }, { 0x0014, "Sunset" },
			{ 0x0015, "Beauty skin" }, { 0x0016, "Macro" }, { 0x0017, "Super macro" },
			{ 0x0018, "Food" }, { 0x0019, "Documents" }, { 0x001A, "Museum" },
			{ 0x001B, "Shoot & select" }, { 0x001C, "Beach & snow" }, { 0x001D, "Self protrait + timer" },
			{ 0x001E, "Candle" }, { 0x001F, "Available light" }, { 0x0020, "Behind glass" },
			{ 0x0021, "My mode" }, { 0x0022, "Pet" }, { 0x0023, "Underwater wide 1" },
			{ 0x0024, "Underwater macro" }, { 0x0025, "Shoot & select 1" }, { 0x0026, "Shoot & select 2" },
			{ 0x0027, "High Key" }, { 0x0028, "Digital image stabilization" }, { 0x0029, "Auction" },
			{ 0x002A, "Beach" }, { 0x002B, "Snow" }, { 0x002C, "Underwater wide 2" },
			{ 0x002D, "Low key" }, { 0x002E, "Children" }, { 0x002F, "Vivid" },
			{ 0x0030, "Nature macro" }, { 0x0031, "Underwater snapshot" }, { 0x0032, "Shooting guide" },
			{ 0x0036, "Face portrait" }, { 0x0039, "Bulb" }, { 0x003B, "Smile shot" },
			{ 0x003C, "Quick shutter" }, { 0x003F, "Slow shutter" }, { 0x0040, "Bird watching" },
			{ 0x0041, "Multiple exposure" }, { 0x0042, "e-Portrait" }, { 0x0043, "Soft background shot" },
			{ 0x008E, "Hand-held starlight" }, { 0x009A, "HDR" }, { 0x00C5, "Panning" },
			{ 0x00CB, "Light trails" }, { 0x00CC, "Backlight HDR" }, { 0x00CD, "Silent" },
			{ 0x00CE, "Multi focus shot" } } },

		{ 0x050A, new Dictionary<int,string> {
			{ 0x0000, "(none)" }, { 0x0001, "Noise reduction" }, { 0x0002, "Noise filter" },
			{ 0x0004, "Noise filter (ISO boost)" }, { 0x0008, "Auto" } } },

		{ 0x050B, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x050C, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x0520, new Dictionary<int,string> {
			{ 0x0001, "Vivid" }, { 0x0002, "Natural" }, { 0x0003, "Muted" }, { 0x0004, "Portrait" },
			{ 0x0005, "i-Enhance" }, { 0x0006, "e-Portrait" }, { 0x0007, "Color creator" },
			{ 0x0009, "Color profile 1" }, { 0x000A, "Color profile 2" }, { 0x000B, "Color profile 3" },
			{ 0x000C, "Monochrome profile 1" }, { 0x000D, "Monochrome profile 2" }, { 0x000E, "Monochrome profile 3" },
			{ 0x0100, "Monotone" }, { 0x0200, "Sepia" } } },

		{ 0x0525, new Dictionary<int,string> {
			{ 0x0000, "n/a" }, { 0x0001, "Neutral" }, { 0x0002, "Yellow" }, { 0x0003, "Orange" },
			{ 0x0004, "Red" }, { 0x0005, "Green" } } },

		{ 0x0526, new Dictionary<int,string> {
			{ 0x0000, "n/a" }, { 0x0001, "Neutral" }, { 0x0002, "Sepia" }, { 0x0003, "Blue" },
			{ 0x0004, "Purple" }, { 0x0005, "Green" } } },

		{ 0x0529, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "Soft focus" }, { 0x0002, "Pop art" },
			{ 0x0003, "Pale & light color" }, { 0x0004, "Light tone" }, { 0x0005, "Pin hole" },
			{ 0x0006, "Grainy film" }, { 0x0009, "Diorama" }, { 0x000A, "Cross process" },
			{ 0x000C, "Fish eye" }, { 0x000D, "Drawing" }, { 0x000E, "Gentle sepia" },
			{ 0x000F, "Pale & light color II" }, { 0x0010, "Pop art II" }, { 0x0011, "Pin hole II" },
			{ 0x0012, "Pin hole III" }, { 0x0013, "Grainy film II" }, { 0x0014, "Dramatic tone" },
			{ 0x0015, "Punk" }, { 0x0016, "Soft focus 2" }, { 0x0017, "Sparkle" },
			{ 0x0018, "Watercolor" }, { 0x0019, "Key line" }, { 0x001A, "Key line II" },
			{ 0x001B, "Miniature" }, { 0x001C, "Reflection" }, { 0x001D, "Fragmented" },
			{ 0x001F, "Cross process II" }, { 0x0020, "Dramatic tone II" }, { 0x0021, "Watercolor I" },
			{ 0x0022, "Watercolor II" }, { 0x0023, "Diorama II" }, { 0x0024, "Vintage" },
			{ 0x0025, "Vintage II" }, { 0x0026, "Vintage III" }, { 0x0027, "Partial color" },
			{ 0x0028, "Partial color II" }, { 0x0029, "Partial color III" } } },

		{ 0x052C, new Dictionary<int,string> {
			{ 0x0000, "Off" } } },

		{ 0x052F, new Dictionary<int,string> {
			{ 0x0000, "Off" } } },

		{ 0x0537, new Dictionary<int,string> {
			{ 0x0000, "No filter" }, { 0x0001, "Yellow filter" }, { 0x0002, "Orange filter" },
			{ 0x0003, "Red filter" }, { 0x0004, "Magenta filter" }, { 0x0005, "Blue filter" },
			{ 0x0006, "Cyan filter" }, { 0x0007, "Green filter" }, { 0x0008, "Yellow-green filter" } } },

		{ 0x0538, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "Low" }, { 0x0002, "Medium" }, { 0x0003, "High" } } },

		{ 0x053B, new Dictionary<int,string> {
			{ 0x0000, "(none)" }, { 0x0001, "Normal" }, { 0x0002, "Sepia" }, { 0x0003, "Blue" },
			{ 0x0004, "Purple" }, { 0x0005, "Green" } } },

		{ 0x0603, new Dictionary<int,string> {
			{ 0x0001, "SQ" }, { 0x0002, "HQ" }, { 0x0003, "SHQ" }, { 0x0004, "RAW" }, { 0x0005, "SQ (5)" } } },

		{ 0x0604, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On, mode 1" }, { 0x0002, "On, mode 2" }, { 0x0003, "On, mode 3" }, { 0x0004, "On, mode 4" } } },

		{ 0x0804, new Dictionary<int,string> {
			{ 0x0000, "No" }, { 0x0302, "ND2 (1EV)" }, { 0x0304, "ND4 (2EV)" }, { 0x0308, "ND8 (3EV)" },
			{ 0x0310, "ND16 (4EV)" }, { 0x0320, "ND32 (5EV)" }, { 0x0340, "ND64 (6EV)" },
			{ 0x0504, "HDR1" }, { 0x0604, "HDR2" },
			{ 0x0808, "Tripod high resolution" }, { 0x110C, "Hand-held high resolution (11 12)" },
			{ 0x1110, "Hand-held high resolution (11 16)" },
			{ 0x0100, "Live Composite (* images)" }, { 0x0400, "Live Time/Bulb (* images)" },
			{ 0x0900, "Focus-stacked (* images)" } } },

		{ 0x0902, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },
	};

	/// <summary>
	/// RawDev value tables, looked up with the tag number itself. Entries under 0x010A and 0x010C
	/// are single bits: valueToString turns a nonzero value into a comma-joined list of the names
	/// whose bits are set, and only the zero value is looked up directly, as "(none)".
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusDev = new Dictionary<int, Dictionary<int,string>> {
		{ 0x0108, new Dictionary<int,string> {
			{ 0x0000, "sRGB" }, { 0x0001, "Adobe RGB" }, { 0x0002, "Pro Photo RGB" } } },

		{ 0x0109, new Dictionary<int,string> {
			{ 0x0000, "High speed" }, { 0x0001, "High function" }, { 0x0002, "Advanced high speed" },
			{ 0x0003, "Advanced high function" } } },

		{ 0x010A, new Dictionary<int,string> {
			{ 0x0000, "(none)" }, { 0x0001, "Noise reduction" }, { 0x0002, "Noise filter" },
			{ 0x0004, "Noise filter (ISO boost)" } } },

		{ 0x010B, new Dictionary<int,string> {
			{ 0x0000, "Original" }, { 0x0001, "Edited (landscape)" }, { 0x0006, "Edited (portrait)" },
			{ 0x0008, "Edited (portrait)" } } },

		{ 0x010C, new Dictionary<int,string> {
			{ 0x0000, "(none)" }, { 0x0001, "WB Color Temp" }, { 0x0002, "WB Gray Point" }, { 0x0004, "Saturation" },
			{ 0x0008, "Contrast" }, { 0x0010, "Sharpness" }, { 0x0020, "Color Space" }, { 0x0040, "High Function" },
			{ 0x0080, "Noise Reduction" } } },
	};

	/// <summary>
	/// RawDev2 value tables. Only 0x010A is rendered as bit flags. Keys 0x0110 and 0x0111 have no
	/// zero entry, so a zero value shows as "0 &lt;unknown&gt;". valueToString sends tag 0x0121 of
	/// this group to the camera art-filter table before it reaches the RawDev2 branch.
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusDev2 = new Dictionary<int, Dictionary<int,string>> {
		{ 0x0101, new Dictionary<int,string> {
			{ 0x0001, "Color Temperature" }, { 0x0002, "Gray Point" } } },

		{ 0x0109, new Dictionary<int,string> {
			{ 0x0000, "sRGB" }, { 0x0001, "Adobe RGB" }, { 0x0002, "Pro Photo RGB" } } },

		{ 0x010A, new Dictionary<int,string> {
			{ 0x0000, "(none)" }, { 0x0001, "Noise reduction" }, { 0x0002, "Noise filter" },
				{ 0x0004, "Noise filter (ISO boost)" } } },

		{ 0x010B, new Dictionary<int,string> {
			{ 0x0000, "High Speed" }, { 0x0001, "High Function" } } },

		{ 0x010C, new Dictionary<int,string> {
			{ 0x0000, "Vivid" }, { 0x0001, "Natural" }, { 0x0002, "Muted" }, { 0x0100, "Monotone" }, { 0x0200, "Sepia" } } },

		{ 0x0110, new Dictionary<int,string> {
			{ 0x0001, "Neutral" }, { 0x0002, "Yellow" }, { 0x0003, "Orange" }, { 0x0004, "Red" }, { 0x0005, "Green" } } },

		{ 0x0111, new Dictionary<int,string> {
			{ 0x0001, "Neutral" }, { 0x0002, "Sepia" }, { 0x0003, "Blue" }, { 0x0004, "Purple" }, { 0x0005, "Green" } } },

		{ 0x0119, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x0121, new Dictionary<int,string> {
			{ 0x0000, "Off" } } },
	};

	/// <summary>
	/// ImageProc value tables. 0x1010 entries are single bits that are joined as flags. Keys under
	/// 0x1112 (aspect ratio) are two components combined as first&lt;&lt;8 | second by
	/// customDescription, so (1, 1) gives 0x0101, "4:3". 0x1900 is read both per component and as
	/// such a pair, and the pair (0, 1) is 0x0001, "On". 0x101C names only its first component;
	/// component 1 is shown as stored.
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusImg = new Dictionary<int, Dictionary<int,string>> {
		{ 0x1010, new Dictionary<int,string> {
			{ 0x0000, "(none)" }, { 0x0001, "Noise reduction" }, { 0x0002, "Noise filter" },
				{ 0x0004, "Noise filter (ISO boost)" } } },

		{ 0x1011, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x1012, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x101C, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "Live composite" }, { 0x0003, "On (2 frames)" }, { 0x0004, "On (3 frames)" } } },

		{ 0x1112, new Dictionary<int,string> {
			{ 0x0101, "4:3" }, { 0x0104, "1:1" }, { 0x0201, "3:2 (RAW)" },
			{ 0x0202, "3:2" }, { 0x0301, "16:9 (RAW)" }, { 0x0303, "16:9" },
			{ 0x0401, "1:1 (RAW)" }, { 0x0404, "6:6" }, { 0x0505, "5:4" },
			{ 0x0606, "7:6" }, { 0x0707, "6:5" }, { 0x0808, "7:5" },
			{ 0x0901, "3:4 (RAW)" }, { 0x0909, "3:4" } } },

		{ 0x1900, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x1901, new Dictionary<int,string> {
			{ 0x0000, "Vertical" }, { 0x0001, "Horizontal" } } },
	};

	/// <summary>
	/// Focus-info value tables. For 0x1201 and 0x1208, customDescription also looks up a
	/// two-component pair as first&lt;&lt;8 | second. That is why 0x1208 has both 0x0001 and 0x0100
	/// mapped to "On": a single value 1 and the pair (1, 0) each find a name.
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusFocus = new Dictionary<int, Dictionary<int,string>> {
		{ 0x0209, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x1201, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },

		{ 0x1204, new Dictionary<int,string> {
			{ 0x0000, "Bounce or off" }, { 0x0001, "Direct" } } },

		{ 0x1208, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0100, "On" }, { 0x0001, "On" } } },

		{ 0x120A, new Dictionary<int,string> {
			{ 0x0000, "Off" }, { 0x0001, "On" } } },
	};

	/// <summary>
	/// RawInfo value table for the light source tag 0x1000, looked up by a single component value;
	/// any other RawInfo tag gets no value text.
	/// </summary>
	static private Dictionary<int, Dictionary<int,string>> kValuesOlympusRaw = new Dictionary<int, Dictionary<int,string>> {
		{ 0x1000, new Dictionary<int,string> {
			{ 0x0000, "Unknown" }, { 0x0010, "Shade" }, { 0x0011, "Cloudy" }, { 0x0012, "Fine Weather" },
			{ 0x0014, "Tungsten (Incandescent)" }, { 0x0016, "Evening Sunlight" }, { 0x0021, "Daylight Fluorescent" },
			{ 0x0022, "Day White Fluorescent" }, { 0x0023, "Cool White Fluorescent" }, { 0x0024, "White Fluorescent" },
			{ 0x0100, "One Touch White Balance" }, { 0x0200, "Custom 1-4" } } },
	};

	/// <summary>
	/// String-keyed table for ASCII camera-type codes, keyed under main-group tag 0x0207.
	/// valueToString also uses it for Equipment tag 0x0100. The code must match exactly: Dictionary
	/// uses ordinal, case-sensitive comparison, so any padding or case difference in the stored
	/// text makes the lookup miss.
	/// </summary>
	static private Dictionary<int, Dictionary<string,string>> kValuesString = new Dictionary<int, Dictionary<string,string>> {
		{ 0x0207, new Dictionary<string,string> {
			{ "D4028", "X-2,C-50Z" }, { "D4401", "XZ-1" }, { "S0019", "E-P1" }, { "D4029", "E-20,E-20N,E-20P" }, { "D4402", "uT6010,ST6010" }, { "S0023", "E-620" },
			{ "D4034", "C720UZ" }, { "D4406", "u7010,S7010 / u7020,S7020" }, { "S0026", "E-P2" }, { "D4040", "E-1" }, { "D4407", "FE4010,X930" }, { "S0027", "E-PL1" },
			{ "D4041", "E-300" }, { "D4408", "X560WP" }, { "S0029", "E-450" }, { "D4083", "C2Z,D520Z,C220Z" }, { "D4409", "FE26,X21" }, { "S0030", "E-600" },
			{ "D4106", "u20D,S400D,u400D" }, { "D4410", "FE4000,X920,X925" }, { "S0032", "E-P3" }, { "D4120", "X-1" }, { "D4411", "FE46,X41,X42" }, { "S0033", "E-5" },
			{ "D4122", "u10D,S300D,u300D" }, { "D4412", "FE5020,X935" }, { "S0034", "E-PL2" }, { "D4125", "AZ-1" }, { "D4413", "uTough-3000" }, { "S0036", "E-M5" },
			{ "D4141", "C150,D390" }, { "D4414", "StylusTough-6020" }, { "S0038", "E-PL3" }, { "D4193", "C-5000Z" }, { "D4415", "StylusTough-8010" }, { "S0039", "E-PM1" },
			{ "D4194", "X-3,C-60Z" }, { "D4417", "u5010,S5010" }, { "S0040", "E-PL1s" }, { "D4199", "u30D,S410D,u410D" }, { "D4418", "u7040,S7040" }, { "S0042", "E-PL5" },
			{ "D4205", "X450,D535Z,C370Z" }, { "D4419", "u9010,S9010" }, { "S0043", "E-PM2" }, { "D4210", "C160,D395" }, { "D4423", "FE4040" }, { "S0044", "E-P5" },
			{ "D4211", "C725UZ" }, { "D4424", "FE47,X43" }, { "S0045", "E-PL6" }, { "D4213", "FerrariMODEL2003" }, { "D4426", "FE4030,X950" }, { "S0046", "E-PL7" },
			{ "D4216", "u15D" }, { "D4428", "FE5030,X965,X960" }, { "S0047", "E-M1" }, { "D4217", "u25D" }, { "D4430", "u7030,S7030" }, { "S0051", "E-M10" },
			{ "D4220", "u-miniD,Stylus V" }, { "D4432", "SP600UZ" }, { "S0052", "E-M5MarkII" }, { "D4221", "u40D,S500,uD500" }, { "D4434", "SP800UZ" }, { "S0059", "E-M10MarkII" },
			{ "D4231", "FerrariMODEL2004" }, { "D4439", "FE4020,X940" }, { "S0061", "PEN-F" }, { "D4240", "X500,D590Z,C470Z" }, { "D4442", "FE5035" }, { "S0065", "E-PL8" },
			{ "D4244", "uD800,S800" }, { "D4448", "FE4050,X970" }, { "S0067", "E-M1MarkII" }, { "D4256", "u720SW,S720SW" }, { "D4450", "FE5050,X985" }, { "S0068", "E-M10MarkIII" },
			{ "D4261", "X600,D630,FE5500" }, { "D4454", "u-7050" }, { "S0076", "E-PL9" }, { "D4262", "uD600,S600" }, { "D4464", "T10,X27" }, { "S0080", "E-M1X" },
			{ "D4301", "u810/S810" }, { "D4470", "FE5040,X980" }, { "S0085", "E-PL10" }, { "D4302", "u710,S710" }, { "D4472", "TG-310" }, { "S0089", "E-M5MarkIII" },
			{ "D4303", "u700,S700" }, { "D4474", "TG-610" }, { "S0092", "E-M1MarkIII" }, { "D4304", "FE100,X710" }, { "D4476", "TG-810" }, { "S0093", "E-P7" },
			{ "D4305", "FE110,X705" }, { "D4478", "VG145,VG140,D715" }, { "S0095", "OM-1" }, { "D4310", "FE-130,X-720" }, { "D4479", "VG130,D710" }, { "S0101", "OM-5" },
			{ "D4311", "FE-140,X-725" }, { "D4480", "VG120,D705" }, { "SR45", "D220" }, { "D4312", "FE150,X730" }, { "D4482", "VR310,D720" }, { "SR55", "D320L" },
			{ "D4313", "FE160,X735" }, { "D4484", "VR320,D725" }, { "SR83", "D340L" }, { "D4314", "u740,S740" }, { "D4486", "VR330,D730" }, { "SR85", "C830L,D340R" },
			{ "D4315", "u750,S750" }, { "D4488", "VG110,D700" }, { "SR852", "C860L,D360L" }, { "D4316", "u730/S730" }, { "D4490", "SP-610UZ" }, { "SR872", "C900Z,D400Z" },
			{ "D4317", "FE115,X715" }, { "D4492", "SZ-10" }, { "SR874", "C960Z,D460Z" }, { "D4321", "SP550UZ" }, { "D4494", "SZ-20" }, { "SR951", "C2000Z" },
			{ "D4322", "SP510UZ" }, { "D4496", "SZ-30MR" }, { "SR952", "C21" }, { "D4324", "FE170,X760" }, { "D4498", "SP-810UZ" }, { "SR953", "C21T.commu" },
			{ "D4326", "FE200" }, { "D4500", "SZ-11" }, { "SR954", "C2020Z" }, { "D4327", "FE190/X750" }, { "D4504", "TG-615" }, { "SR955", "C990Z,D490Z" },
			{ "D4328", "u760,S760" }, { "D4508", "TG-620" }, { "SR956", "C211Z" }, { "D4330", "FE180/X745" }, { "D4510", "TG-820" }, { "SR959", "C990ZS,D490Z" },
			{ "D4331", "u1000/S1000" }, { "D4512", "TG-1" }, { "SR95A", "C2100UZ" }, { "D4332", "u770SW,S770SW" }, { "D4516", "SH-21" }, { "SR971", "C100,D370" },
			{ "D4333", "FE240/X795" }, { "D4519", "SZ-14" }, { "SR973", "C2,D230" }, { "D4334", "FE210,X775" }, { "D4520", "SZ-31MR" }, { "SX151", "E100RS" },
			{ "D4336", "FE230/X790" }, { "D4521", "SH-25MR" }, { "SX351", "C3000Z / C3030Z" }, { "D4337", "FE220,X785" }, { "D4523", "SP-720UZ" }, { "SX354", "C3040Z" },
			{ "D4338", "u725SW,S725SW" }, { "D4529", "VG170" }, { "SX355", "C2040Z" }, { "D4339", "FE250/X800" }, { "D4531", "XZ-2" }, { "SX357", "C700UZ" },
			{ "D4341", "u780,S780" }, { "D4535", "SP-620UZ" }, { "SX358", "C200Z,D510Z" }, { "D4343", "u790SW,S790SW" }, { "D4536", "TG-320" }, { "SX374", "C3100Z,C3020Z" },
			{ "D4344", "u1020,S1020" }, { "D4537", "VR340,D750" }, { "SX552", "C4040Z" }, { "D4346", "FE15,X10" }, { "D4538", "VG160,X990,D745" }, { "SX553", "C40Z,D40Z" },
			{ "D4348", "FE280,X820,C520" }, { "D4541", "SZ-12" }, { "SX556", "C730UZ" }, { "D4349", "FE300,X830" }, { "D4545", "VH410" }, { "SX558", "C5050Z" },
			{ "D4350", "u820,S820" }, { "D4546", "XZ-10" }, { "SX571", "C120,D380" }, { "D4351", "u1200,S1200" }, { "D4547", "TG-2" }, { "SX574", "C300Z,D550Z" },
			{ "D4352", "FE270,X815,C510" }, { "D4548", "TG-830" }, { "SX575", "C4100Z,C4000Z" }, { "D4353", "u795SW,S795SW" }, { "D4549", "TG-630" }, { "SX751", "X200,D560Z,C350Z" },
			{ "D4354", "u1030SW,S1030SW" }, { "D4550", "SH-50" }, { "SX752", "X300,D565Z,C450Z" }, { "D4355", "SP560UZ" }, { "D4553", "SZ-16,DZ-105" }, { "SX753", "C750UZ" },
			{ "D4356", "u1010,S1010" }, { "D4562", "SP-820UZ" }, { "SX754", "C740UZ" }, { "D4357", "u830,S830" }, { "D4566", "SZ-15" }, { "SX755", "C755UZ" },
			{ "D4359", "u840,S840" }, { "D4572", "STYLUS1" }, { "SX756", "C5060WZ" }, { "D4360", "FE350WIDE,X865" }, { "D4574", "TG-3" }, { "SX757", "C8080WZ" },
			{ "D4361", "u850SW,S850SW" }, { "D4575", "TG-850" }, { "SX758", "X350,D575Z,C360Z" }, { "D4362", "FE340,X855,C560" }, { "D4579", "SP-100EE" }, { "SX759", "X400,D580Z,C460Z" },
			{ "D4363", "FE320,X835,C540" }, { "D4580", "SH-60" }, { "SX75A", "AZ-2ZOOM" }, { "D4364", "SP570UZ" }, { "D4581", "SH-1" }, { "SX75B", "D595Z,C500Z" },
			{ "D4366", "FE330,X845,C550" }, { "D4582", "TG-835" }, { "SX75C", "X550,D545Z,C480Z" }, { "D4368", "FE310,X840,C530" }, { "D4585", "SH-2 / SH-3" }, { "SX75D", "IR-300" },
			{ "D4370", "u1050SW,S1050SW" }, { "D4586", "TG-4" }, { "SX75F", "C55Z,C5500Z" }, { "D4371", "u1060,S1060" }, { "D4587", "TG-860" }, { "SX75G", "C170,D425" },
			{ "D4372", "FE370,X880,C575" }, { "D4591", "TG-870" }, { "SX75J", "C180,D435" }, { "D4374", "SP565UZ" }, { "D4593", "TG-5" }, { "SX771", "C760UZ" },
			{ "D4377", "u1040,S1040" }, { "D4603", "TG-6" }, { "SX772", "C770UZ" }, { "D4378", "FE360,X875,C570" }, { "D4809", "C2500L" }, { "SX773", "C745UZ" },
			{ "D4379", "FE20,X15,C25" }, { "D4842", "E-10" }, { "SX774", "X250,D560Z,C350Z" }, { "D4380", "uT6000,ST6000" }, { "D4856", "C-1" }, { "SX775", "X100,D540Z,C310Z" },
			{ "D4381", "uT8000,ST8000" }, { "D4857", "C-1Z,D-150Z" }, { "SX776", "C460ZdelSol" }, { "D4382", "u9000,S9000" }, { "DCHC", "D500L" }, { "SX777", "C765UZ" },
			{ "D4384", "SP590UZ" }, { "DCHT", "D600L / D620L" }, { "SX77A", "D555Z,C315Z" }, { "D4385", "FE3010,X895" }, { "K0055", "AIR-A01" }, { "SX851", "C7070WZ" },
			{ "D4386", "FE3000,X890" }, { "S0003", "E-330" }, { "SX852", "C70Z,C7000Z" }, { "D4387", "FE35,X30" }, { "S0004", "E-500" }, { "SX853", "SP500UZ" },
			{ "D4388", "u550WP,S550WP" }, { "S0009", "E-400" }, { "SX854", "SP310" }, { "D4390", "FE5000,X905" }, { "S0010", "E-510" }, { "SX855", "SP350" },
			{ "D4391", "u5000" }, { "S0011", "E-3" }, { "SX873", "SP320" }, { "D4392", "u7000,S7000" }, { "S0013", "E-410" }, { "SX875", "FE180/X745" },
			{ "D4396", "FE5010,X915" }, { "S0016", "E-420" }, { "SX876", "FE190/X750" }, { "D4397", "FE25,X20" }, { "S0017", "E-30" }, { "D4398", "FE45,X40" },
			{ "S0018", "E-520" },
		} },
	};

	// ------------------------------------------------------------
	// Tag labels

	public static string labelToString(MyExifTag theTag) {
		// The owner is the directory the tag was read from. Its group, not the tag number alone,
		// decides which label table applies.
		MyExifGroup group = theTag.owner.exifGroup;
		int tag = theTag.exifTag;

		if (group == MyExifGroup.MakerOlympus || group == MyExifGroup.OlympusMainInfo) {
			// Checked before the table so that, for a Pentax make, 0x2050 is named "Camera
			// parameters" instead of the table's "Focus info". customDescription makes the same
			// test and shows such a tag as a byte count.
			if (tag == 0x2050 && theTag.owner.cameraMake.ToLower().Contains("pentax"))
				return "Camera parameters";
			// These three tags get a label only when the joined make and model text contains
			// "epson" in any case. For a make of "OLYMPUS" and a model of "E-M1", 0x0400 returns
			// null even though kLabelsOlympus holds "Sensor area". Joining both fields with " | "
			// lets a single Contains test cover both of them.
			if (tag == 0x0280 || tag == 0x0400 || tag == 0x0401) {
				if (!(theTag.owner.cameraMake + " | " + theTag.owner.cameraModel).ToLower().Contains("epson"))
					return null;
			}
			// A main-group tag that is missing from kLabelsOlympus falls through the sub-group
			// tests below, none of which match a main group, and ends at the final null.
			if (kLabelsOlympus.ContainsKey(tag))
				return kLabelsOlympus[tag];
		}
		// Each sub-group reads only its own table, so a tag number that is known in another group
		// still yields null here.
		if (group == MyExifGroup.OlympusEquipment && kLabelsOlympusEquip.ContainsKey(tag))
			return kLabelsOlympusEquip[tag];
		if (group == MyExifGroup.OlympusCamera && kLabelsOlympusCam.ContainsKey(tag))
			return kLabelsOlympusCam[tag];
		// RawDev and RawDev2 are separate groups with shifted numbering, so each must keep its own
		// table.
		if (group == MyExifGroup.OlympusRawDev && kLabelsOlympusDev.ContainsKey(tag))
			return kLabelsOlympusDev[tag];
		if (group == MyExifGroup.OlympusRawDev2 && kLabelsOlympusDev2.ContainsKey(tag))
			return kLabelsOlympusDev2[tag];
		if (group == MyExifGroup.OlympusImageProc && kLabelsOlympusImg.ContainsKey(tag))
			return kLabelsOlympusImg[tag];
		if (group == MyExifGroup.OlympusFocus && kLabelsOlympusFocus.ContainsKey(tag))
			return kLabelsOlympusFocus[tag];
		if (group == MyExifGroup.OlympusRawInfo && kLabelsOlympusRaw.ContainsKey(tag))
			return kLabelsOlympusRaw[tag];
		// No label is known for this group and tag pair.
		return null;
	}

	// ------------------------------------------------------------
	// Tag values

	public static string valueToString(MyExifTag theTag, int index) {
		// index selects one component of a multi-valued tag. Several branches below treat
		// component 0, component 1 and later components differently.
		MyExifGroup group = theTag.owner.exifGroup;
		int tag = theTag.exifTag;

		// Every path in this block returns, so Equipment tags never reach the main-group tables
		// further down.
		if (group == MyExifGroup.OlympusEquipment) {
			// Camera type 2 stored as ASCII is decoded with the main group's 0x0207 code table.
			// The ContainsKey check keeps the lookup valid if that table lacks the key.
			if (tag == 0x0100 && theTag.dataFormat == MyExifType.ascii && kValuesString.ContainsKey(0x0207)) {
				string cameraType = theTag.getValueAscii();
				// A known code gives the camera name followed by storedValueText of the raw code.
				// An unknown code falls through the later checks, and because 0x0100 has no entry
				// in kValuesOlympusEquip, the result is null.
				if (kValuesString[0x0207].ContainsKey(cameraType))
					return kValuesString[0x0207][cameraType] + MyExifTag.storedValueText(cameraType);
			}
			// Lens properties are shown in hex with at least four digits, so 26 becomes "0x001A".
			// This happens for every component, without any table lookup.
			if (tag == 0x020B) {
				int properties = theTag.getValueAsInt32(index);
				return "0x" + properties.ToString("X4");
			}
			// Firmware versions are decoded only when the tag totals exactly 4 bytes, that is, one
			// 32-bit value. Any other size falls to the table lookup, which has no entry for these
			// tags, so the result is null.
			if ((tag == 0x0104 || tag == 0x0204) && theTag.numComponents * theTag.bytesPerComponent == 4) {
				uint version = theTag.getValueAsUInt32(index);
				// The bits above the low 12 become the major part, and the low 12 bits become a
				// three-digit hex minor part. For 0x1234 this gives "1" and "234", so "1.234" is
				// shown, followed by the stored "0x1234".
				return ((version & 0xFFFFF000u) >> 12).ToString("X1") + "." + (version & 0xFFFu).ToString("X3") + MyExifTag.storedValueText("0x" + version.ToString("X4"));
			}
			// Per-component lookup. For lens type 0x0201 this compares a single component against
			// the 24-bit keys; the combined-byte lookup is done in customDescription.
			if (kValuesOlympusEquip.ContainsKey(tag)) {
				int value = theTag.getValueAsInt32(index);
				if (kValuesOlympusEquip[tag].ContainsKey(value))
					return kValuesOlympusEquip[tag][value];
				// An unmatched value is shown as its decimal number followed by " <unknown>", for
				// example "7 <unknown>".
				return value.ToString() + " <unknown>";
			}
			return null;
		}

		// RawDev2 tag 0x0121 is sent through the camera branch so it shares the 0x0529 art-filter
		// names and the component-1 handling below.
		bool rawDevArtFilter = group == MyExifGroup.OlympusRawDev2 && tag == 0x0121;
		if (group == MyExifGroup.OlympusCamera || rawDevArtFilter) {
			int key = tag;
			// Component 1 of focus mode or AI tracking mode uses the synthetic keys 0x10301 and
			// 0x10309, which have their own name tables. Component 0 keeps the plain tag key.
			if (index == 1 && (key == 0x0301 || key == 0x0309))
				key |= 0x10000;
			// Component 0 of magic filter and art filter effect is named from the art-filter
			// table, so value 2 gives "Pop art". Later components of these tags keep their own key
			// and are handled by the index check further down. The RawDev2 tag always uses 0x0529.
			if ((key == 0x052C || key == 0x052F) && index == 0)
				key = 0x0529;
			else if (rawDevArtFilter)
				key = 0x0529;

			// Camera tags without a value table get no text here.
			if (!kValuesOlympusCam.ContainsKey(key))
				return null;

			// The value is read before the flag and index checks, because the flag path consumes
			// it by shifting.
			int value = theTag.getValueAsInt32(index);
			// Zero skips the flag path so that it is looked up directly and maps to "| (none)",
			// "Off" or "(none)" from the table.
			if (value != 0 && (key == 0x10301 || key == 0x0400 || key == 0x050A)) {
				string flags = "";
				// The loop walks the bits from the lowest up and stops at the first bit that has
				// no table entry. For flash mode, value 5 gives "On" at bit 1 and "Red-eye" at bit
				// 4. For focus mode component 1, value 0x11 gives "S-AF" and then "MF" at bit
				// 0x10.
				for (int bit = 1; value != 0 && kValuesOlympusCam[key].ContainsKey(bit); value >>= 1, bit <<= 1) {
					if ((value & 1) != 0) {
						if (flags.Length != 0)
							flags += ", ";
						flags += kValuesOlympusCam[key][bit];
					}
				}
				// The "| " prefix marks the text as the second component of the focus mode tag,
				// matching the "| " style used for other component-1 output in this method.
				if (key == 0x10301)
					return "| " + flags;
				return flags;
			}
			// Only component 0 of these tags has names. Component 1 is shown as the tag's own
			// valueToString output with a "| " prefix, and components 2 and higher return null.
			if (index != 0 && (key == 0x0302 || key == 0x0404 || key == 0x0520 || key == 0x0529 || key == 0x052C || key == 0x052F || key == 0x0537)) {
				if (index == 1)
					return "| " + theTag.valueToString(index, false);
				return null;
			}
			// Any other camera value, or a single component whose key is not a flag table, is
			// looked up directly.
			if (kValuesOlympusCam[key].ContainsKey(value))
				return kValuesOlympusCam[key][value];
			return value.ToString() + " <unknown>";
		}

		// RawDev tags use the tag number as the key. Only 0x010A and 0x010C are flags.
		if (group == MyExifGroup.OlympusRawDev) {
			if (!kValuesOlympusDev.ContainsKey(tag))
				return null;
			int value = theTag.getValueAsInt32(index);
			// Edit-settings flags: value 0x18 skips bits 1, 2 and 4, then takes "Contrast" at bit
			// 8 and "Sharpness" at bit 0x10, giving "Contrast, Sharpness". Zero goes to the direct
			// lookup and gives "(none)".
			if (value != 0 && (tag == 0x010A || tag == 0x010C)) {
				string flags = "";
				for (int bit = 1; value != 0 && kValuesOlympusDev[tag].ContainsKey(bit); value >>= 1, bit <<= 1) {
					if ((value & 1) != 0) {
						if (flags.Length != 0)
							flags += ", ";
						flags += kValuesOlympusDev[tag][bit];
					}
				}
				// Set bits at or beyond the first bit missing from the table are not shown. If
				// every set bit is there, the text is empty.
				return flags;
			}
			if (kValuesOlympusDev[tag].ContainsKey(value))
				return kValuesOlympusDev[tag][value];
			return value.ToString() + " <unknown>";
		}

		// RawDev2 tag 0x0121 never arrives here; it was taken by the camera branch above.
		if (group == MyExifGroup.OlympusRawDev2) {
			if (!kValuesOlympusDev2.ContainsKey(tag))
				return null;
			int value = theTag.getValueAsInt32(index);
			// Only noise reduction is a flag set in RawDev2. For example, value 3 gives "Noise
			// reduction, Noise filter".
			if (value != 0 && tag == 0x010A) {
				string flags = "";
				for (int bit = 1; value != 0 && kValuesOlympusDev2[tag].ContainsKey(bit); value >>= 1, bit <<= 1) {
					if ((value & 1) != 0) {
						if (flags.Length != 0)
							flags += ", ";
						flags += kValuesOlympusDev2[tag][bit];
					}
				}
				return flags;
			}
			if (kValuesOlympusDev2[tag].ContainsKey(value))
				return kValuesOlympusDev2[tag][value];
			return value.ToString() + " <unknown>";
		}

		// ImageProc tags use the tag number as the key. The pair forms of 0x1112 and 0x1900 are
		// read in customDescription.
		if (group == MyExifGroup.OlympusImageProc) {
			if (!kValuesOlympusImg.ContainsKey(tag))
				return null;
			int value = theTag.getValueAsInt32(index);
			// Noise reduction 2 uses the same four flag bits as the camera tag. The loop ends once
			// bit 8 is reached, because that bit has no entry here.
			if (value != 0 && tag == 0x1010) {
				string flags = "";
				for (int bit = 1; value != 0 && kValuesOlympusImg[tag].ContainsKey(bit); value >>= 1, bit <<= 1) {
					if ((value & 1) != 0) {
						if (flags.Length != 0)
							flags += ", ";
						flags += kValuesOlympusImg[tag][bit];
					}
				}
				return flags;
			}
			// Multiple exposure mode names only component 0, so value 3 gives "On (2 frames)".
			// Component 1 is shown as stored with a "| " prefix, and later components return null.
			if (index != 0 && tag == 0x101C) {
				if (index == 1)
					return "| " + theTag.valueToString(index, false);
				return null;
			}
			if (kValuesOlympusImg[tag].ContainsKey(value))
				return kValuesOlympusImg[tag][value];
			return value.ToString() + " <unknown>";
		}

		// Focus-info values are looked up per component. Pair decoding for 0x1201 and 0x1208 and
		// the manual flash text are done in customDescription.
		if (group == MyExifGroup.OlympusFocus) {
			if (!kValuesOlympusFocus.ContainsKey(tag))
				return null;
			int value = theTag.getValueAsInt32(index);
			if (kValuesOlympusFocus[tag].ContainsKey(value))
				return kValuesOlympusFocus[tag][value];
			return value.ToString() + " <unknown>";
		}

		// RawInfo: only the light source tag has names. Value 0x0200 gives "Custom 1-4".
		if (group == MyExifGroup.OlympusRawInfo) {
			if (!kValuesOlympusRaw.ContainsKey(tag))
				return null;
			int value = theTag.getValueAsInt32(index);
			if (kValuesOlympusRaw[tag].ContainsKey(value))
				return kValuesOlympusRaw[tag][value];
			return value.ToString() + " <unknown>";
		}

		// All sub-groups returned above, so from here on only main-group tags remain, and any
		// other group gets null.
		if (group != MyExifGroup.MakerOlympus && group != MyExifGroup.OlympusMainInfo)
			return null;

		// ASCII tags with a string table are handled before the numeric tables, and that string
		// table holds only 0x0207. The whole stored text is used as the key.
		if (theTag.dataFormat == MyExifType.ascii && kValuesString.ContainsKey(tag)) {
			string text = theTag.getValueAscii();
			if (kValuesString[tag].ContainsKey(text)) {
				// A matched camera type is shown as the model name followed by storedValueText of
				// the raw code, so both are visible.
				if (tag == 0x0207)
					return kValuesString[tag][text] + MyExifTag.storedValueText(text);
				return kValuesString[tag][text];
			}
			// An unmatched code is shown as the raw text followed by " <unknown>".
			return text + " <unknown>";
		}
		// Numeric main-group tags are looked up per component. For example, macro 0x0202 with
		// value 2 gives "Super macro".
		if (kValuesOlympus.ContainsKey(tag)) {
			int value = theTag.getValueAsInt32(index);
			if (kValuesOlympus[tag].ContainsKey(value))
				return kValuesOlympus[tag][value];
			return value.ToString() + " <unknown>";
		}
		return null;
	}

	// ------------------------------------------------------------
	// Whole-tag descriptions

	public static string customDescription(MyExifTag theTag) {
		// Gives a single text for a whole tag. Null means this method has no combined form for the
		// tag; every branch returns null when its size test or lookup fails.
		MyExifGroup group = theTag.owner.exifGroup;
		int tag = theTag.exifTag;

		if (group == MyExifGroup.OlympusEquipment) {
			// Lens type must total 6 bytes. The key is built from byte 0 as the high byte, byte 2
			// as the middle byte and byte 3 as the low byte; bytes 1, 4 and 5 are not read. Bytes
			// 00 ?? 01 00 give 0x000100, "Olympus Zuiko Digital ED 50mm F2.0 Macro".
			if (tag == 0x0201 && kValuesOlympusEquip.ContainsKey(tag) && theTag.numComponents * theTag.bytesPerComponent == 6) {
				int lensKey = theTag.rawData[0] << 16 | theTag.rawData[2] << 8 | theTag.rawData[3];
				if (kValuesOlympusEquip[tag].ContainsKey(lensKey))
					return kValuesOlympusEquip[tag][lensKey];
			}
			// Extender also needs 6 bytes. The key is byte 0 followed by byte 2, so bytes 00 ?? 04
			// give 0x0004, the EC-14 teleconverter. An unmatched key returns null.
			if (tag == 0x0301 && kValuesOlympusEquip.ContainsKey(tag) && theTag.numComponents * theTag.bytesPerComponent == 6) {
				int extenderKey = theTag.rawData[0] << 8 | theTag.rawData[2];
				if (kValuesOlympusEquip[tag].ContainsKey(extenderKey))
					return kValuesOlympusEquip[tag][extenderKey];
			}
			return null;
		}

		if (group == MyExifGroup.OlympusCamera) {
			// These camera tags hold three components: current value, minimum and maximum. For
			// example, (1, -2, 2) becomes "1 (min -2, max 2)". Any other component count falls to
			// the checks below.
			if (theTag.numComponents == 3 && (tag == 0x0503 || tag == 0x0505 || tag == 0x0506 || tag == 0x0521 || tag == 0x0523 || tag == 0x0524)) {
				int current = theTag.getValueAsInt32(0);
				int min = theTag.getValueAsInt32(1);
				int max = theTag.getValueAsInt32(2);
				return current.ToString() + " (min " + min.ToString() + ", max " + max.ToString() + ")";
			}
			// Gradation needs 16-bit components, three of them, or four when a trailing mode value
			// is present. The values are read as signed, so a stored 0xFFFF is -1.
			if (tag == 0x050F && theTag.bytesPerComponent == 2 && (theTag.numComponents == 3 || theTag.numComponents == 4)) {
				string gradation;
				int first = theTag.getValueShort(0, false);
				int second = theTag.getValueShort(1, false);
				int third = theTag.getValueShort(2, false);
				// Only these four leading triples have names. Any other triple returns null at
				// once, even when a fourth component exists.
				if (first == -1 && second == -1 && third == 1)
					gradation = "Low Key";
				else if (first == 0 && second == -1 && third == 1)
					gradation = "Normal";
				else if (first == 0 && second == 0 && third == 0)
					gradation = "n/a";
				else if (first == 1 && second == -1 && third == 1)
					gradation = "High Key";
				else
					return null;
				// With three components, only the gradation name is shown.
				if (theTag.numComponents != 4)
					return gradation;
				// Mode 0 and mode 1 have names; any other mode number is appended as is. For
				// example, (0, -1, 1, 1) becomes "Normal | Auto-override".
				int mode = theTag.getValueShort(3, false);
				if (mode == 0)
					return gradation + " | User-selected";
				if (mode == 1)
					return gradation + " | Auto-override";
				return gradation + " | " + mode.ToString();
			}
			// Noise filter is three signed 16-bit values. A triple that matches none of the
			// patterns falls through the later tag tests, none of which can match 0x0527, and ends
			// at the camera branch's null.
			if (tag == 0x0527 && theTag.numComponents == 3 && theTag.bytesPerComponent == 2) {
				int first = theTag.getValueShort(0, false);
				int second = theTag.getValueShort(1, false);
				int third = theTag.getValueShort(2, false);
				if (first == -1 && second == -2 && third == 1)
					return "Low";
				if (first == -2 && second == -2 && third == 1)
					return "Off";
				if (first == 0 && second == -2 && third == 1)
					return "Standard";
				if (first == 0 && second == 0 && third == 0)
					return "n/a";
				if (first == 1 && second == -2 && third == 1)
					return "High";
			}
			// Picture mode effect uses the same three-value shape as noise filter, but its middle
			// value is -1 rather than -2.
			if (tag == 0x052D && theTag.numComponents == 3 && theTag.bytesPerComponent == 2) {
				int first = theTag.getValueShort(0, false);
				int second = theTag.getValueShort(1, false);
				int third = theTag.getValueShort(2, false);
				if (first == -1 && second == -1 && third == 1)
					return "Low";
				if (first == 0 && second == -1 && third == 1)
					return "Standard";
				if (first == 0 && second == 0 && third == 0)
					return "n/a";
				if (first == 1 && second == -1 && third == 1)
					return "High";
			}
			// Tone level is 28 signed shorts, read as seven groups of four. Each group starts a
			// new line, including the first, so the text begins with a line break.
			if (tag == 0x052E && theTag.numComponents == 28 && theTag.bytesPerComponent == 2) {
				string levels = "";
				for (int i = 0; i < 28; i++) {
					int level = theTag.getValueShort(i, false);
					if (i % 4 == 0) {
						levels += "\n";
						// The group's first value is either one of three marker numbers naming the
						// tone range or a plain number. A group (-31999, 0, -7, 7) prints as
						// "Highlights; 0; -7; 7".
						if (level == -31999)
							levels += "Highlights";
						else if (level == -31998)
							levels += "Shadows";
						else if (level == -31997)
							levels += "Midtones";
						else
							levels += level.ToString();
					} else {
						// The other three values of each group are appended after "; " on the same
						// line.
						levels = levels + "; " + level.ToString();
					}
				}
				return levels;
			}
			// Stacked image holds two components: a type and a count.
			if (tag == 0x0804 && theTag.numComponents == 2 && kValuesOlympusCam.ContainsKey(tag)) {
				int stackType = theTag.getValueAsInt32(0);
				int stackCount = theTag.getValueAsInt32(1);
				// Types 1, 4 and 9 carry an image count: their key ignores the count and the
				// name's "*" is filled in.
				bool withImageCount = stackType == 1 || stackType == 4 || stackType == 9;
				// For (9, 15), the key is 0x0900 and the text is "Focus-stacked (15 images)". For
				// (3, 8), the count joins the key as 0x0308, "ND8 (3EV)". For (0, 0), the key is
				// 0x0000, "No".
				int stackKey = stackType << 8 | (withImageCount ? 0 : stackCount);
				if (kValuesOlympusCam[tag].ContainsKey(stackKey)) {
					if (withImageCount)
						return kValuesOlympusCam[tag][stackKey].Replace("*", stackCount.ToString());
					return kValuesOlympusCam[tag][stackKey];
				}
			}
			return null;
		}

		if (group == MyExifGroup.OlympusImageProc) {
			// Aspect ratio and keystone compensation combine two components as first<<8 | second.
			// For example, aspect (3, 3) gives 0x0303, "16:9", and keystone (0, 1) gives 0x0001,
			// "On".
			if ((tag == 0x1112 || tag == 0x1900) && theTag.numComponents == 2 && kValuesOlympusImg.ContainsKey(tag)) {
				int high = theTag.getValueAsInt32(0);
				int low = theTag.getValueAsInt32(1);
				int pairKey = high << 8 | low;
				if (kValuesOlympusImg[tag].ContainsKey(pairKey))
					return kValuesOlympusImg[tag][pairKey];
			}
			return null;
		}

		if (group == MyExifGroup.OlympusFocus) {
			// External and internal flash pairs use the same first<<8 | second key, so an internal
			// flash pair of (1, 0) gives 0x0100, "On".
			if ((tag == 0x1201 || tag == 0x1208) && theTag.numComponents == 2 && kValuesOlympusFocus.ContainsKey(tag)) {
				int high = theTag.getValueAsInt32(0);
				int low = theTag.getValueAsInt32(1);
				int pairKey = high << 8 | low;
				if (kValuesOlympusFocus[tag].ContainsKey(pairKey))
					return kValuesOlympusFocus[tag][pairKey];
			}
			// Manual flash takes one or two components. 0 gives "Off". 1 gives "On", and with a
			// second component of 4 it gives "On (1/4 strength)". Other first values return null.
			if (tag == 0x1209 && theTag.numComponents <= 2) {
				int manualFlash = theTag.getValueAsInt32(0);
				if (manualFlash == 0)
					return "Off";
				if (manualFlash == 1) {
					string text = "On";
					if (theTag.numComponents == 2) {
						manualFlash = theTag.getValueAsInt32(1);
						text = text + " (1/" + manualFlash.ToString() + " strength)";
					}
					return text;
				}
			}
			return null;
		}

		if (group == MyExifGroup.OlympusRawInfo) {
			// YCbCr coefficients need 12 bytes: six unsigned shorts read as three numerator and
			// denominator pairs. For example, 299/1000 prints "0.299". Each ratio is formatted
			// with the current culture's default double format.
			if (tag == 0x0601 && theTag.numComponents * theTag.bytesPerComponent == 12) {
				return ((double)theTag.getValueUShort(0, false) / (double)theTag.getValueUShort(1, false)).ToString() + " "
					+ ((double)theTag.getValueUShort(2, false) / (double)theTag.getValueUShort(3, false)).ToString() + " "
					+ ((double)theTag.getValueUShort(4, false) / (double)theTag.getValueUShort(5, false)).ToString();
			}
			return null;
		}

		// Only the main group remains, so any group not handled above gets null.
		if (group != MyExifGroup.MakerOlympus && group != MyExifGroup.OlympusMainInfo)
			return null;

		// Red and blue balance are divided by 256, so 512 shows "2". The stored text lists both
		// the raw value and the second component, for example "512 256".
		if ((tag == 0x1017 || tag == 0x1018) && theTag.numComponents == 2) {
			int balance = theTag.getValueAsInt32(0);
			int scale = theTag.getValueAsInt32(1);
			return (balance / 256d).ToString() + MyExifTag.storedValueText(balance.ToString() + " " + scale.ToString());
		}
		// For Pentax makes, 0x2050 is shown as a size. For example, 2 bytes per component times
		// 100 components gives "<binary data> 200 bytes". This test must stay ahead of the
		// "<metadata>" check, which also lists 0x2050.
		if (tag == 0x2050 && theTag.owner.cameraMake.ToLower().Contains("pentax")) {
			int byteCount = theTag.bytesPerComponent * theTag.numComponents;
			return "<binary data> " + byteCount.ToString() + " bytes";
		}
		// These main-group tags are shown as a "<metadata>" marker instead of a value.
		if (tag == 0x2010 || tag == 0x2020 || tag == 0x2030 || tag == 0x2031 || tag == 0x2040 || tag == 0x2050 || tag == 0x3000 || tag == 0x4000)
			return "<metadata>";
		// White balance mode with two components is combined as first<<8 | second. (1, 0) gives
		// 0x0100, "Auto", and (2, 2) gives 0x0202, "3000 Kelvin". An unmatched pair falls through
		// to the final null.
		if (tag == 0x1015 && theTag.numComponents == 2 && kValuesOlympus.ContainsKey(tag)) {
			int high = theTag.getValueAsInt32(0);
			int low = theTag.getValueAsInt32(1);
			int pairKey = high << 8 | low;
			if (kValuesOlympus[tag].ContainsKey(pairKey))
				return kValuesOlympus[tag][pairKey];
		}
		// Special mode holds shooting mode, sequence number and panorama direction as three
		// components, printed on three lines. For example, (3, 2, 1) gives "Shooting mode:
		// Panorama", "Sequence number: 2" and "Panorama direction: Left-right".
		if (tag == 0x0200 && theTag.numComponents == 3) {
			int shootingMode = theTag.getValueAsInt32(0);
			int sequence = theTag.getValueAsInt32(1);
			int direction = theTag.getValueAsInt32(2);
			string text = "Shooting mode: ";
			switch (shootingMode) {
			case 0:
				text += "Normal";
				break;
			case 2:
				text += "Fast";
				break;
			case 3:
				text += "Panorama";
				break;
			default:
				// Shooting modes not listed, such as 1, are printed as the number followed by "
				// <unknown>", and the lines after it still follow.
				text = text + shootingMode.ToString() + " <unknown>";
				break;
			}
			text += "\nSequence number: ";
			text += sequence.ToString();
			text += "\nPanorama direction: ";
			switch (direction) {
			case 0:
				text += "(none)";
				break;
			case 1:
				text += "Left-right";
				break;
			case 2:
				text += "Right-left";
				break;
			case 3:
				text += "Bottom-top";
				break;
			case 4:
				text += "Top-bottom";
				break;
			default:
				// Unlisted directions are printed the same way, for example "5 <unknown>".
				text = text + direction.ToString() + " <unknown>";
				break;
			}
			return text;
		}
		return null;
	}
}
}
