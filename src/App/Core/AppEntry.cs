using System;
using System.Runtime.CompilerServices;
using Tools.Platform;
using Tools.Common;
using Rendering.Platform;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Shapes;
using App.UI;

namespace App.Core
{
/// <summary>
/// Entry of the application. This class also controls all windows and handles user input events.
/// </summary>
    static class AppEntry
    {
        public const int kMaxApps = 4;
        const int kMaxEvents = 16;
        const int kNumRefreshes = 3; // More than 1 if there's a chance we might fail to render while resizing the render target
        static float[] kColorStartUp = new float[] { 0.1f, 0.1f, 0.1f, 1.0f };

        private static bool classIsInitialized = false;
        private static bool classIsPrepared = false;
        private static bool appHasQuit = false;
        private static bool tryToQuit = false;
        private static bool isProcessing = false;
        private static bool isRendering = false;
        private static int numRefreshesNeeded = kNumRefreshes;

        private static string[] pendingFiles = null;
        private static int pendingAppIndex = -1;
        // List of open files that we want to load after startup

        public static CmnTouches touches = new CmnTouches();
        private static userEvent[] eventQueue = new userEvent[kMaxEvents];
        private static int nextEventIndex = 0;
        private static int nextEventToProcess = 0;
        // Keyboard and touch events that are waiting to be processed

        private static CoreRender renderEngine = null;
        private static MdlModel offscreenModel = null;
        private static MyTexture offscreenTexture = null;
        private static int offscreenTextureID = -1;
        // We'll render the contents of our app into a texture the size of the screen touchable area.
        // We can then apply effects to the texture when appropriate.  Then we'll render it to the main frame buffer

        private static UI_Main uiMain = null;
        private static UI_Message uiMessage = null;
        // Pointers to internal user interface objects that we have in common with this app

        private static AppCore[] appInstance = new AppCore[kMaxApps];
        // Pointers to all objects that run main parts of the applications

        private static double mouseLocX = 0.0;
        private static double mouseLocY = 0.0;
        private static double mouseIdleTime = 0.0;
        private static double mainCurTime = 0.0;
        private static double[] mainScreenBounds = new double[] { 0.0, 0.0, 320, 320 };
        private static double[] mainUsableBounds = new double[] { 0.0, 0.0, 320, 320 };
        private static double[] bufferBoundsFull = new double[4];
        private static double[] bufferBoundsUsable = new double[4];
        private static MathVec2 screenRadius = new MathVec2();
        private static MathVec2 usableRadius = new MathVec2();
        private static double[] viewPort = new double[4];
        private static double updateQuitTime = 0.0;

        private static bool mainStartupComplete = false;
        private static bool mainSuppressRender = false;
        // Controls startup

        private enum eventTypes
        {
            touchPress,
            touchRelease,
            wheelScroll,
            keyPress,
            keyRelease,
        }
        private class userEvent
        {

            public eventTypes eventType;
            public int touchIndex;
            public double locX, locY;
            public double deltaY;
            public char theKey;
            public int modifiers;
            public bool processed;
        }
        // Keyboard and mouse event information

        private static int numApps;
        private static int focusedApp;
        // Tracks the number of application instances

        private static void classStartup()
        {
            AppCore.classInit();
            classIsPrepared = true;
        }
        // Finish startup in a different thread

        private static void createOffscreen()
        {
            // Bounds are rounded to whole pixels because they become the framebuffer size; the
            // buffer origin is always 0,0 whatever the window offset is.
            double globalScale = 1.0;
            for (int i = 0; i < 4; i++)
            {
                bufferBoundsFull[i] = (int)(mainScreenBounds[i] * globalScale + 0.5);
                bufferBoundsUsable[i] = (int)(mainUsableBounds[i] * globalScale + 0.5);
            }
            bufferBoundsFull[0] = 0.0;
            bufferBoundsFull[1] = 0.0;
            bufferBoundsUsable[0] = 0.0;
            bufferBoundsUsable[1] = 0.0;
            // Built once; later calls only resize the framebuffer, which keeps the four materials
            // and their texture ID.
            if (offscreenModel == null)
            {
                // Create a texture to render into
                offscreenTexture = MyTexture.newFramebuffer((int)bufferBoundsFull[2], (int)bufferBoundsFull[3], true, true, false, false);
                offscreenTextureID = CoreTextures.registerTexture(offscreenTexture, offscreenTexture.specSmooth, offscreenTexture.specTileable, offscreenTexture.specMipmap);

                // Create a model to render the framebuffer into viewspace
                offscreenModel = new MdlModel();

                // First material will be used to draw the texture normally
                int materialIndex = offscreenModel.addNewMaterial();
                MdlMaterial theMaterial = offscreenModel.materialArray[materialIndex];
                theMaterial.culling = MdlMaterial.MdlCullType.noCull;
                theMaterial.suppressDepth = true;
                theMaterial.textureRepeat = offscreenTexture.specTileable;
                theMaterial.textureMipmap = offscreenTexture.specMipmap;
                theMaterial.textureSmooth = offscreenTexture.specSmooth;
                theMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, offscreenTextureID);

                // Second material will be used to draw with a blur shader
                materialIndex = offscreenModel.addNewMaterial();
                theMaterial = offscreenModel.materialArray[materialIndex];
                theMaterial.culling = MdlMaterial.MdlCullType.noCull;
                theMaterial.suppressDepth = true;
                theMaterial.textureRepeat = offscreenTexture.specTileable;
                theMaterial.textureMipmap = offscreenTexture.specMipmap;
                theMaterial.textureSmooth = offscreenTexture.specSmooth;
                theMaterial.shaderType = CoreShader.shaderRequest.blur;
                theMaterial.shader.blurRadiusX = 0.015f;
                theMaterial.shader.blurRadiusY = 0.015f;
                theMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, offscreenTextureID);

                // Third material will be used to draw a rect, blurred in a round pattern
                materialIndex = offscreenModel.addNewMaterial();
                theMaterial = offscreenModel.materialArray[materialIndex];
                theMaterial.shaderType = CoreShader.shaderRequest.blurRounded;
                theMaterial.shader.blurRadiusX = 0.015f;
                theMaterial.shader.blurRadiusY = 0.015f;
                theMaterial.culling = MdlMaterial.MdlCullType.noCull;
                theMaterial.suppressDepth = true;
                theMaterial.textureRepeat = false;
                theMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, offscreenTextureID);

                // Fourth material will be used to draw a rect, blurred in a round pattern, with a stroke over it
                materialIndex = offscreenModel.addNewMaterial();
                theMaterial = offscreenModel.materialArray[materialIndex];
                theMaterial.shaderType = CoreShader.shaderRequest.blurRoundStroke;
                theMaterial.shader.blurRadiusX = 0.015f;
                theMaterial.shader.blurRadiusY = 0.015f;
                theMaterial.culling = MdlMaterial.MdlCullType.noCull;
                theMaterial.suppressDepth = true;
                theMaterial.textureRepeat = false;
                theMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, offscreenTextureID);

                // Add appearance of a rectangle to the model
                int groupIndex = offscreenModel.addShape(new ShapeRect(1.0, 1.0, 1.0), 0, -1);
                offscreenModel.groupArray[groupIndex].materialIndex = 0;
                // Until the framebuffer texture is ready, renderFrame draws straight to the screen
                // instead of through the offscreen buffer.
                offscreenModel.waitForTextures = true;
                offscreenModel.waitingForTextures = true;
                offscreenModel.setReadyState();
                offscreenModel.prepareForRender();
            }
            else
            {
                // Resize the offscreen texture buffers
                offscreenTexture.resizeFramebuffer((int)bufferBoundsFull[2], (int)bufferBoundsFull[3]);
            }
        }
        private static void disposeOffscreen()
        {
            // Disposes the model and unregisters the texture, then clears the references so
            // createOffscreen will build them again.
            if (offscreenModel != null)
            {
                offscreenModel.dispose();
                offscreenModel = null;
                CoreTextures.unregisterTexture(offscreenTextureID);
                offscreenTextureID = -1;
                offscreenTexture = null;
            }
        }
        // Create and delete offer screen buffers

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static int obtainEventIndex(bool forTouchMove)
        {
            // The queue is a ring of kMaxEvents slots; when advancing would make the write index
            // equal the read index, the write index is left where it was, so a full queue keeps
            // overwriting the newest slot instead of losing the ones not yet processed.
            int retIndex = nextEventIndex;
            if (++nextEventIndex == kMaxEvents)
            {
                nextEventIndex = 0;
            }
            if (nextEventIndex == nextEventToProcess)
            {
                // We've wrapped around, so just go back to using the current event spot
                nextEventIndex = retIndex;
            }
            // Clearing the flag here marks the slot as fresh, so processFrame dispatches it even
            // if the slot was used and processed before.
            eventQueue[retIndex].processed = false;
            return retIndex;
        }
        // Helper function to get a queue index in a safe way

        private static void applyBounds()
        {
            // Figure up how much of a safe (always visible) bounds we need to expand horizontally and vertically
            double deltaX1 = mainUsableBounds[0] - mainScreenBounds[0];
            double deltaY1 = mainUsableBounds[1] - mainScreenBounds[1];
            double deltaX2 = mainScreenBounds[0] + mainScreenBounds[2] - (mainUsableBounds[0] + mainUsableBounds[2]);
            double deltaY2 = mainScreenBounds[1] + mainScreenBounds[3] - (mainUsableBounds[1] + mainUsableBounds[3]);
            if (deltaX1 > deltaX2)
            {
                deltaX2 = deltaX1;
            }
            else
            {
                deltaX1 = deltaX2;
            }
            if (deltaY1 > deltaY2)
            {
                deltaY2 = deltaY1;
            }
            else
            {
                deltaY1 = deltaY2;
            }
            viewPort[0] = mainUsableBounds[0] - deltaX1;
            viewPort[1] = mainUsableBounds[1] - deltaY1;
            viewPort[2] = mainUsableBounds[2] + deltaX1 + deltaX2;
            viewPort[3] = mainUsableBounds[3] + deltaY1 + deltaY2;

            // The shorter side of the usable area maps to a radius of 1. Example: 1600 x 900 gives
            // a radius of 1.78 by 1.
            if (mainUsableBounds[2] >= mainUsableBounds[3])
            {
                // The portion of the window that is safe to use is wider than tall, so make the radius
                // scaled to the larger dimension
                usableRadius.x = mainUsableBounds[2] / mainUsableBounds[3];
                usableRadius.y = 1.0;
            }
            else
            {
                // The portion of the window that is safe to use is taller than wide, so make the radius
                // scaled to the larger dimension
                usableRadius.x = 1.0;
                usableRadius.y = mainUsableBounds[3] / mainUsableBounds[2];
            }
            // Apply it to the whole view port
            screenRadius.x = usableRadius.x / mainUsableBounds[2] * viewPort[2];
            screenRadius.y = usableRadius.y / mainUsableBounds[3] * viewPort[3];

            if (renderEngine != null)
            {
                // The usable bounds has a horizontal and vertical radius valid for anything rendered post-projection
                // The screen bounds has a horizontal and vertical radius that is exactly the thing that should be
                // post projection in order to reach a border
                // The point (0,0) is the center of the screen, which is the neutral point of the perspective projection
                CoreCamera theCamera = renderEngine.activeCamera;
                theCamera.setViewPort(viewPort[0], viewPort[1], viewPort[2], viewPort[3]);
                theCamera.matrixFrustum(-screenRadius.x, screenRadius.x, -screenRadius.y, screenRadius.y,
                                        renderEngine.renderNearPlane, renderEngine.renderFarPlane);
                theCamera.reset(true);
                theCamera.setScale(renderEngine.renderScale);
                // The camera sits at the near plane, so points at depth 0 fall on the frustum
                // edges given by screenRadius.
                theCamera.setLoc(0.0, 0.0, -renderEngine.renderNearPlane);
                theCamera.createUnprojectMatrix();
            }
        }
        // Generate view port and viewspace bounds suitable for this window

        private static void setAppFocus(int appIndex)
        {
            // Nothing is done when focus does not change, so the shared UI is not closed and
            // rebuilt for the same pane.
            if (appIndex == focusedApp)
            {
                // Already has focus
                return;
            }
            appInstance[focusedApp].setFocus(false, false);
            focusedApp = appIndex;
            appInstance[focusedApp].setFocus(true, true);
            // With shared UI, an open message is closed and both UI objects move to the new pane,
            // and its controls are rebuilt.
            if (!AppCore.instancedUI)
            {
                uiMessage.close();
                uiMain.setOwner(appInstance[focusedApp]);
                uiMessage.setOwner(appInstance[focusedApp]);
                appInstance[focusedApp].needToSetControls = false;
                uiMain.setControls(false);
                uiMain.setBounds(screenRadius, usableRadius);
            }
        }
        // Switch the focus app instance

        public static void classInit()
        {
            // Create object to use before having a UI
            if (classIsInitialized)
            {
                // Someone already initialized
                return;
            }
            // Grab current language from system and saved preferences
            String languageCode = MyCulture.getSystemCulture().getLanguageCode();
            String regionCode = "";
            languageCode = MyPrefs.newReadString("language", languageCode);
            regionCode = MyPrefs.newReadString("country", regionCode);
            classSetLanguage(languageCode, regionCode);

            uiMain = null;
            uiMessage = null;
            numApps = 0;
            focusedApp = 0;
            for (int i = 0; i < kMaxApps; i++)
            {
                appInstance[i] = null;
            }
            for (int i = 0; i < kMaxEvents; i++)
            {
                eventQueue[i] = new userEvent();
            }
            nextEventIndex = 0;
            nextEventToProcess = 0;
            classIsInitialized = true;

            // The render engine and camera are made before applyBounds so the camera gets a
            // viewport at once; before the first setScreenBounds the bounds are the default 320 x
            // 320.
            CoreRender.classInit();
            renderEngine = new CoreRender(false);
            renderEngine.setNearPlane(3.0f);
            renderEngine.activeCamera = new CoreCamera();
            createOffscreen();
            applyBounds();

            MdlText.classInit();
            CoreTextures.process(0.0);
            // classStartup runs on a background thread and sets classIsPrepared when
            // AppCore.classInit finishes; processFrame waits for that flag.
            MyTask.beginTaskInNewThread(classStartup);
        }
        // Initialize everything related to the App entry class

        public static bool readyToQuit(bool abortTasks)
        {
            // Quitting is refused until background preparation is done, and while any pane says it
            // is not ready.
            if (!classIsInitialized || !classIsPrepared)
            {
                return false;
            }
            if (appInstance != null)
            {
                for (int i = 0; i < kMaxApps; i++)
                {
                    if (appInstance[i] != null)
                    {
                        if (!appInstance[i].readyToQuit(abortTasks))
                        {
                            return false;
                        }
                    }
                }
            }
            AppUpdate.processQuit();
            return true;
        }
        // Return true if it's ok for the app to quit now, false if not

        public static void quitSafely()
        {
            tryToQuit = true;
        }
        // Try to quit, but not right away

        public static void quitApp()
        {
            // Set first so processFrame and renderFrame stop starting new work while the wait
            // below drains the frame in progress.
            appHasQuit = true;
            do
            {
                // Just a spin lock here, to wait for any pending frame to finish before quitting
            } while (isProcessing || isRendering);
            if (classIsInitialized)
            {
                if (renderEngine != null)
                {
                    if (renderEngine.activeCamera != null)
                    {
                        renderEngine.activeCamera.dispose();
                        renderEngine.activeCamera = null;
                    }
                    renderEngine.dispose();
                    renderEngine = null;
                }
                if (uiMain != null)
                {
                    uiMain.dispose();
                    uiMain = null;
                }
                if (uiMessage != null)
                {
                    uiMessage.dispose();
                    uiMessage = null;
                }
                if (appInstance != null)
                {
                    for (int i = 0; i < kMaxApps; i++)
                    {
                        if (appInstance[i] != null)
                        {
                            appInstance[i].dispose();
                            appInstance[i] = null;
                        }
                    }
                    // The array itself is dropped, so code that checks appInstance for null sees
                    // that the class has shut down.
                    appInstance = null;
                }
                numApps = 0;
                AppCore.classDispose();
                MdlText.classDispose();
                disposeOffscreen();
                CoreTextures.process(0.0);

                classIsInitialized = false;
                classIsPrepared = false;
            }
        }
        // Dispose of everything related to App entry class

        public static void appSuspend(double theTime)
        {
            if (numApps != 0)
            {
                for (int i = 0; i < numApps; i++)
                {
                    // Suspend and resume may come from another thread; each pane is flagged for
                    // the command and its flag is then restored.
                    bool tempInOtherThread = appInstance[i].mightBeInOtherThread;
                    appInstance[i].mightBeInOtherThread = true;
                    appInstance[i].processCommand(AppCmds.CmdTypes.appSuspend);
                    appInstance[i].mightBeInOtherThread = tempInOtherThread;
                }
            }
        }
        // Shut down prior to going into the background.

        public static void appResume(double theTime)
        {
            mainCurTime = theTime;
            // After resuming, several frames are rendered to rebuild the screen.
            numRefreshesNeeded = kNumRefreshes;
            if (numApps != 0)
            {
                for (int i = 0; i < numApps; i++)
                {
                    bool tempInOtherThread = appInstance[i].mightBeInOtherThread;
                    appInstance[i].mightBeInOtherThread = true;
                    appInstance[i].processCommand(AppCmds.CmdTypes.appResume);
                    appInstance[i].mightBeInOtherThread = tempInOtherThread;
                }
            }
        }
        // Start up after returning to the foreground

        public static void setScreenBounds(double[] fullBounds, double[] usableBounds)
        {
            // A zero width or height cannot be laid out and would divide by zero in applyBounds,
            // so the call is ignored.
            if (fullBounds[2] == 0 || fullBounds[3] == 0)
            {
                return;
            }
            if (fullBounds[0] == mainScreenBounds[0] && fullBounds[1] == mainScreenBounds[1] && fullBounds[2] == mainScreenBounds[2] && fullBounds[3] == mainScreenBounds[3]
            && usableBounds[0] == mainUsableBounds[0] && usableBounds[1] == mainUsableBounds[1] && usableBounds[2] == mainUsableBounds[2] && usableBounds[3] == mainUsableBounds[3])
            {
                // No change
                return;
            }
            // Resizing can fail to render for a frame or two, so several refreshes are queued.
            numRefreshesNeeded = kNumRefreshes;
            // Store the new screen size
            mainScreenBounds[0] = fullBounds[0];
            mainScreenBounds[1] = fullBounds[1];
            mainScreenBounds[2] = fullBounds[2];
            mainScreenBounds[3] = fullBounds[3];
            mainUsableBounds[0] = usableBounds[0];
            mainUsableBounds[1] = usableBounds[1];
            mainUsableBounds[2] = usableBounds[2];
            mainUsableBounds[3] = usableBounds[3];

            // The offscreen buffer is resized before applyBounds and before the panes get their
            // new bounds, so everything is laid out against the buffer's new size.
            createOffscreen();
            applyBounds();
            if (numApps != 0)
            {
                if (!AppCore.instancedUI)
                {
                    uiMain.setBounds(screenRadius, usableRadius);
                    uiMessage.setBounds(usableRadius.x, usableRadius.y);
                }
                if (numApps == 1)
                {
                    appInstance[0].setBounds(bufferBoundsFull, bufferBoundsUsable);
                }
                else if (numApps == 2)
                {
                    double[] newBounds = new double[4];
                    // A window taller than wide is split into rows, otherwise into columns. Pane 0
                    // gets the bottom row or the left column.
                    if (bufferBoundsFull[3] > bufferBoundsFull[2])
                    {
                        // Split apps on Y
                        int halfY1 = (int)bufferBoundsFull[3] / 2;
                        int halfY2 = (int)bufferBoundsFull[3] - halfY1;
                        newBounds[0] = bufferBoundsFull[0];
                        newBounds[1] = bufferBoundsFull[1];
                        newBounds[2] = bufferBoundsFull[2];
                        newBounds[3] = halfY1;
                        appInstance[1].setBounds(newBounds, newBounds);
                        newBounds[1] = newBounds[1] + halfY1;
                        newBounds[3] = halfY2;
                        appInstance[0].setBounds(newBounds, newBounds);
                    }
                    else
                    {
                        // Split apps on X
                        int halfX1 = (int)bufferBoundsFull[2] / 2;
                        int halfX2 = (int)bufferBoundsFull[2] - halfX1;
                        newBounds[0] = bufferBoundsFull[0];
                        newBounds[1] = bufferBoundsFull[1];
                        newBounds[2] = halfX2;
                        newBounds[3] = bufferBoundsFull[3];
                        appInstance[0].setBounds(newBounds, newBounds);
                        newBounds[0] = newBounds[0] + halfX2;
                        newBounds[2] = halfX1;
                        appInstance[1].setBounds(newBounds, newBounds);
                    }
                }
                else if (numApps == 3)
                {
                    double[] newBounds = new double[4];
                    if (bufferBoundsFull[3] > bufferBoundsFull[2])
                    {
                        // Split apps on Y
                        int updatedApp1 = (int)(bufferBoundsFull[3] + 1.0) / 3;
                        int updatedApp2 = (int)(bufferBoundsFull[3] + 1.0) * 2 / 3 - updatedApp1;
                        int updatedApp3 = (int)bufferBoundsFull[3] - updatedApp1 - updatedApp2;
                        newBounds[0] = bufferBoundsFull[0];
                        newBounds[1] = bufferBoundsFull[1];
                        newBounds[2] = bufferBoundsFull[2];
                        // Rows are filled from y = 0 upward, in order pane 2, then 1, then 0, so
                        // pane 0 gets the last row.
                        newBounds[3] = updatedApp3;
                        appInstance[2].setBounds(newBounds, newBounds);
                        newBounds[1] = newBounds[1] + updatedApp3;
                        newBounds[3] = updatedApp2;
                        appInstance[1].setBounds(newBounds, newBounds);
                        newBounds[1] = newBounds[1] + updatedApp2;
                        newBounds[3] = updatedApp1;
                        appInstance[0].setBounds(newBounds, newBounds);
                    }
                    else
                    {
                        // Split apps on X
                        int updatedApp1 = (int)(bufferBoundsFull[2] + 1.0) / 3;
                        int updatedApp2 = (int)(bufferBoundsFull[2] + 1.0) * 2 / 3 - updatedApp1;
                        int updatedApp3 = (int)bufferBoundsFull[2] - updatedApp1 - updatedApp2;
                        newBounds[0] = bufferBoundsFull[0];
                        newBounds[1] = bufferBoundsFull[1];
                        newBounds[2] = updatedApp1;
                        newBounds[3] = bufferBoundsFull[3];
                        appInstance[0].setBounds(newBounds, newBounds);
                        newBounds[0] = newBounds[0] + updatedApp1;
                        newBounds[2] = updatedApp2;
                        appInstance[1].setBounds(newBounds, newBounds);
                        newBounds[0] = newBounds[0] + updatedApp2;
                        newBounds[2] = updatedApp3;
                        appInstance[2].setBounds(newBounds, newBounds);
                    }
                }
                else if (numApps == 4)
                {
                    double[] newBounds = new double[4];
                    // A 2x2 grid. The first row at y = 0 holds panes 2 and 3, the second holds 0
                    // and 1, and both left cells get the wider half.
                    int halfX1 = (int)bufferBoundsFull[2] / 2;
                    int halfX2 = (int)bufferBoundsFull[2] - halfX1;
                    int halfY1 = (int)bufferBoundsFull[3] / 2;
                    int halfY2 = (int)bufferBoundsFull[3] - halfY1;
                    newBounds[0] = bufferBoundsFull[0];
                    newBounds[1] = bufferBoundsFull[1];
                    newBounds[2] = halfX2;
                    newBounds[3] = halfY1;
                    appInstance[2].setBounds(newBounds, newBounds);
                    newBounds[0] = newBounds[0] + halfX2;
                    newBounds[2] = halfX1;
                    appInstance[3].setBounds(newBounds, newBounds);
                    newBounds[1] = newBounds[1] + halfY1;
                    newBounds[3] = halfY2;
                    appInstance[1].setBounds(newBounds, newBounds);
                    newBounds[0] = bufferBoundsFull[0];
                    newBounds[2] = halfX2;
                    appInstance[0].setBounds(newBounds, newBounds);
                }
            }
        }
        // Tell app instances what bounds they should use. Takes bounds in model space.

        public static bool locationInBounds(double screenX, double screenY, double margin)
        {
            // The left and top edges are inclusive and the right and bottom exclusive, with the
            // margin taken off every side.
            if (screenX < mainScreenBounds[0] + margin || screenX >= mainScreenBounds[0] + mainScreenBounds[2] - margin
                || screenY < mainScreenBounds[1] + margin || screenY >= mainScreenBounds[1] + mainScreenBounds[3] - margin)
            {
                return false;
            }
            return true;
        }
        // Test if a screen location is contained by the screen bounds

        public static void classSetLanguage(String languageCode, String regionCode)
        {
            MySystem.classSetLanguage(languageCode, regionCode);
            MyUpdate.classSetLanguage(languageCode, regionCode);
            AppCore.classSetLanguage(languageCode, regionCode);
            // Language changes before the UI exists only reach the subsystems above; they are not
            // saved.
            if (!classIsInitialized || !classIsPrepared)
            {
                // Don't have UI yet
                return;
            }
            if (!AppCore.instancedUI)
            {
                uiMain.setLanguage();
                uiMessage.setLanguage();
            }
            if (numApps != 0)
            {
                for (int i = 0; i < numApps; i++)
                {
                    appInstance[i].setLanguage();
                }
            }

            // A null code removes the saved preference, so the system language is used on the next
            // start.
            if (languageCode == null)
            {
                MyPrefs.deletePref("language");
            }
            else
            {
                MyPrefs.writeString("language", languageCode);
            }
            if (regionCode == null)
            {
                MyPrefs.deletePref("country");
            }
            else
            {
                MyPrefs.writeString("country", regionCode);
            }
        }
        // Set language and country/region for everything

        public static bool isDoneStartup()
        {
            return mainStartupComplete;
        }
        // Returns true if process has been called at least once and it found that the 
        // background thread is done initializing

        public static void processFrame(double theTime)
        {
            // Do nothing if we've told the dll to let go of it's data structures
            if (appHasQuit)
            {
                return;
            }
            // Do nothing if we are still processing (if the app is multi threaded) or rendering
            if (isProcessing || isRendering)
            {
                return;
            }
            // Do nothing if we we're trying to quit and the app is ready to quit
            if (tryToQuit && readyToQuit(true))
            {
                tryToQuit = false;
                MySystem.quitApp();
                return;
            }
            isProcessing = true;

            // mainCurTime is set to 0 at the end of startup, so the first deltaTime after startup
            // is the full current time.
            double deltaTime = theTime - mainCurTime;
            mainCurTime = theTime;
            renderEngine.setCurrentTime(theTime);

            // Do global texture processing
            bool isReady = CoreTextures.process(deltaTime);
            if (CoreTextures.refreshNeeded())
            {
                numRefreshesNeeded = kNumRefreshes;
            }
            // Do global model processing
            if (MdlModel.refreshNeeded())
            {
                numRefreshesNeeded = kNumRefreshes;
            }

            // OpenGL doesn't like moving texture loading to a secondary thread, and we don't want
            // to start up our background thread until OpenGL textures are ready to use, so the
            // setup process is going to move the textures onto the main thread.  This of course means
            // that startup won't happen until all the textures are ready.  I don't want that, but
            // I haven't spent enough time figuring out how to move textures off the main thread in OpenGL.
            // I'm pretty sure it isn't possible, and if it were, I'd probably have to use a third thread
            // for loading the files and dispatching that to a fourth thread for texturing calls.

            bool bothReady = true;
            // Startup steps are retried every frame until AppCore.classStartup, the texture
            // process and model preparation all report ready; the non-short-circuit & makes
            // classStartup run every frame even when textures are not ready.
            if (!mainStartupComplete)
            {
                // See what's needed to prepare models in the background thread
                CoreRender.prepareModelBeginCycle(8);
                bothReady = AppCore.classStartup() & isReady;
                // Create textures on the main thread if needed
                if (!CoreRender.prepareModelEndCycle())
                {
                    bothReady = false;
                }
            }

            // Do nothing if we are waiting for a long running task to complete in the background thread
            if (!bothReady || !classIsPrepared)
            {
                numRefreshesNeeded = kNumRefreshes;
                isProcessing = false;
                return;
            }
            if (!mainStartupComplete)
            {
                numRefreshesNeeded = kNumRefreshes;
                // We will want one refresh on the next frame to get everything started
                // Halt rendering while generating the display for the first time
                mainSuppressRender = true;
                mainCurTime = 0.0;
                if (!AppCore.instancedUI)
                {
                    // Create the global user interface objects used by all apps
                    uiMain = new UI_Main(null);
                    uiMessage = new UI_Message(null);
                }
                // Create an app instance
                appInstance[0] = new AppCore();
                appInstance[0].setBounds(bufferBoundsFull, bufferBoundsUsable);
                numApps = 1;
                focusedApp = 0;
                appInstance[focusedApp].setFocus(true, false);
                if (!AppCore.instancedUI)
                {
                    uiMain.setOwner(appInstance[0]);
                    uiMain.setBounds(screenRadius, usableRadius);
                    uiMessage.setOwner(appInstance[0]);
                    uiMessage.setBounds(usableRadius.x, usableRadius.y);
                }
                // Check for updates
                AppUpdate.processStartup("http://downloads.example/viewer/update.txt", "http://downloads.example/viewer/viewer.zip", false);
                mainStartupComplete = true;
                // Resume rendering
                mainSuppressRender = false;
            }

            AppCore.classProcessFrame();

            // pendingAppIndex is -2 only while openFiles is copying names in, so a frame that
            // lands in the middle of that copy skips the load rather than reading a half-filled
            // array.
            if (pendingAppIndex != -2 && pendingFiles != null && numApps != 0)
            {
                // There are files we want to load
                int appToUse = pendingAppIndex;
                if (appToUse < 0 || appToUse >= numApps)
                {
                    appToUse = focusedApp;
                }
                // Setting -2 first makes a concurrent openFiles return early while this frame
                // hands the list to a pane; -1 afterwards means "no particular pane" for the next
                // request.
                pendingAppIndex = -2;
                appInstance[appToUse].openFiles(pendingFiles);
                pendingFiles = null;
                pendingAppIndex = -1;
            }

            if (mainStartupComplete)
            {
                // Checking for updates
                AppUpdate.processFrame(appInstance[focusedApp].getHelp());
                // Shows the update status through the help display with option 4.
                if (AppUpdate.appNeedsToDisplayStatus)
                {
                    AppUpdate.appNeedsToDisplayStatus = false;
                    setHelp(null, true, 4);
                }
                if (AppUpdate.appNeedsToQuit)
                {
                    // About to apply the program update
                    AppUpdate.appNeedsToQuit = false;
                    if (MyUpdate.applyStatus == MyUpdateStatus.success)
                    {
                        // If all went well, give ourself time to close the processing window and tell the user
                        updateQuitTime = theTime + 2.0;
                    }
                    else
                    {
                        // If something went wrong, quit right away
                        processCommand(AppCmds.CmdTypes.quitApp);
                    }
                }
                if (MyUpdate.applyStatus == MyUpdateStatus.success && theTime > updateQuitTime)
                {
                    // After a delay, exit the application
                    processCommand(AppCmds.CmdTypes.quitApp);
                }
            }

            // Performing main processing
            if (mainStartupComplete)
            {
                if (!AppCore.instancedUI && appInstance[focusedApp].needToSetControls)
                {
                    appInstance[focusedApp].needToSetControls = false;
                    uiMain.setControls(false);
                    uiMain.setBounds(screenRadius, usableRadius);
                }
                // Events are drained in order until the read index reaches the write index; an
                // entry already marked processed is skipped but still advances the index.
                while (nextEventToProcess != nextEventIndex)
                {
                    // There are events to process
                    userEvent currEvent = eventQueue[nextEventToProcess];
                    CmnTouch theTouch = touches.touches[currEvent.touchIndex];
                    if (!currEvent.processed)
                    {
                        // Assign it to the app that has control over that part of the screen
                        currEvent.processed = true;
                        bool handled = false;
                        switch (currEvent.eventType)
                        {
                            case eventTypes.touchPress:
                                if (!AppCore.instancedUI)
                                {
                                    MathVec3 modelLoc = new MathVec3();
                                    renderEngine.activeCamera.unprojectPoint(theTouch.screenStartLocX, theTouch.screenStartLocY, 0.0, modelLoc);
                                    theTouch.appCurLocX = modelLoc.x;
                                    theTouch.appCurLocY = modelLoc.y;
                                    theTouch.appStartLocX = modelLoc.x;
                                    theTouch.appStartLocY = modelLoc.y;
                                    if (uiMain.popupIsOpen)
                                    {
                                        if (!handled)
                                        {
                                            handled = uiMain.processTouchPress(theTouch);
                                        }
                                        if (!handled)
                                        {
                                            handled = uiMessage.processTouchPress(theTouch);
                                        }
                                    }
                                    else
                                    {
                                        if (!handled)
                                        {
                                            handled = uiMessage.processTouchPress(theTouch);
                                        }
                                        if (!handled)
                                        {
                                            handled = uiMain.processTouchPress(theTouch);
                                        }
                                    }
                                }
                                if (!handled)
                                {
                                    // The first pane that takes the press gets focus, and later
                                    // panes are not asked.
                                    for (int i = 0; i < numApps; i++)
                                    {
                                        if (appInstance[i].processTouchPress(theTouch))
                                        {
                                            // Application used this touch, stop processing it
                                            setAppFocus(i);
                                            break;
                                        }
                                    }
                                }
                                break;
                            // Releases go to every UI object and every pane, so one that saw the
                            // press can end its drag whatever was handled.
                            case eventTypes.touchRelease:
                                if (!AppCore.instancedUI)
                                {
                                    uiMessage.processTouchRelease(theTouch);
                                    uiMain.processTouchRelease(theTouch);
                                }
                                for (int i = 0; i < numApps; i++)
                                {
                                    appInstance[i].processTouchRelease(touches, theTouch);
                                }
                                break;
                            case eventTypes.wheelScroll:
                                if (!AppCore.instancedUI)
                                {
                                    MathVec3 modelLoc = new MathVec3();
                                    renderEngine.activeCamera.unprojectPoint(currEvent.locX, currEvent.locY, 0.0, modelLoc);
                                    // Bit 1 of modifiers is passed to the UI as a flag; panes get
                                    // the whole modifier mask and screen coordinates.
                                    handled = uiMain.processMouseWheel(currEvent.deltaY, modelLoc.x, modelLoc.y, (currEvent.modifiers & 1) != 0);
                                    if (!handled)
                                    {
                                        handled = uiMessage.processMouseWheel(currEvent.deltaY, modelLoc.x, modelLoc.y, (currEvent.modifiers & 1) != 0);
                                    }
                                }
                                if (!handled)
                                {
                                    for (int i = 0; i < numApps; i++)
                                    {
                                        if (appInstance[i].processMouseWheel(currEvent.deltaY, currEvent.locX, currEvent.locY, currEvent.modifiers))
                                        {
                                            // Application used this, stop processing it
                                            setAppFocus(i);
                                            break;
                                        }
                                    }
                                }
                                break;
                            case eventTypes.keyPress:
                                // A change in modifier keys forces a redraw.
                                if (touches.modifiers != currEvent.modifiers)
                                {
                                    numRefreshesNeeded = kNumRefreshes;
                                    touches.modifiers = currEvent.modifiers;
                                }
                                if (!AppCore.instancedUI && uiMain.processKeyPress(currEvent.theKey, (currEvent.modifiers & 1) != 0, true))
                                {
                                    // Nothing to do
                                }
                                else
                                {
                                    appInstance[focusedApp].processKeyPress(currEvent.theKey, currEvent.modifiers);
                                }
                                break;
                            case eventTypes.keyRelease:
                                if (touches.modifiers != currEvent.modifiers)
                                {
                                    numRefreshesNeeded = kNumRefreshes;
                                    touches.modifiers = currEvent.modifiers;
                                }
                                for (int i = 0; i < numApps; i++)
                                {
                                    appInstance[i].processKeyRelease(currEvent.theKey, currEvent.modifiers);
                                }
                                break;
                        }
                    }
                    if (++nextEventToProcess == kMaxEvents)
                    {
                        nextEventToProcess = 0;
                    }
                }
            }
            // Handle cursor hiding
            if (touches.mouseLocX != mouseLocX || touches.mouseLocY != mouseLocY
                || (!AppCore.instancedUI && uiMain.popupIsOpen)
                || (touches.mouseLocX < mainScreenBounds[0]
                || touches.mouseLocY < mainScreenBounds[1]
                || touches.mouseLocX >= mainScreenBounds[0] + mainScreenBounds[2]
                || touches.mouseLocY >= mainScreenBounds[1] + mainScreenBounds[3]
                ))
            {
                // Mouse moved or is over a popup UI, or is outside of the window
                mouseLocX = touches.mouseLocX;
                mouseLocY = touches.mouseLocY;
                mouseIdleTime = 0.0;
                MySystem.setCursorVisible(true);
            }
            else
            {
                // Mouse is stopped, and is over the app window
                if (mouseIdleTime < 3.0 && mouseIdleTime + deltaTime >= 3.0)
                {
                    MySystem.setCursorVisible(false);
                }
                mouseIdleTime += deltaTime;
            }

            int otherAppIndex = -1;
            int otherTouchIndex = -1;
            for (int i = 0; i < numApps; i++)
            {
                appInstance[i].processFrame(mainCurTime, touches);
                if (appInstance[i].refreshNeeded())
                {
                    numRefreshesNeeded = kNumRefreshes;
                }
                if (otherAppIndex < 0)
                {
                    // We don't yet know of an app that thinks a drag has gone out of bounds
                    otherTouchIndex = appInstance[i].dragHasLeftBounds(touches);
                    if (otherTouchIndex >= 0)
                    {
                        otherAppIndex = i;
                    }
                }
            }
            // The drag is given to the first other pane under the touch's current point, and that
            // pane gets focus.
            if (otherAppIndex >= 0 && numApps > 1)
            {
                CmnTouch leavingTouch = touches.touches[otherTouchIndex];
                for (int i = 0; i < numApps; i++)
                {
                    if (i != otherAppIndex
                     && appInstance[i].locationInBounds(leavingTouch.screenCurLocX, leavingTouch.screenCurLocY, 0.0, false))
                    {
                        // We found an app whose bounds are overlapping the drag from the first app
                        appInstance[i].receiveFromOtherInstance(appInstance[otherAppIndex], touches);
                        setAppFocus(i);
                        numRefreshesNeeded = kNumRefreshes;
                        break;
                    }
                }
            }
            if (!AppCore.instancedUI)
            {
                MathVec3 modelLoc = new MathVec3();
                // Only the first four touch slots are mapped into model space for the shared UI.
                for (int i = 0; i < 4; i++)
                {
                    CmnTouch theTouch = touches.touches[i];
                    if (theTouch.isActive)
                    {
                        renderEngine.activeCamera.unprojectPoint(theTouch.screenCurLocX, theTouch.screenCurLocY, 0.0, modelLoc);
                        theTouch.appCurLocX = modelLoc.x;
                        theTouch.appCurLocY = modelLoc.y;
                        renderEngine.activeCamera.unprojectPoint(theTouch.screenStartLocX, theTouch.screenStartLocY, 0.0, modelLoc);
                        theTouch.appStartLocX = modelLoc.x;
                        theTouch.appStartLocY = modelLoc.y;
                    }
                }
                uiMain.processFrame(renderEngine, touches);
                if (uiMain.refreshNeeded())
                {
                    numRefreshesNeeded = kNumRefreshes;
                }
                uiMessage.processFrame(renderEngine, touches);
                if (uiMessage.refreshNeeded())
                {
                    numRefreshesNeeded = kNumRefreshes;
                }
            }
            MyPrefs.classProcess(mainCurTime);
            isProcessing = false;
        }
        // Process the next frame

        public static bool renderFrame()
        {
            // Each render uses one of the queued refreshes; with none left the frame is skipped.
            if (numRefreshesNeeded == 0)
            {
                // No need to refresh
                return false;
            }
            numRefreshesNeeded--;
            // Do nothing if we've told the dll to let go of it's data structures
            if (appHasQuit || mainSuppressRender)
            {
                return false;
            }
            // Do nothing if we are still processing
            if (isProcessing || isRendering)
            {
                return false;
            }
            isRendering = true;

            // Process the current frame
            if (!mainStartupComplete)
            {
                // We're still loading textures and generating a window, so just render a filler screen
                renderEngine.setViewPort(viewPort);
                renderEngine.clearScreen(kColorStartUp, true);
                
                isRendering = false;
                return true;
            }
            // Panes draw into the offscreen texture once it is ready, so the UI blur shaders can
            // sample them; until then they draw straight to the screen without blur.
            bool useOffscreen = !offscreenModel.isWaitingForTextures();
            if (useOffscreen)
            {
                // Point rendering to the offscreen buffer
                offscreenTexture.bindFrameBuffer();
            }
            // Make sure we are rendering to the current frame's viewport and that everything is reset
            MyRender.setDepthTestMode(CoreRender.CoreDepthTest.reset);
            for (int i = 0; i < numApps; i++)
            {
                appInstance[i].renderFrame();
            }
            if (useOffscreen)
            {
                // Stop rendering into the offscreen texture
                renderEngine.setViewPort(viewPort);
                offscreenTexture.unbindFrameBuffer();

                // Do not modify the depth state
                renderEngine.setDepthTestMode(CoreRender.CoreDepthTest.reset);
                // Render to the screen
                renderEngine.activeCamera.push();
                // The unit rectangle is scaled to screenRadius so the buffer fills the whole
                // viewport.
                renderEngine.activeCamera.setScale(screenRadius.x, screenRadius.y, 1.0);
                offscreenModel.groupArray[0].materialIndex = 0;
                offscreenModel.render(renderEngine);
                renderEngine.activeCamera.pop();
            }
            if (!AppCore.instancedUI)
            {
                // Render the user interface over the top of anything in the app
                renderEngine.setViewPort(viewPort);
                // With a popup open the message is drawn first, so the popup stays on top; this
                // matches the touch order in processFrame.
                if (uiMain.popupIsOpen)
                {
                    uiMessage.renderFrame(renderEngine);
                    uiMain.renderFrame(renderEngine);
                }
                else
                {
                    uiMain.renderFrame(renderEngine);
                    uiMessage.renderFrame(renderEngine);
                }
            }
            
            // Render app's, but blurs are handled by the uiMain and uiMessage objects, so they need to render before this
            for (int i = 0; i < numApps; i++)
            {
                appInstance[i].renderFrameAboveUI();
            }

            isRendering = false;
            return true;
        }
        // Render the next frame

        public static void processTouchPress(CmnTouch theTouch)
        {
            if (!mainStartupComplete)
            {
                return;
            }
            // Input arrives on the window thread; events only record the touch slot or key here
            // and are dispatched in processFrame.
            userEvent newEvent = eventQueue[obtainEventIndex(false)];
            newEvent.eventType = eventTypes.touchPress;
            newEvent.touchIndex = theTouch.index;
        }
        // User pressed the screen with a finger.
        
        public static void processTouchRelease(CmnTouch theTouch)
        {
            if (!mainStartupComplete)
            {
                return;
            }
            userEvent newEvent = eventQueue[obtainEventIndex(false)];
            newEvent.eventType = eventTypes.touchRelease;
            newEvent.touchIndex = theTouch.index;
        }
        // User released a finger from the screen.

        public static void processMouseWheel(double wheelDeltaY, double mouseX, double mouseY, int modifiers)
        {
            if (!mainStartupComplete)
            {
                return;
            }
            userEvent newEvent = eventQueue[obtainEventIndex(false)];
            newEvent.eventType = eventTypes.wheelScroll;
            newEvent.deltaY = wheelDeltaY;
            newEvent.locX = mouseX;
            newEvent.locY = mouseY;
            newEvent.modifiers = modifiers;
        }
        // User scrolled a mouse wheel.

        public static void processKeyPress(char theKey, int modifiers)
        {
            if (!mainStartupComplete)
            {
                return;
            }
            userEvent newEvent = eventQueue[obtainEventIndex(false)];
            newEvent.eventType = eventTypes.keyPress;
            newEvent.theKey = theKey;
            newEvent.modifiers = modifiers;
        }
        // User pressed a key on the keyboard

        public static void processKeyRelease(char theKey, int modifiers)
        {
            if (!mainStartupComplete)
            {
                return;
            }
            userEvent newEvent = eventQueue[obtainEventIndex(false)];
            newEvent.eventType = eventTypes.keyRelease;
            newEvent.theKey = theKey;
            newEvent.modifiers = modifiers;
        }
        // User released a key on the keyboard

        public static void notifyDeviceChange()
        {
            if (numApps != 0)
            {
                for (int i = 0; i < numApps; i++)
                {
                    appInstance[i].notifyDeviceChange();
                }
            }
        }
        // Tell app something has changed devices

        public static String clipboardCopy()
        {
            if (numApps != 0)
            {
                return appInstance[focusedApp].clipboardCopy();
            }
            return null;
        }
        // Return a copy of one of the apps clipboards

        public static void clipboardPaste(String clipText)
        {
            if (clipText == null || clipText.Length == 0)
            {
                return;
            }
            if (numApps != 0)
            {
                appInstance[focusedApp].clipboardPaste(clipText);
            }
        }
        // Paste into one of the apps clipboards

        public static void processCommand(AppCmds.CmdTypes command)
        {
            // Quitting is deferred to processFrame, which waits until every pane says it is ready.
            if (command == AppCmds.CmdTypes.quitApp)
            {
                quitSafely();
                return;
            }
            // Does the update system want to handle it?
            if (AppUpdate.processCommand(command))
            {
                // The update system handled it
                return;
            }
            if (!AppCore.instancedUI && uiMain.processCommand(command))
            {
                // Handle any commands that are common to all applications
                return;
            }
            appInstance[focusedApp].processCommand(command);
        }
        // Execute a command

        public static int getCommandStatus(AppCmds.CmdTypes command)
        {
            if (!AppCore.instancedUI)
            {
                int commandStatus = uiMain.getCommandStatus(command);
                // -1 from the UI means it has no status for this command.
                if (commandStatus != -1)
                {
                    // The UI gets the first say in command status
                    return commandStatus;
                }
            }
            if (numApps != 0)
            {
                // For all others, the app in focus has analysis
                return appInstance[focusedApp].getCommandStatus(command);
            }
            return 0;
        }
        // Get status of a command

        public static bool messageIsActive()
        {
            if (AppCore.instancedUI)
            {
                return appInstance[focusedApp].messageIsActive();
            }
            else
            {
                // Ask the main UI if it has notification or a query available
                return uiMessage.active;
            }
        }
        // Return true if there is a notification to read by the user

        public static bool closeMessage()
        {
            if (AppCore.instancedUI)
            {
                return appInstance[focusedApp].closeMessage();
            }
            if (uiMessage != null)
            {
                if (uiMessage.active)
                {
                    uiMessage.close();
                    return true;
                }
            }
            return false;
        }
        // Close an active message UI if available

        public static void setMessageToUser(String message, String title, UI_Control[] customControls, int numControls, int textureIndex)
        {
            if (!AppCore.instancedUI)
            {
                uiMessage.autoLocalize = true;
                uiMessage.setMessage(message, title, customControls, numControls, textureIndex);
                appInstance[focusedApp].needToSetControls = true;
            }
        }
        // Display a message to the user
        
        public static void setQueryToUser(String message, String title, UI_Control[] customControls, int numControls)
        {
            if (!AppCore.instancedUI)
            {
                uiMessage.autoLocalize = true;
                uiMessage.setQuery(message, title, customControls, numControls);
            }
        }
        // Display a query to the user

        public static bool getHelp(AppCore theApp)
        {
            if (AppCore.instancedUI)
            {
                // The app has its own credits stuff, so use that
                if (theApp != null)
                {
                    // If requested, use a particular app
                    return theApp.getHelp();
                }
                if (numApps != 0)
                {
                    // Otherwise, the focused app has analysis
                    return appInstance[focusedApp].getHelp();
                }
                return false;
            }
            // Get info from the UI
            return uiMain.getHelp();
        }
        // Return true if help info is showing

        public static void setHelp(AppCore theApp, bool showHelp, int creditsOption)
        {
            if (AppCore.instancedUI)
            {
                // The app has its own credits stuff, so use that
                if (theApp != null)
                {
                    // If requested, use a particular app
                    theApp.setHelp(showHelp, creditsOption);
                    return;
                }
                if (numApps != 0)
                {
                    // Otherwise, the focused app has analysis
                    appInstance[focusedApp].setHelp(showHelp, creditsOption);
                    return;
                }
            }
            else
            {
                // Use the UI credits stuff
                uiMain.setHelp(showHelp, creditsOption);
            }
        }
        // Display or hide info and credit stuff

        
        public static void openFiles(String[] fileNames)
        {
            if (fileNames == null || fileNames.Length == 0 || pendingAppIndex == -2)
            {
                // Nothing to do
                return;
            }
            // -2 marks the copy as in progress, so processFrame and a second openFiles both leave
            // pendingFiles alone until the index is set below.
            pendingAppIndex = -2;
            pendingFiles = new String[fileNames.Length];
            for (int i = 0; i < fileNames.Length; i++)
            {
                pendingFiles[i] = fileNames[i];
            }
            // Load them on the next frame
            pendingAppIndex = -1;
        }
        // Open list of files in the first window

        
        public static void openFiles(String[] fileNames, double mouseX, double mouseY)
        {
            if (fileNames == null || fileNames.Length == 0 || pendingAppIndex == -2)
            {
                // Nothing to do
                return;
            }
            int loadIndex = -1;
            if (numApps != 0)
            {
                for (int i = 0; i < numApps; i++)
                {
                    if (appInstance[i].locationInBounds(mouseX, mouseY, 0.0, false))
                    {
                        loadIndex = i;
                        break;
                    }
                }
            }
            // Same in-progress marker as the other overload; loadIndex stays -1 when the point is
            // in no pane, which processFrame turns into the focused pane.
            pendingAppIndex = -2;
            pendingFiles = new String[fileNames.Length];
            for (int i = 0; i < fileNames.Length; i++)
            {
                pendingFiles[i] = fileNames[i];
            }
            // Load them on the next frame
            pendingAppIndex = loadIndex;
        }
        // Open list of files in the window with the input screen location, or -1 if it
        // isn't inside a window


        public static int getNumApps()
        {
            return numApps;
        }
        // Return the current number of app windows

        
        public static void setNumApps(int numInstances)
        {
            // Panes exist only after startup has created the first one; before that, a change of
            // count is ignored.
            if (numApps == 0)
            {
                return;
            }
            if (numInstances == numApps)
            {
                // No change
                return;
            }
            // Focus goes to pane 0 when the focused pane is being closed, and to the first newly
            // added pane when panes are added.
            int newFocus = focusedApp;
            if (focusedApp >= numInstances)
            {
                newFocus = 0;
            }
            else if (numInstances > numApps)
            {
                newFocus = numApps;
            }
            if (numInstances < numApps)
            {
                // We're closing some apps
                for (int i = numInstances; i < numApps; i++)
                {
                    appInstance[i].shutDown();
                }
                // Existing apps will stay open
            }
            // Panes kept from an earlier count are reused; only empty slots get a new AppCore.
            for (int i = 0; i < numInstances; i++)
            {
                if (appInstance[i] == null)
                {
                    appInstance[i] = new AppCore();
                }
            }
            // Setting the stored width to 0 makes the new bounds differ from the stored ones, so
            // setScreenBounds cannot take its "no change" exit and always lays out the new pane
            // count.
            double[] saveBounds = new double[] { mainScreenBounds[0], mainScreenBounds[1], mainScreenBounds[2], mainScreenBounds[3] };
            mainScreenBounds[2] = 0.0;
            numApps = numInstances;
            setScreenBounds(saveBounds, mainUsableBounds);
            if (newFocus != focusedApp)
            {
                setAppFocus(newFocus);
            }
        }
        // Change the number of apps to the target level

        public static double getUIFadeLevel()
        {
            if (AppCore.instancedUI)
            {
                // The app has its own controls to talk to
                if (numApps != 0)
                {
                    return appInstance[focusedApp].getUIFadeLevel();
                }
                return 1.0;
            }
            return uiMain.getFadeLevel();
        }
        // Try to mirror the fade level of the user interface (for use in blur pattern filling)

        public static bool getUIMenuOpen()
        {
            if (AppCore.instancedUI)
            {
                // The app has its own controls to talk to
                if (numApps != 0)
                {
                    return appInstance[focusedApp].getUIMenuOpen();
                }
                return false;
            }
            return uiMain.popupIsOpen;
        }
        // Try to return true if a drop down menu is open (for use in blur pattern filling)

        public static bool blurEnabled()
        {
            return true;
        }
        // Return true if rounded rect blurs are allowed to be used

        public static void renderRectForUI(double centerX, double centerY, double radiusX, double radiusY, float[] colorRGBA, float alpha)
        {
            int materialIndex = 1; // Material we reserved for rendering a rect blur to screen
            MdlMaterial theMaterial = offscreenModel.materialArray[materialIndex];
            // Alpha in the color is used as a background brightness, at 75% of it, for the blur
            // shader.
            float bgBrightness = colorRGBA[3] * 0.75f; // Blur shader will multiply the material color by whatever the brighness was in the blurred image
            theMaterial.materialDiffuse[0] = colorRGBA[0] * bgBrightness;
            theMaterial.materialDiffuse[1] = colorRGBA[1] * bgBrightness;
            theMaterial.materialDiffuse[2] = colorRGBA[2] * bgBrightness;
            theMaterial.materialAlpha = alpha;
            theMaterial.shader.blurRadiusX = (float)(screenRadius.x * 0.008);
            theMaterial.shader.blurRadiusY = (float)(screenRadius.y * 0.008);
            // Maps the rect from view space into the 0..1 texture space of the buffer. Example:
            // center 0 with radius equal to screenRadius gives offset 0 and scale 1, the whole
            // buffer.
            theMaterial.uvMatrix.createTranslateMatrix((centerX - radiusX + screenRadius.x) / (screenRadius.x * 2),
                                                        (centerY - radiusY + screenRadius.y) / (screenRadius.y * 2));
            theMaterial.uvMatrix.scaleMatrix(radiusX / screenRadius.x, radiusY / screenRadius.y);

            renderEngine.activeCamera.push();
            renderEngine.activeCamera.setLoc(centerX, centerY, 0.0);
            renderEngine.activeCamera.setScale(radiusX, radiusY, 1.0);
            offscreenModel.groupArray[0].materialIndex = materialIndex;
            offscreenModel.render(renderEngine);
            renderEngine.activeCamera.pop();
            // The UV matrix is reset so the shared material holds no rect transform for the next
            // user.
            theMaterial.uvMatrix.loadIdentity();
        }
        // Render blurred background of an iOS style rect

        public static void renderRoundRectForUI(double centerX, double centerY, double radiusX, double radiusY,
                                                double cornerFactorL, double cornerFactorR, float[] colorRGBA, float alpha)
        {
            // Verify that the corner factor is not smaller than one pixel in the GPU pipeline
            double minCornerFactor = screenRadius.y * 2.0 / viewPort[3];
            double screenMin = screenRadius.x < screenRadius.y ? screenRadius.x : screenRadius.y;
            double radiusMin = radiusX < radiusY ? radiusX : radiusY;
            if (radiusMin != 0)
            {
                minCornerFactor = minCornerFactor * (screenMin / radiusMin);
            }
            if (cornerFactorL < minCornerFactor)
            {
                cornerFactorL = minCornerFactor;
            }
            if (cornerFactorR < minCornerFactor)
            {
                cornerFactorR = minCornerFactor;
            }

            // We will render the image to screen with a round rect that we've reserved
            int materialIndex = 2;
            MdlMaterial theMaterial = offscreenModel.materialArray[materialIndex];
            float bgBrightness = colorRGBA[3] * 0.75f; // Blur shader will multiply the material color by whatever the brighness was in the blurred image
            theMaterial.materialDiffuse[0] = colorRGBA[0] * bgBrightness;
            theMaterial.materialDiffuse[1] = colorRGBA[1] * bgBrightness;
            theMaterial.materialDiffuse[2] = colorRGBA[2] * bgBrightness;
            theMaterial.materialAlpha = alpha;
            theMaterial.shader.blurRadiusX = (float)(screenRadius.x * 0.008);
            theMaterial.shader.blurRadiusY = (float)(screenRadius.y * 0.008);
            theMaterial.uvMatrix.createTranslateMatrix((centerX - radiusX + screenRadius.x) / (screenRadius.x * 2),
                                                        (centerY - radiusY + screenRadius.y) / (screenRadius.y * 2));
            theMaterial.uvMatrix.scaleMatrix(radiusX / screenRadius.x, radiusY / screenRadius.y);

            // Corner sizes are relative to the shorter side, so round ends stay round on long
            // shapes.
            double idealRadiusX = radiusMin / (radiusX * 2);
            double idealRadiusY = radiusMin / (radiusY * 2);
            theMaterial.shader.cornerRadiusX1 = (float)(idealRadiusX * cornerFactorL);
            theMaterial.shader.cornerRadiusY1 = (float)(idealRadiusY * cornerFactorL);
            theMaterial.shader.cornerRadiusX2 = (float)(idealRadiusX * cornerFactorR);
            theMaterial.shader.cornerRadiusY2 = (float)(idealRadiusY * cornerFactorR);
            // The feather is the width of one pixel as a fraction of the corner; a zero corner
            // gets no feather.
            theMaterial.shader.featherSize1 = (float)(cornerFactorL == 0.0 ? 0.0 : minCornerFactor / cornerFactorL);
            theMaterial.shader.featherSize2 = (float)(cornerFactorR == 0.0 ? 0.0 : minCornerFactor / cornerFactorR);

            renderEngine.activeCamera.push();
            renderEngine.activeCamera.setLoc(centerX, centerY, 0.0);
            renderEngine.activeCamera.setScale(radiusX, radiusY, 1.0);
            offscreenModel.groupArray[0].materialIndex = materialIndex;
            offscreenModel.render(renderEngine);
            renderEngine.activeCamera.pop();
            theMaterial.uvMatrix.loadIdentity();
        }
        // Render blurred background of an iOS style rect with rounded ends, and exact size of the rounded end ones

        public static void renderRoundFrameForUI(double centerX, double centerY, double radiusX, double radiusY,
                                                double cornerFactorL, double cornerFactorR, double frameSize,
                                                float[] colorRGBA, float alpha)
        {
            // The round frame will be centered on the border of the image, so we should increase the sizes by half the frame size
            radiusX = radiusX + frameSize * 0.5;
            radiusY = radiusY + frameSize * 0.5;
            // Verify that the corner factor is not smaller than one pixel in the GPU pipeline
            double minCornerFactor = screenRadius.y * 2.0 / viewPort[3];
            double screenMin = screenRadius.x < screenRadius.y ? screenRadius.x : screenRadius.y;
            double radiusMin = radiusX < radiusY ? radiusX : radiusY;
            if (radiusMin != 0)
            {
                // Make the pixel size appropriate for the shape
                double ratio = screenMin / radiusMin;
                minCornerFactor = minCornerFactor * ratio;
                frameSize = frameSize * ratio;
            }
            // Two pixels of feather are taken out of the stroke, which is never below zero.
            frameSize = frameSize - minCornerFactor * 2;
            if (frameSize < 0.0)
            {
                frameSize = 0.0;
            }
            // Corners must be larger than the stroke plus its feathers, so the stroke stays inside
            // the rounded end.
            double minCornerFactor2 = frameSize + minCornerFactor * 2.05;
            if (cornerFactorL < minCornerFactor2)
            {
                cornerFactorL = minCornerFactor2;
            }
            if (cornerFactorR < minCornerFactor2)
            {
                cornerFactorR = minCornerFactor2;
            }

            // We will render the image to screen with a round rect that we've reserved
            int materialIndex = 3;
            MdlMaterial theMaterial = offscreenModel.materialArray[materialIndex];
            float bgBrightness = colorRGBA[3] * 0.75f; // Blur shader will multiply the material color by whatever the brighness was in the blurred image
            theMaterial.materialDiffuse[0] = colorRGBA[0] * bgBrightness;
            theMaterial.materialDiffuse[1] = colorRGBA[1] * bgBrightness;
            theMaterial.materialDiffuse[2] = colorRGBA[2] * bgBrightness;
            theMaterial.materialAlpha = alpha;
            theMaterial.shader.blurRadiusX = (float)(screenRadius.x * 0.008);
            theMaterial.shader.blurRadiusY = (float)(screenRadius.y * 0.008);
            theMaterial.uvMatrix.createTranslateMatrix((centerX - radiusX + screenRadius.x) / (screenRadius.x * 2),
                                                        (centerY - radiusY + screenRadius.y) / (screenRadius.y * 2));
            theMaterial.uvMatrix.scaleMatrix(radiusX / screenRadius.x, radiusY / screenRadius.y);

            double idealRadiusX = radiusMin / (radiusX * 2);
            double idealRadiusY = radiusMin / (radiusY * 2);
            theMaterial.shader.cornerRadiusX1 = (float)(idealRadiusX * cornerFactorL);
            theMaterial.shader.cornerRadiusY1 = (float)(idealRadiusY * cornerFactorL);
            theMaterial.shader.cornerRadiusX2 = (float)(idealRadiusX * cornerFactorR);
            theMaterial.shader.cornerRadiusY2 = (float)(idealRadiusY * cornerFactorR);
            theMaterial.shader.featherSize1 = (float)(cornerFactorL == 0.0 ? 0.0 : minCornerFactor / cornerFactorL);
            theMaterial.shader.featherSize2 = (float)(cornerFactorR == 0.0 ? 0.0 : minCornerFactor / cornerFactorR);
            theMaterial.shader.strokeSize1 = (float)(cornerFactorL == 0.0 ? 0.0 : frameSize / cornerFactorL);
            theMaterial.shader.strokeSize2 = (float)(cornerFactorR == 0.0 ? 0.0 : frameSize / cornerFactorR);

            renderEngine.activeCamera.push();
            renderEngine.activeCamera.setLoc(centerX, centerY, 0.0);
            renderEngine.activeCamera.setScale(radiusX, radiusY, 1.0);
            offscreenModel.groupArray[0].materialIndex = materialIndex;
            offscreenModel.render(renderEngine);
            renderEngine.activeCamera.pop();
            theMaterial.uvMatrix.loadIdentity();
        }
        // Render blurred background of an iOS style rect with rounded ends, and exact size of the rounded end ones, plus a frame over it
    }
}
