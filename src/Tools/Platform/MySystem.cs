/*
 * Wraps the host window and the .NET desktop APIs behind static calls. systemInit stores the form
 * and reads the screen DPI and assembly version, and the window, full-screen, frame-rate and
 * language calls then pass straight to that stored form, so they need systemInit to have run
 * first. Cursor, locale, date and input queries go to Windows Forms, CultureInfo, DateTime and the
 * touch and gamepad classes. The file dialogs return nothing; they record the chosen name and the
 * caller's tag in the pending fields for other code to pick up.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using tk = Tools;

using Rendering.Platform;

namespace Tools.Platform
{
    internal static class MySystem
    {
        /// <summary>
        /// Set only by systemInit; every call that forwards to the form reads it, so those calls
        /// throw a NullReferenceException if made before systemInit.
        /// </summary>
        private static global::Platform.MyForm windowsForm;

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Updates the form class's shared language setting first and then the stored form
        /// instance; the second step needs systemInit to have stored the form.
        /// </summary>
        public static void classSetLanguage(string languageCode, string regionCode)
        {
            global::Platform.MyForm.classSetLanguage(languageCode, regionCode);
            windowsForm.setLanguage(languageCode, regionCode);
        }

        public static void systemInit(global::Platform.MyForm theForm)
        {
            windowsForm = theForm;
            fetchScreenDPI();
            Version theVersion = Assembly.GetExecutingAssembly().GetName().Version;
            MySystem.appVersion1 = theVersion.Major;
            MySystem.appVersion2 = theVersion.Minor;
            MySystem.appVersion3 = theVersion.Build;
            MySystem.appVersion4 = theVersion.Revision;
            MySystem.appVersion = MySystem.appVersion1.ToString();
            MySystem.appVersion = MySystem.appVersion + "." + MySystem.appVersion2.ToString();
            if (MySystem.appVersion3 != 0 || MySystem.appVersion4 != 0)
            {
                MySystem.appVersion = MySystem.appVersion + "." + MySystem.appVersion3.ToString();
                if (MySystem.appVersion4 != 0)
                {
                    MySystem.appVersion = MySystem.appVersion + "." + MySystem.appVersion4.ToString();
                }
            }
        }

        public enum platforms
        {
            java,
            android,
            kindle,
            ios,
            macintosh,
            pc,
            uwp
        }

        public enum userInputs
        {
            mouse,
            keyboard,
            gamepad,
            touch,
            multiTouch
        }

        public enum frameRates
        {
            fps30,
            fps60,
            fps120,
            minCPU,
            fullThrottle,
            numEntries
        }

        /// <summary>
        /// Fixed to pc here, which makes fullScreenInUI return true.
        /// </summary>
        public static MySystem.platforms platform = MySystem.platforms.pc;
        /// <summary>
        /// Indexed by (int)frameRates; the null slot lines up with numEntries, which
        /// convertValueToFPS returns for out-of-range values.
        /// </summary>
        public static string[] kFPSNames = { "30 FPS", "60 FPS", "120 FPS", "Minimum CPU", "Full Throttle", null };
        public static string appVersion = "1.0";
        public static int appVersion1 = 1;
        public static int appVersion2 = 0;
        public static int appVersion3 = 0;
        public static int appVersion4 = 0;
        /// <summary>
        /// Ratio set by fetchScreenDPI; it stays 1.0 when that call throws or runs on Unix.
        /// </summary>
        public static double screenScale = 1.0;
        public static double screenDPIx = 96.0;
        public static double screenDPIy = 96.0;
        /// <summary>
        /// The pending fields are written by queryFileSave and queryFileOpen only after a confirmed
        /// dialog; the flag is set last, after the file name and user data.
        /// </summary>
        public static bool pendingSave = false;
        public static string pendingSaveFileName = null;
        public static int pendingSaveUserData = 0;
        public static bool pendingLoad = false;
        public static string pendingLoadFileName = null;
        public static int pendingLoadUserData = 0;
        /// <summary>
        /// Holds the state this class last set, so setCursorVisible only calls Show or Hide when
        /// the state actually changes.
        /// </summary>
        private static bool cursorIsVisible = true;

        /// <summary>
        /// Prefers the two-letter ISO code; if that is empty it falls back to the culture name up
        /// to its first dash, so "en-US" gives "en". When both are empty it returns an empty
        /// string.
        /// </summary>
        public static string getSystemLanguage()
        {
            string theLanguage = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (theLanguage != null && theLanguage.Length > 0)
                return theLanguage;
            theLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
            if (theLanguage != null && theLanguage.Length > 0)
            {
                int i = theLanguage.IndexOf('-');
                if (i > 0)
                    return theLanguage.Substring(0, i);
                return theLanguage;
            }
            return "";
        }

        /// <summary>
        /// Takes the text after the last dash of the culture name, so "en-US" gives "US" and
        /// "zh-Hans-CN" gives "CN"; a name with no dash is returned whole, and an empty name gives
        /// an empty string.
        /// </summary>
        public static string getSystemRegion()
        {
            string theRegion = System.Globalization.CultureInfo.CurrentCulture.Name;
            if (theRegion != null && theRegion.Length > 0)
            {
                int i = theRegion.LastIndexOf('-');
                if (i > 0)
                    return theRegion.Substring(i + 1);
                return theRegion;
            }
            return "";
        }

        public static void quitApp()
        {
            System.Windows.Forms.Application.Exit();
        }

        public static void setWindowTitle(string title)
        {
            windowsForm.setWindowTitle(title);
        }

        public static bool fullScreenInUI()
        {
            return MySystem.platform == MySystem.platforms.pc || MySystem.platform == MySystem.platforms.uwp;
        }

        /// <summary>
        /// Action 1 leaves full screen, 2 enters it and 3 toggles it; 1 and 2 only toggle when the
        /// state differs, and any other value changes nothing. Returns the state after the action.
        /// </summary>
        public static bool fullScreenAction(int action)
        {
            if (action == 1 && windowsForm.fsFullScreenOn)
                windowsForm.toggleFullScreen();
            else if (action == 2 && !windowsForm.fsFullScreenOn)
                windowsForm.toggleFullScreen();
            else if (action == 3)
                windowsForm.toggleFullScreen();
            return windowsForm.fsFullScreenOn;
        }

        public static int getWindowState()
        {
            return windowsForm.getWindowState();
        }

        public static void setWindowState(int whichState)
        {
            windowsForm.setWindowState(whichState);
        }

        /// <summary>
        /// Reads the DPI from a desktop-wide Graphics, then sets screenScale to the ratio of the
        /// second device capability value to the first. Any exception is swallowed, leaving
        /// whichever fields were already set.
        /// </summary>
        public static void fetchScreenDPI()
        {
            try
            {
                System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                screenDPIx = g.DpiX;
                screenDPIy = g.DpiY;
                // Mono has no gdi32: GetDeviceCaps would throw with the HDC still held, and the
                // Graphics finalizer then aborts the process. The scale stays 1 there.
                if (Environment.OSVersion.Platform == PlatformID.Unix) { g.Dispose(); return; }
                // The HDC is released before Dispose because GetHdc locks the Graphics until
                // ReleaseHdc is called.
                IntPtr hDC = g.GetHdc();
                int reg1 = GetDeviceCaps(hDC, 10);
                int reg2 = GetDeviceCaps(hDC, 117);
                g.ReleaseHdc(hDC);
                g.Dispose();
                screenScale = (double)reg2 / (double)reg1;
            }
            catch { }
        }

        /// <summary>
        /// Writes screen X and Y into the first two slots of the caller's array, which needs at
        /// least two elements.
        /// </summary>
        public static void getCursorLoc(double[] location)
        {
            location[0] = (double)System.Windows.Forms.Cursor.Position.X;
            location[1] = (double)System.Windows.Forms.Cursor.Position.Y;
        }

        public static void setCursorLoc(double[] location)
        {
            setCursorLoc(location[0], location[1]);
        }

        /// <summary>
        /// Rounds half away from zero before converting, so 2.5 becomes 3, -2.5 becomes -3 and 2.4
        /// becomes 2; a plain cast would truncate -2.5 to -2.
        /// </summary>
        public static void setCursorLoc(double locX, double locY)
        {
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)(locX + (locX < 0.0 ? -0.5 : 0.5)),
                (int)(locY + (locY < 0.0 ? -0.5 : 0.5)));
        }

        /// <summary>
        /// Uses the same rounding as setCursorLoc, but Y is subtracted, so a positive offsetY moves
        /// the cursor up the screen: an offset of (3.6, 1.2) moves it 4 pixels right and 1 pixel
        /// up.
        /// </summary>
        public static void offsetCursorLoc(double offsetX, double offsetY)
        {
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X
                + ((int)(offsetX + (offsetX < 0.0 ? -0.5 : 0.5))),
                System.Windows.Forms.Cursor.Position.Y - ((int)(offsetY + (offsetY < 0.0 ? -0.5 : 0.5))));
        }

        public static bool getCursorVisible()
        {
            return cursorIsVisible;
        }

        /// <summary>
        /// Show and Hide are only called on a change because Windows keeps a display count for
        /// them, and repeated Hide calls would need as many Show calls to undo.
        /// </summary>
        public static void setCursorVisible(bool visible)
        {
            if (visible != cursorIsVisible)
            {
                cursorIsVisible = visible;
                if (cursorIsVisible)
                    System.Windows.Forms.Cursor.Show();
                else
                    System.Windows.Forms.Cursor.Hide();
            }
        }

        public static int convertFPSToValue(MySystem.frameRates frameRate)
        {
            return (int)frameRate;
        }

        /// <summary>
        /// Maps an int back to a rate: 1 gives fps60, while -1, or 5 and above, give numEntries as
        /// the invalid marker.
        /// </summary>
        public static MySystem.frameRates convertValueToFPS(int frameRate)
        {
            if (frameRate < 0 || frameRate >= (int)MySystem.frameRates.numEntries)
                return MySystem.frameRates.numEntries;
            return (MySystem.frameRates)frameRate;
        }

        public static MySystem.frameRates getFPS()
        {
            return windowsForm.getFPS();
        }


        public static void setFPS(MySystem.frameRates frameRate)
        {
            windowsForm.setFPS(frameRate);
        }

        /// <summary>
        /// Fills the caller's object from one DateTime snapshot so all fields agree; dayOfWeek runs
        /// from 0 for Sunday to 6 for Saturday, and getUTC picks UTC over local time.
        /// </summary>
        public static void getCurrentDate(tk.Common.CmnDateTime theDate, bool getUTC)
        {
            DateTime theCurrentDate = (getUTC ? DateTime.UtcNow : DateTime.Now);
            theDate.year = theCurrentDate.Year;
            theDate.month = theCurrentDate.Month;
            theDate.dayOfMonth = theCurrentDate.Day;
            theDate.dayOfYear = theCurrentDate.DayOfYear;
            theDate.dayOfWeek = (int)theCurrentDate.DayOfWeek;
            theDate.hour = theCurrentDate.Hour;
            theDate.minute = theCurrentDate.Minute;
            theDate.second = theCurrentDate.Second;
            theDate.millisecond = theCurrentDate.Millisecond;
        }

        public static void getCurrentDate(tk.Common.CmnDateTime theDate)
        {
            getCurrentDate(theDate, false);
        }

        /// <summary>
        /// Reports every input kind as supported; userInputAvailable is the call that checks what
        /// is present right now.
        /// </summary>
        public static bool userInputSupported(MySystem.userInputs whichInput)
        {
            return true;
        }

        /// <summary>
        /// Mouse and keyboard always count as present. The gamepad case passes -1 and treats a
        /// non-negative result as connected, and the touch cases refresh the touch specs before
        /// comparing maxTouches, with multi-touch needing more than one.
        /// </summary>
        public static bool userInputAvailable(MySystem.userInputs whichInput)
        {
            switch (whichInput)
            {
                case MySystem.userInputs.mouse:
                    return true;

                case MySystem.userInputs.keyboard:
                    return true;

                case MySystem.userInputs.gamepad:
                    return MyGamepad.getConnectedGamepad(-1) >= 0;

                case MySystem.userInputs.touch:
                    global::Platform.MyTouch.updateTouchSpecs();
                    return global::Platform.MyTouch.maxTouches > 0;

                case MySystem.userInputs.multiTouch:
                    global::Platform.MyTouch.updateTouchSpecs();
                    return global::Platform.MyTouch.maxTouches > 1;
            }
            return false;
        }

        /// <summary>
        /// Pass upToDate as false to read the last stored count without refreshing it.
        /// </summary>
        public static int getMaxTouches(bool upToDate)
        {
            if (upToDate)
                global::Platform.MyTouch.updateTouchSpecs();
            return global::Platform.MyTouch.maxTouches;
        }

        /// <summary>
        /// Calls fullScreenAction(1) first, so the window drops out of full screen before another
        /// program opens. Returns false only when starting the process throws.
        /// </summary>
        public static bool launchURL(string url)
        {
            MySystem.fullScreenAction(1);
            // Mono's Process.Start(url) runs the address as a program; Unix opens it with xdg-open
            try
            {
                // The URL is wrapped in quotes so it reaches xdg-open as a single argument.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                else
                    System.Diagnostics.Process.Start(url);
            }
            catch { return false; }
            return true;
        }

        public static bool launchFacebookPage(string pageID)
        {
            return launchURL("https://www.facebook.com/" + pageID);
        }

        /// <summary>
        /// Like launchURL, it leaves full screen first, but any failure is ignored and nothing is
        /// returned; the path is handed to the shell to open.
        /// </summary>
        public static void openFolderLocation(string pathName)
        {
            MySystem.fullScreenAction(1);
            try { System.Diagnostics.Process.Start(pathName); }
            catch { }
        }

        /// <summary>
        /// Builds the filter as "description|*.ext", so ("Saves", "sav") gives "Saves|*.sav", or
        /// "*.sav|*.sav" with no description; with no extension, the description becomes the whole
        /// filter string. A cancelled dialog returns and leaves the pending fields as they were.
        /// </summary>
        public static void queryFileSave(string title, string description, string fileExtension, int userData)
        {
            System.Windows.Forms.SaveFileDialog dialogBox = new System.Windows.Forms.SaveFileDialog();
            if (title != null)
                dialogBox.Title = title;
            if (fileExtension != null)
            {
                if (description != null)
                    dialogBox.Filter = description + "|*." + fileExtension;
                else
                    dialogBox.Filter = "*." + fileExtension + "|*." + fileExtension;
            }
            else if (description != null)
                dialogBox.Filter = description;
            dialogBox.CheckPathExists = true;
            if (dialogBox.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            pendingSaveFileName = dialogBox.FileName;
            dialogBox.Dispose();  dialogBox = null;
            pendingSaveUserData = userData;
            pendingSave = true;
        }

        /// <summary>
        /// Uses the same filter rules as queryFileSave, without CheckPathExists, and fills the
        /// pending load fields instead.
        /// </summary>
        public static void queryFileOpen(string title, string description, string fileExtension, int userData)
        {
            System.Windows.Forms.OpenFileDialog dialogBox = new System.Windows.Forms.OpenFileDialog();
            if (title != null)
                dialogBox.Title = title;
            if (fileExtension != null)
            {
                if (description != null)
                    dialogBox.Filter = description + "|*." + fileExtension;
                else
                    dialogBox.Filter = "*." + fileExtension + "|*." + fileExtension;
            }
            else if (description != null)
                dialogBox.Filter = description;
            if (dialogBox.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            pendingLoadFileName = dialogBox.FileName;
            dialogBox.Dispose();  dialogBox = null;
            pendingLoadUserData = userData;
            pendingLoad = true;
        }
    }
}
