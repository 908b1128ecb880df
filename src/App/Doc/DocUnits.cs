/*
 * Converts lengths between eight units and supplies localized unit names and labels. Conversions
 * between physical units multiply by fixed constants. Conversions involving pixels use static
 * factors derived from screenDPI, which setScreenDPI recomputes, so pixel results change after a
 * DPI change. classSetLanguage loads translation data once and refills the name and label tables;
 * until then the English defaults are returned. All tables are indexed by DocUnit value, so their
 * order must follow the enum.
 */
using System;
using Rendering.Platform;
using Tools.Common;

/*

_Typography_. In typography the basic unit is the point; there are 72 points to an inch.

_SVG_. In SVG the basic unit is the user unit (pixel).

*/

namespace App.Doc {
	static class DocUnits {

		/// <summary>
		/// Number of real units; loops stop before the numUnits sentinel.
		/// </summary>
		public const int kNumUnits = 8;

		/// <summary>
		/// Values double as indexes into kIdentifiers and the name and label tables; numUnits is
		/// returned for unrecognized identifiers.
		/// </summary>
		public enum DocUnit {
			point = 0,
			pica,
			cicero,
			inch,
			inch100th,
			mm,
			cm,
			pixel,
			numUnits
		};

		/// <summary>
		/// Created by the first classSetLanguage call; null until then.
		/// </summary>
		public static Tools.Common.CmnLocalize localizer = null;

		// Determine current relationship between screen pixels and unit values.

		public static double screenDPI = 96.0;

		/// <summary>
		/// Static fields initialize in text order, so these use the default 96 DPI: cPixelToPoint =
		/// 72 / 96 = 0.75 and cPointToPixel = 96 / 72, about 1.333. setScreenDPI recomputes both
		/// groups.
		/// </summary>
		public static double cPixelToPoint = kInchToPoint / DocUnits.screenDPI;
		public static double cPixelToPica = 6.0 / DocUnits.screenDPI;
		public static double cPixelToCicero = kInchToCicero / DocUnits.screenDPI;
		public static double cPixelToInch = 1.0 / DocUnits.screenDPI;
		public static double cPixelTo100thInch = kInchTo100thInch / DocUnits.screenDPI;
		public static double cPixelToMm = kInchToMm / DocUnits.screenDPI;
		public static double cPixelToCm = kInchToCm / DocUnits.screenDPI;

		/// <summary>
		/// These literals hold the same values as kPointToInch, kPicaToInch, kCiceroToInch,
		/// k100thInchToInch, kMmToInch and kCmToInch, which setScreenDPI uses by name; inches per
		/// unit times DPI gives pixels per unit.
		/// </summary>
		public static double cPointToPixel = 0.013888888888888888 * DocUnits.screenDPI;
		public static double cPicaToPixel = 0.16666666666666666 * DocUnits.screenDPI;
		public static double cCiceroToPixel = 0.177625 * DocUnits.screenDPI;
		public static double cInchToPixel = DocUnits.screenDPI;
		public static double c100thInchToPixel =  0.01 * DocUnits.screenDPI;
		public static double cMmToPixel = 0.03937007874015748 * DocUnits.screenDPI;
		public static double cCmToPixel = 0.39370078740157477 * DocUnits.screenDPI;

		/// <summary>
		/// Fixed factors: multiplying a value in the first named unit by the constant gives the
		/// second unit.
		/// </summary>
		public const double kPointToPica = 0.08333333333333333;		// exact
		public const double kPointToCicero = 0.0781921964187974;		// exact
		public const double kPointToInch = 0.013888888888888888;		// exact
		public const double kPointTo100thInch = 1.3888888888888888;
		public const double kPointToMm = 0.35277777777777775;			// *exact*
		public const double kPointToCm = 0.035277777777777776;		// *exact*

		public const double kPicaToPoint = 12.0;		// exact
		public const double kPicaToCicero = 0.9383063570255689;		// exact
		public const double kPicaToInch = 0.16666666666666666;		// exact
		public const double kPicaTo100thInch = 16.666666666666668;
		public const double kPicaToMm = 4.233333333333333;				// *exact*
		public const double kPicaToCm = 0.42333333333333334;			// *exact*

		public const double kCiceroToPoint = 12.789;			// exact
		public const double kCiceroToPica = 1.06575;
		public const double kCiceroToInch = 0.177625;			// exact
		public const double kCiceroTo100thInch = 17.7625;
		public const double kCiceroToMm = 4.511675;							// *exact*
		public const double kCiceroToCm = 0.4511675;							// *exact*

		public const double kInchToPoint = 72.0;		// exact
		public const double kInchToPica = 6.0;			// exact
		public const double kInchToCicero = 5.629838142153413;
		public const double kInchTo100thInch = 100.0;			// exact
		public const double kInchToMm = 25.4;			// exact
		public const double kInchToCm = 2.54;			// exact

		public const double k100thInchToPoint = 0.72;	// exact
		public const double k100thInchToPica = 0.06;	// exact
		public const double k100thInchToCicero = 0.056298381421534135;
		public const double k100thInchToInch = 0.01;	// exact
		public const double k100thInchToMm = 0.254;   // exact
		public const double k100thInchToCm = 0.0254;	// exact

		public const double kMmToPoint = 2.834645669291339;			// *exact*
		public const double kMmToPica = 0.2362204724409449;			// *exact*
		public const double kMmToCicero = 0.22164717095092176;  // *exact*
		public const double kMmToInch = 0.03937007874015748;    // *exact*
		public const double kMmTo100thInch = 3.937007874015748;
		public const double kMmToCm = 0.1;										// *exact*

		public const double kCmToPoint = 28.346456692913385;		// *exact*
		public const double kCmToPica = 2.3622047244094486;			// *exact*
		public const double kCmToCicero = 2.216471709509218;	  // *exact*
		public const double kCmToInch = 0.39370078740157477;		// *exact*
		public const double kCmTo100thInch = 39.37007874015748;
		public const double kCmToMm = 10.0;

		/// <summary>
		/// Identifier strings indexed by DocUnit; the last entry pairs with numUnits, but
		/// convertIdentifierToUnit never tests it.
		/// </summary>
		static string[] kIdentifiers = { "point", "pica", "cicero", "inch",
			"inch100", "mm", "cm", "pixel", "num_units" };

		/// <summary>
		/// English defaults, replaced by classSetLanguage; the empty final entries belong to
		/// numUnits and are never translated.
		/// </summary>
		static string[] localNamesSingular = { "Point", "Pica", "Cicero",
			"Inch", "/100Inch", "Millimeter", "Centimeter", "Pixel", "" };
		static string[] localNamesPlural = { "Points", "Picas", "Ciceros",
			"Inches", "/100Inches", "Millimeters", "Centimeters", "Pixels", "" };
		static string[] localUnitLabels = { "pt", "pc", "cicero", "″", "/100″", "mm", "cm", "px", "" };

		/// <summary>
		/// Data is loaded only on the first call or while the localizer reports no data yet; later
		/// calls just switch language and retranslate. The "/100" prefix stays untranslated and is
		/// joined to the translated inch words.
		/// </summary>
		public static void classSetLanguage(string languageCode, string regionCode) {

			if(DocUnits.localizer == null || DocUnits.localizer.noDataSetYet == true) {

				// The file text is wrapped in a MyString and the file object disposed before the
				// localizer takes the text.
				MyFile dataFile = new MyFile("[APP_DATA]\\local", "units.local.txt");
				dataFile.loadTextFromFile();
				MyString dataText = new MyString();
				dataText.theString = dataFile.fileText;
				dataFile.dispose();
				dataFile = null;

				if(DocUnits.localizer == null) {
					DocUnits.localizer = new CmnLocalize(dataText);
				} else {
					DocUnits.localizer.setDataFile(dataText);
				}

				dataText = null;

			}

			DocUnits.localizer.setLanguage(languageCode, regionCode);

			DocUnits.localNamesSingular[((int)DocUnit.point)] = DocUnits.localizer.translate("Point");
			DocUnits.localNamesSingular[((int)DocUnit.pica)] = DocUnits.localizer.translate("Pica");
			DocUnits.localNamesSingular[((int)DocUnit.cicero)] = DocUnits.localizer.translate("Cicero");
			DocUnits.localNamesSingular[((int)DocUnit.inch)] = DocUnits.localizer.translate("Inch");
			DocUnits.localNamesSingular[((int)DocUnit.inch100th)] = "/100" + DocUnits.localizer.translate("Inch");
			DocUnits.localNamesSingular[((int)DocUnit.mm)] = DocUnits.localizer.translate("Millimeter");
			DocUnits.localNamesSingular[((int)DocUnit.cm)] = DocUnits.localizer.translate("Centimeter");
			DocUnits.localNamesSingular[((int)DocUnit.pixel)] = DocUnits.localizer.translate("Pixel");

			DocUnits.localNamesPlural[((int)DocUnit.point)] = DocUnits.localizer.translate("Points");
			DocUnits.localNamesPlural[((int)DocUnit.pica)] = DocUnits.localizer.translate("Picas");
			DocUnits.localNamesPlural[((int)DocUnit.cicero)] = DocUnits.localizer.translate("Ciceros");
			DocUnits.localNamesPlural[((int)DocUnit.inch)] = DocUnits.localizer.translate("Inches");
			DocUnits.localNamesPlural[((int)DocUnit.inch100th)] = "/100" + DocUnits.localizer.translate("Inches");
			DocUnits.localNamesPlural[((int)DocUnit.mm)] = DocUnits.localizer.translate("Millimeters");
			DocUnits.localNamesPlural[((int)DocUnit.cm)] = DocUnits.localizer.translate("Centimeters");
			DocUnits.localNamesPlural[((int)DocUnit.pixel)] = DocUnits.localizer.translate("Pixels");

			DocUnits.localUnitLabels[((int)DocUnit.point)] = DocUnits.localizer.translate("pt");
			DocUnits.localUnitLabels[((int)DocUnit.pica)] = DocUnits.localizer.translate("pc");
			DocUnits.localUnitLabels[((int)DocUnit.cicero)] = DocUnits.localizer.translate("cicero");
			DocUnits.localUnitLabels[((int)DocUnit.inch)] = DocUnits.localizer.translate("″");
			DocUnits.localUnitLabels[((int)DocUnit.inch100th)] = "/100" + DocUnits.localizer.translate("″");
			DocUnits.localUnitLabels[((int)DocUnit.mm)] = DocUnits.localizer.translate("mm");
			DocUnits.localUnitLabels[((int)DocUnit.cm)] = DocUnits.localizer.translate("cm");
			DocUnits.localUnitLabels[((int)DocUnit.pixel)] = DocUnits.localizer.translate("px");

		}

		/// <summary>
		/// numUnits gives the empty string; a value beyond numUnits throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string getUnitName(DocUnit unit, bool plural) {
			if(plural == false) {
				return DocUnits.localNamesSingular[(int)unit];
			}
			return DocUnits.localNamesPlural[(int)unit];
		}

		/// <summary>
		/// The added character is U+202F, a narrow no-break space, so the label stays on the same
		/// line as its number.
		/// </summary>
		public static string getUnitLabel(DocUnit unit, bool precedeWithSpace) {
			if(precedeWithSpace == true) {
				return "\u202F" + DocUnits.localUnitLabels[(int)unit];
			}
			return DocUnits.localUnitLabels[(int)unit];
		}

		public static string convertUnitToIdentifier(DocUnit unit) {
			return DocUnits.kIdentifiers[(int)unit];
		}

		/// <summary>
		/// Case-sensitive exact match over the first kNumUnits identifiers. Unknown strings return
		/// numUnits, which convert passes through unchanged; a null identifier throws
		/// NullReferenceException.
		/// </summary>
		public static DocUnit convertIdentifierToUnit(string identifier) {
			for(int i = 0; i < kNumUnits; ++i) {
				if(identifier.Equals(kIdentifiers[i]) == true) {
					return (DocUnit)i;
				}
			}
			return DocUnit.numUnits;
		}

		/// <summary>
		/// Nested switch on source then target. The same unit returns value unchanged, and any pair
		/// not listed, numUnits on either side, falls through to the final return of value.
		/// Example: 50 hundredths of an inch is 50 * 0.254 = 12.7 mm, and 50 * 0.96 = 48 pixels at
		/// 96 DPI.
		/// </summary>
		public static double convert(double value, DocUnit fromUnit, DocUnit toUnit) {

			switch(fromUnit) {

			case DocUnit.point:

				switch(toUnit) {
				case DocUnit.point: return value;
				case DocUnit.pica: return value * kPointToPica;
				case DocUnit.cicero: return value * kPointToCicero;
				case DocUnit.inch: return value * kPointToInch;
				case DocUnit.inch100th: return value * kPointTo100thInch;
				case DocUnit.mm: return value * kPointToMm;
				case DocUnit.cm: return value * kPointToCm;
				case DocUnit.pixel: return value * DocUnits.cPointToPixel;
				}

				break;

			case DocUnit.pica:

				switch(toUnit) {
				case DocUnit.point: return value * kPicaToPoint;
				case DocUnit.pica: return value;
				case DocUnit.cicero: return value * kPicaToCicero;
				case DocUnit.inch: return value * kPicaToInch;
				case DocUnit.inch100th: return value * kPicaTo100thInch;
				case DocUnit.mm: return value * kPicaToMm;
				case DocUnit.cm: return value * kPicaToCm;
				case DocUnit.pixel: return value * DocUnits.cPicaToPixel;
				}

				break;

			case DocUnit.cicero:

				switch(toUnit) {
				case DocUnit.point: return value * kCiceroToPoint;
				case DocUnit.pica: return value * kCiceroToPica;
				case DocUnit.cicero: return value;
				case DocUnit.inch: return value * kCiceroToInch;
				case DocUnit.inch100th: return value * kCiceroTo100thInch;
				case DocUnit.mm: return value * kCiceroToMm;
				case DocUnit.cm: return value * kCiceroToCm;
				case DocUnit.pixel: return value * DocUnits.cCiceroToPixel;
				}

				break;
			
			case DocUnit.inch:

				switch(toUnit) {
				case DocUnit.point: return value * kInchToPoint;
				case DocUnit.pica: return value * kInchToPica;
				case DocUnit.cicero: return value * kInchToCicero;
				case DocUnit.inch100th: return value * kInchTo100thInch;
				case DocUnit.inch: return value;
				case DocUnit.mm: return value * kInchToMm;
				case DocUnit.cm: return value * kInchToCm;
				case DocUnit.pixel: return value * DocUnits.cInchToPixel;
				}

				break;

			case DocUnit.inch100th:

				switch(toUnit) {
				case DocUnit.point: return value * k100thInchToPoint;
				case DocUnit.cicero: return value * k100thInchToCicero;
				case DocUnit.pica: return value * k100thInchToPica;
				case DocUnit.inch100th: return value;
				case DocUnit.inch: return value * k100thInchToInch;
				case DocUnit.mm: return value * k100thInchToMm;
				case DocUnit.cm: return value * k100thInchToCm;
				case DocUnit.pixel: return value * DocUnits.c100thInchToPixel;
				}

				break;

			case DocUnit.mm:

				switch(toUnit) {
				case DocUnit.point: return value * kMmToPoint;
				case DocUnit.pica: return value * kMmToPica;
				case DocUnit.cicero: return value * kMmToCicero;
				case DocUnit.inch: return value * kMmToInch;
				case DocUnit.inch100th: return value * kMmTo100thInch;
				case DocUnit.mm: return value;
				case DocUnit.cm: return value * kMmToCm;
				case DocUnit.pixel: return value * DocUnits.cMmToPixel;
				}

				break;

			case DocUnit.cm:

				switch(toUnit) {
				case DocUnit.point: return value * kCmToPoint;
				case DocUnit.pica: return value * kCmToPica;
				case DocUnit.cicero: return value * kCmToCicero;
				case DocUnit.inch: return value * kCmToInch;
				case DocUnit.inch100th: return value * kCmTo100thInch;
				case DocUnit.mm: return value * kCmToMm;
				case DocUnit.cm: return value;
				case DocUnit.pixel: return value * DocUnits.cCmToPixel;
				}

				break;

			// Pixel conversions read the c factors at call time, so they follow the latest
			// setScreenDPI.
			case DocUnit.pixel:

				switch(toUnit) {
				case DocUnit.point: return value * DocUnits.cPixelToPoint;
				case DocUnit.pica: return value * DocUnits.cPixelToPica;
				case DocUnit.cicero: return value * DocUnits.cPixelToCicero;
				case DocUnit.inch: return value * DocUnits.cPixelToInch;
				case DocUnit.inch100th: return value * DocUnits.cPixelTo100thInch;
				case DocUnit.mm: return value * DocUnits.cPixelToMm;
				case DocUnit.cm: return value * DocUnits.cPixelToCm;
				case DocUnit.pixel: return value;
				}

				break;

			}

			return value;

		}

		// Attempt to determine pixels-units relationship (monitor DPI)

		public static void setScreenDPI(double screenDPI) {
			// Nothing is recomputed when the DPI is unchanged.
			if(DocUnits.screenDPI != screenDPI) {

				DocUnits.screenDPI = screenDPI;

				// Pixel-to-unit factors divide by DPI and unit-to-pixel factors multiply by it; at
				// 144 DPI a pixel is 0.5 point and a point is 2 pixels.
				DocUnits.cPixelToPoint = kInchToPoint / screenDPI;
				DocUnits.cPixelToPica = 6.0 / screenDPI;
				DocUnits.cPixelToCicero = kInchToCicero / screenDPI;
				DocUnits.cPixelToInch = 1.0 / screenDPI;
				DocUnits.cPixelTo100thInch = kInchTo100thInch / screenDPI;
				DocUnits.cPixelToMm = kInchToMm / screenDPI;
				DocUnits.cPixelToCm = kInchToCm / screenDPI;

				DocUnits.cPointToPixel = 0.013888888888888888 * screenDPI;
				DocUnits.cPicaToPixel = 0.16666666666666666 * screenDPI;
				DocUnits.cCiceroToPixel = kCiceroToInch * screenDPI;
				DocUnits.cInchToPixel = screenDPI;
				DocUnits.c100thInchToPixel = k100thInchToInch * screenDPI;
				DocUnits.cMmToPixel = kMmToInch * screenDPI;
				DocUnits.cCmToPixel = kCmToInch * screenDPI;

			}
		}

	}
}
