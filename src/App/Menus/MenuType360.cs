/*
 * Lists the 360-degree image types a picture can be shown as, with their identifiers and localized
 * names. It converts between these menu values and Rendering.Mathe.MathUV360 shader types. The two
 * directions are not inverses: auto becomes flat360 and comes back as flat360, and the two
 * unstitched types both come back as unstitched.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuType360
//=====================================
internal static class MenuType360
{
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
	/// equiAngularCubemap is stored as "eac"; no match returns kNumValues (7).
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
	/// auto and flat360 both give flat360, and unstitched picks the vertical or horizontal type
	/// from vert. Any other value, numValues included, also gives flat360.
	/// </summary>
	public static Rendering.Mathe.MathUV360 convertValueToType360(Values value, bool vert)
	{
		switch (value)
		{
			case Values.auto:
				return Rendering.Mathe.MathUV360.flat360;
			case Values.flat360:
				return Rendering.Mathe.MathUV360.flat360;
			case Values.fisheye:
				return Rendering.Mathe.MathUV360.fisheye;
			case Values.equirectangular:
				return Rendering.Mathe.MathUV360.equirectangular;
			case Values.unstitched:
				return vert ? Rendering.Mathe.MathUV360.unstitchedVert : Rendering.Mathe.MathUV360.unstitchedHorz;
			case Values.equiAngularCubemap:
				return Rendering.Mathe.MathUV360.equiAngularCubemap;
			case Values.cubemap:
				return Rendering.Mathe.MathUV360.cubemap;
		}

		return Rendering.Mathe.MathUV360.flat360;
	}

	/// <summary>
	/// Any shader type without a case returns auto, not numValues.
	/// </summary>
	public static Values convertType360ToValue(Rendering.Mathe.MathUV360 shaderType)
	{
		switch (shaderType)
		{
			case Rendering.Mathe.MathUV360.flat360:
				return Values.flat360;
			case Rendering.Mathe.MathUV360.fisheye:
				return Values.fisheye;
			case Rendering.Mathe.MathUV360.equirectangular:
				return Values.equirectangular;
			case Rendering.Mathe.MathUV360.unstitchedHorz:
			case Rendering.Mathe.MathUV360.unstitchedVert:
				return Values.unstitched;
			case Rendering.Mathe.MathUV360.equiAngularCubemap:
				return Values.equiAngularCubemap;
			case Rendering.Mathe.MathUV360.cubemap:
				return Values.cubemap;
		}
		return Values.auto;
	}

	/// <summary>
	/// Fills localNames in enum order; flat360 is labeled "Normal image".
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.auto] = localizer.translate("Auto");
		localNames[(int) Values.flat360] = localizer.translate("Normal image");
		localNames[(int) Values.fisheye] = localizer.translate("Fisheye");
		localNames[(int) Values.equirectangular] = localizer.translate("Equirectangular");
		localNames[(int) Values.unstitched] = localizer.translate("Unstitched");
		localNames[(int) Values.equiAngularCubemap] = localizer.translate("Equi-angular cubemap");
		localNames[(int) Values.cubemap] = localizer.translate("Cubemap");
	}

	public enum Values {
		auto,
		flat360,
		fisheye,
		equirectangular,
		unstitched,
		equiAngularCubemap,
		cubemap,
		numValues
	}

	public static readonly String[] kIdentifiers = {
		"auto", "flat360", "fisheye", "equirectangular", "unstitched", "eac", "cubemap", "num_values"
	};

	public static readonly String[] localNames = new String[kNumValues];
};	// MenuType360

}
