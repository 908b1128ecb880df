using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Model
{
using Geometry;
using Mathe;

}
