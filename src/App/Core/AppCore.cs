using System;
using System.Windows.Forms;
using Rendering.Tools;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Shapes;
using Rendering.Platform;
using App.Doc;
using App.UI;
using App.Menus;
using App.Arcade;
using Tools.Common;
using Tools.Platform;

namespace App.Core
{ // define namespace Core
    partial class AppCore
    {

        public bool gettingPrintSpecs;

        public CoreRender renderEngine;     // rendering engine
        public AppPlaylist thePlaylist;
        private MyFileWatcher fileWatcher;
        private AppCore sourceInstance;
        private static ToolData dataMedia = null;   // all media types we support (including playlists) that we can read
        private ToolData dataPlaylist;      // current user settings
        private ToolData dataFile;          // file user settings

        // title text
        static GameText titleText1;
        static GameText titleText2a;
        static GameText titleText2b;

        // metadata
        public string metadataEXIF;         // exif metadata
        public string metadataMaker;        // maker metadata
        public string metadataXMP;          // Adobe XMP metadata
        public string metadataIPTC;         // iptc metadata

        // create our root document object
        DocDocument theDoc;                 // document: pages, items, other stuff
        DocPage activePage;                 // shortcut for doc.activePage
        DocItem activeItem;                 // shortcut for doc.activePage.activeItem
        DocItem previousItem;               // shortcut for doc.activePage.previousItem

        // 360 settings
        Doc360 active360;                   // active 360 data
        Doc360 previous360;                 // previous 360 data
        MathSpecs3D spec360;                // 360 cube specs (based on active)
        double morphTime360;                // how long it takes to morph from one 360 state to another
        MenuMoveMode360.Values moveMode360; // how to morph 360 presets
        bool gridlines360;                  // show gridlines in flat projection
        /// <summary>
        /// This value is in degrees.
        /// </summary>
        private const double kAngleView360 = 20.0;
        /// <summary>
        /// This equals 1/(2π).
        /// </summary>
        private const double kMin360 = 0.15915494309189535;

        // touch-related settings
        public AppTouchProcess touchProcess;  // shows what interface is controlling (camera, move points, etc.)
        CmnSwipe userSwipe;                 // to determine swipe gesture
        public AppCmds.ValuesFloat touchMargin;   // pass (finger X,pixel-to-touchableX,finger Y,pixel-to-touchableY so we can track scale and get equal distances on X and Y
        public AppCmds.ValuesFloat uiMargin;
        MathVec2 touchOffset;               // offset between finger and node
        int touchNode;                      // node in range of finger
        int touchIndex;                     // index in array/arraylist of node
        bool touchIsGood;                   // if point last moved is good
        int cursorNode;                     // node being hovered-- to render differently

        // promo
        public int promoIndex;
        public bool showingPromo;

        // timing and display flags
        bool hasFocus;                      // app has the focus
        bool internalTiming;                // is app using its own timing system?
        bool needsRefresh;                  // set to true for other ops
        bool needToSetWindowTitle;       // set when current file has changed
        bool stillLoadingFrames;            // time out at start of file while OpenGL isn't ready
        public bool needToSetControls;      // time out to get back to where we were (inactive)
        public bool refreshPrintInfo;       // need to refresh info before printing
        AppCmds.CmdTypes queryCommand;      // which command was query answer for
        AppCmds.CmdTypes messageCommand;    // which command was message for
        public double showZoomTime;         // show zoom indicator
        double fileNameTime;                // show file name indicator
        double focusTime;                   // show focus indicator
        double screenshotTime;              // show suppress UI indicator
        double busyTime;                    // busy cursor and other timeouts
        double sphericalTime;               // time for screenshot at spherical indicator (switch to gridlines)

        // user interface
        UI_Main uiMain;                     // interface at top
        UI_Message uiMessage;               // interface for message and query popups
        MenuBGColor.Values activeBackground;    // which background color we're using
        MenuZoomDefault.Values initialZoom;     // what to zoom to when loading an image or a PDF (for dynamic pictures)
        MenuZoomDefault.Values360 initialZoom360;  // what to zoom to when loading a 360 or a PDF (for dynamic pictures)

        // metadata
        private MyExifData exifData;        // EXIF metadata
        private bool exifDataCreatedHere;   // tells if we created it or got a pointer from file loader
        private bool metaShowUnknown;       // show unknown tags
        public bool unassociateFileTypes;   // stop associating file types in Windows

        // touch objects
        MdlModel modelMedia2D;             // media model, for flat UI
        MdlModel modelMedia3D;             // media model, when rendered in 3D
        public bool mightBeInOtherThread = false;  // by default, assume parts of our app are, until render engine is ready
        MdlText[] textFileInfo;             // files info, 0 = filename, 1 = modified, 2 = resolution, 3 = message
        MdlText textMain;                   // main prompt, like "Drag a picture or folder here."
        MdlText textValue;                  // shows slider values, etc.
        MdlText textUnit;                   // example: ° degrees
        MdlText textProgress;               // shows how image processing is going
        MdlText textStatus;                 // short description of what's loading
        MdlText textAngleX, textAngleY;     // shows angle of rotation (360)
        MdlText textFPS;                    // frames per second counter
        MdlModel modelRect;                 // for wireframe box

        private bool editMargins;           // let's us edit margins to fit
        MenuPictureSize.Values editFitMargin;   // so we can put thumbnail (lists) down to 0
        private AppMultiTouch multiTouch;   // tell if we're processing multi-touch or a single-touch
        private int textureIndexPrev;       // index of previous texture
        private int textureIndexNext;       // index of next texture

        // slideshows
        private double slideshowTime;               // count up
        private double slideshowInterval;           // how long to wait
        /// <summary>
        /// In seconds, matching slideshowInterval.
        /// </summary>
        private const double kTransTime = 0.5;      // hide old picture and show new one (so no loss of frame rate)
        private bool slideshowShuffle;              // randomize order of files in playlist
        private bool slideshowSubFolders;           // allow going into subfolders in playlists
        private bool slideshowGoWhenReady;          // show next when ready
        private bool slideshowOn;                   // is slideshow on?
        private double transTime;                   // transition time
        private int frameDelay;                     // number of updates before next frame (so we can get a few FPS)

        // saving info
        double[] fullBounds = new double[4];        // 0 and 1 are X and Y, 2 and 3 are width and height
        double[] usableBounds = new double[4];      // same, but usable part, ignoring UI
        MyBitmap.bitmapSaveState saveState;         // save settings for flat save, saveLegacy, 360 still export, animations, etc.
        MyBitmapSave saveSettings;                  // save options
        MyBitmap saveBitmap;                        // bitmap we're saving from
        CoreCubemap saveCubemap;                    // cubemap we're saving from
        string saveSuffixStill;                     // image file type we're saving, adds a setting to use on Save
        string saveSuffixAnim;                      // animation file type we're saving, adds a setting to use on Save
        string saveSuffix360;                       // 360 file type we're saving, adds a setting to use on Save
        int saveSize;                               // resize output as we're saving (width or height, whichever is larger)
        int saveWidth;                              // default pixel size for saving
        int saveHeight;                             // default pixel size for saving
        double screenshotScale;                     // size we're resizing screenshot to

        // change watching
        private AppFileChange[] fileChanges;
        private int numFileChangesAlloc;
        private int numFileChanges;

        // animation, printing, and serialization settings
        bool isCreatingAnimation;                   // suppresses UI and other features while we're saving an animation
        MyPrint printDoc;                           // printing object
        MenuPictureSize.Values printAutoFit;        // auto-fit setting    
        bool printPreviewOn;                        // use print preview?
        bool snapshotPrintPreview;                  // store old print preview setting
        bool view360Active;                         // using 360 view?
        bool snapshotView360;                       // save prior view360 setting while 360/photo sphere settings are forced off (during save of printed page, etc.)
        bool viewMetadataActive;                    // using metadata view?

        // useful constants for animation and touch
        private const int kNumFramesFPS = 30;       // number of frames we sample to determine FPS
        private double[] framesFPS = new double[kNumFramesFPS];
        private double keyboardTime;                // to make a sound when someone uses the keyboard
        private double nodeRenderRadius;            // current node size
        private double nodeTouchRadius;             // control point radius for selecting node
        private int constrainAxis;                  // keeps axis constrained in X or Y by ignoring movement in other axis

        private string keyboardText = "";            // used for search operator

        public AppCore()
        {
            // init objects we need
            renderEngine = new CoreRender(true);
            renderEngine.setNearPlane(3.0);
            renderEngine.activeLights = new CoreLighting();
            renderEngine.activeCamera = new CoreCamera();
            sourceInstance = null;
            thePlaylist = new AppPlaylist();
            thePlaylist.setLanguage();
            // dataMedia is static and shared by every instance. The playlist and file settings
            // start as that same object until other data is assigned.
            dataPlaylist = dataMedia;
            dataFile = dataPlaylist;

            // init metadata
            metadataEXIF = "";
            metadataMaker = "";
            metadataXMP = "";
            metadataIPTC = "";

            // create our root document object
            theDoc = new DocDocument();
            theDoc.activePage = new DocPage(theDoc);
            theDoc.activePage.activeItem = new DocItem(theDoc.activePage);
            theDoc.activePage.previousItem = new DocItem(theDoc.activePage);
            activePage = theDoc.activePage;
            activeItem = activePage.activeItem;
            previousItem = activePage.previousItem;

            // create our root 360 object
            active360 = new Doc360();
            previous360 = new Doc360();
            spec360 = new MathSpecs3D();
            active360.copyToSpecs3D(spec360);
            morphTime360 = 0.0;
            moveMode360 = MenuMoveMode360.Values.normal;
            gridlines360 = true;

            // touch-related and other UI
            promoIndex = 0;
            showingPromo = false;
            needToSetControls = false;
            refreshPrintInfo = false;
            mightBeInOtherThread = false;
            hasFocus = false;
            internalTiming = false;
            needsRefresh = false;
            needToSetWindowTitle = false;
            stillLoadingFrames = false;
            userSwipe = new CmnSwipe();
            touchProcess = AppTouchProcess.none;
            touchMargin = AppCmds.ValuesFloat.none;
            uiMargin = AppCmds.ValuesFloat.none;
            touchOffset = new MathVec2();
            touchNode = -1;
            touchIndex = -1;
            touchIsGood = false;
            cursorNode = -1;
            queryCommand = AppCmds.CmdTypes.none;
            messageCommand = AppCmds.CmdTypes.none;
            showZoomTime = 0.0;
            fileNameTime = 0.0;
            focusTime = 0.0;
            screenshotTime = 0.0;
            busyTime = 0.0;
            sphericalTime = 0.0;

            textureIndexPrev = -1;
            textureIndexNext = -1;

            // slideshow
            slideshowTime = 0.0;
            slideshowInterval = 5.0;
            slideshowShuffle = false;
            slideshowSubFolders = false;
            slideshowGoWhenReady = false;
            slideshowOn = false;
            transTime = 0.0;            // when we're no longer transitioning
            // This has to stay non-zero, because it is a number of updates per frame and zero
            // would cause a divide by zero.
            frameDelay = 10;            // init to something high so (1) we don't divide by 0, and (2) it looks acceptable on startup

            // what do we have to save?
            saveState = MyBitmap.bitmapSaveState.none;
            saveSettings = null;
            saveBitmap = null;
            saveCubemap = null;
            saveSuffixStill = "";
            saveSuffixAnim = "";
            saveSuffix360 = "";
            saveSize = 1024;
            saveWidth = 1920;
            saveHeight = 1080;
            screenshotScale = 0.0;

            // file watcher
            fileChanges = null;
            numFileChangesAlloc = 0;
            numFileChanges = 0;

            isCreatingAnimation = false;
            printDoc = null;
            printPreviewOn = false;
            printAutoFit = MenuPictureSize.Values.custom;
            snapshotPrintPreview = false;
            gettingPrintSpecs = false;
            view360Active = false;
            // The snapshot starts equal to the live flag, so restoring it before any forced change
            // is a no-op.
            snapshotView360 = view360Active;
            viewMetadataActive = false;

            // The UI objects are built only for instanced UI. Without it both stay null, and code
            // using them has to check for that.
            uiMain = (instancedUI == true ? new UI_Main(this) : null);
            uiMessage = (instancedUI == true ? new UI_Message(this) : null);

            // color backgrounds
            activeBackground = MenuBGColor.Values.darkerGray;
            initialZoom = MenuZoomDefault.Values.fit_cap_100;
            initialZoom360 = MenuZoomDefault.Values360.zoom_50;

            // metadata panel
            exifData = null;
            exifDataCreatedHere = false;
            metaShowUnknown = false;

            // touch objects
            nodeRenderRadius = 0.0;
            nodeTouchRadius = 0.0;
            constrainAxis = 0;
            editMargins = false;
            editFitMargin = MenuPictureSize.Values.custom;
            multiTouch = new AppMultiTouch();

            // 2D model to hold media
            // picture
            modelMedia2D = new MdlModel();
            // The picture material goes first, followed by the two side-by-side halves. The media
            // code relies on this material order.
            int index = modelMedia2D.addShape(new ShapeRect(1.0, 1.0, 1.0, false), 0);

            int matIndex = modelMedia2D.addNewMaterial();
            MdlMaterial mat = modelMedia2D.materialArray[matIndex];
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;
            mat.estimateType360 = true;

            // legacy side by side (left)
            matIndex = modelMedia2D.addNewMaterial(); // get the index
            mat = modelMedia2D.materialArray[matIndex]; // get a pointer to the material so we can set its properties
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;

            // legacy side by side (right)
            matIndex = modelMedia2D.addNewMaterial(); // get the index
            mat = modelMedia2D.materialArray[matIndex]; // get a pointer to the material so we can set its properties
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;

            modelMedia2D.setReadyState(); // done

            // 3D model to hold media in 360 mode
            MathUV360 type360 = active360.getType360(false);
            modelMedia3D = new MdlModel();
            index = modelMedia3D.addShape(new ShapeRect(1.0, 1.0), 0);

            matIndex = modelMedia3D.addNewMaterial();
            mat = modelMedia3D.materialArray[matIndex];
            mat.shaderType = CoreShader.shaderRequest.background;
            mat.backgroundType = type360;
            mat.backgroundStyle = MenuView360.convertValueToView360(active360.view360);
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;
            mat.estimateType360 = true;

            matIndex = modelMedia3D.addNewMaterial();
            mat = modelMedia3D.materialArray[matIndex];
            mat.shaderType = CoreShader.shaderRequest.background;
            mat.backgroundType = type360;
            mat.backgroundStyle = MenuView360.convertValueToView360(active360.view360);
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;

            matIndex = modelMedia3D.addNewMaterial();
            mat = modelMedia3D.materialArray[matIndex];
            mat.shaderType = CoreShader.shaderRequest.background;
            mat.backgroundType = Rendering.Mathe.MathUV360.cubemap;
            mat.backgroundStyle = MenuView360.convertValueToView360(active360.view360);
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;
            mat.estimateType360 = true;

            matIndex = modelMedia3D.addNewMaterial();
            mat = modelMedia3D.materialArray[matIndex];
            mat.shaderType = CoreShader.shaderRequest.background;
            mat.backgroundType = Rendering.Mathe.MathUV360.cubemap;
            mat.backgroundStyle = MenuView360.convertValueToView360(active360.view360);
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;

            matIndex = modelMedia3D.addNewMaterial();
            mat = modelMedia3D.materialArray[matIndex];
            mat.shaderType = CoreShader.shaderRequest.background;
            mat.backgroundType = Rendering.Mathe.MathUV360.longLat;
            mat.backgroundStyle = MenuView360.convertValueToView360(active360.view360);
            mat.suppressDepth = true;
            mat.materialDiffuse[0] = 1.0f;
            mat.materialDiffuse[1] = 1.0f;
            mat.materialDiffuse[2] = 1.0f;
            mat.materialAlpha = 0.0f;

            modelMedia3D.setReadyState(); // done

            // rectangle with edges and fills
            // create our message box
            modelRect = new MdlModel();

            index = modelRect.addShape(new ShapeRect(1.0, 1.0, 1.0, false), 0);
            matIndex = modelRect.addNewMaterial();
            // Only the fill material is bound to the rectangle shape. The icon materials are
            // picked by index when they are drawn.
            modelRect.groupArray[index].materialIndex = matIndex;
            mat = modelRect.materialArray[matIndex];
            mat.materialDiffuse[0] = 0.1f;
            mat.materialDiffuse[1] = 0.1f;
            mat.materialDiffuse[2] = 0.1f;
            mat.suppressDepth = true;
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.textureRepeat = false;
            mat.textureMipmap = true;

            // add rotate icon
            matIndex = modelRect.addNewMaterial();
            mat = modelRect.materialArray[matIndex];
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.suppressDepth = true;
            mat.textureRepeat = false;
            mat.textureMipmap = true;
            mat.setTexture(MdlMaterial.MdlMapType.diffuse, "[APP_DATA]\\ui", "icon-rotate.png");

            // add selected picture icon
            matIndex = modelRect.addNewMaterial();
            mat = modelRect.materialArray[matIndex];
            mat.culling = MdlMaterial.MdlCullType.noCull;
            mat.materialDiffuse[0] = kColorItemNode[0];
            mat.materialDiffuse[1] = kColorItemNode[1];
            mat.materialDiffuse[2] = kColorItemNode[2];
            mat.materialAlpha = 0.55f;
            mat.suppressDepth = true;
            mat.textureRepeat = true;
            mat.textureMipmap = true;
            mat.setTexture(MdlMaterial.MdlMapType.diffuse, "[APP_DATA]\\ui", "selected.png");

            // add dragging icon
            matIndex = modelRect.addNewMaterial();
            mat = modelRect.materialArray[matIndex];
            mat.culling = MdlMaterial.MdlCullType.translucent;
            mat.suppressDepth = false;
            mat.textureRepeat = false;
            mat.textureMipmap = false;
            mat.textureSmooth = false;
            mat.setTexture(MdlMaterial.MdlMapType.diffuse, "[APP_DATA]\\ui", "yin-yang.png");

            modelRect.setReadyState(); // done

            // text
            textFileInfo = new MdlText[4];
            for (int i = 0; i < 4; i++)
            {
                textFileInfo[i] = new MdlText(null, MdlFonts.bold);
                textFileInfo[i].displayType = MdlText.MdlTextDisplay.fillStrokeShadow;
                textFileInfo[i].displayStrokeSize = 0.02;
                textFileInfo[i].displayShadowOffsetX = 0.05;
                textFileInfo[i].displayShadowOffsetY = -0.07;
                // Style slot 0 is the fill and slots 8 and 9 are stroke and shadow. Line 1, the
                // modified date, gets a paler yellow than the other lines.
                mat = textFileInfo[i].getStyleMat(0, true);
                if (i == 1)
                {
                    mat.materialDiffuse[0] = 1.0f;
                    mat.materialDiffuse[1] = 1.0f;
                    mat.materialDiffuse[2] = 0.5f;
                }
                else
                {
                    mat.materialDiffuse[0] = 1.00f;
                    mat.materialDiffuse[1] = 0.95f;
                    mat.materialDiffuse[2] = 0.35f;
                }
                mat = textFileInfo[i].getStyleMat(8, true);
                mat.materialDiffuse[0] = 0.05f;
                mat.materialDiffuse[1] = 0.05f;
                mat.materialDiffuse[2] = 0.05f;
                mat.materialAlpha = 1.0f;
                mat = textFileInfo[i].getStyleMat(9, true);
                mat.materialDiffuse[0] = 0.05f;
                mat.materialDiffuse[1] = 0.05f;
                mat.materialDiffuse[2] = 0.05f;
                mat.materialAlpha = 0.25f;
            }
            textMain = new MdlText(null);
            textMain.useLargeFont = true;
            textMain.setMaxLineWidth(12.5);
            textMain.setText(localizer.translate("Drag a picture or folder here."));
            mat = textMain.getStyleMat(0, true);
            mat.materialDiffuse[0] = 0.8f;
            mat.materialDiffuse[1] = 0.8f;
            mat.materialDiffuse[2] = 0.8f;
            textMain.setReadyState(); // done
            textValue = new MdlText(null, false, true);
            textValue.displayType = MdlText.MdlTextDisplay.fillStroke;
            textValue.displayStrokeSize = 0.04;
            mat = textValue.getStyleMat(0, true);
            mat.materialDiffuse[0] = 1.00f;
            mat.materialDiffuse[1] = 1.00f;
            mat.materialDiffuse[2] = 1.00f;
            mat = textValue.getStyleMat(8, true);
            mat.materialDiffuse[0] = 0.05f;
            mat.materialDiffuse[1] = 0.05f;
            mat.materialDiffuse[2] = 0.05f;
            mat.materialAlpha = 1.0f;
            textValue.setReadyState(); // done
            textUnit = new MdlText(null);
            textUnit.displayType = textValue.displayType;
            textUnit.displayStrokeSize = textValue.displayStrokeSize;
            mat = textUnit.getStyleMat(0, true);
            // The unit and progress text copy the value text's fill and stroke, so all three
            // always look the same.
            mat.copyMaterial(textValue.getStyleMat(0, true));
            mat = textUnit.getStyleMat(8, true);
            mat.copyMaterial(textValue.getStyleMat(8, true));
            textUnit.setReadyState(); // done
            textProgress = new MdlText(null);
            textProgress.displayType = textValue.displayType;
            textProgress.displayStrokeSize = textValue.displayStrokeSize;
            mat = textProgress.getStyleMat(0, true);
            mat.copyMaterial(textValue.getStyleMat(0, true));
            mat = textProgress.getStyleMat(8, true);
            mat.copyMaterial(textValue.getStyleMat(8, true));
            textProgress.setReadyState(); // done
            textStatus = new MdlText(null);
            textStatus.useLargeFont = true;
            textStatus.setMaxLineWidth(12.5);
            mat = textStatus.getStyleMat(0, true);
            mat.materialDiffuse[0] = 0.8f;
            mat.materialDiffuse[1] = 0.8f;
            mat.materialDiffuse[2] = 0.8f;
            textStatus.setReadyState(); // done
            textAngleX = new MdlText("X: 0°");
            textAngleX.flagNumericSpacing = true;
            textAngleX.displayType = MdlText.MdlTextDisplay.fillStroke;
            textAngleX.displayStrokeSize = 0.04;
            mat = textAngleX.getStyleMat(8, true);
            mat.materialDiffuse[0] = 0.05f;
            mat.materialDiffuse[1] = 0.05f;
            mat.materialDiffuse[2] = 0.05f;
            textAngleX.setReadyState(); // done
            textAngleY = new MdlText("Y: 0°");
            textAngleY.flagNumericSpacing = true;
            textAngleY.displayType = MdlText.MdlTextDisplay.fillStroke;
            textAngleY.displayStrokeSize = 0.04;
            mat = textAngleY.getStyleMat(8, true);
            mat.materialDiffuse[0] = 0.05f;
            mat.materialDiffuse[1] = 0.05f;
            mat.materialDiffuse[2] = 0.05f;
            textAngleY.setReadyState(); // done
            textFPS = new MdlText("60");
            textFPS.setReadyState(); // done

            // read our preferences
            prefsRead();

            // initialize the file change watcher
            fileWatcher = new MyFileWatcher(this);

            // update state of UI to match what's being rendered
            needToSetControls = true;
        }

        // optimize (clean out garbage, get rid of missing files, etc.)
        private static void optimizeFileSettings(int task)
        {
            // task 1: clean out empty folders and trim excess data to 1,000 entries
            if (task == 1)
            {
                // Task 1 removes empty entries and trims the media data to 1000 entries. Task 2
                // drops entries whose files no longer exist. Any other task number does nothing.
                dataMedia.cullEmptyData();
                dataMedia.cullExcessData(1000);
                return;
            }

            // task 2: remove references to missing files
            if (task == 2)
            {
                int i;
                // Only sub-data 0 is checked, so playlists are never pruned here. The loop runs
                // backward so removing an entry doesn't shift the indices still to be visited.
                ToolData temp = dataMedia.getSubData(0); // don't clean up playlists
                int numEntries = temp.getSubNum();
                for (i = numEntries - 1; i >= 0; i--)
                {
                    if (MyFile.fileExists(temp.label, temp.getSubData(i).label) == false)
                    {
                        temp.removeEntry(i);
                    }
                }
                return;
            }
        }

        // draw the promo
        private static void renderAppLogo(CoreRender renderEngine, float opacity)
        {

            CoreCamera theCamera = renderEngine.activeCamera;

            // set up our model matrix
            double gapX = 1.5;
            // The first word is drawn at 1.5× scale. Its half-width is scaled to match, and the
            // second word is placed after it with a small gap. Both are shifted left by newRadX1
            // so the pair is centred.
            double newRadX0 = titleText2a.fullRadiusX * gapX;
            double gapLet = 0.055;
            double newRadX1 = newRadX0 + gapLet + titleText2b.fullRadiusX;
            theCamera.push();
            {

                theCamera.push();
                {
                    // first title word
                    theCamera.setLoc(newRadX0 - newRadX1, 0.0, 0.0);
                    theCamera.setScale(gapX);

                    titleText2a.render(renderEngine, opacity, false);

                    // second title word
                    theCamera.pop();
                    theCamera.push();
                    theCamera.setLoc(newRadX1 - titleText2b.fullRadiusX, -0.22, 0.0);
                    titleText2b.render(renderEngine, opacity, false);
                }
                theCamera.pop();

                // reset y
                theCamera.setLoc(0.0, titleText2b.fullRadiusY * 0.5, 0.0);
                theCamera.setScale(0.5);
                theCamera.setLoc(titleText1.torusRadius * -0.15, titleText1.fullRadiusY * 1.65, 0.0);
                // app version
                titleText1.render(renderEngine, opacity, false);
            }
            theCamera.pop();

        }

        // set resize bounds
        private void setScreenshotBounds()
        {
            // for preparing a single screenshot for 360 or legacy movies
            bool constrain360 = (messageIsActive() && messageCommand == AppCmds.CmdTypes.export && saveSettings.exportSpecs.destSampler.uvType == MathUV360.screen);
            // legacy and 360 image saves
            if (constrain360 == true)
            {
                // Aims the screenshot window at the centre of the current full bounds, so the
                // resized window stays centred where the old one was. Adding 0.5 before the int
                // cast rounds to the nearest pixel. For example, fullBounds X 100 and width 1001
                // gives 100 + 500.5 + 0.5, which is 601.
                int screenshotX = (int)((fullBounds[0] + (fullBounds[2] / 2.0)) + 0.5);
                int screenshotY = (int)((fullBounds[1] + (fullBounds[3] / 2.0)) + 0.5);
                // Integer division drops the odd pixel. With saveWidth 1920 the window starts 960
                // pixels left of the centre.
                int newWinX = screenshotX - (saveWidth / 2);
                int newWinY = screenshotY - (saveHeight / 2);
                double[] newBounds = new double[] { (double)newWinX, (double)newWinY, (double)saveWidth, (double)saveHeight };

                // resize the window?
                setBounds(newBounds);
                // The screenshot is held back for a second so the capture doesn't happen before
                // the window finishes resizing.
                screenshotTime = 1.0;   // wait a second for window to finish sizing
            }

            // scale screenshot to fit the save size
            if (constrain360 == true)
            {
                // Picks the smaller of the two axis ratios so the whole save size fits inside the
                // current bounds. For example, bounds of 960×1080 against a save size of 1920×1080
                // give 0.5 and 1.0, so the scale is 0.5.
                double scaleX = fullBounds[2] / saveWidth;
                double scaleY = fullBounds[3] / saveHeight;
                // The scale is capped at 1.0, so the screenshot is never scaled up past the
                // window's own pixels. A value of 0.0 means no screenshot scaling is in effect.
                screenshotScale = (scaleX < scaleY ? scaleX : scaleY);
                if (screenshotScale > 1.0)
                    screenshotScale = 1.0;
            }
            else
                screenshotScale = 0.0;
        }

        // save a picture
        private void saveMedia()
        {
            MyTexture media = CoreTextures.getTexture(activeItem.textureIndex);
            if (media == null)
                return;

            // start with a clean state
            if (saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)
            {
                // if we're saving a screenshot, transform that sucker
                if (saveSettings.exportSpecs.applyRotation == true || saveSettings.exportSpecs.destSampler.uvType == MathUV360.screen)
                {
                    // transform our output sampler to match the view
                    active360.rotation.createFromLatLong(active360.angles, true);
                    saveSettings.exportSpecs.rotation.multiply(active360.defaultView, active360.rotation);
                }
                else
                {
                    // straight up, no metadata tweaks
                    saveSettings.exportSpecs.rotation.copy(active360.defaultView);
                }
            }

            // are we exorting a screenshot?
            if (saveSettings.exportSpecs.destSampler.uvType == MathUV360.screen)
            {
                // build the screenshot transform manually
                double linToRect = 1.0 / (active360.scale * MenuView360.kZoomLevels[MenuView360.convertValueToInt(active360.view360)]);
                if (saveSettings.exportSpecs.destHeight > saveSettings.exportSpecs.destWidth)
                {
                    saveSettings.exportSpecs.destSampler.uv2.x = linToRect;
                    saveSettings.exportSpecs.destSampler.uv2.y = linToRect * saveSettings.exportSpecs.destHeight / saveSettings.exportSpecs.destWidth;
                }
                else
                {
                    saveSettings.exportSpecs.destSampler.uv2.x = linToRect * saveSettings.exportSpecs.destWidth / saveSettings.exportSpecs.destHeight;
                    saveSettings.exportSpecs.destSampler.uv2.y = linToRect;
                }
            }

            // force cubemap to be exported
            if (saveSettings.exportSpecs.sourceSampler.uvType == MathUV360.cubemap && saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)
            {
                saveSuffix360 = MyFile.getExtension(saveSettings.saveName).ToLower();

                // get our texture
                int cubeIndex = modelMedia3D.materialArray[2].getTexture(MdlMaterial.MdlMapType.background3D);
                CoreCubeRef cubeFiles = CoreTextures.theTextures[cubeIndex].cubemapFile;

                // creat cubemap
                saveCubemap = new CoreCubemap();

                // do it
                saveCubemap.beginSaving(cubeFiles, saveSettings);
                saveState = saveCubemap.getSaveState();
                return;
            }

            // which animation type did they use?
            if (media.animGetDuration() != 0.0 &&
                saveSettings.exportSpecs.destSampler.uvType == MathUV360.flat360)

                // animation Save As?
                saveSuffixAnim = MyFile.getExtension(saveSettings.saveName).ToLower();
            else if (saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)

                // 360 Save As
                saveSuffix360 = MyFile.getExtension(saveSettings.saveName).ToLower();
            else
                saveSuffixStill = MyFile.getExtension(saveSettings.saveName).ToLower();

            // reuse a loaded file sequence
            if (media.bitmapImage != null && media.bitmapImage.isFileSequence() == true)
            {
                // no need to re-load this
                saveBitmap = media.bitmapImage;
                media.bitmapImage = null;
            }
            else
            {
                // have to reload it
                saveBitmap = new MyBitmap();
                saveBitmap.loadFromFile(CoreTextures.theTextures[activeItem.textureIndex].pathName, "*" + CoreTextures.theTextures[activeItem.textureIndex].fileName);
            }

            // is this an animation
            if (saveSettings.frameTimes != null)
                saveSettings.frameTimes = null;
            int numFrames = media.animGetNumFrames();
            if (numFrames > 1)
            {
                saveSettings.frameTimes = new double[numFrames];
                for (int i = 0; i < numFrames; i++)
                    saveSettings.frameTimes[i] = media.animGetFrameDelay(i);
            }

            // apply the changes
            saveBitmap.saveToFile(saveSettings);
            // Saving may continue past this call. The returned state is what the update loop
            // follows until the save finishes.
            saveState = saveBitmap.getSaveState();
        }

        private void saveAs()
        {
            // sanity check
            if (saveSettings == null || saveSettings.saveName.Length == 0)
                return;

            // save it out
            // get file type
            string title = localizer.translate("PNG options");
            // Turns the extension into the label shown in the dialog title. ".JPG" becomes "JPEG",
            // ".TIF" becomes "TIFF", any other extension loses its dot, and no extension becomes
            // "Save". The translated "PNG options" string is reused by swapping in that label.
            string fileType = MyFile.getExtension(saveSettings.saveName).ToUpper();
            if (fileType.Length == 0)
                fileType = "Save";
            else if (fileType.Equals(".JPG") == true)
                fileType = "JPEG";
            else if (fileType.Equals(".TIF") == true)
                fileType = "TIFF";
            else
                fileType = fileType.Substring(1);
            title = title.Replace("PNG", fileType);

            // create query
            if (MyBitmap.fileTypeUsesQuality(saveSettings.saveName) == true)
            {
                // two options: quality and lossless or not?
                int numOptions = (fileType.Equals("WEBP") == false ? 1 : 2);
                UI_Control[] menu = new UI_Control[numOptions];

                // quality slider
                UI_Control control = new UI_Control(this, UI_Control.ControlTypes.slider);
                control.commandFloat = AppCmds.ValuesFloat.quality;
                control.setValueInterval(1.0);
                control.setMinMaxValue(0.0, 100.0);
                control.setLabel("Quality");
                control.sliderShowValue = true;
                control.labelOnLeft = true;
                control.setValue(this.getValuef(control.commandFloat));
                menu[0] = control;

                // WebP support
                if (numOptions == 2)
                {
                    // create a little checkbox for lossless
                    control = new UI_Control(this, UI_Control.ControlTypes.checkbox);
                    control.command = AppCmds.CmdTypes.toggleLossless;
                    control.setLabel("Lossless");
                    menu[1] = control;
                }

                // show it
                setQueryToUser("A lower quality setting can reduce the file size.", title, AppCmds.CmdTypes.saveAs, menu, numOptions);
                return;
            }
            if (fileType.Equals("DDS") == true)
            {
                // one option
                UI_Control[] menu = new UI_Control[1];

                // mipmaps checkbox
                UI_Control control = new UI_Control(this, UI_Control.ControlTypes.checkbox);
                control.command = AppCmds.CmdTypes.toggleMipmaps;
                control.setLabel("Include mipmaps");
                menu[0] = control;

                // show it
                setQueryToUser(null, title, AppCmds.CmdTypes.saveAs, menu, 1);
                return;
            }

            // file type only supports RLE
            if (fileType.Equals("TGA") == true)
            {
                // one option
                UI_Control[] menu = new UI_Control[1];

                // add compression
                UI_Control control = new UI_Control(this, UI_Control.ControlTypes.checkbox);
                control.command = AppCmds.CmdTypes.toggleCompression;
                // The translated LZW label is reused with the method name swapped to RLE, so no
                // new string needs translating.
                control.setLabel(localizer.translate("LZW compression").Replace("LZW", "RLE"));
                menu[0] = control;

                // show it
                setQueryToUser(null, title, AppCmds.CmdTypes.saveAs, menu, 1);
                return;
            }

            // TIFF
            if (fileType.Equals("TIF") == true || fileType.Equals("TIFF") == true)
            {
                // compression menu and quality slider
                UI_Control[] menu = new UI_Control[2];

                // create compression menu
                UI_Control control = new UI_Control(this, UI_Control.ControlTypes.menu);
                UI_Menu theMenu = control.popupMenu;
                theMenu.commandInt = AppCmds.ValuesInt.compression;
                theMenu.rightToLeft = localizer.rightToLeft;
                {
                    UI_MenuItem item;
                    // The menu's user values are positions in kCompressionTIFF. Display names come
                    // from kCompressionNames through compressionToInt, so the two arrays don't
                    // have to share an order.
                    for (int i = 0; i < MyBitmapSave.kCompressionTIFF.Length; i++)
                    {
                        int index = MyBitmapSave.compressionToInt(MyBitmapSave.kCompressionTIFF[i]);
                        if (MyBitmapSave.kCompressionTIFF[i] == BitmapCompression.none)
                            item = theMenu.addMenuItem(localizer.translate("No compression"));
                        else
                            item = theMenu.addMenuItem(localizer.translate("LZW compression").Replace("LZW", MyBitmapSave.kCompressionNames[index]));
                        item.userValueInt = i;
                    }
                }
                // set the existing state
                theMenu.getItemWithUserValue(this.getValuei(theMenu.commandInt), true);
                menu[0] = control;

                // quality slider
                control = new UI_Control(this, UI_Control.ControlTypes.slider);
                control.commandFloat = AppCmds.ValuesFloat.quality;
                control.setValueInterval(1.0);
                control.setMinMaxValue(0.0, 100.0);
                control.setLabel("Quality");
                control.sliderShowValue = true;
                control.labelOnLeft = true;
                control.setValue(this.getValuef(control.commandFloat));
                menu[1] = control;

                // show it
                setQueryToUser(null, title, AppCmds.CmdTypes.saveAs, menu, 2);
                return;
            }

            // save it
            this.saveMedia();
        }
    }
}
