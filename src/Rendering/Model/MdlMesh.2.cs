using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Model
{
using Atlases;
using Base;
using Buffers;
using Geometry;
using GUI;
using Mathe;
using Programs;
using Shaders;
using Textures;
using Transforms;
using Windows;

using Tools.Common;
using Tools.Inputs;
using Tools.Platform;
}
