/*
 * Lists the export formats for 360-degree images with their identifiers and localized names, and
 * converts between these menu values and Rendering.Mathe.MathUV360 shader types in both
 * directions. The conversions do not round-trip for every input. The divider and numValues go to
 * flat360, while any shader type not listed comes back as numValues.
 */
using System;

namespace App.Menus {

//=====================================
// MenuExport360
//=====================================
internal static class MenuExport360
{
	/// <summary>
	/// Count of entries including the divider; numValues equals it.
	/// </summary>
	public const int kNumValues = 7;

	public static int convertValueToInt(Values value)
	{
		return (int) value;
	}

	public static Values convertIntToValue(int value)
	{
		if ((value < 0) || (value >= kNumValues))
		{
			return Values.numValues;
		}
		return (Values) value;
	}

	/// <summary>
	/// Searches only the first seven identifiers; no match returns kNumValues (7).
	/// </summary>
	public static int convertIdentifierToInt(String identifier)
	{
		for (int i = 0; i < kNumValues; i++)
		{
			if (identifier.Equals(kIdentifiers[i]))
			{
				return i;
			}
		}
		return kNumValues;
	}

	/// <summary>
	/// divider, numValues and any other unlisted value fall through to flat360, and screenshot maps
	/// to the screen type.
	/// </summary>
	public static Rendering.Mathe.MathUV360 convertValueToType(Values value)
	{
		switch (value)
		{
			case Values.equirectangular:
				return Rendering.Mathe.MathUV360.equirectangular;
			case Values.fisheye:
				return Rendering.Mathe.MathUV360.fisheye;
			case Values.elliptical:
				return Rendering.Mathe.MathUV360.elliptical;
			case Values.equiAngularCubemap:
				return Rendering.Mathe.MathUV360.equiAngularCubemap;
			case Values.cubemap:
				return Rendering.Mathe.MathUV360.cubemap;
			case Values.screenshot:
				return Rendering.Mathe.MathUV360.screen;
		}
		return Rendering.Mathe.MathUV360.flat360;
	}

	/// <summary>
	/// Any shader type without a menu entry returns numValues, which callers have to treat as
	/// "none".
	/// </summary>
	public static Values convertTypeToValue(Rendering.Mathe.MathUV360 shaderType)
	{
		switch (shaderType)
		{
			case Rendering.Mathe.MathUV360.equirectangular:
				return Values.equirectangular;
			case Rendering.Mathe.MathUV360.fisheye:
				return Values.fisheye;
			case Rendering.Mathe.MathUV360.elliptical:
				return Values.elliptical;
			case Rendering.Mathe.MathUV360.equiAngularCubemap:
				return Values.equiAngularCubemap;
			case Rendering.Mathe.MathUV360.cubemap:
				return Values.cubemap;
			case Rendering.Mathe.MathUV360.screen:
				return Values.screenshot;
		}
		return Values.numValues;
	}

	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.equirectangular] = localizer.translate("Equirectangular");
		localNames[(int) Values.fisheye] = localizer.translate("Fisheye");
		localNames[(int) Values.elliptical] = localizer.translate("Elliptical");
		localNames[(int) Values.equiAngularCubemap] = localizer.translate("Equi-angular cubemap");
		localNames[(int) Values.cubemap] = localizer.translate("Cubemap");
		// The divider gets a literal "-" and is never translated.
		localNames[(int) Values.divider] = "-";
		localNames[(int) Values.screenshot] = localizer.translate("Screenshot");
	}

	public enum Values {
		equirectangular,
		fisheye,
		elliptical,
		equiAngularCubemap,
		cubemap,
		divider,
		screenshot,
		numValues
	}

	/// <summary>
	/// equiAngularCubemap is stored as "eac", and the divider as "_".
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"equirectangular", "fisheye", "elliptical", "eac", "cubemap", "_", "screenshot", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];

};	// MenuExport360

}
