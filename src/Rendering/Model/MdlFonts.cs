using System.Management;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Model
{
using Atlases;
using Base;
using Buffers;
using GUI;
using Mathe;
using Programs;
using Shaders;
using Transforms;
using Windows;

using Tools.Common;
using Tools.Platform;

/// <summary>
/// Font weights for text; normal is 0, the default value.
/// </summary>
public enum MdlFonts
{
	normal,
	bold
};
}
