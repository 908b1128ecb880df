/*
 * Gathers the pane's fixed tables (zoom, animation, export steps), print preview colours and
 * preference tag keys, plus thin read-only accessors over instance state. Help, fade, menu and
 * message calls are routed by the static instancedUI flag. With it set, they go to this pane's own
 * uiMain or uiMessage; without it, to AppEntry's shared UI. Because the flag is static, every pane
 * follows the same route. Message and query calls also keep messageCommand and queryCommand in
 * step, so the command tied to an open query is known later.
 */
using Rendering.FileIO;
using Rendering.Mathe;
using Rendering.Model;
using Tools.Common;
using App.UI;

namespace App.Core
{
    partial class AppCore
    {
        public enum AppTouchProcess { none, movePage, moveItem, scaleItem, rotatePage, rotateItem, move360, rotate360, moveMargin, twoTouchZoom, trackCompass }

        /// <summary>
        /// Shared by all panes and null until assigned; UI_Control calls it to format slider
        /// values, so it has to be set before any slider showing its value is drawn.
        /// </summary>
        public static CmnLocalize localizer = null;
        public static bool instancedUI = false;     // true: each pane has its own UI_Main/UI_Message; false: AppEntry's shared ones
        public static bool displayFPS = false;
        private static bool classIsInitialized = false;
        private static bool classIsPrepared = false;
        static MdlModel model360;                   // x/y/z axis arrows shown while moving a 360

        // zoom steps (scale factors), ascending
        public static double[] kZoomLevel = { 0.05, 0.1, 0.125, 0.25, 0.333, 0.5, 0.667, 0.75, 1.0, 1.25, 1.5, 2.0, 3.0, 4.0, 6.0, 8.0, 12.0, 16.0, 24.0, 32.0 };
        /// <summary>
        /// Static field initializers in one file run in text order, so each MaxIndex line has to
        /// stay after its array or it reads null. kZoomLevel has 20 steps, so its max index is 19.
        /// </summary>
        public static int kZoomLevelMaxIndex = kZoomLevel.Length - 1;
        public static double[] kAnimScale = { 0.25, 0.5, 0.75, 1.0, 1.5, 2.0, 3.0, 4.0 };
        public static int kAnimScaleMaxIndex = kAnimScale.Length - 1;
        // frame delays in hundredths of a second
        public static int[] kAnimDelay = { 1, 2, 3, 4, 5, 6, 8, 10, 12, 15, 20, 25, 30, 40, 50, 75, 100, 150, 200, 300, 500 };
        public static int kAnimDelayMaxIndex = kAnimDelay.Length - 1;
        // export sizes in pixels
        public static int[] kSize360 = { 512, 1024, 1536, 2048, 3072, 4096, 6144, 8192 };
        public static int kSize360MaxIndex = kSize360.Length - 1;
        public static int[] kWidthHeight = { 320, 480, 640, 720, 800, 1024, 1080, 1280, 1440, 1600, 1920, 2160, 2560, 3840, 4096, 7680, 8192 };
        public static int kWidthHeightMaxIndex = kWidthHeight.Length - 1;

        // RGBA colours of the print preview frames, margins and nodes
        static float[] kColorFrameItem = { 0.3f, 0.6f, 1.0f, 1.0f };
        static float[] kColorFillPage = { 1.0f, 1.0f, 1.0f, 1.0f };
        static float[] kColorFramePage = { 0.5f, 0.5f, 0.5f, 1.0f };
        static float[] kColorHardMargins = { 1.0f, 0.3f, 0.3f, 1.0f };
        static float[] kColorMargins = { 0.3f, 0.6f, 1.0f, 0.5f };
        static float[] kColorActive = { 1.0f, 0.8f, 0.2f, 1.0f };
        static float[] kColorMarginNode = { 0.3f, 0.6f, 1.0f, 1.0f };
        /// <summary>
        /// Item frame, margin node and item node colours hold equal values but are separate arrays,
        /// so changing one leaves the others as they are.
        /// </summary>
        static float[] kColorItemNode = { 0.3f, 0.6f, 1.0f, 1.0f };

        // preference tags (prefsRead/prefsWrite)
        private static int kTagInstanceData = FileReader.tagToInt("i");
        private static int kTagBackground = FileReader.tagToInt("bg");
        private static int kTagInitialZoom = FileReader.tagToInt("iz");
        private static int kTagInitialZoom360 = FileReader.tagToInt("i3");
        private static int kTagEnable360UI = FileReader.tagToInt("e3");
        private static int kTagEnableMetadataUI = FileReader.tagToInt("em");
        private static int kTagLockMetadata = FileReader.tagToInt("lm");
        private static int kTagDisplayUnit = FileReader.tagToInt("du");
        private static int kTagMarginL = FileReader.tagToInt("ml");
        private static int kTagMarginR = FileReader.tagToInt("mr");
        private static int kTagMarginB = FileReader.tagToInt("mb");
        private static int kTagMarginT = FileReader.tagToInt("mt");
        private static int kTagSSInterval = FileReader.tagToInt("ss");
        private static int kTag360ViewMode = FileReader.tagToInt("v3");
        private static int kTag360MoveMode = FileReader.tagToInt("m3");
        private static int kTag360FieldOfView = FileReader.tagToInt("f3");
        private static int kTag360StitchingOverlap = FileReader.tagToInt("s3");
        private static int kTag360Gridlines = FileReader.tagToInt("g3");

        public bool isViewing360() { return view360Active; }
        public bool isViewingMetadata() { return viewMetadataActive; }
        public bool printPreviewActive() { return printPreviewOn; }
        public bool playlistScanning() { return thePlaylist.scanHasBegun; }
        public int trackingIndex() { return touchIndex; }
        public AppCmds.CmdTypes getQueryCommand() { return queryCommand; }
        public bool queryIsActive() { return queryCommand != AppCmds.CmdTypes.none; }
        public MathUV360 getType360(bool getAutoType) { return active360.getType360(getAutoType); }
        public bool showingTopLevel() { return thePlaylist.isTopLevel; }
        /// <summary>
        /// The title shows only at the top level and only while the promo is not showing.
        /// </summary>
        public bool showingTitle() { return !showingPromo && thePlaylist.isTopLevel; }
        /// <summary>
        /// Media counts as active only once the texture is ready and the item has not failed, so a
        /// failed load never reports true.
        /// </summary>
        public bool mediaIsActive() { return activeItem.textureIsReady(false) && !activeItem.hasFailed(); }

        // Routing: a pane with its own UI (instancedUI) answers from it, else AppEntry's shared UI does.
        public bool getHelp() { return instancedUI ? uiMain.getHelp() : AppEntry.getHelp(this); }

        public void setHelp(bool showHelp, int creditsOption)
        {
            if (instancedUI)
                uiMain.setHelp(showHelp, creditsOption);
            else
                AppEntry.setHelp(this, showHelp, creditsOption);
        }

        public double getUIFadeLevel() { return instancedUI ? uiMain.getFadeLevel() : AppEntry.getUIFadeLevel(); }
        public bool getUIMenuOpen() { return instancedUI ? uiMain.popupIsOpen : AppEntry.getUIMenuOpen(); }
        public bool messageIsActive() { return instancedUI ? uiMessage.active : AppEntry.messageIsActive(); }

        /// <summary>
        /// The command tied to the message is cleared first, on both routes. On the instanced
        /// route, false means no message was open.
        /// </summary>
        public bool closeMessage()
        {
            messageCommand = AppCmds.CmdTypes.none;
            if (!instancedUI)
                return AppEntry.closeMessage();
            if (!uiMessage.active)
                return false;
            uiMessage.close();
            return true;
        }

        /// <summary>
        /// Only the query's command is dropped here; controls are flagged to be set again so they
        /// reflect that no query is active.
        /// </summary>
        public void closeQuery()
        {
            queryCommand = AppCmds.CmdTypes.none;
            needToSetControls = true;
        }

        /// <summary>
        /// A plain message carries no command, so any earlier query command is cleared. The shared
        /// route gets null, 0 and -1 for its extra arguments.
        /// </summary>
        public void setMessageToUser(string message, string title = null)
        {
            messageCommand = AppCmds.CmdTypes.none;
            if (instancedUI)
                uiMessage.setMessage(message, title);
            else
                AppEntry.setMessageToUser(message, title, null, 0, -1);
        }

        /// <summary>
        /// The command is stored in messageCommand, not queryCommand. It stays there until
        /// closeMessage or setMessageToUser clears it.
        /// </summary>
        public void setQueryToUser(string message, string title, AppCmds.CmdTypes command, UI_Control[] customControls, int numControls)
        {
            messageCommand = command;
            if (instancedUI)
                uiMessage.setQuery(message, title, customControls, numControls);
            else
                AppEntry.setQueryToUser(message, title, customControls, numControls);
        }
    }
}
