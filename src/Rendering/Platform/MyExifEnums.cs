/*
 * Defines identifiers for EXIF metadata directories and for EXIF value types. MyExifGroup covers
 * the numbered IFDs, the Exif, Interop and GPS directories, maker-note groups per manufacturer,
 * and several vendor and generic sub-directories, all after none at zero.
 */
using Tools.Common;
using Tools.Metadata;
using Tools.Platform;
using MetadataExtractor;

namespace Rendering.Platform
{
public enum MyExifGroup {
	none,
	IFD0, IFD1, IFD2, IFD3,
	Exif, Interop, GPS_Info,
	RawPanasonic,
	MakerApple, MakerCanon, MakerCasio, MakerEpson, MakerFujiFilm, MakerHasselblad, MakerKodak, MakerLeica, MakerMamiya, MakerMinolta, MakerNikon, MakerOlympus, MakerOnePlus, MakerPanasonic, MakerPentax, MakerPhaseOne, MakerRicoh, MakerSamsung, MakerSanyo, MakerSony,
	LeicaSubIFD,
	NikonPreview,
	OlympusEquipment, OlympusCamera, OlympusRawDev, OlympusRawDev2, OlympusImageProc, OlympusFocus, OlympusRawInfo, OlympusMainInfo,
	PanasonicCamera,
	RicohSubdir,
	SamsungPreview,
	Sub_0, Sub_1, Sub_2, Sub_3
};

/// <summary>
/// Because none takes zero, each type's value equals its standard TIFF/EXIF type code:
/// unsigned_byte is 1, ascii is 2, unsigned_rational is 5 and double_float is 12. numTypes, at 13,
/// follows the last code.
/// </summary>
public enum MyExifType {
	none,
	unsigned_byte,
	ascii,
	unsigned_short,
	unsigned_long,
	unsigned_rational,
	signed_byte,
	undefined,
	signed_short,
	signed_long,
	signed_rational,
	single_float,
	double_float,
	numTypes
};
}
