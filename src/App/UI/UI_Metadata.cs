/*
 * Enumerates four metadata categories, EXIF, Maker, XMP and IPTC, in that order starting at zero.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Drawing.Imaging;

namespace App.UI
{
using Core;

using Rendering.FileIO;
using Rendering.Model;
using Rendering.Platform;

using Tools.Common;
using Tools.Metadata;
using Tools.Platform;


public enum UI_Metadata
{
	EXIF,
	Maker,
	XMP,
	IPTC
}
}
