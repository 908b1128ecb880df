/*
 * Lists geometric primitive kinds; numTypes is last and equals the count of entries before it.
 */
namespace Rendering.Geometry
{
using Rendering.Mathe;

public enum GeoTypes
{
	none,
	point,
	ray,
	line,
	triangle,
	plane,
	circle,
	sphere,
	capsule,
	cylinder,
	frustum,
	box,
	numTypes
}
}
