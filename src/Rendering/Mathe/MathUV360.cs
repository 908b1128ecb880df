/*
 * Enumerates 360-degree image layouts, from cubemap to longLat, with none as zero.
 */
namespace Rendering.Mathe
{
using Core;


public enum MathUV360
{
	none,
	cubemap,
	equiAngularCubemap,
	equirectangular,
	elliptical,
	fisheye,
	unstitchedHorz,
	unstitchedVert,
	flat360,
	screen,
	longLat
};
}
