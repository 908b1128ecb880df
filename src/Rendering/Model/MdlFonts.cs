/*
 * Enumerates two font styles, normal and bold, with normal as the zero value.
 */
using System.Management;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Model
{
using Mathe;


public enum MdlFonts
{
	normal,
	bold
};
}
