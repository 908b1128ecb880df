/*
 * Lists bitmap compression schemes; numEntries is last and counts the entries before it, none
 * included.
 */
using System.IO.Compression;

namespace Rendering.Platform
{
public enum BitmapCompression
{
	none,
	rle,
	lzw,
	zip,
	jpg,
	numEntries
};
}
