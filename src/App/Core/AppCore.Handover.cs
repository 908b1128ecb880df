namespace App.Core
{
    partial class AppCore
    {
        public void receiveFromOtherInstance(AppCore source, Tools.Common.CmnTouches touches)
        {
            // Pass control from one instance to another. Comes about when a one finger click has been assigned
            // the instance is easily located

            // First, cancel whatever it is that this instance has been doing
            _ = abortProcess(false);

            // Bail if on startup screen
            if (showingPromo || isThis(source))
                return;

            // Determine whether this reveiving instance was originated from another instance
            sourceInstance = source.sourceInstance == null ? source : source.sourceInstance;
            // A chain of handovers leads back to the instance where the drag began; if that is
            // this instance, no other instance is recorded as the origin.
            if (isThis(sourceInstance)) 
                sourceInstance = null;

            // Need to map screen touch to current world as the device may have rotated, etc
            Tools.Common.CmnTouch touch = touches.touches[source.touchIndex];
            Rendering.Mathe.MathVec2 newTouch = new Rendering.Mathe.MathVec2();

            theDoc.mapViewportToScreen(touch.screenCurLocX, touch.screenCurLocY, newTouch);
            touch.appCurLocX = newTouch.x;
            touch.appCurLocY = newTouch.y;

            theDoc.mapViewportToScreen(touch.screenStartLocX, touch.screenStartLocY, newTouch);
            touch.appStartLocX = newTouch.x;
            touch.appStartLocY = newTouch.y;

            // Prepare this new instance for the takeover
            activeItem.takeSnapshot();
            activePage.takeSnapshot();
            active360.takeSnapshot();
            theDoc.snapshotScale = theDoc.screenScale;
            snapshotPrintPreview = printPreviewOn;
            snapshotView360 = view360Active;

            // Copy the current values from the originating instance
            activePage.copy(source.activePage, true);
            activeItem.copy(source.activeItem, true);
            active360.copy(source.active360, true);
            theDoc.screenScale = source.theDoc.screenScale;
            printPreviewOn = source.printPreviewOn;
            view360Active = source.view360Active;
            touchOffset.copy(source.touchOffset);

            // Set the desired onscreen center to be as it was on source screen
            activePage.onscreenCenter.x = touch.appCurLocX - touchOffset.x;
            activePage.onscreenCenter.y = touch.appCurLocY - touchOffset.y;

            // Make the chase talues the same, so it appears to be continuous with the source
            theDoc.chaseScale = theDoc.screenScale;
            activePage.chaseCenter.x = activePage.onscreenCenter.x;
            activePage.chaseCenter.y = activePage.onscreenCenter.y;
            activePage.anchorChaseAngle = false;
            activePage.computeScreenRadius();
            activeItem.computeScreenDimenions();

            // Pass ownership of the touch processing to this instance
            touchIndex = source.touchIndex;
            // Only a 360 move keeps its kind across the handover; every other touch process
            // continues as a page move.
            touchProcess = source.touchProcess == AppTouchProcess.move360 ? source.touchProcess : AppTouchProcess.movePage;
            userSwipe.swipeBegin(touch.appCurLocX, touch.appCurLocY);
            // The source is cancelled only after this instance has taken over the touch index and
            // process, so the drag is never left without an owner; the source's snapshot restore
            // runs from its own abortProcess.
            source.abortProcess(false);

        }

        public bool abortProcess(bool instantRestore)
        {
            // Cancel those processes common to all instances

            bool needsSave = false;

            // Stop scanning the playlist
            if (thePlaylist.scanHasBegun)
            {
                thePlaylist.scanAbort = true;
                needsSave = true;
            }

            // Stop the animation
            bool restoreNeeded = sourceInstance != null;
            if (sourceInstance != null)
            {
                sourceInstance = null;
                needsSave = true;
            }

            // Stops swiping
            bool restoring = touchProcess != AppTouchProcess.none;
            if (userSwipe.swipeIsTracking)
                userSwipe.swipeEnd();
            touchIndex = -1;
            touchProcess = AppTouchProcess.none;
            touchMargin = AppCmds.ValuesFloat.none;

            // Stops multitouch
            if (multiTouch.numTouches != 0)
            {
                multiTouch.removeAllTouches();
                needsSave = true;
            }

            // Restore any changed parameters of the object
            if (restoring)
            {
                // Let this restoring push the chase cam, unless in the middle of an animation
                bool animationMoving = activePage.angle == activePage.snapshot.angle;
                double saveCenterX = activePage.onscreenCenter.x;
                double saveCenterY = activePage.onscreenCenter.y;
                view360Active = snapshotView360;
                printPreviewOn = snapshotPrintPreview;
                theDoc.screenScale = theDoc.snapshotScale;
                // With instantRestore the chase scale jumps to the target at once instead of
                // easing toward it.
                if (instantRestore) theDoc.chaseScale = theDoc.screenScale;
                activePage.restoreSnapshot(instantRestore);
                activeItem.restoreSnapshot(instantRestore);
                active360.restoreSnapshot(instantRestore);
                if (animationMoving || instantRestore || restoreNeeded || printPreviewOn)
                    activePage.anchorChaseAngle = false;
                else
                {
                    activePage.onscreenCenter.x = saveCenterX;
                    activePage.onscreenCenter.y = saveCenterY;
                    activePage.anchorChaseAngle = true;
                }
                userSwipe.swipeVelocityX = 0;
                userSwipe.swipeVelocityY = 0;
                needsRefresh = true;
                needToSetControls = true;
                needsSave = true;
            }

            // Abort bitmap creation if no other process needs to be aborted
            if (!needsSave)
            {
                if (saveBitmap != null)
                    saveBitmap.abort();
                if (saveCubemap != null)
                    saveCubemap.abort();
                if(isCreatingAnimation)
                {
                    Rendering.Platform.MyTexture texture = Rendering.Core.CoreTextures.theTextures[activeItem.textureIndex].theTexture;
                    if (texture != null && texture.bitmapImage != null)
                        texture.bitmapImage.abort();
                }
            }
            // True when any state was cancelled or restored and should be saved.
            return needsSave;
        }

        /// <summary>
        /// Reading the flag clears it, so each change reports a redraw once.
        /// </summary>
        public bool refreshNeeded()
        {
            bool retVal = needsRefresh;
            needsRefresh = false;
            return retVal;
        }
    }
}
