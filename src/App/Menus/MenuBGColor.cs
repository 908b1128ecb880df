/*
 * Defines the seven background color choices and keeps, in arrays indexed by each choice's integer
 * value, its stored identifier, background RGB, foreground RGB and localized name.
 * applyColorsForUI turns one choice into a full UI palette. It picks one of three rows of
 * kColorsUI by whether the background is dark, light or green PC, then hands 24 RGBA colors, one
 * at a time, to UI_Control.setColorUI. localNames stays empty until localize has run.
 */
using System;

namespace App.Menus
{

//=====================================
// MenuBGColor
//=====================================
internal static class MenuBGColor
{
	/// <summary>
	/// Count of real choices; the enum's numValues equals it and doubles as the "not found" result
	/// of the lookups below.
	/// </summary>
	public const int kNumValues = 7;

	public static int convertValueToInt(Values value)
	{
		return (int) value;
	}

	public static Values convertIntToValue(int value)
	{
		// Any int outside 0..6 maps to numValues instead of throwing, so callers must test for
		// numValues.
		if ((value < 0) || (value >= kNumValues))
		{
			return Values.numValues;
		}
		return (Values) value;
	}

	/// <summary>
	/// Linear search over the first seven identifiers only, so the trailing "num_values" entry
	/// never matches; an unknown string gives kNumValues (7), and a null identifier throws because
	/// Equals is called on it.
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
	/// Fills localNames in enum order through the localizer; each slot stays null until this runs.
	/// </summary>
	public static void localize(Tools.Common.CmnLocalize localizer)
	{
		localNames[(int) Values.black] = localizer.translate("Black");
		localNames[(int) Values.darkerGray] = localizer.translate("Darker gray");
		localNames[(int) Values.darkGray] = localizer.translate("Dark gray");
		localNames[(int) Values.lightGray] = localizer.translate("Light gray");
		localNames[(int) Values.lighterGray] = localizer.translate("Lighter gray");
		localNames[(int) Values.white] = localizer.translate("White");
		localNames[(int) Values.greenPC] = localizer.translate("Old PC green");
	}

	public enum Values {
		black,
		darkerGray,
		darkGray,
		lightGray,
		lighterGray,
		white,
		greenPC,
		numValues
	}

	/// <summary>
	/// Same order as Values; the extra last entry lines up with numValues.
	/// </summary>
	public static readonly String[] kIdentifiers = {
		"black", "darker_gray", "dark_gray", "light_gray", "lighter_gray", "white", "green_pc", "num_values"
	};

	/// <summary>
	/// One RGB row per choice in enum order, components from 0 to 1; there is no row for numValues.
	/// </summary>
	public static readonly float[][] kBackgroundColors = {
		new float[] {0, 0, 0},						// black
		new float[] {0.1f, 0.1f, 0.1f},			// darkerGray
		new float[] {0.3f, 0.3f, 0.3f},			// darkGray
		new float[] {0.65f, 0.65f, 0.65f},		// lightGray
		new float[] {0.8f, 0.8f, 0.8f},			// lighterGray
		new float[] {1, 1, 1},							// white
		new float[] {0.075f, 0.075f, 0.075f},	// greenPC
	};

	/// <summary>
	/// Text color for the matching row of kBackgroundColors: white on the three darkest
	/// backgrounds, dark gray on the three light ones, pure green on greenPC.
	/// </summary>
	public static readonly float[][] kForegroundColors = {
		new float[] {1, 1, 1},						// black
		new float[] {1, 1, 1},						// darkerGray
		new float[] {1, 1, 1},						// darkGray
		new float[] {0.2f, 0.2f, 0.2f},			// lightGray
		new float[] {0.2f, 0.2f, 0.2f},			// lighterGray
		new float[] {0.2f, 0.2f, 0.2f},			// white
		new float[] {0, 1, 0},						// greenPC
	};

	public static readonly String[] localNames = new String[kNumValues];

	private const float kAlphaFore = 1.0f;
	private const float kAlphaBack = 0.9f;
	private const float kAlphaStroke = 0.9f;
	private const float kAlphaShadow = 0.5f;

	// One array per background mode (dark, light, green PC); each holds
	// 10 colors for the dark UI mode, 10 for the light UI mode and 4 for the green PC mode.
	private static readonly float[][] kColorsUI = {
		new float[] {
			// dark UI mode
			1.00f, 1.00f, 1.00f, 1.00f,
			0.15f, 0.15f, 0.15f, 0.90f,
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.25f, 0.50f, 0.90f,
			0.10f, 0.10f, 0.10f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.50f,
			0.50f, 0.50f, 0.50f, 0.90f,
			0.10f, 0.10f, 0.10f, 0.90f,
			0.40f, 0.80f, 1.00f, 1.00f,
			0.60f, 0.76f, 0.84f, 1.00f,
			// light UI mode
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.50f, 0.70f, 0.90f,
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.50f, 0.70f, 0.90f,
			0.10f, 0.10f, 0.10f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.50f,
			0.00f, 0.50f, 0.70f, 0.90f,
			0.00f, 0.50f, 0.70f, 0.90f,
			0.70f, 0.90f, 0.10f, 1.00f,
			0.60f, 0.76f, 0.84f, 1.00f,
			// green PC mode
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.30f, 0.60f, 0.90f,
			0.10f, 0.10f, 0.10f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.50f,
		},
		new float[] {
			// dark UI mode
			0.20f, 0.20f, 0.20f, 1.00f,
			1.00f, 1.00f, 1.00f, 0.90f,
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.25f, 0.50f, 0.90f,
			0.95f, 0.95f, 0.95f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.00f,
			0.30f, 0.30f, 0.30f, 0.90f,
			0.85f, 0.85f, 0.85f, 0.90f,
			0.00f, 0.50f, 0.70f, 1.00f,
			0.10f, 0.30f, 0.40f, 1.00f,
			// light UI mode
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.50f, 0.70f, 0.90f,
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.50f, 0.70f, 0.90f,
			0.95f, 0.95f, 0.95f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.00f,
			0.00f, 0.50f, 0.70f, 0.90f,
			0.00f, 0.50f, 0.70f, 0.90f,
			0.40f, 0.60f, 0.00f, 1.00f,
			0.60f, 0.76f, 0.84f, 1.00f,
			// green PC mode
			1.00f, 1.00f, 1.00f, 1.00f,
			0.00f, 0.30f, 0.60f, 0.90f,
			0.10f, 0.10f, 0.10f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.50f,
		},
		new float[] {
			// dark UI mode
			0.00f, 1.00f, 0.00f, 1.00f,
			0.00f, 0.15f, 0.00f, 0.90f,
			0.00f, 1.00f, 0.00f, 1.00f,
			0.00f, 0.20f, 0.00f, 0.90f,
			0.00f, 0.10f, 0.00f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.50f,
			0.00f, 0.35f, 0.00f, 0.90f,
			0.00f, 0.12f, 0.00f, 0.90f,
			0.30f, 1.00f, 0.30f, 1.00f,
			0.30f, 1.00f, 0.30f, 1.00f,
			// light UI mode
			0.00f, 0.15f, 0.00f, 1.00f,
			0.00f, 1.00f, 0.00f, 0.90f,
			0.00f, 0.20f, 0.00f, 1.00f,
			0.00f, 1.00f, 0.00f, 0.90f,
			0.10f, 1.00f, 0.10f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.00f,
			0.00f, 1.00f, 0.00f, 0.90f,
			0.00f, 0.75f, 0.00f, 0.90f,
			0.60f, 1.00f, 0.60f, 1.00f,
			0.00f, 0.20f, 0.00f, 1.00f,
			// green PC mode
			0.00f, 0.15f, 0.00f, 1.00f,
			0.00f, 1.00f, 0.00f, 0.90f,
			0.10f, 1.00f, 0.10f, 0.90f,
			0.00f, 0.00f, 0.00f, 0.00f,
		}
	};

	/// <summary>
	/// value must be one of the seven colors, since iValue indexes the seven-row kBackgroundColors
	/// when the stroke entry is blended.
	/// </summary>
	public static void applyColorsForUI(Values value)
	{
		int iValue = convertValueToInt(value);
		int valueMode;
		// black and the two darker grays use palette row 0, white and the two lighter grays use
		// row 1, and greenPC falls to the default, row 2.
		switch (value)
		{
			case Values.black:
			case Values.darkerGray:
			case Values.darkGray:
				valueMode = 0;
				break;

			case Values.white:
			case Values.lightGray:
			case Values.lighterGray:
				valueMode = 1;
				break;

			default:
				valueMode = 2;
				break;
		}

		// idx walks the chosen 96-float row four floats at a time, so the loop order must match
		// the row layout of kColorsUI exactly.
		int idx = 0;
		// One buffer is refilled for every color.
		float[] colorRGBA = new float[4];
		for (int i = 0; i < 24; i++)
		{
			App.UI.UI_Control.UI_Colors colorUI;
			int colorMode;
			if (i < 10)
			{
				// Takes the first ten UI_Colors in enum order, so the enum order must match the
				// order of the rows in each block.
				colorUI = (App.UI.UI_Control.UI_Colors) i;
				colorMode = 0;
			}
			else if (i < 20)
			{
				colorUI = (App.UI.UI_Control.UI_Colors) (i - 10);
				colorMode = 1;
			}
			else if (i == 20)
			{
				// Mode 2 gets only four colors, read as fore, back, stroke and shadow in that
				// order from entries 20 to 23.
				colorUI = App.UI.UI_Control.UI_Colors.fore;
				colorMode = 2;
			}
			else if (i == 21)
			{
				colorUI = App.UI.UI_Control.UI_Colors.back;
				colorMode = 2;
			}
			else if (i == 22)
			{
				colorUI = App.UI.UI_Control.UI_Colors.stroke;
				colorMode = 2;
			}
			else if (i == 23)
			{
				colorUI = App.UI.UI_Control.UI_Colors.shadow;
				colorMode = 2;
			}
			else
			{
				break;
			}

			colorRGBA[0] = kColorsUI[valueMode][idx++];
			colorRGBA[1] = kColorsUI[valueMode][idx++];
			colorRGBA[2] = kColorsUI[valueMode][idx++];
			colorRGBA[3] = kColorsUI[valueMode][idx++];

			// Only stroke entries move a quarter of the way toward the background RGB, and alpha
			// is left as it is. For example, with black (row 0), entry 22 is gray 0.10 and becomes
			// 0.10 + (0 - 0.10) * 0.25 = 0.075.
			if (colorUI == App.UI.UI_Control.UI_Colors.stroke)
			{
				// Blend the stroke color more towards the background
				colorRGBA[0] += (kBackgroundColors[iValue][0] - colorRGBA[0]) * 0.25f;
				colorRGBA[1] += (kBackgroundColors[iValue][1] - colorRGBA[1]) * 0.25f;
				colorRGBA[2] += (kBackgroundColors[iValue][2] - colorRGBA[2]) * 0.25f;
			}

			// Sends the color together with the UI mode (0, 1 or 2) it belongs to.
			App.UI.UI_Control.setColorUI(colorUI, colorMode, colorRGBA);
		}
	}
};	// MenuBGColor
}
