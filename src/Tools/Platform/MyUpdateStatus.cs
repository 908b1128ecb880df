/*
 * Progress states of an update step; AppUpdate compares them across frames to detect changes.
 */
using System.Security;
using System.Windows.Forms;

using Tools.Platform;

namespace Tools.Platform
{
internal enum MyUpdateStatus
{
	none,
	working,
	paused,
	success,
	failed
}
}
