/*
 * Builds and draws a textured mesh for a string that may carry inline style tags, where each tag
 * is an open marker, a decimal style number and a close marker. makeModel turns the string into
 * one mesh of glyph quads, with one index group per style and, when several styles appear, an
 * extra group over all quads that render uses for shadow and stroke passes. When the font lacks a
 * character, makeModelCustom draws the tag-free string into a bitmap and maps it onto one
 * rectangle instead. Geometry is built lazily: setText, setFont and setMaxLineWidth only flag a
 * rebuild, and render, createModel, getRadiusX/Y and applyMatrix build it on demand.
 * getCharPosition and pointToChar repeat the same line-layout walk to map between character
 * indexes and positions, and the two fonts are static, shared by every instance through classInit
 * and classDispose.
 */
using System;
using System.Linq;

using Rendering.Core;
using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Shapes;
using Rendering.Tools;

namespace Rendering.Model {
/// <summary>
/// Holds one string and the model built from it; fullRadiusX, fullRadiusY and the mesh stay stale
/// until makeModel has run.
/// </summary>
public class MdlText {
	/// <summary>
	/// render and copyDisplayStyle compare against each value, so fillStrokeShadow turns on both
	/// the shadow pass and the stroke pass.
	/// </summary>
	public enum MdlTextDisplay {
		fill = 0,
		fillStroke = 1,
		fillShadow = 2,
		fillStrokeShadow = 3,
	}
	public const char   kCharInvis        = (char) 0x200B;
	public const string kStringInvis      = "\u200B";

	/// <summary>
	/// Every layout, hit-test and style loop skips the characters between an open marker and the
	/// next close marker, so a tag takes no space and makes no geometry.
	/// </summary>
	public const char   kCharTagOpen      = (char) 0xFFF0;
	private const string kStringTagOpen   =        "\uFFF0";
	public const char   kCharTagClose     = (char) 0xFFF1;

	/// <summary>
	/// Tags name styles 0 to 7; slots 8 and 9 in styleMat hold the stroke and shadow materials,
	/// which is why styleMat has kMaxMaterials entries.
	/// </summary>
	public const int    kMaxStyles        = 8;

	public const int    kStyleIndexStroke = 8;
	public const int    kStyleIndexShadow = 9;

	public const int    kMaxMaterials     = 10;

	/// <summary>
	/// Shared by all instances; classInit creates the fonts on first layout, and classDispose
	/// releases them for every instance at once.
	/// </summary>
	private static bool        classIsInitialized = false;
	private static MdlTextFont fontRegular, fontBold;

	public    string          textString;
	private   MdlFonts        fontUsed;
	private   MyFont          customFont;
	public    MdlModel        model;

	/// <summary>
	/// Maps a style slot to an index in model.materialArray; -1 means the material has not been
	/// created yet.
	/// </summary>
	private int[] styleMat = new int [kMaxMaterials];

	// style override settings
	public MdlTextDisplay displayType;
	/// <summary>
	/// Stroke size and the shadow offsets are applied as camera translations in render, in the same
	/// units as one character width.
	/// </summary>
	public double displayStrokeSize, displayStrokeOffsetZ;
	public double displayShadowOffsetX, displayShadowOffsetY, displayShadowOffsetZ;

	// sizing and layout
	public double[] charCenters;
	private int[] charOrder;
	private double[] renderDistance;
	private MathVec3 eyeLocation;
	/// <summary>
	/// Half the width of the widest line and half the height of the line block, in character units,
	/// written by makeModel or makeModelCustom.
	/// </summary>
	private double  fullRadiusX, fullRadiusY;
	/// <summary>
	/// When nonzero and smaller than fullRadiusX, render scales x by maxRadiusX / fullRadiusX; for
	/// example a cap of 3 on a radius of 4 draws at 0.75 width.
	/// </summary>
	public  double  maxRadiusX;
	public  double  lineSpacing;
	public  double  charSpacing;
	/// <summary>
	/// Extra width added after a digit that is followed by a run of digits whose length is a
	/// nonzero multiple of three.
	/// </summary>
	public  double  thousanthSpacing;
	public  double  textValueX, textValueY, textValueZ;

	public    bool flagHasNormals, flagNumericSpacing, useCustomImage;
	public bool splitTheNumbers, useLargeFont, alignToEdge, flagVertical;
	/// <summary>
	/// Wrap width in character units, where one character advance is 1; zero turns wrapping off.
	/// </summary>
	private double maxLineWidth;
	/// <summary>
	/// Child texts that hold alternating digit and non-digit runs when splitTheNumbers is set;
	/// render and setText hand the work to them.
	/// </summary>
	private MdlText[] splitModels;
	private int numSplits;

	/// <summary>
	/// render does nothing until textIsReady is set; needToMakeModel is set whenever the geometry
	/// must be rebuilt.
	/// </summary>
	private bool textIsReady, needToMakeModel;
/// <summary>
/// Alpha values saved at the start of a render with opacity below 1, so each material can be
/// restored afterwards.
/// </summary>
private float[] memStyleAlpha = new float [kMaxMaterials];

/// <summary>
/// Material slot 0 is created straight away so the model always has a base material, but no
/// geometry is built here.
/// </summary>
public MdlText (string theString, MdlFonts whichFont, bool createNormals, bool numericSpacing) {
	fontUsed = whichFont;

	// sizing and layout
	charCenters    = null;
	charOrder      = null;
	renderDistance = null;
	eyeLocation    = null;

	fullRadiusX = fullRadiusY = 0;
	maxRadiusX = textValueX = textValueY = textValueZ = 0;

	// All style slots start empty; getStyleMatIndex creates a material the first time a slot is
	// asked for with autoCreate.
	for (int a = 0; a < kMaxMaterials; a++) { styleMat [a] = -1; }

	displayType         = MdlTextDisplay.fill;
	displayStrokeSize   =
	displayStrokeOffsetZ         =
	displayShadowOffsetX         =
	displayShadowOffsetY         =
	displayShadowOffsetZ         = 0;

	textString = (theString != null ? theString : "");
	flagHasNormals    = createNormals;
	flagNumericSpacing = numericSpacing;
	maxLineWidth      = 0;
	useLargeFont = alignToEdge = flagVertical = false;
	lineSpacing       = 1.0;
	charSpacing = thousanthSpacing = 0;
	splitTheNumbers = false;
	splitModels = null;  numSplits = 0;
	textIsReady       = false;
	needToMakeModel   = true;
	model = new MdlModel();
	getStyleMat (0, true);

	// models can be constructed with reference characters that are not
	// supported by the font. this can occur when loading a
	// scene that was created by someone else on their computer.
	// we don't want the program to crash (on machines running Windows
	// at least), so we will load a "placeholder" image instead.
	useCustomImage = false;

	// Only the first character is tested here; any later unsupported character is caught in
	// makeModel's layout pass, which then falls back to the bitmap path.
	if (textString.Length != 0 &&
		!MdlTextFont.isSupported (textString [0]) &&
		textString [0] != kCharTagOpen &&
		textString [0] != kCharTagClose) {
		useCustomImage = true;
	}
	customFont = null;
}


public MdlText (string theString, MdlFonts whichFont, bool createNormals) : this (theString, whichFont, createNormals, false) {
}


public MdlText (string theString, MdlFonts whichFont) : this (theString, whichFont, false, false) {
}


public MdlText (string theString, bool createNormals, bool numericSpacing) : this (theString, MdlFonts.normal, createNormals, numericSpacing) {
}


public MdlText (string theString, bool createNormals) : this (theString, MdlFonts.normal, createNormals, false) {
}


public MdlText (string theString) : this (theString, MdlFonts.normal, false, false) {
}


/// <summary>
/// Example for "12345": index 0 is followed by four digits and gives false, index 1 by three digits
/// and gives true, index 2 by two and gives false. In "1234567", indexes 0 and 3 give true.
/// </summary>
bool isThousanths (int index) {
	// to see if this digit is followed by digits in groups of three
	if (textString [index] < '0' || textString [index] > '9') { return false; }
	int sizeCount = 0;

	index++;
	while (index < textString.Length && textString [index] >= '0' && textString [index] <= '9') {
		sizeCount++;  index++;
	}

	return (sizeCount >= 3 && sizeCount % 3 == 0);
}


/// <summary>
/// Builds the model from a single bitmap: tags are removed, the text is drawn with a system font,
/// and the bitmap is mapped onto one rectangle whose size follows the measured text.
/// </summary>
void makeModelCustom() {
	// create the text model using system rendering instead of a font.  what
	// this does is create a new text string without any tags.
	string newString = textString;
	if (newString.Contains (kStringTagOpen)) {
		int newLen = newString.Length;
		int openIndex = -1;
		// When a close marker follows an open one, the span from the open marker through the close
		// marker is cut out and the scan restarts at the open marker's position, so "A", open,
		// "1", close, "B" becomes "AB".
		for (int a = 0;  a < newLen;  a++) {
			if (newString [a] == kCharTagOpen) {
				openIndex = a;
			} else if (newString [a] == kCharTagClose && openIndex >= 0) {
				newString = newString.Substring (0, openIndex) + newString.Substring (a + 1);
				newLen = newString.Length;
				a = openIndex - 1;
				openIndex = -1;
			}	
		}
	}

	// A font set by setLanguage takes priority over the shared font's system font.
	MdlTextFont font         = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);
	MyFont      internalFont = (customFont != null ? customFont : font.getSysFont (useLargeFont));
	internalFont.setCentered (!alignToEdge);
	// The wrap width is in character units, so multiplying it by the font's full height turns it
	// into pixels for the measurement.
	MyFont.MyTextMeasure tm = new MyFont.MyTextMeasure (newString, internalFont, maxLineWidth * internalFont.fullHeight);

	MyBitmap image = new MyBitmap();
	// The bitmap covers the text span plus all four margins; the added pixel covers the fraction
	// dropped by the int cast.
	image.createBitmap ((int) (tm.spanX + tm.marginL + tm.marginR) + 1, (int) (tm.spanY + tm.marginT + tm.marginB) + 1);
	image.drawText (newString, tm, internalFont);
	int textureID = CoreTextures.registerTexture (new MyTexture (image), true, false, true);
	// Radii are converted from pixels to character units: a 240 pixel wide span with a 24 pixel
	// font gives fullRadiusX 5.
	fullRadiusX = tm.spanX / internalFont.fullHeight / 2;  fullRadiusY = tm.spanY / internalFont.fullHeight / 2;

	// make a model with the proper layout.
	double thick     = 0.06;
double vsize = fullRadiusY + thick;
	double thickRatio = thick * fullRadiusX / fullRadiusY;
	// The margin terms stretch the rectangle so the bitmap's margin pixels keep the same scale as
	// the text pixels.
	ShapeCore shape = new ShapeRect (-vsize - tm.marginB / internalFont.fullHeight,
									 -fullRadiusX - thickRatio - tm.marginL / internalFont.fullHeight,
									 vsize + tm.marginT / internalFont.fullHeight,
									 fullRadiusX + thickRatio + tm.marginR / internalFont.fullHeight,
									 0, 0, 1, 1, flagHasNormals);
	// fullRadiusX includes the pad so that render's width cap and getRadiusX measure the padded
	// rectangle.
	fullRadiusX += thickRatio;
	// render later shifts by fullRadiusY - 0.5, so this offset places the rectangle in the same
	// frame as the glyph layout.
	shape.offset (0.0, 0.6 - fullRadiusY, 0.0);
	int groupIndex = model.addShape (shape);
	MdlGroup group = model.groupArray [groupIndex];
	// The bitmap goes into style slot 0's material, which getStyleMatIndex then passes on as the
	// texture for any other slot it creates or refreshes.
	group.materialIndex = getStyleMatIndex (0, true);
	model.materialArray [group.materialIndex].setTexture (MdlMaterial.MdlMapType.diffuse, textureID);
	CoreTextures.unregisterTexture (textureID);
	// Only marks the model ready if setReadyState has already been called on this text.
	if (textIsReady) { model.setReadyState(); }
}


/// <summary>
/// Builds the glyph mesh in four passes: count quads per style, allocate the arrays, build the
/// index groups, then lay out lines with kerning, spacing and wrapping.
/// </summary>
void makeModel() {
	// we know we need to make the model the first time that it is rendered,
	// or the first time another method is asking about its positional properties.
	int c, b;
	int numChars, numCharacters;

	if (!classIsInitialized) { classInit(); }
	// Cleared before any early return, so an empty string or an already built mesh is not rebuilt
	// on every call.
	needToMakeModel = false;
	fullRadiusX = fullRadiusY = 0;
	numChars = textString.Length;
	if (numChars == 0) { return; }
	// A mesh that already exists means the model was built since the last reset, and setText,
	// setFont and setMaxLineWidth reset it before asking for a rebuild.
	if (model.numMeshes != 0) { return; }

	if (useCustomImage) { makeModelCustom();  return; }

	// editing a text object, we are probably still saved at at least one trailing \r or \n,
	// so we can correct for this efficiently.
	while (numChars > 1 && (textString [numChars - 1] == '\r' || textString [numChars - 1] == '\n')) {
		numChars--;
	}

	// first pass, we want to count the number of characters by usage.
	c = 0;
	int[] charsPerMaterial = new int [kMaxStyles], accentsPerMaterial = new int [kMaxStyles];
	for (b = 0; b < kMaxStyles; b++) {
		charsPerMaterial [b] = accentsPerMaterial [b] = 0;
	}
	string tagString = null;
	int numMaterials = 1, materialStyle = 0;
	bool inTag = false;
	c = 0;
	while (c < numChars) {
		char uni = textString [c];  //  keeping it a string allows us to have "invisible" characters with unicode numbers in the string
		// A tag that is not a number or is outside 0 to 7 is ignored and later characters keep the
		// previous style. numMaterials becomes the highest style used plus one, so a text using
		// only style 3 gets four groups, of which 0 to 2 may stay empty.
		if (inTag) {
			if (uni == kCharTagClose) {
				inTag = false;
				if (tagString != null) {
					int intValue = -1;
					if (Int32.TryParse (tagString, out intValue)) {
						if (intValue >= 0 && intValue < kMaxStyles) {
							materialStyle = intValue;
							if (numMaterials < materialStyle + 1) { numMaterials = materialStyle + 1; }
						}
					}
					tagString = null;
				}
			} else { tagString += uni.ToString(); }
		} else if (uni == kCharTagOpen) {
			tagString = "";
			inTag = true;
		} else if (UniChar.isWhiteSpace (uni)) {
		} else {
			charsPerMaterial [materialStyle]++;

			if (UniChar.hasAccent (uni)) {
				accentsPerMaterial [materialStyle] += 1;
			} else if (uni == UniChar.kCopyright || uni == UniChar.kRegistered) {
				accentsPerMaterial [materialStyle] += 2;
			} else if (uni == UniChar.kTrademark) {
				accentsPerMaterial [materialStyle] += 1;
			} else if (uni == '\u2260') {
				accentsPerMaterial [materialStyle] += 1;
			} else if (uni == UniChar.kAEligC      || uni == UniChar.kAEligSmall ||
					   uni == UniChar.kOELigC      || uni == UniChar.kOELigSmall) {
				accentsPerMaterial [materialStyle] += 1;
			} else if (uni == UniChar.kDoubleQuoteL || uni == UniChar.kDoubleQuoteR || uni == UniChar.kDoubleQuote9) {
				accentsPerMaterial [materialStyle] += 1;
			} else if (uni == UniChar.kGuillemotL   || uni == UniChar.kGuillemotR) {
				accentsPerMaterial [materialStyle] += 1;
			}
		}

		c++;
	}
	if (tagString != null) { tagString = null; }
	inTag = false;
	int totMat = charsPerMaterial [0];
	int totCha = accentsPerMaterial [0];
	for (c = 1;  c < numMaterials;  c++) {
		totMat += charsPerMaterial [c];
		totCha += accentsPerMaterial [c];
	}
	// numCharacters is the total quad count: for "Aé" that is two characters plus one accent,
	// giving 3 quads, 36 location floats, 24 UV floats and 18 indices.
	numCharacters = totMat + totCha;

	// second pass, we need to allocate CPU memory for the model
	MdlMesh mesh = new MdlMesh();
	model.meshArray = new MdlMesh [1];
	model.meshArray [0] = mesh;
	model.numMeshes = 1;
	// Each quad has four vertices, so 12 location floats and 8 UV floats per quad.
	mesh.numLocs = numCharacters * 12;
	mesh.locArray = new float [mesh.numLocs];
	mesh.numNormals = 0;
	mesh.normalArray = null;
	if (flagHasNormals) {
		mesh.numNormals = numCharacters * 12;
		mesh.normalArray = new float [mesh.numNormals];
	}
	mesh.numUVs = numCharacters * 8;
	mesh.uvArray = new float [mesh.numUVs];

	// third pass, assemble polygons
	mesh.numLocs = 0;  mesh.numNormals = 0;  mesh.numUVs = 0;
	bool usedMultiGroup = (numMaterials > 1);

	// with more than one material, we create another group that covers
	// all the characters, which is used for rendering outlines and shadows.
	model.numGroups = usedMultiGroup ? numMaterials + 1 : numMaterials;
	model.groupArray = new MdlGroup [model.numGroups];

	MdlGroup group;
	for (materialStyle = 0;  materialStyle < numMaterials;  materialStyle++) {
		group = new MdlGroup();
		group.meshIndex = 0;
		model.groupArray [materialStyle] = group;
		// Sized for the worst case, then reset to zero so numIndices can serve as the append
		// cursor below.
		group.numIndices = charsPerMaterial [materialStyle] * 6;
		group.numIndices += accentsPerMaterial [materialStyle] * 6;
		group.indiceArray = new int [group.numIndices];
		group.materialIndex = getStyleMatIndex (materialStyle, true);
		group.numIndices = 0;
	}

	// c is the running vertex number; every quad owns four consecutive vertices and gets indices
	// base, base+1, base+2, base+3, base, base+2, which are the two triangles (base, base+1,
	// base+2) and (base+3, base, base+2).
	c = 0;  // counts the vert index numbers for all the material groups
	if (usedMultiGroup) {
		group = new MdlGroup();
		group.meshIndex = 0;
		group.materialIndex = 0;
		// Disabled so model.render skips it; render turns it on only for the shadow and stroke
		// passes and turns it off again afterwards.
		group.disabled = true;
		model.groupArray [numMaterials] = group;
		group.numIndices = numCharacters * 6;
		group.indiceArray = new int [group.numIndices];
		group.numIndices = 0;
		for (b = 0; b < numCharacters; b++) {
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c - 4;
			group.indiceArray [group.numIndices++] = c - 2;
		}
		c = 0;
	}

	// This walk repeats the tag parsing of the first pass so each quad lands in its style's group
	// in the same vertex order the layout pass writes.
	materialStyle = 0;
	group = model.groupArray [materialStyle];
	for (b = 0; b < numChars; b++) {
		char uni = textString [b];  //  keeping it a string allows us to have "invisible" characters with unicode numbers in the string
		if (inTag) {
			if (uni == kCharTagClose) {
				inTag = false;
				if (tagString != null) {
					int intValue = -1;
					if (Int32.TryParse (tagString, out intValue)) {
						// Styles are checked against numMaterials here; after the first pass every
						// valid tag is below it.
						if (intValue >= 0 && intValue < numMaterials) {
							materialStyle = intValue;  group = model.groupArray [materialStyle];
						}
					}
					tagString = null;
				}
			} else { tagString += uni.ToString(); }
		} else if (uni == kCharTagOpen) {
			tagString = "";
			inTag = true;
		} else if (UniChar.isWhiteSpace (uni)) {
		} else {
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c++;
			group.indiceArray [group.numIndices++] = c - 4;
			group.indiceArray [group.numIndices++] = c - 2;

			// This list must match the first pass, or a group would write past the index array
			// sized from those counts.
			if (UniChar.hasAccent (uni) ||
				uni == UniChar.kCopyright ||
				uni == UniChar.kRegistered ||
				uni == UniChar.kTrademark ||
				uni == '\u2260' ||
				uni == UniChar.kAEligC ||
				uni == UniChar.kAEligSmall ||
				uni == UniChar.kOELigC ||
				uni == UniChar.kOELigSmall ||
				uni == UniChar.kDoubleQuoteL ||
				uni == UniChar.kDoubleQuoteR ||
				uni == UniChar.kDoubleQuote9 ||
				uni == UniChar.kGuillemotL ||
				uni == UniChar.kGuillemotR) {

				int numThisChar = 1;
				if (uni == UniChar.kCopyright || uni == UniChar.kRegistered) {
					numThisChar = 2;
				}
				for (int charIter = 0;  charIter < numThisChar;  charIter++) {
					group.indiceArray [group.numIndices++] = c++;
					group.indiceArray [group.numIndices++] = c++;
					group.indiceArray [group.numIndices++] = c++;
					group.indiceArray [group.numIndices++] = c++;
					group.indiceArray [group.numIndices++] = c - 4;
					group.indiceArray [group.numIndices++] = c - 2;
				}
			}
		}
	}
	if (tagString != null) { tagString = null; }

	// With a stroke or shadow display, each group index, including the extra outline group, is run
	// through getStyleMatIndex, creating any slot material that is still missing.
	if (displayType != MdlTextDisplay.fill && numMaterials != 0) {
		for (b = 0;  b < model.numGroups;  b++) {
			model.groupArray [b].materialIndex = getStyleMatIndex (b, true);
		}
	}

	//
	// fourth pass, character layout
	//

	int vertVals;  // counts the location values that have been moved into line position
	int numChar, vertsAdded;  // counts the characters and vert values added to the mesh
	vertVals = 0;
	vertsAdded = numChar = 0;
	// A value of 100 marks the start of a line: no charSpacing is added before the first
	// character, and each line close resets to it.
	int charLast      = 100;
	int charNow       = 100;
	char uniLast      = (char) 0;
	char uniNow       = (char) 0;
	// xLeft and xRight are the top and bottom y of the current line, starting at 0.5 and -0.5, and
	// move down by lineSpacing per line.
	float xLeft       = 0.5f;
	float xCenter     = 0.5f;
	float xRight      = -0.5f;
	float charWidth   = 1;
	float lineWidth   = 0;
	bool hasNewLine   = false;
	int lineStart     = 0;
	// The lineStart fields snapshot the state at the last break point, so wrapping can roll
	// geometry and width back to it.
	float lineStartMP = 0;
	int lineStartMI   = 0;
	int lineStartMV   = 0;
	float lineOffset  = 0;
	bool wrapSingleWord = false;

	MdlTextFont font = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);
	// Right-to-left text only changes one rule below: the character U+2033 forces the bitmap path.
	bool isLTR = (font.getSysFont (false).textIsRightToLeft == false);
	inTag = false;
	// The loop runs to b == numChars inclusive so the last line is closed and centred like the
	// others.
	for (b = 0; b <= numChars; b++) {
		uniNow = (b == numChars ? (char) 0 : textString [b]);
		if (inTag && b != numChars) {
			if (uniNow == kCharTagClose) {
				inTag = false;
			}
		} else if (b != numChars && uniNow == kCharTagOpen) {
			inTag = true;
		} else if (hasNewLine || b == numChars || uniNow == '\r' || uniNow == '\n') {
			lineWidth -= font.getKerning (charLast, 100, uniLast, uniNow);
			float lineHalf = lineWidth * 0.5f;
			// xCenter stays 0.5, so with lineSpacing 1 the first line gives (0.5 + 0.5) / 2 = 0.5
			// and the second gives (0.5 + 1.5) / 2 = 1, which makes fullRadiusY half the height of
			// the line block.
			float lineHalfCorrect = (xCenter - xRight) * 0.5f;
			if (lineHalf > fullRadiusX) { fullRadiusX = lineHalf; }
			if (lineHalfCorrect > fullRadiusY) { fullRadiusY = lineHalfCorrect; }
			// With edge alignment and a wrap width, every line shifts by half the wrap width, so
			// lines start at the same left edge instead of being centred.
			if (alignToEdge && maxLineWidth != 0) {
				lineHalf = (float) (maxLineWidth * 0.5);
			}
			for (int locIter = vertVals;  locIter < mesh.numLocs;  locIter += 3) {
				mesh.locArray [locIter] = mesh.locArray [locIter] - (lineHalf - lineOffset);
			}
			vertVals = mesh.numLocs;
			charLast = 100;
			uniLast  = (char) 0;
			// In vertical mode every character closes a line, so characters stack downward by 1 +
			// charSpacing; a real line break returns to the top and adds lineSpacing to
			// lineOffset, moving the next column right.
			if (flagVertical) {
				if (hasNewLine) {
					xLeft   -= (1.0f + (float) charSpacing);
					xRight  -= (1.0f + (float) charSpacing);
				} else {
					xLeft   = 0.5f;
					xRight  = -0.5f;
				}
			} else {
				xLeft   -= (float) lineSpacing;
				xRight  -= (float) lineSpacing;
			}
			lineWidth = 0;
			if (hasNewLine) {
				hasNewLine = false;
				// hasNewLine was set after the previous character, so stepping back lets the
				// current character be laid out again at the start of the new line.
				if (b != numChars) { b--; }
			} else {
				// A "\r\n" or "\n\r" pair is taken as one break, while two equal break characters
				// count as two.
				if (b < numChars - 1 && uniNow != textString [b + 1]) {
					if (textString [b + 1] == '\r' || textString [b + 1] == '\n') { b++; }
				}
				if (flagVertical) { lineOffset += (float) lineSpacing; }
			}
			lineStart    = b + 1;
			lineStartMP  = 0;
			wrapSingleWord = false;
		} else {
			// One unsupported character discards everything built so far and switches the whole
			// text to the bitmap path.
			charNow = MdlTextFont.getCharIndex (uniNow);
			bool failThisChar;
			if (isLTR == false && uniNow == '\u2033') {
				failThisChar = true;
			} else if (MdlTextFont.isSupported (uniNow, charNow)) {
				failThisChar = false;
			} else if (uniNow == kCharTagOpen || uniNow == kCharTagClose) {
				failThisChar = false;
			} else {
				failThisChar = true;
			}
			if (failThisChar) {
				model.reset(true);
				useCustomImage = true;
				makeModelCustom();
				return;
			}

			int matchCharNow;
			char matchUniNow;
			// With flagNumericSpacing, character indexes 20 to 29 and '-' are kerned as index 20
			// with '0', so they all take the same advance.
			if (flagNumericSpacing && charNow >= 20 && charNow < 30) {
				matchCharNow = 20;
				matchUniNow  = '0';
			} else if (flagNumericSpacing && uniNow == '-') {
				matchCharNow = 20;
				matchUniNow  = '0';
			} else {
				matchCharNow = charNow;
				matchUniNow  = uniNow;
			}

			// Kerning shortens the line; charSpacing widens it between characters but not before
			// the first character of a line.
			lineWidth -= font.getKerning (charLast, matchCharNow, uniLast, matchUniNow) - (charLast == 100 ? 0.0f : (float) charSpacing);
			charLast   = matchCharNow;
			uniLast    = matchUniNow;
			if (UniChar.isWhiteSpace (uniNow) == false) {
				numChar++;
				// Whitespace advances the line but adds no quad; vertsAdded counts what
				// addCharToMesh reports so a wrap can roll it back.
				vertsAdded += font.addCharToMesh (mesh, uniNow, charNow, charWidth, lineWidth, xLeft, xRight, flagHasNormals);
			}
			lineWidth += charWidth;
			if (thousanthSpacing != 0 && isThousanths (b)) {
				lineWidth += (float) thousanthSpacing;
			}
			if (flagVertical) { hasNewLine = true; }
			// Break points are whitespace, '/', and a '-' that has a letter or digit on both
			// sides.
			bool wordBreak = UniChar.isWhiteSpace (uniNow) || uniNow == '/';
			if (uniNow == '-' && b != 0 && char.IsLetterOrDigit (textString [b - 1]) && b < numChars - 1 && char.IsLetterOrDigit (textString [b + 1])) {
				wordBreak = true;
			}
			if (wordBreak) {
				wrapSingleWord = true;
				lineStart      = b;
				lineStartMI    = numChar;
				lineStartMV    = vertsAdded;
				lineStartMP    = lineWidth;
				if (UniChar.isWhiteSpace (uniNow)) {
					// For a whitespace break the saved width backs out the space and its kerning,
					// so the wrapped line is measured without the trailing space.
					lineStartMP -= charWidth - font.getKerning (charLast, 100, uniLast, (char) 0) - font.getKerning (100, charLast, (char) 0, uniLast);
				}
			}
			// Overflow is tested without the trailing kerning of the last character, the same term
			// that is removed when a line closes.
			if (maxLineWidth > 0) {
				if (lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0) > maxLineWidth) {
					if (wrapSingleWord) {

						// With a break point, the geometry after it is dropped by moving the mesh
						// cursors back, and b returns to the break character. The line then closes
						// on the next step, and layout resumes with the character after the break,
						// so a space or hyphen stays on the old line.
						int charDrop  = numChar - lineStartMI;
						charDrop += vertsAdded - lineStartMV;
						uniLast   = textString [lineStart];
						charLast  = MdlTextFont.getCharIndex (uniLast);

						numChar   = lineStartMI;
						vertsAdded = lineStartMV;
						lineWidth = lineStartMP;
						b         = lineStart;
						mesh.numLocs -= charDrop * 12;
						if (flagHasNormals) { mesh.numNormals -= charDrop * 12; }
						mesh.numUVs -= charDrop * 8;
					}
					// Without a break point the word is cut: the current character stays on this
					// line and the next character starts a new one.
					hasNewLine = true;
				}
			}
		}
	}
	// Only marks the model ready if setReadyState has already been called on this text.
	if (textIsReady) { model.setReadyState(); }
}


/// <summary>
/// Calling it again does nothing; fonts already created by classSetLanguage are kept.
/// </summary>
public static void classInit() {
	if (classIsInitialized) { return; }
	classIsInitialized = true;

	if (fontRegular == null) {  fontRegular = new MdlTextFont (MdlFonts.normal);  }
	if (fontBold    == null) {  fontBold    = new MdlTextFont (MdlFonts.bold);  }
}


/// <summary>
/// classIsInitialized is cleared after disposal, so a later classInit reloads the fonts.
/// </summary>
public static void classDispose() {
	if (!classIsInitialized) { return; }
	classIsInitialized = false;

	if (fontRegular != null) {  fontRegular.dispose();  fontRegular = null;  }
	if (fontBold    != null) {  fontBold.dispose();     fontBold    = null;  }
}


/// <summary>
/// Creates the fonts if needed but leaves classIsInitialized unchanged; a later classInit keeps
/// these fonts because of its null checks.
/// </summary>
public static void classSetLanguage (string languageCode, string regionCode) {
	if (fontRegular == null) {  fontRegular = new MdlTextFont (MdlFonts.normal);  }
	if (fontBold == null) {  fontBold = new MdlTextFont (MdlFonts.bold);  }
	fontRegular.setLanguage (languageCode, regionCode);
	fontBold.setLanguage (languageCode, regionCode);
}


/// <summary>
/// Returns true for any code other than the seven listed; the comparison is ordinal and
/// case-sensitive, so "EN" counts as custom.
/// </summary>
public static bool languageIsCustom (string languageCode) {
	return (languageCode.Equals ("en") == false &&
			languageCode.Equals ("de") == false &&
			languageCode.Equals ("es") == false &&
			languageCode.Equals ("fr") == false &&
			languageCode.Equals ("it") == false &&
			languageCode.Equals ("nl") == false &&
			languageCode.Equals ("pt") == false);
}


/// <summary>
/// For example, style 3 gives the open marker, the text "3", then the close marker, which makeModel
/// reads as a switch to style 3.
/// </summary>
public static string makeTagString (int styleIndex) {
	return kStringTagOpen + styleIndex.ToString() + kCharTagClose;
}


/// <summary>
/// The string is set to null here, so later calls that read textString on this object would need a
/// new string.
/// </summary>
public void dispose() {
	if (model != null) { model.dispose();  model = null; }
	if (textString != null) { textString = null; }

	if (customFont != null) { customFont.dispose();  customFont = null; }
}


/// <summary>
/// Stroke and shadow materials are copied only when the copied display type uses them, then slots
/// are copied in order from 0 until the source's first missing slot.
/// </summary>
public void copyDisplayStyle (MdlText source, bool copyMaterials) {
	if (source == null) { return; }
	displayType    = source.displayType;
	displayStrokeSize             = source.displayStrokeSize;
	displayStrokeOffsetZ               = source.displayStrokeOffsetZ;
	displayShadowOffsetX               = source.displayShadowOffsetX;
	displayShadowOffsetY               = source.displayShadowOffsetY;
	displayShadowOffsetZ               = source.displayShadowOffsetZ;

	MdlMaterial dest, src;

	if (displayType == MdlTextDisplay.fillStroke ||
		displayType == MdlTextDisplay.fillStrokeShadow) {
		src = source.getStyleMat (kStyleIndexStroke, false);
		if (src != null) {
			dest = getStyleMat (kStyleIndexStroke, true);
			if (dest != null) {
				dest.copyMaterial (src);
			}
		}
	}

	if (displayType == MdlTextDisplay.fillShadow ||
		displayType == MdlTextDisplay.fillStrokeShadow) {
		src = source.getStyleMat (kStyleIndexShadow, false);
		if (src != null) {
			dest = getStyleMat (kStyleIndexShadow, true);
			if (dest != null) {
				dest.copyMaterial (src);
			}
		}
	}

	for (int a = 0; a < kMaxMaterials; a++) {
		src = source.getStyleMat (a, false);
		if (src == null) { break; }
		dest = getStyleMat (a, true);
		if (dest != null) { dest.copyMaterial (src); }
	}
}


/// <summary>
/// Draw order is shadow, then stroke, then the normal fill, each under its own camera push so the
/// offsets do not build up across passes.
/// </summary>
public void render (CoreRender renderEngine, double opacity) {
	int stk, shadowMatIndex, numGroups;

	if (!textIsReady) { return; }
	if (needToMakeModel) { makeModel(); }
	if ((fontUsed == MdlFonts.bold ? fontBold : fontRegular).readyToRender() == false) { return; }

	CoreCamera cam = renderEngine.activeCamera;
	MdlMaterial mat;
	// In split mode the camera starts at the left edge and moves right by half a child's width
	// before and after drawing it. With child radii 1 and 2 (total 3) the start is -3, child 0 is
	// centred at -2, and child 1 at 1.
	if (splitTheNumbers && numSplits != 0) {
		MdlMaterial colMat = getStyleMat (0, true);
		cam.push();
		if (maxRadiusX != 0 && fullRadiusX > maxRadiusX) {
			cam.setScale (maxRadiusX / fullRadiusX, 1, 1);
		}
		// Right-to-left text mirrors the walk: it starts at the right edge and moves left.
		if (fontRegular.getSysFont (false).textIsRightToLeft) {
			cam.setLoc (fullRadiusX, 0, 0);
			for (int a = 0;  a < numSplits;  a++) {
				MdlMaterial sMat = splitModels [a].getStyleMat (0, true);
				sMat.materialDiffuse [0] = colMat.materialDiffuse [0];
				sMat.materialDiffuse [1] = colMat.materialDiffuse [1];
				sMat.materialDiffuse [2] = colMat.materialDiffuse [2];
				cam.setLoc (-splitModels [a].fullRadiusX, 0, 0);
				splitModels [a].render (renderEngine, opacity);
				cam.setLoc (-splitModels [a].fullRadiusX, 0, 0);
			}
		} else {
			cam.setLoc (-fullRadiusX, 0, 0);
			for (int a = 0;  a < numSplits;  a++) {
				MdlMaterial sMat = splitModels [a].getStyleMat (0, true);
				sMat.materialDiffuse [0] = colMat.materialDiffuse [0];
				sMat.materialDiffuse [1] = colMat.materialDiffuse [1];
				sMat.materialDiffuse [2] = colMat.materialDiffuse [2];
				cam.setLoc (splitModels [a].fullRadiusX, 0, 0);
				splitModels [a].render (renderEngine, opacity);
				cam.setLoc (splitModels [a].fullRadiusX, 0, 0);
			}
		}
		cam.pop();

		return;
	}

	// prepareForRender may leave the model not ready, for example while textures load, and then
	// nothing is drawn this frame.
	if (model.numGroups == 0) { return; }
	if (model.getState() != MdlModel.MdlState.readyToRender) {
		model.prepareForRender();
		if (model.getState() != MdlModel.MdlState.readyToRender) { return; }
	}

	// we are not currently object aligned to any kind of spline, we will allow for capping the
	// horizontal size by scale down full size.  only horizontal scale down is necessary since we
	// are always using horizontal text.
	if (maxRadiusX != 0 && fullRadiusX > maxRadiusX) {
		cam.push();
		cam.setScale (maxRadiusX / fullRadiusX, 1, 1);
	}
	// Stroke alpha ends at opacity cubed, and shadow alpha too when stroke is also on: at 0.5 the
	// fill draws at 0.5 and the stroke at 0.125.
	if (opacity != 1.0) {
		for (stk = 0;  stk < kMaxMaterials; stk++) {
			mat = getStyleMat (stk, false);
			if (mat != null) {
				memStyleAlpha [stk] = mat.materialAlpha;
				mat.materialAlpha *= (float) opacity;
				if (stk == kStyleIndexStroke) {
					mat.materialAlpha *= (float) (opacity * opacity);
				} else if (stk == kStyleIndexShadow && displayType == MdlTextDisplay.fillStrokeShadow) {
					mat.materialAlpha *= (float) (opacity * opacity);
				}
			}
		}
	}

	// The line block runs from 0.5 downward, so this shift centres it: two lines give fullRadiusY
	// 1 and a shift of 0.5.
	if (fullRadiusY != 0.5) {
		cam.push();
		cam.setLoc (0, fullRadiusY - 0.5, 0);
	}

	// the last group covers all characters, and is used for the shadow and stroke areas
	numGroups = model.numGroups - 1;
	MdlGroup renderSel = model.groupArray [numGroups];

	// render shadow-only area
	if (displayType == MdlTextDisplay.fillShadow || displayType == MdlTextDisplay.fillStrokeShadow) {
		shadowMatIndex = getStyleMatIndex (kStyleIndexShadow, true);
		int preShader = renderSel.materialIndex;
		renderSel.materialIndex = shadowMatIndex;
		renderSel.disabled = false;
		cam.push();
		cam.setLoc (displayShadowOffsetX, displayShadowOffsetY, displayShadowOffsetZ);
		// With a stroke as well, the shadow is drawn four more times, offset by the stroke size
		// around the shadow position, so it is as thick as the stroked text.
		if (displayType == MdlTextDisplay.fillStrokeShadow) {
			cam.setLoc (displayStrokeSize, 0, 0);
			model.renderGroup (renderEngine, null, numGroups);
			cam.setLoc (-displayStrokeSize, displayStrokeSize, 0);
			model.renderGroup (renderEngine, null, numGroups);
			cam.setLoc (-displayStrokeSize, -displayStrokeSize, 0);
			model.renderGroup (renderEngine, null, numGroups);
			cam.setLoc (displayStrokeSize, -displayStrokeSize, 0);
		}
		model.renderGroup (renderEngine, null, numGroups);
		cam.pop();
		renderSel.materialIndex = preShader;
		renderSel.disabled = (numGroups != 0);
	}

	// render stroke-only area
	if (displayType == MdlTextDisplay.fillStroke || displayType == MdlTextDisplay.fillStrokeShadow) {
		stk = getStyleMatIndex (kStyleIndexStroke, true);
		int preShader = renderSel.materialIndex;
		renderSel.materialIndex = stk;
		renderSel.disabled = false;
		cam.push();
		// Each setLoc adds to the previous offset, so the four draws sit at (+s,0), (0,+s), (-s,0)
		// and (0,-s) around the text.
		cam.setLoc (displayStrokeSize, 0, displayStrokeOffsetZ);
		model.renderGroup (renderEngine, null, numGroups);
		cam.setLoc (-displayStrokeSize, displayStrokeSize, 0);
		model.renderGroup (renderEngine, null, numGroups);
		cam.setLoc (-displayStrokeSize, -displayStrokeSize, 0);
		model.renderGroup (renderEngine, null, numGroups);
		cam.setLoc (displayStrokeSize, -displayStrokeSize, 0);
		model.renderGroup (renderEngine, null, numGroups);
		cam.pop();
		renderSel.materialIndex = preShader;
		renderSel.disabled = (numGroups != 0);
	}

	// Draws every enabled group with its own material; the outline group is disabled again by now.
	model.render (renderEngine, null);

	if (maxRadiusX != 0 && fullRadiusX > maxRadiusX) {
		cam.pop();
	}
	if (fullRadiusY != 0.5) {
		cam.pop();
	}

	// Restores the alphas saved above so the opacity does not build up over frames.
	if (opacity != 1.0) {
		for (stk = 0;  stk < kMaxMaterials;  stk++) {
			mat = getStyleMat (stk, false);
			if (mat != null) {
				mat.materialAlpha = memStyleAlpha [stk];
			}
		}
	}
}


public void render (CoreRender renderEngine) {
	render (renderEngine, 1.0);
}


/// <summary>
/// Draws characters on a ring of the given radius, rotating over time, and returns the seconds left
/// in the sweep. It relies on charCenters, charOrder, renderDistance and eyeLocation from
/// splitCharactersIntoGroups, with one group per character.
/// </summary>
public double renderTextRing (CoreRender renderEngine, double radius, double anglePerSecond, double timeProgressed, bool continuous) {
	double periodBegin = +180;
	double periodEnd   = -180;
	CoreCamera cam = renderEngine.activeCamera;

	double circleCircum = 2 * Math.PI * radius;
	// degreeView is the negative angle taken up by half the text; with a circumference of 360
	// units and fullRadiusX 30 it is -30.
	double degreeView   = -360 * fullRadiusX / circleCircum;
	// Outside continuous mode the sweep is -360 plus twice degreeView, so the text starts fully
	// before +180 and ends fully past -180; the example gives -420.
	double arcAngle     = (continuous ? -360 : periodEnd - periodBegin + (degreeView * 2));
	double secondView   = -arcAngle / anglePerSecond;

	if ((fontUsed == MdlFonts.bold ? fontBold : fontRegular).readyToRender() == false) {
		return secondView - timeProgressed;
	}
	// With anglePerSecond 60 the sweep takes 7 seconds and at runs from 210 at time 0 to -210 at
	// time 7.
	double at = periodBegin - degreeView + (arcAngle * timeProgressed / secondView);

	// The eye position is read once, so every character's distance is measured from the same
	// point.
	cam.getEyePosition (eyeLocation);
	for (int a = 0;  a < model.numGroups;  a++) {
		if (charCenters != null) {
			double rotateAt = at;
			rotateAt -= (degreeView * charCenters [a] / fullRadiusX);
			cam.push();
			cam.setAngle (rotateAt, 0, 1, 0);
			cam.setLoc (0, 0, radius);
			renderDistance [a] = cam.getDistanceFromEye (eyeLocation);
			cam.pop();
		} else {
			renderDistance [a] = 0;
		}
		charOrder [a] = a;
	}

	// sort out far to near
	for (int a = 0; a < model.numGroups; a++) {
		for (int b = a + 1;  b < model.numGroups;  b++) {
			if (renderDistance [b] > renderDistance [a]) {
				int i = charOrder [a];   charOrder [a] = charOrder [b];  charOrder [b] = i;
				double o = renderDistance [a];  renderDistance [a] = renderDistance [b];  renderDistance [b] = o;
			}
		}
	}

	for (int a = 0;  a < model.numGroups;  a++) {
		int c = charOrder [a];
		double rotateAt = at;
		if (charCenters != null) { rotateAt -= (degreeView * charCenters [c] / fullRadiusX); }
		// Outside continuous mode a character is drawn only while its own angle is within 180 to
		// -180.
		if (continuous || (rotateAt <= periodBegin && rotateAt >= periodEnd)) {
			cam.push();
			cam.setAngle (rotateAt, 0, 1, 0);
			cam.setLoc ((charCenters == null ? 0 : -charCenters [c]), 0, radius);
			model.renderGroup (renderEngine, null, c);
			cam.pop();
		}
	}

	return secondView - timeProgressed;
}


/// <summary>
/// Returns the material index for a slot, creating it with autoCreate. Its texture is taken from
/// slot 0's material when that exists, otherwise from the font, but a text that is not using the
/// bitmap path always uses the font texture.
/// </summary>
public int getStyleMatIndex (int styleIndex, bool autoCreate) {
	if (styleIndex < 0 || styleIndex >= kMaxMaterials) { return -1; }

	MdlTextFont font = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);
	int c = styleMat [styleIndex];

	int textureSource = (styleMat [0] == -1 ? font.textureID : model.materialArray [0].getTexture (MdlMaterial.MdlMapType.diffuse));
	if (useCustomImage == false && textureSource != font.textureID) {
		textureSource = font.textureID;
	}

	if (c == -1) {
		// Without autoCreate a missing slot gives -1, which getStyleMat turns into null.
		if (!autoCreate) { return -1; }
		c = styleMat [styleIndex] = model.addNewMaterial();
		MdlMaterial mat = model.materialArray [c];
		// New materials are unlit white, two-sided and skip depth writes, so their colour comes
		// from the texture and from values set later.
		mat.culling                   = MdlMaterial.MdlCullType.noCull;
		mat.suppressDepth             = true;
		mat.materialAmbient [0]       = mat.materialAmbient [1]  = mat.materialAmbient [2]  = 1;
		mat.materialDiffuse [0]       = mat.materialDiffuse [1]  = mat.materialDiffuse [2]  = 1;
		mat.materialSpecular [0]      = mat.materialSpecular [1] = mat.materialSpecular [2] = 0;
		mat.materialShininess         = 0;
		mat.setTexture (MdlMaterial.MdlMapType.diffuse, textureSource);
	} else {
		model.materialArray [c].setTexture (MdlMaterial.MdlMapType.diffuse, textureSource);
	}

	// Only bitmap-path materials wait for textures.
	model.materialArray [c].waitForTextures = useCustomImage;
	return c;
}

public MdlMaterial getStyleMat (int styleIndex, bool autoCreate) {
	int mat = getStyleMatIndex (styleIndex, autoCreate);
	if (mat >= 0) { return model.materialArray [mat]; }
	return null;
}


/// <summary>
/// If the geometry is already built the model is marked ready now; otherwise makeModel does it when
/// it runs.
/// </summary>
public void setReadyState() {
	textIsReady = true;
	if (needToMakeModel == false) { model.setReadyState(); }
}


public bool modelCreated() {
	return (needToMakeModel == false);
}


public void createModel() {
	if (needToMakeModel) { makeModel(); }
}


/// <summary>
/// Unlike the constructor and setText, this checks every character above space, not only the first.
/// </summary>
public bool requiresCustomImage() {
	int c;
	int numChars = textString.Length;
	if (numChars == 0) { return false; }

	for (c = 0; c < numChars; c++) {
		// keeping it a string allows us to have "invisible" characters with unicode numbers in the string
		char uni   = textString [c];
		int charIndex = MdlTextFont.getCharIndex (uni);
		if (uni > ' ' && MdlTextFont.isSupported (uni, charIndex) == false && uni != kCharTagOpen && uni != kCharTagClose) {
			return true;
		}
	}

	return false;
}


public bool textIsEmpty() {
	return (textString.Length == 0);
}


/// <summary>
/// Setting the same string with the same normals flag, or empty over empty, returns at once without
/// a rebuild.
/// </summary>
public void setText (string theString, bool createNormals) {

	// a null or empty string must have its text array represented by a null value.
	// also check to make sure there is a change, because the processing that can
	// happen after setting the string is a little costly.
	if (theString == null || theString.Length == 0) {
		if (textString.Length == 0) { return; }
	} else if (textString.Equals (theString) && createNormals == flagHasNormals) {
		return;
	}

	// Split mode breaks the string into alternating runs of digits and non-digits, such as "ab12c"
	// into "ab", "12" and "c"; once 16 runs exist, the rest of the string goes into the last run.
	if (splitTheNumbers) {
		textString = (theString != null ? theString : "");
		flagHasNormals = createNormals;
		int len = textString.Length;
		if (len == 0) {
			for (int a = 0;  a < numSplits;  a++) { splitModels [a].dispose();  splitModels [a] = null; }
			splitModels = null;  numSplits = 0;
			return;
		}

		int numSplit = 16;
		string[] splitStr = new string [numSplit];
		for (int a = 0;  a < numSplit;  a++) { splitStr [a] = ""; }

		bool digitsFirst = false;
		int digitGroup = 0;
		for (int a = 0;  a < len;  a++) {
			bool isDigit = (textString [a] >= '0' && textString [a] <= '9');
			if (digitGroup == 0 || isDigit != digitsFirst) {
				if (digitGroup >= numSplit) {
				} else {
					digitsFirst = isDigit;
					digitGroup++;
				}
			}
			splitStr [digitGroup - 1] += textString [a];
		}
		// Children are rebuilt only when the run count changes; otherwise the existing ones are
		// reused and only their text changes.
		if (digitGroup != numSplits && splitModels != null) {
			for (int a = 0; a < numSplits;  a++) {
				splitModels [a].dispose();  splitModels [a] = null;
			}
			splitModels = null;  numSplits = 0;
		}

		if (splitModels == null) {
			numSplits = digitGroup;
			splitModels = new MdlText [numSplits];
			for (int a = 0; a < numSplits; a++) {
				// Each new child starts empty and copies the display settings and every style
				// material that exists on this text.
				splitModels [a] = new MdlText (null);
				splitModels [a].flagNumericSpacing = flagNumericSpacing;
				splitModels [a].flagHasNormals     = flagHasNormals;
				splitModels [a].displayType        = displayType;
				splitModels [a].displayStrokeSize  = displayStrokeSize;
				splitModels [a].displayStrokeOffsetZ    = displayStrokeOffsetZ;
				splitModels [a].displayShadowOffsetX    = displayShadowOffsetX;
				splitModels [a].displayShadowOffsetY    = displayShadowOffsetY;
				splitModels [a].displayShadowOffsetZ    = displayShadowOffsetZ;
				for (int b = 0;  b < kMaxMaterials;  b++) {
					if (getStyleMatIndex (b, false) >= 0) {
						MdlMaterial src = getStyleMat (b, false);
						splitModels [a].getStyleMat (b, true).copyMaterial (src);
					}
				}
			}
		}

		// The total width is the sum of the child widths, and the height is the tallest child.
		fullRadiusX = fullRadiusY = 0;
		for (int a = 0;  a < numSplits && a < digitGroup;  a++) {
			splitModels [a].setText (splitStr [a]);
			fullRadiusX += splitModels [a].getRadiusX();
			if (splitModels [a].getRadiusY() > fullRadiusY) { fullRadiusY = splitModels [a].getRadiusY(); }
		}

		return;
	}

	if (numSplits != 0) {
		for (int a = 0;  a < numSplits;  a++) { splitModels [a].dispose();  splitModels [a] = null; }
		splitModels = null;  numSplits = 0;
	}

	// Bitmap textures are cleared from the materials so a later build does not reuse the old
	// image; materials using the font texture keep it.
	model.reset (true);
	MdlTextFont font = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);
	for (int modelIter = 0;  modelIter < model.numMaterials;  modelIter++) {
		if (model.materialArray [modelIter].getTexture (MdlMaterial.MdlMapType.diffuse) != font.textureID) {
			model.materialArray [modelIter].setTexture (MdlMaterial.MdlMapType.diffuse, -1);
		}
	}
	// The ring arrays are dropped, so splitCharactersIntoGroups must run again before
	// renderTextRing.
	if (charCenters != null) { charCenters = null; }
	if (charOrder != null) { charOrder = null; }
	if (renderDistance != null) { renderDistance = null; }
	if (eyeLocation != null) { eyeLocation = null; }

	textString     = (theString != null ? theString : "");
	flagHasNormals = createNormals;
	useCustomImage = false;
	if (textString.Length != 0 &&
		!MdlTextFont.isSupported (textString [0]) &&
		textString [0] != kCharTagOpen &&
		textString [0] != kCharTagClose) {
		useCustomImage = true;
	}
	needToMakeModel = true;
	// The text stays drawable: setReadyState marks it ready, and the geometry is built on the next
	// render or query.
	setReadyState();
}


public void setText (string theString) {
	setText (theString, flagHasNormals);
}


/// <summary>
/// Changing the font throws away the geometry, since glyph widths and kerning differ between fonts.
/// </summary>
public void setFont (MdlFonts whichFont) {
	if (whichFont != fontUsed) {
		fontUsed = whichFont;
		model.reset (true);
		needToMakeModel = true;
		setReadyState();
	}
}


/// <summary>
/// Replaces the bitmap-path font, sized 48 or 24 by useLargeFont at the time of the call; the
/// current model is not rebuilt here.
/// </summary>
public void setLanguage (string languageCode, string regionCode) {
	if (customFont != null) { customFont.dispose();  customFont = null; }
	if (languageCode != null) {
		MdlTextFont font = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);
		customFont = new MyFont (languageCode, regionCode, (useLargeFont ? 48 : 24), font.isBold());
	}
}


/// <summary>
/// Any change in wrap width resets the model so makeModel wraps the lines again on next use.
/// </summary>
public void setMaxLineWidth (double maxWidth) {
	if (maxWidth == maxLineWidth) { return; }
	maxLineWidth = maxWidth;
	model.reset (true);
	needToMakeModel = true;
}


public void setMaxRadiusX (double maxRadiusX) {
	this.maxRadiusX = maxRadiusX;
}


/// <summary>
/// Returns the capped radius that render draws at, not the laid-out width.
/// </summary>
public double getRadiusX() {
	if (needToMakeModel) { makeModel(); }
	if (maxRadiusX != 0 && fullRadiusX > maxRadiusX) { return maxRadiusX; }
	return fullRadiusX;
}


public double getRadiusY() {
	if (needToMakeModel) { makeModel(); }
	return fullRadiusY;
}


/// <summary>
/// Transforms the vertices in place. A negative styleIndex or a bitmap text transforms whole
/// meshes; otherwise only the quads of one group are changed, and an index at or past numGroups
/// changes nothing.
/// </summary>
public void applyMatrix (MathMat4 theMatrix, int styleIndex, bool transformNormals) {
	if (needToMakeModel) { makeModel(); }
	if (styleIndex >= model.numGroups) { return; }

	if (styleIndex < 0 || useCustomImage) {
		for (int a = 0;  a < model.numMeshes;  a++) {
			model.meshArray [a].applyMatrix (theMatrix, transformNormals);
		}
		return;
	}

	MdlGroup group = model.groupArray [styleIndex];
	MdlMesh mesh  = model.meshArray [group.meshIndex];
	bool doNorm = transformNormals && mesh.numNormals > 0;
	bool doTan  = transformNormals && mesh.numTangents > 0;

	MathMat3 normMat = null;
	if (doNorm || doTan) {
		normMat = new MathMat3();
		theMatrix.createNormalMatrix (normMat);
	}
	// Each six-index run begins with its quad's first vertex and the four vertices are
	// consecutive, so 12 location floats are changed per run.
	for (int a = 0; a < group.numIndices; a += 6) {
		int vertsz = group.indiceArray [a] * 3;
		for (int b = vertsz;  b < vertsz + 3 * 4;  b += 3) {
			double x = mesh.locArray [b];  double y = mesh.locArray [b + 1];  double z = mesh.locArray [b + 2];
			// The matrix is read column-major, with elements 12 to 14 as the translation; normals
			// use the 3×3 normal matrix with no translation.
			mesh.locArray [b]      = (float) (theMatrix.matrix [0] * x + theMatrix.matrix [4] * y + theMatrix.matrix  [8] * z + theMatrix.matrix [12]);
			mesh.locArray [b + 1]  = (float) (theMatrix.matrix [1] * x + theMatrix.matrix [5] * y + theMatrix.matrix  [9] * z + theMatrix.matrix [13]);
			mesh.locArray [b + 2]  = (float) (theMatrix.matrix [2] * x + theMatrix.matrix [6] * y + theMatrix.matrix [10] * z + theMatrix.matrix [14]);

			if (doNorm) {
				double nx = mesh.normalArray [b];  double ny = mesh.normalArray [b + 1];  double nz = mesh.normalArray [b + 2];
				mesh.normalArray [b]      = (float) (normMat.matrix [0] * nx + normMat.matrix [3] * ny + normMat.matrix [6] * nz);
				mesh.normalArray [b + 1]  = (float) (normMat.matrix [1] * nx + normMat.matrix [4] * ny + normMat.matrix [7] * nz);
				mesh.normalArray [b + 2]  = (float) (normMat.matrix [2] * nx + normMat.matrix [5] * ny + normMat.matrix [8] * nz);
			}
		}
	}
	// Tangents have four floats per vertex, so offsets here use a stride of 4; only the first
	// three floats of each are rotated.
	if (doTan) {
		for (int a = 0; a < group.numIndices; a += 6) {
			int vertsz = group.indiceArray [a] * 4;
			for (int b = vertsz;  b < vertsz + 4 * 4;  b += 4) {
				double nx = mesh.tangentArray [b];  double ny = mesh.tangentArray [b + 1];  double nz = mesh.tangentArray [b + 2];
				mesh.tangentArray [b]      = (float) (normMat.matrix [0] * nx + normMat.matrix [3] * ny + normMat.matrix [6] * nz);
				mesh.tangentArray [b + 1]  = (float) (normMat.matrix [1] * nx + normMat.matrix [4] * ny + normMat.matrix [7] * nz);
				mesh.tangentArray [b + 2]  = (float) (normMat.matrix [2] * nx + normMat.matrix [5] * ny + normMat.matrix [8] * nz);
			}
		}
	}

	// Flags the mesh so its bounds are worked out again after the move.
	mesh.boundsAreUpToDate = false;
}


/// <summary>
/// Repeats makeModel's layout without geometry to find where a character sits: x is the midpoint of
/// its advance, centred like the line, and y is its line's position after render's vertical shift.
/// An index past the end gives x 0 and a y below the last line.
/// </summary>
public void getCharPosition (int characterIndex, MathVec2 xyPos) {
	if (!classIsInitialized) { classInit(); }

	xyPos.x = xyPos.y = 0;
	if (textString.Length == 0) { return; }
	int  numChars    = textString.Length;
	MdlTextFont font = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);

	int   charLast    = 100;
	int   charNow     = 100;
	char  uniLast     = (char) 0;
	char  uniNow      = (char) 0;
	float lineOffset  = 0;
	// This walk starts the line position at -0.5 and adds 0.5 on output, so the first line reports
	// y 0 before the shift by fullRadiusY - 0.5.
	float xLeft       = -0.5f;
	float charWidth   = 1;
	float lineWidth   = 0;
	bool hasNewLine   = false;
	int lineStart     = 0;
	float lineStartMP = 0;
	bool wrapSingleWord = false;

	bool inTag = false;
	int b;
	for (b = 0; b <= numChars; b++) {
		uniNow = (b == numChars ? (char) 0 : textString [b]);
		if (hasNewLine || b == numChars || uniNow == '\r' || uniNow == '\n') {
			lineWidth -= font.getKerning (charLast, 100, uniLast, (char) 0);
			// Answers once the line holding the character closes; an index that lands on the break
			// itself reports the line's full width, which is the cursor position after the last
			// character.
			if (b > characterIndex || (b == characterIndex && !hasNewLine)) {
				if (b == characterIndex) { xyPos.x = lineWidth; }
				float lineHalf = lineWidth * 0.5f;
				if (alignToEdge && maxLineWidth != 0) {
					lineHalf = (float) (maxLineWidth * 0.5);
				}
				xyPos.x -= (lineHalf - lineOffset);
				xyPos.y = xLeft + 0.5f;
				xyPos.y += fullRadiusY - 0.5;
				return;
			}
			charLast       = 100;
			uniLast        = (char) 0;
			if (flagVertical) {
				if (hasNewLine) {
					xLeft      -= (1.0f + (float) charSpacing);
				} else {
					xLeft      = -0.5f;
				}
			} else {
				xLeft      -= (float) lineSpacing;
			}
			lineWidth   = 0;
			if (hasNewLine) {
				hasNewLine = false;
				b--;
			} else {
				if (b < numChars - 1 && uniNow != textString [b + 1]) {
					if (textString [b + 1] == '\r' || textString [b + 1] == '\n') { b++; }
				}
				if (flagVertical) { lineOffset += (float) lineSpacing; }
			}
			lineStart      = b + 1;
			lineStartMP    = 0;
			wrapSingleWord = false;
		} else if (inTag) {
			if (uniNow == kCharTagClose) {
				inTag = false;
			}
		} else if (uniNow == kCharTagOpen) {
			inTag = true;
		} else {

			// exLastWidth is the left edge before this character; averaging it with the kerned
			// right edge gives the character's centre.
			float exLastWidth = lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0);
			charNow  = MdlTextFont.getCharIndex (uniNow);

			int matchCharNow;
			char matchUniNow;
			if (flagNumericSpacing && charNow >= 20 && charNow < 30) {
				matchCharNow = 20;
				matchUniNow  = '0';
			} else if (flagNumericSpacing && uniNow == '-') {
				matchCharNow = 20;
				matchUniNow  = '0';
			} else {
				matchCharNow = charNow;
				matchUniNow  = uniNow;
			}

			lineWidth -= font.getKerning (charLast, matchCharNow, uniLast, matchUniNow) - (charLast == 100 ? 0.0f : (float) charSpacing);
			charLast   = matchCharNow;
			uniLast    = matchUniNow;
			if (b == characterIndex) {
				xyPos.x = lineWidth;
				xyPos.x += font.getKerning (100, matchCharNow, (char) 0, matchUniNow);
				xyPos.x = (xyPos.x + exLastWidth) * 0.5;
			}
			lineWidth += charWidth;
			if (thousanthSpacing != 0 && isThousanths (b)) {
				lineWidth += (float) thousanthSpacing;
			}
			if (flagVertical) { hasNewLine = true; }
			// Break points in this walk are ' ', '-' and '/', with no letter check on '-', and the
			// saved width backs out the trailing space only.
			if (uniNow == ' ' || uniNow == '-' || uniNow == '/') {
				wrapSingleWord = true;
				lineStart      = b;
				lineStartMP    = lineWidth;
				if (uniNow != '-' && uniNow != '/') {
					lineStartMP -= charWidth - font.getKerning (charLast, 100, uniLast, (char) 0) - font.getKerning (100, charLast, (char) 0, uniLast);
				}
			}
			if (maxLineWidth > 0) {
				if (lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0) > maxLineWidth) {
					if (wrapSingleWord) {
						uniLast   = textString [lineStart];
						charLast  = MdlTextFont.getCharIndex (uniLast);
						lineWidth = lineStartMP;
						b         = lineStart;
					}
					hasNewLine = true;
				}
			}
		}
	}
	xyPos.x = 0;
	xyPos.y = xLeft - 0.5;
}


/// <summary>
/// Maps a point to a character index. locY picks the line whose centre is within 0.5, and diffChars
/// holds each character's centre x along that line. In cursor mode the nearest position wins,
/// including the line end; otherwise the character whose span holds locX is returned, or -1.
/// </summary>
public int pointToChar (double locX, double locY, bool cursorLocation) {
	if (!classIsInitialized) { classInit(); }

	if (textString.Length == 0) { return 0; }
	float[] diffChars = new float [textString.Length + 1];
	int indexNearest = -1;
	// Starting bound for the nearest distance; any position farther than fullRadiusX + fullRadiusY
	// from the point is never picked.
	float diffNearest = (float)(fullRadiusX + fullRadiusY);

	int  numChars    = textString.Length;
	// Outside cursor mode the last character is left out, which also moves the final line close
	// one position earlier.
	if (!cursorLocation) { numChars--; }
	MdlTextFont font = (fontUsed == MdlFonts.bold ? fontBold : fontRegular);

	int  firstChar   = 0;
	int  charLast    = 100;
	int  charNow     = 100;
	char uniLast     = (char) 0;
	char uniNow      = (char) 0;
	float lineOffset  = 0;
	float xLeft       = -0.5f;
	float charWidth   = 1;
	float lineWidth   = 0;
	bool hasNewLine   = false;
	int lineStart     = 0;
	float lineStartMP = 0;
	bool wrapSingleWord = false;

	bool inTag = false;
	for (int b = 0; b <= numChars; b++) {
		uniNow = (b == numChars ? (char) 0 : textString [b]);
		if (hasNewLine || b == numChars || uniNow == '\r' || uniNow == '\n') {
			// Line centres use the same vertical shift as render and getCharPosition, so locY is
			// in the drawn frame.
			float lineTop = xLeft + 0.5f + ((float) fullRadiusY - 0.5f) - (float) locY;
			if (lineTop <= 0.5f && lineTop >= -0.5f) {
				bool testInTag = inTag;

				lineWidth -= font.getKerning (charLast, 100, uniLast, (char) 0);
				// The entry at the line's end holds the full line width, so the cursor can land
				// after the last character.
				diffChars [b - firstChar] = lineWidth;
				float lineHalf = lineWidth * 0.5f;
				if (alignToEdge && maxLineWidth != 0) {
					lineHalf = (float) (maxLineWidth * 0.5);
				}
				float lineOffNow = lineHalf - lineOffset;
				if (cursorLocation) {
					for (int charIndex = firstChar;  charIndex <= b;  charIndex++) {
						if (testInTag) {
							if (charIndex == numChars || textString [charIndex] == kCharTagClose) {
								testInTag = false;
							}
						} else if (charIndex < numChars && textString [charIndex] == kCharTagOpen) {
							testInTag = true;
						} else {
							// Only the x distance decides; ties keep the earlier character because
							// the test is strictly less.
							float offCharX = (diffChars [charIndex - firstChar] - lineOffNow) - (float) locX;
							float offAbsAt = (offCharX < 0 ? -offCharX : offCharX);
							if (offAbsAt < diffNearest) {
								if (cursorLocation) {
									diffNearest  = offAbsAt;
									indexNearest = charIndex;
								} else if (offAbsAt <= charWidth) {
									diffNearest  = offAbsAt;
									indexNearest = charIndex;
								}
							}
						}
					}
				} else {
					for (int charIndex = firstChar; charIndex < b;  charIndex++) {
						if (testInTag) {
							if (charIndex == numChars || textString [charIndex] == kCharTagClose) {
								testInTag = false;
							}
						} else if (charIndex < numChars && textString [charIndex] == kCharTagOpen) {
							testInTag = true;
						} else {
							// Spans run from one character's centre to the next one's centre, so a
							// point between two centres returns the first of them.
							float offsetLo = diffChars [charIndex - firstChar] - lineOffNow;
							float offsetHi = diffChars [charIndex - firstChar + 1] - lineOffNow;
							if (locX >= offsetLo && locX <= offsetHi) {
								return charIndex;
							}
						}
					}
				}
			}

			charLast       = 100;
			uniLast        = (char) 0;
			if (flagVertical) {
				if (hasNewLine) {
					xLeft      -= (1.0f + (float) charSpacing);
				} else {
					xLeft      = -0.5f;
				}
			} else {
				xLeft      -= (float) lineSpacing;
			}
			lineWidth   = 0;
			if (hasNewLine) {
				hasNewLine = false;
				b--;
			} else {
				if (b < numChars - 1 && uniNow != textString [b + 1]) {
					if (textString [b + 1] == '\r' || textString [b + 1] == '\n') { b++; }
				}
				if (flagVertical) { lineOffset += (float) lineSpacing; }
			}
			lineStart      = b + 1;
			lineStartMP    = 0;
			wrapSingleWord = false;
			firstChar      = b + 1;
		} else if (inTag) {
			if (uniNow == kCharTagClose) {
				inTag = false;
			}
			// Tag characters record the current edge as well, so positions inside a tag have a
			// value in diffChars.
			diffChars [b - firstChar] = lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0);
		} else if (uniNow == kCharTagOpen) {
			inTag = true;
			diffChars [b - firstChar] = lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0);
		} else {

			float exLastWidth = lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0);

			charNow  = MdlTextFont.getCharIndex (uniNow);

			int matchCharNow;
			char matchUniNow;
			if (flagNumericSpacing && charNow >= 20 && charNow < 30) {
				matchCharNow = 20;
				matchUniNow  = '0';
			} else if (flagNumericSpacing && uniNow == '-') {
				matchCharNow = 20;
				matchUniNow  = '0';
			} else {
				matchCharNow = charNow;
				matchUniNow  = uniNow;
			}

			lineWidth -= font.getKerning (charLast, matchCharNow, uniLast, matchUniNow) - (charLast == 100 ? 0.0f : (float) charSpacing);
			charLast   = matchCharNow;
			uniLast    = matchUniNow;

			diffChars [b - firstChar] = lineWidth;
			diffChars [b - firstChar] += font.getKerning (100, matchCharNow, (char) 0, matchUniNow);
			diffChars [b - firstChar] = (diffChars [b - firstChar] + exLastWidth) * 0.5f;

			lineWidth += charWidth;
			if (thousanthSpacing != 0 && isThousanths (b)) {
				lineWidth += (float) thousanthSpacing;
			}
			if (flagVertical) { hasNewLine = true; }
			if (uniNow == ' ' || uniNow == '-' || uniNow == '/') {
				wrapSingleWord = true;
				lineStart      = b;
				lineStartMP    = lineWidth;
				if (uniNow != '-' && uniNow != '/') {
					lineStartMP -= charWidth - font.getKerning (charLast, 100, uniLast, (char) 0) - font.getKerning (100, charLast, (char) 0, uniLast);
				}
			}
			if (maxLineWidth > 0) {
				if (lineWidth - font.getKerning (charLast, 100, uniLast, (char) 0) > maxLineWidth) {
					if (wrapSingleWord) {

						uniLast   = textString [lineStart];
						charLast  = MdlTextFont.getCharIndex (uniLast);
						lineWidth = lineStartMP;
						b         = lineStart;
					}
					hasNewLine = true;
				}
			}
		}
	}
	diffChars = null;
	// With no match in cursor mode, a point below the origin goes to the end of the text and
	// anything else to the start.
	if (indexNearest == -1) {
		if (!cursorLocation) { return indexNearest; }
		return (locY < 0 ? numChars : 0);
	}
	return indexNearest;
}


/// <summary>
/// Walks back to the nearest close marker, then back to its open marker, and parses the number
/// between them. Example: open, "2", close, "ab" with index 4 finds the close at 2 and the open at
/// 0, and returns 2. No tag, or no number, gives 0.
/// </summary>
public int getStyleIndex (int charIndex) {
	while (charIndex > 0 && textString [charIndex] != kCharTagClose) {  charIndex--;  }
	// Below index 2 no complete tag can end before the character, since a tag needs at least an
	// open and a close marker.
	if (charIndex < 2) { return 0; }

	int ctrIndex = charIndex - 1;
	while (ctrIndex > 0 && textString [ctrIndex] != kCharTagOpen) {  ctrIndex--;  }
	if (textString [ctrIndex] != kCharTagOpen) { return 0; }

	string styleString = textString.Substring (ctrIndex + 1, charIndex - ctrIndex - 1);
	int style = -1;
	if (Int32.TryParse (styleString, out style)) { return style; }
	return 0;
}


/// <summary>
/// Fills startEnd with the run holding the character: the first index after the previous close
/// marker, or 0, and the index of the next open marker, or the length. It returns that run's style
/// when it is a valid number from 0 to 7, otherwise 0.
/// </summary>
public int getStyleRun (int charIndex, int[] startEnd) {
	int numChars = textString.Length;
	if (numChars == 0) { return 0; }

	startEnd [0] = charIndex;
	while (startEnd [0] > 0 && textString [startEnd [0]] != kCharTagClose) {  startEnd [0]--;  }
	startEnd [1] = charIndex;
	while (startEnd [1] < numChars && textString [startEnd [1]] != kCharTagOpen) {  startEnd [1]++;  }

	if (textString [startEnd [0]] == kCharTagClose) {
		startEnd [0]++;
		if (startEnd [0] > 1) {
			int ctrIndex = startEnd [0] - 2;
			while (ctrIndex > 0 && textString [ctrIndex] != kCharTagOpen) {  ctrIndex--;  }
			if (textString [ctrIndex] == kCharTagOpen) {
				string styleString = textString.Substring (ctrIndex + 1, startEnd [0] - ctrIndex - 2);
				int style = -1;
				if (Int32.TryParse (styleString, out style)) {
					if (style >= 0 && style < kMaxStyles) {  return style;  }
				}
			}
		}
	}

	return 0;
}


/// <summary>
/// Turns the model into one group per quad for renderTextRing, dropping the outline group first
/// when there are several. Accent quads become groups of their own, each keeps its style's
/// material, and charCenters gets the mean of the six indexed x values, in which two vertices count
/// twice.
/// </summary>
public void splitCharactersIntoGroups() {
	if (needToMakeModel) { makeModel(); }
	if (model.numGroups == 0) { return; }

	if (model.numGroups > 1) {
		model.numGroups--;
		model.groupArray [model.numGroups].dispose();
		model.groupArray [model.numGroups] = null;
	}

	MdlGroup[] groups = model.groupArray;
	int numGroups = model.numGroups;
	model.groupArray = null;
	model.numGroups = 0;
	int numGroupIndices = 6;
	int numGroupsFinal = 0;

	for (int a = 0; a < numGroups; a++) {
		MdlGroup group = groups [a];
		// Every quad has exactly six indices, so the quad count is numIndices / 6 summed over the
		// groups.
		numGroupsFinal += group.numIndices / numGroupIndices;
	}
	charCenters = new double [numGroupsFinal];
	charOrder   = new int    [numGroupsFinal];
	renderDistance = new double [numGroupsFinal];
	eyeLocation    = new MathVec3();

	int newGroupOrder = 0;
	for (int a = 0; a < numGroups; a++) {
		MdlGroup group = groups [a];
		int numNewGroups = group.numIndices / numGroupIndices;
		MdlMesh mesh = model.meshArray [group.meshIndex];
		int at = 0;
		for (int b = 0; b < numNewGroups; b++) {
			// addEmptyGroup appends to groupArray, which was cleared above, so the new groups are
			// numbered in quad order, style by style.
			int index = model.addEmptyGroup();
			MdlGroup grp = model.groupArray [index];
			grp.meshIndex     = group.meshIndex;
			grp.materialIndex = group.materialIndex;
			grp.numIndices    = numGroupIndices;
			grp.indiceArray   = new int [numGroupIndices];
			charCenters [newGroupOrder] = 0;
			for (int c = 0;  c < numGroupIndices;  c++) {
				grp.indiceArray [c]       = group.indiceArray [at + c];
				charCenters [newGroupOrder] += mesh.locArray [grp.indiceArray [c] * 3];
			}
			charCenters [newGroupOrder] /= numGroupIndices;
			at += numGroupIndices;
			newGroupOrder++;
		}
		group.dispose();  group = null;  groups [a] = null;
	}
	groups = null;
}


}  // end of MdlText.cs
} // namespace
