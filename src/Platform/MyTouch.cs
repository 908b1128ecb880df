using System;
using System.Runtime.InteropServices;

namespace Platform {
  // Touch digitizer specs of the system: Windows reports them through GetSystemMetrics; elsewhere
  // (Mono on Linux) no touch digitizer is served, so there are none.
  static class MyTouch {
    private const int SM_MAXIMUMTOUCHES = 95;

    public static int maxTouches = 0;

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    public static void updateTouchSpecs() {
      maxTouches = (Environment.OSVersion.Platform == PlatformID.Win32NT) ? GetSystemMetrics(SM_MAXIMUMTOUCHES) : 0;
    }
  }
}
