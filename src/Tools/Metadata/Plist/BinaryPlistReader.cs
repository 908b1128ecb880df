using System.Collections;
using System.IO;
using Claunia.PropertyList;

namespace Tools.Metadata.Plist
{
/// <summary>
/// Reads a binary plist through plist-cil. ReadObject returns the root dictionary with its values
/// as plain .NET objects (string, int, long, double, bool, DateTime, byte[], arrays, dictionaries).
/// </summary>
public class BinaryPlistReader
{
	public IDictionary ReadObject(Stream stream)
	{
		return (IDictionary)PropertyListParser.Parse(stream).ToObject();
	}
}
}
