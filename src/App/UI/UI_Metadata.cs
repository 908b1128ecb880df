using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Drawing.Imaging;

namespace App.UI
{
using Core;
using Texts;

using Rendering.Atlases;
using Rendering.FileIO;
using Rendering.Formats;
using Rendering.GUI;
using Rendering.Model;
using Rendering.Platform;
using Rendering.Textures;
using Rendering.Transforms;

using Tools.Common;
using Tools.Inputs;
using Tools.Metadata;
using Tools.Platform;
using Tools.Videos;

using Transforms;

/// <summary>
/// Same order as the metadataEXIF to metadataIPTC commands in AppCmds.
/// </summary>
public enum UI_Metadata
{
	EXIF,
	Maker,
	XMP,
	IPTC
}
}
