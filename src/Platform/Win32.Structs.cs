using System;
using System.Runtime.InteropServices;

namespace Platform
{
/// <summary>
/// The POINTS structure defines the x- and y-coordinates of a point.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public struct POINTS
{
	/// <summary>
	/// Signed 16-bit coordinates, limited to -32768 to 32767.
	/// </summary>
	public short x;
	public short y;
}

/// <summary>
/// https://docs.microsoft.com/en-us/windows/desktop/api/winuser/ns-winuser-tagtouchinput
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TOUCHINPUT
{
	/// <summary>
	/// Matches the Win32 TOUCHINPUT layout, where x and y are in hundredths of a physical screen
	/// pixel. The IntPtr fields make its size differ between 32- and 64-bit processes.
	/// </summary>
	public Int32 x;
	public Int32 y;
	public IntPtr hSource;
	public Int32 dwID;
	public Int32 dwFlags;
	public Int32 dwMask;
	public Int32 dwTime;
	public IntPtr dwExtraInfo;
	public Int32 cxContact;
	public Int32 cyContact;
}
}
