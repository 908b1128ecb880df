/*
 * Enumerates the ways a 360-degree view is projected, with natural as the zero value.
 */
namespace Rendering.Mathe
{
using Core;


public enum MathView360
{
	natural,
	tinyPlanet,
	fisheye,
	globe,
	elliptical,
	equirectangular
}
}
