/*
 * Classifies containment between shapes, and which side of a plane something lies on.
 */
using System.Windows.Forms;

namespace Rendering.Geometry
{
using Mathe;


public enum GeoContain
{
	disjoint,
	contains,
	intersects
};

public enum GeoPlaneSect
{
	front,
	back,
	intersecting
};
}
