/*
 * Policies for an existing target entry, and progress states of a zip operation.
 */
using System.IO.Compression;

namespace Tools.Platform
{
public enum MyZipExists
{
	ignore,
	overwrite,
	fail
};

public enum MyZipStatus
{
	none,
	working,
	paused,
	success,
	failed
};
}
