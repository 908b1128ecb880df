/*
 * Supplies readable labels and enumerated value text for Hasselblad maker-note tags. Two static
 * dictionaries keyed by tag number are read by methods that return null for tags outside the
 * MakerHasselblad group or absent from the tables.
 */
using System;
using System.Collections.Generic;
using Rendering.Platform;




namespace Tools.Metadata
	{

	public static class MetaHasselblad
		{

		/// <summary>
		/// Only these five tag numbers get a label; labelToString returns null for any other tag.
		/// </summary>
		static Dictionary<int, string> kLabelsHasselblad = new Dictionary<int, string>()
			{
			{  5, "White-balance setting" },
			{  21, "Camera model" },
			{  40, "Software" },
			{  74, "Shutter mode" },
			{  91, "Drive mode" },
			};

		/// <summary>
		/// Only tags 5, 74 and 91 have value maps; tags 21 and 40 have labels but no map, so
		/// valueToString returns null for them.
		/// </summary>
		static Dictionary<int, Dictionary<int, string>> kValuesHasselblad = new Dictionary<int, Dictionary<int, string>>()
			{
			{  5, new Dictionary<int, string>()
				{
				{  1, "Auto" },
				{  2, "Daylight" },
				{  3, "Tungsten" },
				{  4, "Fluorescent" },
				{  5, "Flash" },
				{  6, "Manual (via manual entry or picker)" },
				{  10, "Cloudy" },
				{  11, "Shade" },
				} },
				{  74, new Dictionary<int, string>()	// Leaf Shutter
					{
					{  0, "Leaf shutter" },
					{  1, "Electronic shutter" },
					} },
				{  91, new Dictionary<int, string>()	// Continuous Drive Mode
					{
					{  0, "Single shot" },
					{  1, "Continuous" },
					{  2, "Self timer" },
					{  3, "Interval" },
					{  4, "Exposure bracketing" },
					{  5, "Focus bracketing" },
					} },
			};


		public static string labelToString( MyExifTag theTag )
			{
			if ( theTag.owner.exifGroup == MyExifGroup.MakerHasselblad )
				{
				if ( kLabelsHasselblad.ContainsKey( theTag.exifTag ) )
					return kLabelsHasselblad[ theTag.exifTag ];
				}

			return null;
			}


		/// <summary>
		/// An unlisted raw value of a mapped tag comes back as the number plus " &lt;unknown&gt;";
		/// for example tag 91 with value 7 gives "7 &lt;unknown&gt;".
		/// </summary>
		public static string valueToString( MyExifTag theTag, int index )
			{
			if ( theTag.owner.exifGroup != MyExifGroup.MakerHasselblad )
				return null;

			if ( kValuesHasselblad.ContainsKey( theTag.exifTag ) )
				{
				int val = theTag.getValueAsInt32( index );
				if ( kValuesHasselblad[ theTag.exifTag ].ContainsKey( val ) )
					return kValuesHasselblad[ theTag.exifTag ][ val ];

				// unlisted values
				return val.ToString() + " <unknown>";
				}

			return null;
			}


		/// <summary>
		/// Returns null for every tag, whatever its group.
		/// </summary>
		public static string customDescription( MyExifTag theTag )
			{
			MyExifGroup grp = theTag.owner.exifGroup;

			return null;
			}


		}


	}
