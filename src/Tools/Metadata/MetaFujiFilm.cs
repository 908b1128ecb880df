/*
 * Turns FujiFilm maker-note tags into readable text. A label table maps tag numbers to names, a
 * value table maps the raw numbers of enumerated tags to descriptions, and tag-specific routines
 * unpack packed fields into multi-line text. All three public methods first check that the tag's
 * owner is in the MakerFujiFilm group and return null otherwise, so they can be called for any
 * tag. labelToString and valueToString read the two static tables, which are filled once at type
 * initialization and not changed here. customDescription decodes bit fields and component lists,
 * and reuses the value table for the image stabilization tag. A null result means no Fuji-specific
 * text exists for that tag.
 */
using System;
using System.Collections.Generic;
using Rendering.Platform;




namespace Tools.Metadata
	{


	/// <summary>
	/// Holds no state apart from the two read-only lookup tables, so its methods can be called in
	/// any order and from any tag.
	/// </summary>
	public static class MetaFujiFilm
		{


		/// <summary>
		/// Maps a maker-note tag number to its display label; any tag number not listed here gets a
		/// null label from labelToString.
		/// </summary>
		static Dictionary<int, string> kLabelsFujiFilm = new Dictionary<int, string>()
			{
			{  0, "Version" },
			{  0x10, "Internal serial number" },
			{  0x1000, "Quality" },
			{  0x1001, "Sharpness" },
			{  0x1002, "White balance" },
			{  0x1003, "Saturation" },
			{  0x1004, "Contrast" },
			{  0x1005, "Color temperature" },
			{  0x1006, "Contrast" },
			{  0x100a, "White balance fine tune" },
			{  0x100b, "Noise reduction" },
			{  0x100e, "Noise reduction " },
			{  0x100f, "Clarity" },
			{  0x1010, "Fuji flash mode" },
			{  0x1011, "Flash exposure comp" },
			{  0x1020, "Macro" },
			{  0x1021, "Focus mode" },
			{  0x1022, "AF mode" },
			{  0x1023, "Focus pixel" },
			{  0x102b, "Priority settings" },
			{  0x102d, "Focus settings" },
			{  0x102e, "AFC settings" },
			{  0x1030, "Slow sync" },
			{  0x1031, "Picture mode" },
			{  0x1032, "Exposure count" },
			{  0x1033, "EXR auto" },
			{  0x1034, "EXR mode" },
			{  0x1040, "Shadow tone" },
			{  0x1041, "Highlight tone" },
			{  0x1044, "Digital zoom" },
			{  0x1045, "Lens modulation optimizer" },
			{  0x1047, "Grain effect roughness" },
			{  0x1048, "Color chrome effect" },
			{  0x1049, "BW adjustment" },
			{  0x104b, "BW magenta green" },
			{  0x104c, "Grain effect size" },
			{  0x104d, "Crop mode" },
			{  0x104e, "Color chrome FX blue" },
			{  0x1050, "Shutter type" },
			{  0x1100, "Auto bracketing" },
			{  0x1101, "Sequence number" },
			{  0x1103, "Drive settings" },
			{  0x1105, "Pixel shift shots" },
			{  0x1106, "Pixel shift offset" },
			{  0x1153, "Panorama angle" },
			{  0x1154, "Panorama direction" },
			{  0x1201, "Advanced filter" },
			{  0x1210, "Color mode" },
			{  0x1300, "Blur warning" },
			{  0x1301, "Focus warning" },
			{  0x1302, "Exposure warning" },
			{  0x1304, "GE image size" },
			{  0x1400, "Dynamic range" },
			{  0x1401, "Film mode" },
			{  0x1402, "Dynamic range setting" },
			{  0x1403, "Development dynamic range" },
			{  0x1404, "Min focal length" },
			{  0x1405, "Max focal length" },
			{  0x1406, "Max aperture at min focal" },
			{  0x1407, "Max aperture at max focal" },
			{  0x140b, "Auto dynamic range" },
			{  0x1422, "Image stabilization" },
			{  0x1425, "Scene recognition" },
			{  0x1431, "Rating" },
			{  0x1436, "Image generation" },
			{  0x1438, "Image count" },
			{  0x1443, "D-range priority" },
			{  0x1444, "D-range priority auto" },
			{  0x1445, "D-range priority fixed" },
			{  0x1446, "Flicker reduction" },
			{  0x1447, "Fuji model" },
			{  0x1448, "Fuji model 2" },
			{  0x144d, "Roll angle" },
			{  0x3803, "Video recording mode" },
			{  0x3804, "Peripheral lighting" },
			{  0x3806, "Video compression" },
			{  0x3820, "Frame rate" },
			{  0x3821, "Frame width" },
			{  0x3822, "Frame height" },
			{  0x3824, "Full HD high-speed rec" },
			{  0x4005, "Face element selected" },
			{  0x4100, "Faces detected" },
			{  0x4103, "Face positions" },
			{  0x4200, "Num face elements" },
			{  0x4201, "Face element types" },
			{  0x4203, "Face element positions" },
			{  0x4282, "Face rec info" },
			{  0x8000, "File source" },
			{  0x8002, "Order number" },
			{  0x8003, "Frame number" },
			{  0xB211, "Parallax" },
			};


		/// <summary>
		/// Keyed first by tag number, then by the raw value read from the tag. A tag without an
		/// inner map gets no enumerated text from valueToString. The inner maps with negative keys
		/// (0x100f, 0x1040, 0x1041) only match when getValueAsInt32 returns the negative number
		/// itself. Key 0x11422 is the image stabilization tag with bit 0x10000 set;
		/// customDescription uses it to look up the second component of that tag in the same
		/// dictionary.
		/// </summary>
		static Dictionary<int, Dictionary<int, string>> kValuesFujiFilm = new Dictionary<int, Dictionary<int, string>>()
			{
			{ 0x1001, new Dictionary<int, string>()
				{
				{  0, "-4 (softest)" },
				{  1, "-3 (very soft)" },
				{  2, "-2 (soft)" },
				{  3, "0 (normal)" },
				{  4, "+2 (hard)" },
				{  5, "+3 (very hard)" },
				{  6, "+4 (hardest)" },
				{  0x82, "-1 (medium soft)" },
				{  0x84, "+1 (medium hard)" },
				{  0x8000, "Film simulation" },
				{  0xffff, "n/a" },
				} },
				{ 0x1002, new Dictionary<int, string>()
				{
				{  0, "Auto" },
				{  1, "Auto (white priority)" },
				{  2, "Auto (ambiance priority)" },
				{  0x100, "Daylight" },
				{  0x200, "Cloudy" },
				{  0x300, "Daylight fluorescent" },
				{  0x301, "Day white fluorescent" },
				{  0x302, "White fluorescent" },
				{  0x303, "Warm white fluorescent" },
				{  0x304, "Living room warm white fluorescent" },
				{  0x400, "Incandescent" },
				{  0x500, "Flash" },
				{  0x600, "Underwater" },
				{  0xf00, "Custom" },
				{  0xf01, "Custom 2" },
				{  0xf02, "Custom 3" },
				{  0xf03, "Custom 4" },
				{  0xf04, "Custom 5" },
				{  0xff0, "Kelvin" },
				} },
				{ 0x1003, new Dictionary<int, string>()
				{
				{  0x0000, "0 (normal)" },
				{  0x80, "+1 (medium high)" },
				{  0xc0, "+3 (very high)" },
				{  0xe0, "+4 (highest)" },
				{  0x100, "+2 (high)" },
				{  0x180, "-1 (medium low)" },
				{  0x200, "Low" },
				{  0x300, "None (B&W)" },
				{  0x301, "B&W red filter" },
				{  0x302, "B&W yellow filter" },
				{  0x303, "B&W green filter" },
				{  0x310, "B&W sepia" },
				{  0x400, "-2 (low)" },
				{  0x4c0, "-3 (very low)" },
				{  0x4e0, "-4 (lowest)" },
				{  0x500, "Acros" },
				{  0x501, "Acros red filter" },
				{  0x502, "Acros yellow filter" },
				{  0x503, "Acros green filter" },
				{  0x8000, "Film simulation" },
				} },
				{ 0x1004, new Dictionary<int, string>()
				{
				{  0x0000, "Normal" },
				{  0x80, "Medium high" },
				{  0x100, "High" },
				{  0x180, "Medium low" },
				{  0x200, "Low" },
				{  0x8000, "Film simulation" },
				} },
				{ 0x1006, new Dictionary<int, string>()
				{
				{  0x0000, "Normal" },
				{  0x100, "High" },
				{  0x300, "Low" },
				} },
				{ 0x100b, new Dictionary<int, string>()
				{
				{  0x40, "Low" },
				{  0x80, "Normal" },
				{  0x100, "n/a" },
				} },
				{ 0x100e, new Dictionary<int, string>()
				{
				{  0x0000, "0 (normal)" },
				{  0x100, "+2 (strong)" },
				{  0x180, "+1 (medium strong)" },
				{  0x1c0, "+3 (very strong)" },
				{  0x1e0, "+4 (strongest)" },
				{  0x200, "-2 (weak)" },
				{  0x280, "-1 (medium weak)" },
				{  0x2c0, "-3 (very weak)" },
				{  0x2e0, "-4 (weakest)" },
				} },
				{ 0x100f, new Dictionary<int, string>()
				{
				{  -5000, "-5" },
				{  -4000, "-4" },
				{  -3000, "-3" },
				{  -2000, "-2" },
				{  -1000, "-1" },
				{  0, "0" },
				{  1000, "1" },
				{  2000, "2" },
				{  3000, "3" },
				{  4000, "4" },
				{  5000, "5" },
				} },
				{ 0x1010, new Dictionary<int, string>()
				{
				{  0, "Auto" },
				{  1, "On" },
				{  2, "Off" },
				{  3, "Red-eye reduction" },
				{  4, "External" },
				{  0x10, "Commander" },
				{  0x8000, "Not attached" },
				{  0x8120, "TTL" },
				{  0x8320, "TTL auto - did not fire" },
				{  0x9840, "Manual" },
				{  0x9860, "Flash commander" },
				{  0x9880, "Multi-flash" },
				{  0xa920, "1st curtain (front)" },
				{  0xaa20, "TTL slow - 1st curtain (front)" },
				{  0xab20, "TTL auto - 1st curtain (front)" },
				{  0xad20, "TTL - red-eye flash - 1st curtain (front)" },
				{  0xae20, "TTL slow - red-eye flash - 1st curtain (front)" },
				{  0xaf20, "TTL auto - red-eye flash - 1st curtain (front)" },
				{  0xc920, "2nd curtain (rear)" },
				{  0xca20, "TTL slow - 2nd curtain (rear)" },
				{  0xcb20, "TTL auto - 2nd curtain (rear)" },
				{  0xcd20, "TTL - red-eye flash - 2nd curtain (rear)" },
				{  0xce20, "TTL slow - Red-eye flash - 2nd curtain (rear)" },
				{  0xcf20, "TTL auto - Red-eye flash - 2nd curtain (rear)" },
				{  0xe920, "High speed sync (HSS)" },
				} },
				{ 0x1020, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  1, "On" },
				} },
				{ 0x1021, new Dictionary<int, string>()
				{
				{  0, "Auto" },
				{  1, "Manual" },
				{  ushort.MaxValue, "Movie" }, // 0xffff
				} },
				{ 0x1022, new Dictionary<int, string>()
				{
				{  0, "No" },
				{  1, "Single point" },
				{  0x100, "Zone" },
				{  0x200, "Wide / Tracking" },
				} },
				{ 0x1030, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  1, "On" },
				} },
				{ 0x1031, new Dictionary<int, string>()
				{
				{  0, "Auto" },
				{  1, "Portrait" },
				{  2, "Landscape" },
				{  3, "Macro" },
				{  4, "Sports" },
				{  5, "Night scene" },
				{  6, "Program AE" },
				{  7, "Natural light" },
				{  8, "Anti-blur" },
				{  9, "Beach & snow" },
				{  10, "Sunset" },
				{  11, "Museum" },
				{  12, "Party" },
				{  13, "Flower" },
				{  14, "Text" },
				{  15, "Natural light & flash" },
				{  16, "Beach" },
				{  17, "Snow" },
				{  18, "Fireworks" },
				{  19, "Underwater" },
				{  20, "Portrait with skin correction" },
				{  22, "Panorama" },
				{  23, "Night (tripod)" },
				{  24, "Pro low-light" },
				{  25, "Pro focus" },
				{  26, "Portrait 2" },
				{  27, "Dog face detection" },
				{  28, "Cat face detection" },
				{  0x30, "HDR" },
				{  0x40, "Advanced filter" },
				{  0x100, "Aperture-priority AE" },
				{  0x200, "Shutter speed priority AE" },
				{  0x300, "Manual" },
				} },
				{ 0x1033, new Dictionary<int, string>()
				{
				{  0, "Auto" },
				{  1, "Manual" },
				} },
				{ 0x1034, new Dictionary<int, string>()
				{
				{  0x100, "HR (high resolution)" },
				{  0x200, "SN (signal to noise priority)" },
				{  0x300, "DR (dynamic range priority" },
				} },
				{ 0x1040, new Dictionary<int, string>()
				{
				{  -64, "+4 (hardest)" },
				{  -48, "+3 (very hard)" },
				{  -32, "+2 (hard)" },
				{  -16, "+1 (medium hard)" },
				{  0x00, "0 (normal)" },
				{  0x10, "-1 (medium soft)" },
				{  0x20, "-2 (soft)" },
				} },
				{ 0x1041, new Dictionary<int, string>()
				{
				{  -64, "+4 (hardest)" },
				{  -48, "+3 (very hard)" },
				{  -32, "+2 (hard)" },
				{  -16, "+1 (medium hard)" },
				{  0x00, "0 (normal)" },
				{  0x10, "-1 (medium soft)" },
				{  0x20, "-2 (soft)" },
				} },
				{ 0x1045, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  1, "On" },
				} },
				{ 0x1047, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  0x20, "Weak" },
				{  0x40, "Strong" },
				} },
				{ 0x1048, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  0x20, "Weak" },
				{  0x40, "Strong" },
				} },
				{ 0x104c, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  0x20, "Small" },
				{  0x40, "Large" },
				} },
				{ 0x104d, new Dictionary<int, string>()
				{
				{  0, "n/a" },
				{  1, "Full-frame on GFX" },
				{  2, "Sports finder mode" },
				{  4, "Electronic shutter 1.25x crop" },
				} },
				{ 0x104e, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  0x20, "Weak" },
				{  0x40, "Strong" },
				} },
				{ 0x1050, new Dictionary<int, string>()
				{
				{  0, "Mechanical" },
				{  1, "Electronic" },
				{  2, "Electronic (long shutter speed)" },
				{  3, "Electronic front curtain" },
				} },
				{ 0x1100, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  1, "On" },
				{  2, "No flash & flash" },
				{  6, "Pixel Shift" },
				} },
				{ 0x1154, new Dictionary<int, string>()
				{
				{  1, "Right" },
				{  2, "Up" },
				{  3, "Left" },
				{  4, "Down" },
				} },
				{ 0x1201, new Dictionary<int, string>()
				{
				{  0x010000, "Pop color" },
				{  0x020000, "Hi key" },
				{  0x030000, "Toy camera" },
				{  0x040000, "Miniature" },
				{  0x050000, "Dynamic tone" },
				{  0x060001, "Partial color red" },
				{  0x060002, "Partial color yellow" },
				{  0x060003, "Partial color green" },
				{  0x060004, "Partial color blue" },
				{  0x060005, "Partial color orange" },
				{  0x060006, "Partial color purple" },
				{  0x070000, "Soft focus" },
				{  0x090000, "Low key" },
				} },
				{ 0x1210, new Dictionary<int, string>()
				{
				{  0, "Standard" },
				{  0x10, "Chrome" },
				{  0x30, "B&W" },
				} },
				{ 0x1300, new Dictionary<int, string>()
				{
				{  0, "None" },
				{  1, "Blur Warning" },
				} },
				{ 0x1301, new Dictionary<int, string>()
				{
				{  0, "Good" },
				{  1, "Out of focus" },
				} },
				{ 0x1302, new Dictionary<int, string>()
				{
				{  0, "Good" },
				{  1, "Bad exposure" },
				} },
				{ 0x1400, new Dictionary<int, string>()
				{
				{  1, "Standard" },
				{  3, "Wide" },
				} },
				{ 0x1401, new Dictionary<int, string>()
				{
				{  0x000, "F0 / Standard (Provia)" },
				{  0x100, "F1 / Studio portrait" },
				{  0x110, "F1a / Studio portrait enhanced saturation" },
				{  0x120, "F1b / Studio portrait smooth skin tone (Astia)" },
				{  0x130, "F1c / Studio portrait increased sharpness" },
				{  0x200, "F2 / Fujichrome (Velvia)" },
				{  0x300, "F3 / Studio portrait ex" },
				{  0x400, "F4 / Velvia" },
				{  0x500, "Pro neg. std" },
				{  0x501, "Pro neg. hi" },
				{  0x600, "Classic chrome" },
				{  0x700, "Eterna" },
				{  0x800, "Classic negative" },
				{  0x900, "Bleach bypass" },
				{  0xa00, "Nostalgic neg" },
				} },
				{ 0x1402, new Dictionary<int, string>()
				{
				{  0, "Auto" },
				{  1, "Manual" },
				{  0x100, "Standard (100%)" },
				{  0x200, "Wide 1 (230%)" },
				{  0x201, "Wide 2 (400%)" },
				{  0x8000, "Film simulation" },
				} },
				{ 0x1422, new Dictionary<int, string>()
				{
				{  0x00, "None" },
				{  0x01, "Optical" },
				{  0x02, "Sensor-shift" },
				{  0x03, "OIS Lens" },
				{  0x102, "IBIS/OIS + DIS" },
				{  0x200, "Digital" },
				} },
				{ 0x11422, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  1, "On (mode 1, continuous)" },
				{  2, "On (mode 2, shooting only)" },
				} },
				{ 0x1425, new Dictionary<int, string>()
				{
				{  0x0000, "Unrecognized" },
				{  0x100, "Portrait image" },
				{  0x103, "Night portrait" },
				{  0x105, "Backlit portrait" },
				{  0x200, "Landscape image" },
				{  0x300, "Night scene" },
				{  0x400, "Macro" },
				} },
				{ 0x1436, new Dictionary<int, string>()
				{
				{  0x00, "Original image" },
				{  0x01, "Re-developed from RAW" },
				} },
				{ 0x1443, new Dictionary<int, string>()
				{
				{  0x00, "Auto" },
				{  0x01, "Fixed" },
				} },
				{ 0x1444, new Dictionary<int, string>()
				{
				{  0x01, "Weak" },
				{  0x02, "Strong" },
				{  0x03, "Plus" },
				} },
				{ 0x1445, new Dictionary<int, string>()
				{
				{  0x01, "Weak" },
				{  0x02, "Strong" },
				} },
				{ 0x3803, new Dictionary<int, string>()
				{
				{  0x00, "Normal" },
				{  0x10, "F-log" },
				{  0x20, "HLG" },
				{  0x30, "F-log 2" },
				} },
				{ 0x3804, new Dictionary<int, string>()
				{
				{  0, "Off" },
				{  1, "On" },
				} },
				{ 0x3806, new Dictionary<int, string>()
				{
				{  0x1, "Long GOP" },
				{  0x2, "All-Intra" },
				} },
				{ 0x3824, new Dictionary<int, string>()
				{
				{  1, "Off" },
				{  2, "On" },
				} },
				{ 0x4201, new Dictionary<int, string>()
				{
				{  1, "Face" },
				{  2, "Left eye" },
				{  3, "Right eye" },
				{  7, "Body" },
				{  8, "Head" },
				{  11, "Bike" },
				{  12, "Body of car" },
				{  13, "Front of car" },
				{  14, "Animal body" },
				{  15, "Animal head" },
				{  16, "Animal face" },
				{  17, "Animal left eye" },
				{  18, "Animal right eye" },
				{  19, "Bird body" },
				{  20, "Bird head" },
				{  21, "Bird left eye" },
				{  22, "Bird right eye" },
				{  23, "Aircraft body" },
				{  25, "Aircraft cockpit" },
				{  26, "Train front" },
				{  27, "Train cockpit" },
				} },
			};


		/// <summary>
		/// Returns the Fuji label for a tag, or null when the group differs or the number is not in
		/// kLabelsFujiFilm. Tag 0x1304 is labelled only when the model string contains "GE";
		/// String.Contains is case-sensitive, so "ge" does not match.
		/// </summary>
		public static string labelToString( MyExifTag theTag )
			{
			if ( theTag.owner.exifGroup == MyExifGroup.MakerFujiFilm )
				{
				// the camera is not a GE, so the tag is not a GE image size
				if ( theTag.exifTag == 0x1304 && !theTag.owner.cameraModel.Contains( "GE" ) )
					return null;

				// now let's see whether the tag is known in our label dictionary
				if ( kLabelsFujiFilm.ContainsKey( theTag.exifTag ) )
					return kLabelsFujiFilm[ theTag.exifTag ];
				}

			return null;
			}


		/// <summary>
		/// Converts one component of an enumerated tag to text, with index choosing the component.
		/// A listed value returns its table text, an unlisted value returns the number followed by
		/// " &lt;unknown&gt;" (for example, 0x1020 with value 5 gives "5 &lt;unknown&gt;"), and a
		/// tag with no inner map returns null.
		/// </summary>
		public static string valueToString( MyExifTag theTag, int index )
			{
			if ( theTag.owner.exifGroup != MyExifGroup.MakerFujiFilm )
				return null;

			if ( kValuesFujiFilm.ContainsKey( theTag.exifTag ) )
				{
				// The value is read only after the tag is known to have a table, so tags without a
				// table are never read here.
				int val = theTag.getValueAsInt32( index );
				// The special cases below only run for values that are in the table; an unlisted
				// 0x4201 value at a later index gets no "| " prefix.
				if ( kValuesFujiFilm[ theTag.exifTag ].ContainsKey( val ) )
					{
					// check if the tag is AutoBracketing and the camera is XT3 in pre-shoot mode
					if ( theTag.exifTag == 0x1100 && val == 2 && theTag.owner.Equals( "X-T3" ) )
						return "Pre-shot";

					// check if the tag is FaceElementTypes to mark the following entries of the list
					if ( theTag.exifTag == 0x4201 && index != 0 )
						return "| " + kValuesFujiFilm[ theTag.exifTag ][ val ];

					// other tags
					return kValuesFujiFilm[ theTag.exifTag ][ val ];
					}

				// unlisted values
				return val.ToString() + " <unknown>";
				}

			// Tags without a value table give null here rather than their raw number.
			return null;
			}


		/// <summary>
		/// Builds multi-line or composite text for tags whose raw value packs several fields, or
		/// whose components need joining. Each branch requires a minimum component count or byte
		/// size before reading. A tag that fails its check falls through to the final null, as does
		/// any tag with no branch.
		/// </summary>
		public static string customDescription( MyExifTag theTag )
			{
			if ( theTag.owner.exifGroup != MyExifGroup.MakerFujiFilm )
				return null;

			// Internal serial numbers
			if ( theTag.exifTag == 0x10 )
				{
				// The serial text is expected to be exactly 47 characters; any other length falls
				// through to the other checks, none of which match tag 0x10, so the result is
				// null.
				string txt = theTag.valueToString( 0 );
				if ( txt.Length == 47 )
					{
					// The first 17 characters are copied as they stand.
					string isn = txt.Substring( 0, 17 );

					// Characters 17 to 28 are six two-digit hex pairs, and each pair becomes one
					// character; for example "4A" parses to 74 and is appended as 'J'.
					for ( int ictr = 0; ictr < 6; ictr++ )
						isn += (char)Convert.ToInt32( txt.Substring( 17 + ictr * 2, 2 ), 16 );

					// Characters 29 to 34 are emitted as " 20" plus two characters, then "-" plus
					// two, then "-" plus two.
					isn += " 20" + txt.Substring( 29, 2 );
					isn += "-" + txt.Substring( 31, 2 );
					isn += "-" + txt.Substring( 33, 2 );
					// The last 12 characters (35 to 46) follow after a space, so the output is
					// also 47 characters long: 17 + 6 + 5 + 3 + 3 + 13.
					isn += " " + txt.Substring( 35, 12 );

					return isn;
					}
				}

			// White balance fine tune custom description
			if ( theTag.exifTag == 0x100a && theTag.numComponents == 2 )
				{
				// Only the two-component form is decoded; any other count returns null.
				int red = (int)theTag.getValueAsInt32( 0 );
				int blue = (int)theTag.getValueAsInt32( 1 );
				// Zero and positive numbers get an explicit "+", so -20 and 40 produce "Red -20,
				// Blue +40".
				return "Red " + ( red >= 0 ? "+" : "" ) + red.ToString() + ", Blue " + ( blue >= 0 ? "+" : "" ) + blue.ToString();
				}

			// ContinuousTakingPriority
			if ( theTag.exifTag == 0x102b && theTag.bytesPerComponent * theTag.numComponents >= 2 )
				{
				// int8u[2]
				int prioNib = (int)theTag.getValueUShort( 0 );
				// The low nibble is the AF-S priority and the next nibble the AF-C priority; bits
				// above 0xff are ignored. For example 0x21 gives AF-S "Release" and AF-C "Focus",
				// and a nibble other than 1 or 2 is printed as its number.
				int prio1 = ( prioNib & 0x0f );
				int prio2 = ( prioNib & 0xf0 ) >> 4;
				return "AF-S priority: " + ( prio1 == 2 ? "Focus" : prio1 == 1 ? "Release" : prio1.ToString() ) + "\n" + "AF-C priority: " + ( prio2 == 2 ? "Focus" : prio2 == 1 ? "Release" : prio2.ToString() );
				}

			// Focus settings
			if ( theTag.exifTag == 0x102d && theTag.bytesPerComponent * theTag.numComponents >= 4 )
				{
				// int32u[2]
				int focusNib = (int)theTag.getValueLong( 0 );
				// Five nibbles are taken from the low 20 bits, lowest first: focus mode, pre-AF,
				// area mode, point size, zone size. For example 0x31102 gives AF-C, Pre-AF Off,
				// Zone, point size 1 and zone size 3.
				int fmode2 = ( focusNib & 0x0f );
				int prefocus = ( focusNib & 0xf0 ) >> 4;
				int areaMode = ( focusNib & 0xf00 ) >> 8;
				int areaPoint = ( focusNib & 0xf000 ) >> 12;
				int areaZone = ( focusNib & 0xf0000 ) >> 16;
				return "Focus mode 2: " + ( fmode2 == 2 ? "AF-C" : fmode2 == 1 ? "AF-S" : fmode2 == 0 ? "AF-M" : fmode2.ToString() ) + "\n" + "Pre-AF: " + ( prefocus == 1 ? "On" : prefocus == 0 ? "Off" : prefocus.ToString() ) + "\n" + "AF area mode: " + ( areaMode == 2 ? "Wide / Tracking" : areaMode == 1 ? "Zone" : areaMode == 0 ? "Single Point" : areaMode.ToString() ) + "\n" +
					"AF area point size: " + ( areaPoint == 0 ? "n/a" : areaPoint.ToString() ) + "\n" + "AF area zone size: " + ( areaZone == 0 ? "n/a" : areaZone.ToString() );
				}

			// AFC settings
			if ( theTag.exifTag == 0x102e && theTag.bytesPerComponent * theTag.numComponents >= 4 )
				{
				// The whole value is compared against the known presets, while its three low
				// nibbles are also shown as separate settings.
				int preset = (int)theTag.getValueLong( 0 ); // int32u[2]
				int tracking = ( preset & 0x0f );           // int8u
				int speed = ( preset & 0xf0 ) >> 4;         // int8u
				int zone = ( preset & 0xf00 ) >> 8;         // int8u
				string txt = "AF-C setting: ";
				// Exact matches name presets 1 to 5; any other value is reported as set 6 with its
				// value in hex, for example 0x0231 gives "Set 6 (custom 0x0231)". The X4 format
				// pads to at least four hex digits.
				if ( preset == 0x0102 )
					txt += "Set 1 (multi-purpose)";
				else if ( preset == 0x0203 )
					txt += "Set 2 (ignore obstacles)";
				else if ( preset == 0x0122 )
					txt += "Set 3 (accelerating subject)";
				else if ( preset == 0x0010 )
					txt += "Set 4 (suddenly appearing subject)";
				else if ( preset == 0x0123 )
					txt += "Set 5 (erratic motion)";
				else
					txt += "Set 6 (custom 0x" + preset.ToString( "X4" ) + ")";
				txt += "\n";
				txt += "AF-C tracking sensitivity: ";
				txt += tracking.ToString();
				txt += "\n";
				txt += "AF-C speed tracking sensitivity: ";
				txt += speed.ToString();
				txt += "\n";
				txt += "AF-C zone area switching: ";
				// For example, preset 0x0122 gives tracking 2, speed 2 and zone 1, which prints as
				// "Auto".
				txt += zone == 2 ? "Center" : zone == 1 ? "Auto" : zone == 0 ? "Front" : zone.ToString();
				return txt;
				}

			// Drive settings
			if ( theTag.exifTag == 0x1103 && theTag.bytesPerComponent * theTag.numComponents >= 4 )
				{
				// first value is byte #1 (lsb)
				int miscDrive = (int)theTag.getValueLong( 0 );
				// The 32-bit value is split into four bytes: drive mode in the lowest byte, two
				// bytes printed as "<unknown>", and the frame rate in the top byte.
				int mode = ( miscDrive & 0xff );
				int miscD1 = ( miscDrive & 0xff00 ) >> 8;
				int miscD2 = ( miscDrive & 0xff0000 ) >> 16;
				// Because right shift on int keeps the sign, the mask after the shift keeps the
				// speed in 0 to 255 even when the top bit is set. For example 0x08000002 gives
				// "Continuous high" at 8 fps, and a speed of 0 prints "n/a".
				int speed = ( miscDrive >> 24 ) & 0xff;
				return "Drive mode: " + ( mode == 2 ? "Continuous high" : mode == 1 ? "Continuous low" : mode == 0 ? "Single" : mode.ToString() ) + "\n" + "<unknown>: " + miscD1.ToString() + "\n" + "<unknown>: " + miscD2.ToString() + "\n" + "Drive speed: " +
					( speed == 0 ? "n/a" : speed.ToString() + " fps" );
				}

			// Image stabilization tag
			if ( theTag.exifTag == 0x1422 && theTag.numComponents >= 3 )
				{
				// The three components are joined with "; ". The first is looked up in the 0x1422
				// table, the second in the 0x11422 table, and the third is always printed as a
				// number; for example 2, 1, 0 gives "Sensor-shift; On (mode 1, continuous); 0".
				int val1 = (int)theTag.getValueAsInt32( 0 );
				int val2 = (int)theTag.getValueAsInt32( 1 );
				int val3 = (int)theTag.getValueAsInt32( 2 );

				string txt = "";

				// A value missing from its table is printed as the bare number, with no "
				// <unknown>" suffix.
				if ( kValuesFujiFilm.ContainsKey( theTag.exifTag ) && kValuesFujiFilm[ theTag.exifTag ].ContainsKey( val1 ) )
					txt += kValuesFujiFilm[ theTag.exifTag ][ val1 ];
				else
					txt += val1.ToString();
				txt += "; ";

				// OR-ing in 0x10000 selects the separate table for the second component, so it
				// does not reuse the first component's meanings.
				if ( kValuesFujiFilm.ContainsKey( theTag.exifTag | 0x10000 ) && kValuesFujiFilm[ theTag.exifTag | 0x10000 ].ContainsKey( val2 ) )
					txt += kValuesFujiFilm[ theTag.exifTag | 0x10000 ][ val2 ];
				else
					txt += val2.ToString();
				txt += "; ";

				txt += val3.ToString();

				return txt;
				}

			// FacePositions and FaceElementPositions tags
			if ( theTag.exifTag == 0x4103 || theTag.exifTag == 0x4203 )
				{
				// Four or fewer components return null; only longer lists are laid out here.
				if ( theTag.numComponents > 4 )
					{
					string txt = "";
					for ( int ictr = 0; ictr < theTag.numComponents; ictr++ )
						{
						// Components are printed four per line and separated by spaces, so eight
						// components give two lines of four values each.
						if ( ictr != 0 && ( ictr % 4 == 0 ) )
							txt += "\n";
						else if ( ictr != 0 )
							txt += " ";

						// Each component's text comes from the tag's own valueToString, not from
						// the Fuji tables.
						txt += theTag.valueToString( ictr );
						}

					return txt;
					}
				}

			// Tags not handled above, or handled ones that fail their size or length checks, get
			// no custom description.
			return null;
			}


		}


	}
