using System.Globalization;
using System.Text;

namespace Rendering.Model {
/// <summary>
/// Character constants and tests that MdlText's layout passes share with MdlTextFont.
/// </summary>
public static class UniChar {
	public const char kCopyright    = '\u00A9';
	public const char kRegistered   = '\u00AE';
	public const char kTrademark    = '\u2122';
	public const char kAEligC       = '\u00C6';
	public const char kAEligSmall   = '\u00E6';
	public const char kOELigC       = '\u0152';
	public const char kOELigSmall   = '\u0153';
	public const char kDoubleQuoteL = '\u201C';
	public const char kDoubleQuoteR = '\u201D';
	public const char kDoubleQuote9 = '\u201E';
	public const char kGuillemotL   = '\u00AB';
	public const char kGuillemotR   = '\u00BB';


	/// <summary>
	/// Blank characters that get no quad and may break a line; the no-break spaces (U+00A0, U+2007,
	/// U+202F) are not among them, so they keep their words together.
	/// </summary>
	public static bool isWhiteSpace (char c) {
		return char.IsWhiteSpace (c) && c != '\u00A0' && c != '\u2007' && c != '\u202F';
	}


	/// <summary>
	/// A Latin letter that decomposes into a plain letter and one combining mark, such as 'é'.
	/// </summary>
	public static bool hasAccent (char c) {
		if (c < '\u00C0') { return false; }
		string d = c.ToString().Normalize (NormalizationForm.FormD);
		return (d.Length == 2 && d [0] < '\u0080' && char.IsLetter (d [0]) &&
				CharUnicodeInfo.GetUnicodeCategory (d [1]) == UnicodeCategory.NonSpacingMark);
	}
}
}
