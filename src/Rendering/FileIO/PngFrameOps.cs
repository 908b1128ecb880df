/*
 * Enumerates animated PNG frame dispose operations and frame blend operations.
 */
namespace Rendering.FileIO
{
public enum PngDisposeOps
{
	none,
	background,
	previous
};

public enum PngBlendOps
{
	source,
	over
};
}
