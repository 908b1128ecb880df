using System;
using System.Drawing;
using System.Drawing.Text;

using Rendering.Core;
using Rendering.Platform;

namespace Rendering.Model {
/// <summary>
/// One shared glyph texture per weight for MdlText. No atlas image ships with the program, so the
/// atlas is drawn here with the system sans-serif font: each character gets a square cell as tall
/// as a line, with the glyph centred in it, and its measured advance gives the blank on each side
/// that getKerning reports. Characters outside the table go to MdlText's per-string image.
/// </summary>
public class MdlTextFont {
	// Cell index = position in this string. Digits sit at 20..29; position 100 holds U+FFFF, a
	// non-character, because index 100 means "no cell". The invisible spaces have cells without ink.
	private const string kAtlasChars =
		" !\"#$%&'()*+,-./\u00A0\u2007\u202F\u200A0123456789" +
		":;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u200B\uFFFF" +
		"¡¢£¤¥¦§¨©ª«¬®¯°±²³´µ¶·¸¹º»¼½¾¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ" +
		"\u0152\u0153\u0178\u2032\u2033\u2013\u2014\u2018\u2019\u201A\u201C\u201D\u201E\u2022\u2026\u2039\u203A\u20AC\u2122\u2260";
	public  const int kNoChar  = 100;
	private const int kColumns = 16;

	public  int      textureID;
	private MdlFonts fontType;
	private MyFont   sysFont, sysFontLarge;
	private float[]  charWidths;	// advance of each cell's glyph, in cells
	private float    cellU, cellV;	// one cell's size in texture coordinates
	private float    padU, padV;	// the blank border around each cell, so mipmaps mix no neighbours


	/// <summary>
	/// Runs before the GL context exists: the atlas is only drawn into a bitmap and registered, and
	/// CoreTextures uploads it once rendering starts.
	/// </summary>
	public MdlTextFont (MdlFonts whichFont) {
		fontType = whichFont;
		textureID = -1;
		setLanguage ("en", "");

		int numRows  = (kAtlasChars.Length + kColumns - 1) / kColumns;
		int cellSize = (int) Math.Ceiling (sysFontLarge.fullHeight);
		int pad = cellSize / 8, step = cellSize + 2 * pad;
		cellU = (float) cellSize / (step * kColumns);
		cellV = (float) cellSize / (step * numRows);
		padU = (float) pad / (step * kColumns);
		padV = (float) pad / (step * numRows);
		charWidths = new float [kAtlasChars.Length];

		MyBitmap image = new MyBitmap();
		if (!image.createBitmap (step * kColumns, step * numRows)) { return; }
		Graphics graph = Graphics.FromImage (image.platformBitmap);
		graph.TextRenderingHint = TextRenderingHint.AntiAlias;
		StringFormat format = new StringFormat (StringFormat.GenericTypographic);
		format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
		format.Alignment = StringAlignment.Center;
		Font font = sysFontLarge.textFont;
		float zeroWidth  = graph.MeasureString ("0", font, PointF.Empty, format).Width;
		float spaceWidth = graph.MeasureString (" ", font, PointF.Empty, format).Width;
		float top = (float) (cellSize - sysFontLarge.fullHeight) * 0.5f;

		for (int a = 0;  a < kAtlasChars.Length;  a++) {
			char uni = kAtlasChars [a];
			float width;
			// The no-break spaces are sized by rule, since many fonts lack them: U+2007 as a digit,
			// U+202F as a thin space and U+200A as a hair space.
			if (uni == '\u00A0') { width = spaceWidth; }
			else if (uni == '\u2007') { width = zeroWidth; }
			else if (uni == '\u202F') { width = zeroWidth * 0.4f; }
			else if (uni == '\u200A') { width = zeroWidth * 0.2f; }
			else if (uni == '\u200B' || a == kNoChar) { width = 0; }
			else {
				width = graph.MeasureString (uni.ToString(), font, PointF.Empty, format).Width;
				if (!char.IsWhiteSpace (uni)) {
					// Kept inside its cell, so a low glyph such as '_' shows in no other.
					float x = (a % kColumns) * step + pad, y = (a / kColumns) * step + pad;
					graph.SetClip (new RectangleF (x, y, cellSize, cellSize));
					graph.DrawString (uni.ToString(), font, Brushes.White, x + 0.5f * cellSize, y + top, format);
				}
			}
			charWidths [a] = Math.Min (width / cellSize, 1.0f);
		}
		format.Dispose();
		graph.Dispose();

		textureID = CoreTextures.registerTexture (new MyTexture (image), true, false, true);
	}


	public bool readyToRender() {
		return (CoreTextures.getState (textureID) == CoreTextures.textureState.readyToRender);
	}


	public static int getCharIndex (char uni) {
		int index = kAtlasChars.IndexOf (uni);
		return (index < 0 ? kNoChar : index);
	}


	public static bool isSupported (char uni) {
		return isSupported (uni, getCharIndex (uni));
	}


	public static bool isSupported (char uni, int charIndex) {
		if (uni == MdlText.kCharTagOpen || uni == MdlText.kCharTagClose) { return false; }
		return (charIndex != kNoChar || UniChar.isWhiteSpace (uni));
	}


	/// <summary>
	/// Blank space in cells between two neighbours: the blank right of the previous glyph plus the
	/// blank left of the next. Index 100 on either side adds nothing, so (a, 100) is the blank
	/// right of a and (100, b) the blank left of b.
	/// </summary>
	public float getKerning (int prevIndex, int nextIndex, char prevChar, char nextChar) {
		return blankSide (prevIndex) + blankSide (nextIndex);
	}


	private float blankSide (int charIndex) {
		if (charIndex < 0 || charIndex >= charWidths.Length || charIndex == kNoChar) { return 0; }
		return (1.0f - charWidths [charIndex]) * 0.5f;
	}


	/// <summary>
	/// Number of quads a character takes beyond its first; MdlText's first pass counts the same.
	/// </summary>
	private static int extraQuads (char uni) {
		if (UniChar.hasAccent (uni)) { return 1; }
		if (uni == UniChar.kCopyright || uni == UniChar.kRegistered) { return 2; }
		if (uni == UniChar.kTrademark || uni == '\u2260' ||
			uni == UniChar.kAEligC || uni == UniChar.kAEligSmall || uni == UniChar.kOELigC || uni == UniChar.kOELigSmall ||
			uni == UniChar.kDoubleQuoteL || uni == UniChar.kDoubleQuoteR || uni == UniChar.kDoubleQuote9 ||
			uni == UniChar.kGuillemotL || uni == UniChar.kGuillemotR) { return 1; }
		return 0;
	}


	/// <summary>
	/// Appends the character's cell as a quad from lineWidth to lineWidth + charWidth, xRight at the
	/// bottom and xLeft at the top, corners in the order top-left, bottom-left, bottom-right,
	/// top-right. The atlas holds composed glyphs whole, so the extra quads MdlText reserves for
	/// accents and ligatures are added with no area, at the cell's centre. Returns their number.
	/// </summary>
	public int addCharToMesh (MdlMesh m, char uni, int charIndex, float charWidth, float lineWidth, float xLeft, float xRight, bool hasNormals) {
		int numExtra = extraQuads (uni);
		float u0 = (charIndex % kColumns) * (cellU + 2 * padU) + padU, u1 = u0 + cellU;
		float v1 = 1.0f - (charIndex / kColumns) * (cellV + 2 * padV) - padV, v0 = v1 - cellV;
		float xMid = lineWidth + charWidth * 0.5f, yMid = (xLeft + xRight) * 0.5f;

		for (int q = 0;  q <= numExtra;  q++) {
			float x0 = (q == 0 ? lineWidth : xMid), x1 = (q == 0 ? lineWidth + charWidth : xMid);
			float yTop = (q == 0 ? xLeft : yMid), yBottom = (q == 0 ? xRight : yMid);
			float[] locs = { x0, yTop, 0,  x0, yBottom, 0,  x1, yBottom, 0,  x1, yTop, 0 };
			float[] uvs  = { u0, v1,  u0, v0,  u1, v0,  u1, v1 };
			Array.Copy (locs, 0, m.locArray, m.numLocs, 12);  m.numLocs += 12;
			Array.Copy (uvs,  0, m.uvArray,  m.numUVs,  8);   m.numUVs  += 8;
			if (hasNormals) {
				for (int n = 0;  n < 4;  n++) {
					m.normalArray [m.numNormals++] = 0;
					m.normalArray [m.numNormals++] = 0;
					m.normalArray [m.numNormals++] = 1;
				}
			}
		}
		return numExtra;
	}


	/// <summary>
	/// The system font for text the atlas lacks: 48 for large text, else 24.
	/// </summary>
	public MyFont getSysFont (bool large) {
		return (large ? sysFontLarge : sysFont);
	}


	/// <summary>
	/// Remakes the system fonts for a language; a null language keeps the current ones. The atlas
	/// stays as drawn.
	/// </summary>
	public void setLanguage (string languageCode, string regionCode) {
		if (languageCode == null) { return; }
		if (sysFont != null) { sysFont.dispose(); }
		if (sysFontLarge != null) { sysFontLarge.dispose(); }
		sysFont      = new MyFont (languageCode, regionCode, 24, isBold());
		sysFontLarge = new MyFont (languageCode, regionCode, 48, isBold());
	}


	public bool isBold() {
		return (fontType == MdlFonts.bold);
	}


	public void dispose() {
		if (textureID >= 0) { CoreTextures.unregisterTexture (textureID);  textureID = -1; }
		if (sysFont != null) { sysFont.dispose();  sysFont = null; }
		if (sysFontLarge != null) { sysFontLarge.dispose();  sysFontLarge = null; }
	}
}
}
