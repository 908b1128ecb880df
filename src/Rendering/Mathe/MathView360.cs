namespace Rendering.Mathe
{
using Core;

using Tools.Common;
using Tools.Metadata;
using Tools.Platform;

/// <summary>
/// Projection used to show a 360 picture; natural is 0, the default value.
/// </summary>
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
