/*
 * Turns raw input (touch presses and releases, mouse-wheel steps and key presses) into changes to
 * the document view, the selected print item, the 360 view and the UI. A press is ignored outside
 * the original viewport rectangle. Otherwise it is offered to the UI layers and then starts one
 * gesture, whose kind is stored in touchProcess and whose owning touch is stored in touchIndex.
 * The release path reads those two fields to finish the matching gesture, and it turns a two-touch
 * zoom back into a page move when one finger remains. Wheel input, and the arrow, plus and minus
 * keys, share one stepped-zoom path through processMouseWheel. Results are signalled through
 * needsRefresh, needToSetControls and needToSetWindowTitle rather than by redrawing here.
 */
using System;

using Tools;
using Tools.Platform;
using Tools.Common;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;

using App.UI;
using App.Doc;
using App.Core;

//**************************************************************************************************************

namespace App.Core
{
    internal partial class AppCore
    {
        // action: touch press
        #region
        public bool processTouchPress(CmnTouch theTouch)
        {
            #region Check that touch is on viewport
            // The bounds test is half-open: left and top edges count as inside, right and bottom
            // edges do not. For example, with a center x of 400 and a radius x of 300, accepted x
            // values run from 100 up to but not including 700. The test uses the start location,
            // so it checks where the touch began.
            if ((theTouch.screenStartLocX < theDoc.origViewportCenter.x - theDoc.origViewportRadius.x) ||
                (theTouch.screenStartLocX >= theDoc.origViewportCenter.x + theDoc.origViewportRadius.x) ||
                (theTouch.screenStartLocY < theDoc.origViewportCenter.y - theDoc.origViewportRadius.y) ||
                (theTouch.screenStartLocY >= theDoc.origViewportCenter.y + theDoc.origViewportRadius.y))
            {
                // Returning false tells the caller that the press was not consumed here.
                return false;
            }
            
            // When the active item has failed, the press is reported as consumed, but nothing else
            // happens. It is not mapped, not added to multiTouch and starts no gesture.
            if (activeItem.hasFailed())
            {
                return true;
            }
            #endregion
            #region Map screen to app coords
            // map screen location to app location
            MathVec2 appLoc = new MathVec2();
            // The mapped point becomes both the current and the start app location. Motion
            // measured from the start therefore begins at zero.
            theDoc.mapViewportToScreen(theTouch.screenStartLocX, theTouch.screenStartLocY, appLoc);
            theTouch.appCurLocX = appLoc.x;
            theTouch.appCurLocY = appLoc.y;
            theTouch.appStartLocX = appLoc.x;
            theTouch.appStartLocY = appLoc.y;
            #endregion
            #region Check instances UIs
            // The first UI that accepts the press wins, and the other never sees it. The main UI
            // goes first while its popup is open, and the message UI goes first otherwise.
            if (instancedUI)
            {
                // let main UI track the press
                bool trackingTouch;
                #pragma warning disable S1066
                if (uiMain.popupIsOpen)
                {
                    trackingTouch = uiMain.processTouchPress(theTouch);
                    if (!trackingTouch)
                    {
                        trackingTouch = uiMessage.processTouchPress(theTouch);
                    }
                }
                else
                {
                    trackingTouch = uiMessage.processTouchPress(theTouch);
                    if (!trackingTouch)
                    {
                        trackingTouch = uiMain.processTouchPress(theTouch);
                    }
                }
                #pragma warning restore S1066

                // if control is tracking press - abort
                if (trackingTouch)
                {
                    // An early return here leaves the press out of multiTouch and takes no
                    // snapshot, so the core view never learns of it.
                    return trackingTouch;
                }
            }
            #endregion
            #region Check compass touch
            // compass rotation: if press is on compass, and UI is shown, do compass
            if ((mediaIsActive()) &&
                (isViewing360()) &&
                (hasFocus) &&
                (getUIFadeLevel() != 0) &&
                (touchProcess == AppTouchProcess.none) &&
                (pointInCompass(theTouch.appCurLocX, theTouch.appCurLocY)))
            {
                // Every condition above must hold, including that no gesture is already running,
                // so a second finger cannot start compass tracking in the middle of another
                // gesture. touchIsGood is read on release to decide whether the compass reset
                // runs.
                touchProcess = AppTouchProcess.trackCompass;
                touchIndex = theTouch.index;
                touchIsGood = true;
                needsRefresh = true;
                return true;
            }
            #endregion
            #region Create snapshot
            // first touch? create snapshot
            if (touchProcess == AppTouchProcess.none)
            {
                // Snapshots are taken only when no gesture is running, which means on the first
                // touch. A later finger therefore cannot overwrite the pre-gesture baseline. The
                // release path compares angles, onscreenCenter and selection against these
                // snapshots.
                activeItem.takeSnapshot();
                activePage.takeSnapshot();
                active360.takeSnapshot();
                theDoc.snapshotScale = theDoc.screenScale;
                snapshotPrintPreview = printPreviewOn;
                snapshotView360 = view360Active;
            }
            #endregion

            #pragma warning disable S1066
            // While a sourceInstance is set, this touch is not registered in multiTouch. As a
            // result, the zoom test below and the multi-touch bookkeeping on release only see
            // touches registered earlier.
            if (sourceInstance == null)
            {
                multiTouch.addTouch(theTouch);
            }
            #pragma warning restore S1066

            // check if double tap
            #region Double tap
            double t = theDoc.usableMinRadius * 0.125;
            // The threshold passed to canZoom is one eighth of usableMinRadius, for example 50
            // when the radius is 400. A two-touch zoom can take over from an idle state, a page
            // move or an item move, but it cannot take over from a rotation, a node scale or a
            // margin drag.
            if (((touchProcess == AppTouchProcess.none) ||
                 (touchProcess == AppTouchProcess.movePage) ||
                 (touchProcess == AppTouchProcess.moveItem)) &&
                (multiTouch.canZoom(t)))
            {
                if (userSwipe.swipeIsTracking)
                {
                    // Any swipe that is being tracked is ended, so the page move that the zoom
                    // replaces leaves no swipe running.
                    userSwipe.swipeEnd();
                }

                // A touchIndex of -1 means no single touch owns the gesture. The release block
                // that matches touchIndex then skips each touch of the zoom.
                touchProcess = AppTouchProcess.twoTouchZoom;
                touchIndex = -1;
                return true;
            }
            #endregion
            #region Check for double tap
            // The double-tap action needs exactly one registered touch, so a second tap that lands
            // while another finger is down does not toggle the zoom.
            if (theTouch.numTaps == 2 && multiTouch.numTouches == 1)
            {
                #region 360 scaling
                // The 360 scale toggles between 1.0 and 0.5. The band from 0.999 to 1.001 counts
                // as 1.0, so a scale of 0.9995 goes to 0.5 and a scale of 0.75 goes to 1.0.
                if (isViewing360())
                {
                    // set scale to 100% or 50% for 360 (page)
                    if (active360.scale < 0.999 || active360.scale > 1.001)
                    {
                        active360.scale = 1.0;
                    }
                    else
                    {
                        active360.scale = 0.5;
                    }

                    // The scale is written directly rather than through setValuef, so the controls
                    // and the window title are flagged for update here.
                    needToSetControls = true;
                    needToSetWindowTitle = true;
                }
                #endregion
                #region 2D Zooming
                else
                {
                    // A difference of less than 1e-5 in either direction counts as already being
                    // at the fit-in-screen scale.
                    double fitInScreen = getDocScaleViaMode(Menus.MenuZoom.Values.fitInScreen);
                    double diff = theDoc.screenScale - fitInScreen;

                    // if at 'fit in screen' (not at 100% if viewport is limited),
                    // go back to 100% and center on viewport center
                    if (diff < 0.00001 && diff > -0.00001)
                    {
                        // at 100%
                        if (theDoc.screenScale > 0.995 && theDoc.screenScale < 1.005)
                        {
                            // When fit-in-screen already equals 100% (a screenScale between 0.995
                            // and 1.005), there is nothing to zoom around, so the page is simply
                            // recentered.
                            activePage.onscreenCenter.x = 0.0;
                            activePage.onscreenCenter.y = 0.0;
                            setValuef(AppCmds.ValuesFloat.zoomScale, 1);
                        }

                        // at something else
                        else
                        {
                            // bring touch loc to screen location center
                            activePage.onscreenCenter.x -= appLoc.x;
                            // onscreenCenter is offset by the tapped app location only while
                            // zoomScale is set, and the offset is undone afterward. Whatever
                            // setValuef does to onscreenCenter during that call is therefore
                            // relative to the tapped point. setValuef must stay between the two
                            // shifts.
                            activePage.onscreenCenter.y -= appLoc.y;

                            // set 100%
                            setValuef(AppCmds.ValuesFloat.zoomScale, 1);

                            // restore screen location center 
                            activePage.onscreenCenter.x += appLoc.x;
                            activePage.onscreenCenter.y += appLoc.y;
                        }
                    }
                    // go to 'fit in screen' zoom and center media
                    else
                    {
                        // Away from fit-in-screen, a double tap recenters the page and applies the
                        // fit-in-screen scale.
                        activePage.onscreenCenter.x = 0.0;
                        activePage.onscreenCenter.y = 0.0;
                        setValuef(AppCmds.ValuesFloat.zoomScale, getDocScaleViaMode(Menus.MenuZoom.Values.fitInScreen));
                    }

                    // check if need to update selection
                    if (printPreviewOn)
                    {
                        // If selection no longer matches the snapshot's value, it is flipped back
                        // and a redraw is requested. This keeps the tap releases of a double tap
                        // from leaving the item's selection changed.
                        if (activeItem.snapshot != null && activeItem.selected != activeItem.snapshot.selected)
                        {
                            activeItem.selected = !activeItem.selected; 
                            needsRefresh = true;
                        }
                    }
                }
                #endregion
            }
            #endregion
            #region New touch process
            else if (touchIndex < 0)
            {
                // This branch is reached only when no touch owns a gesture. Later fingers fall
                // through to the final return after joining multiTouch.
                touchIndex = theTouch.index;
                // constrainAxis restarts at 0 for each gesture. The release path reads the values
                // 1 and 2 to clear one swipe axis in restricted 360 moves.
                constrainAxis = 0;

                // right mouse button uses rotation
                if (theTouch.touchType == CmnTouch.CmnTouchType.right)
                {
                    // A right-button press rotates. It rotates the 360 view when one is showing,
                    // the item in print preview, and the page otherwise. anchorChaseAngle is set
                    // only for a page rotation.
                    if (isViewing360())
                    {
                        touchProcess = AppTouchProcess.rotate360;
                    }
                    else
                    {
                        touchProcess = printPreviewOn ? AppTouchProcess.rotateItem : AppTouchProcess.rotatePage;
                        activePage.anchorChaseAngle = (touchProcess == AppTouchProcess.rotatePage);
                    }
                    // Leftover swipe velocity is cleared so that a rotation does not inherit
                    // motion from an earlier swipe.
                    userSwipe.swipeVelocityX = 0.0;
                    userSwipe.swipeVelocityY = 0.0;
                }
                // left mouse button uses node or move
                else
                {
                    // no process yet
                    touchProcess = AppTouchProcess.none;

                    // Hits are tested with squared distances, which avoids a square root. A radius
                    // of 20 gives a limit of 400.
                    double nodeTouchRadius2 = nodeTouchRadius * nodeTouchRadius;
                    MathVec2 nodeLoc = new MathVec2();

                    // check for item node hits, if selected item in print-preview mode
                    if (printPreviewOn && activeItem.selected && touchProcess == AppTouchProcess.none)
                    {
                        // check for node hit
                        for (int i = 0; i < 8; i++)
                        {
                            // get node location and distance squared
                            activeItem.getNodeLoc(DocItem.kNodeDirs[i], nodeLoc, nodeRenderRadius, true);
                            // The hit test uses node locations offset by nodeRenderRadius, which
                            // is where the nodes are drawn.
                            touchOffset.x = theTouch.appCurLocX - nodeLoc.x;
                            touchOffset.y = theTouch.appCurLocY - nodeLoc.y;
                            if (MathUtils.lengthSquared(touchOffset.x, touchOffset.y) < nodeTouchRadius2)
                            {
                                // track node by getting offet from node (avoid snap to touch location)
                                touchNode = DocItem.kNodeDirs[i];
                                // After a hit, the node location is recomputed with no offset, so
                                // the grab offset is measured from the node itself. Dragging then
                                // keeps that offset rather than snapping the node to the finger.
                                activeItem.getNodeLoc(touchNode, nodeLoc, 0.0, true);
                                touchOffset.x = theTouch.appCurLocX - nodeLoc.x;
                                touchOffset.y = theTouch.appCurLocY - nodeLoc.y;

                                // set touch process
                                touchProcess = (touchNode == 0 ? AppTouchProcess.moveItem : AppTouchProcess.scaleItem);
                                break;
                            }
                        }
                    }

                    // check for margin node hits, if edit margins
                    if (printPreviewOn && editMargins && touchProcess == AppTouchProcess.none)
                    {
                        // check for node hit
                        for (int i = 0; i < 8; i++)
                        {
                            // get node location and distance squared
                            activePage.getNodeLoc(DocPage.kMarginNodes[i], nodeLoc, nodeRenderRadius, true);
                            touchOffset.x = theTouch.appCurLocX - nodeLoc.x;
                            touchOffset.y = theTouch.appCurLocY - nodeLoc.y;
                            if (MathUtils.lengthSquared(touchOffset.x, touchOffset.y) < nodeTouchRadius2)
                            {
                                // track node by getting offet from node (avoid snap to touch location)
                                touchNode = DocPage.kMarginNodes[i];
                                // touchMargin records which margin value is being dragged, and
                                // uiMargin mirrors it for the controls. The release path resets
                                // touchMargin to none.
                                touchMargin = DocPage.kMarginValues[i];
                                uiMargin = touchMargin;
                                activePage.getNodeLoc(touchNode, nodeLoc, 0.0, true);
                                touchOffset.x = theTouch.appCurLocX - nodeLoc.x;
                                touchOffset.y = theTouch.appCurLocY - nodeLoc.y;

                                // set touch process
                                touchProcess = AppTouchProcess.moveMargin;
                                // editFitMargin captures the picture size at the start of the
                                // margin drag.
                                editFitMargin = activeItem.getPictureSize();

                                // update user interface
                                needToSetControls = true;
                                break;
                            }
                        }
                    }

                    // check if touch is within the item
                    if (printPreviewOn && activeItem.selected && touchProcess == AppTouchProcess.none &&
                        activeItem.pointInItem(appLoc))
                    {
                        // move item by getting offet from node (avoid snap to touch location)
                        activeItem.getNodeLoc(0, nodeLoc, 0.0, true);
                        // A press inside a selected item that missed every node moves the item.
                        // The offset is measured from node 0 for the same no-snap reason as the
                        // node drags.
                        touchOffset.x = theTouch.appCurLocX - nodeLoc.x;
                        touchOffset.y = theTouch.appCurLocY - nodeLoc.y;
                        touchProcess = AppTouchProcess.moveItem;
                    }

                    // use 360 move process if viewing 360
                    if (touchProcess == AppTouchProcess.none)
                    {
                        if (isViewing360())
                        {
                            // Any press that nothing above claimed becomes a 360 move or a page
                            // move. Both start a swipe at the touch location, so release can end
                            // it.
                            touchProcess = AppTouchProcess.move360;
                            needsRefresh = true;
                        }
                        else
                        {
                            touchProcess = AppTouchProcess.movePage;

                            // assume moving media microsoft way - calculate the grab point offset
                            touchOffset.x = theTouch.appCurLocX - activePage.onscreenCenter.x;
                            // For a page move, the grab offset is taken from the page's
                            // onscreenCenter instead of from a node.
                            touchOffset.y = theTouch.appCurLocY - activePage.onscreenCenter.y;
                        }
                        userSwipe.swipeBegin(theTouch.appCurLocX, theTouch.appCurLocY);
                    }
                }
            }
            #endregion
            #region done
            
            // Every press that gets this far is reported as consumed, including extra fingers that
            // only joined multiTouch.
            return true;
            #endregion
        }
        #endregion

        // action: touch release
        #region 
        public void processTouchRelease(CmnTouches touches, CmnTouch theTouch)
        {
            // release/up event:  set click offset using click location,
            // set delta to zero, set end release position
            bool isShiftKeyDown = (touches.modifiers & 1) != 0;

            // let uis track the release
            if (instancedUI)
            {
                // Unlike a press, where the first UI to accept wins, both UIs receive every
                // release, so whichever one tracked the press can finish.
                uiMessage.processTouchRelease(theTouch);
                uiMain.processTouchRelease(theTouch);
            }

            #region release current touch
            // release compase rotation
            if (touchProcess == AppTouchProcess.trackCompass)
            {
                // Each compass release clears one angle, chosen in priority order: z first, then y
                // for a right button, then x, then y. For angles of (10, 30, 5), the first release
                // clears z, the next clears x, and the third clears y. rotation and tempAngleZ are
                // reset every time.
                if (touchIsGood)
                {
                    active360.rotation.loadIdentity();
                    active360.tempAngleZ = 0.0;

                    if (active360.angles.z != 0.0)
                    {
                        active360.angles.z = 0.0;
                        needToSetControls = true;
                    }

                    else if (theTouch.touchType == CmnTouch.CmnTouchType.right && active360.angles.y != 0.0)
                    {
                        active360.angles.y = 0.0;
                    }

                    // if model has pitch, reset pitch
                    else if (active360.angles.x != 0.0)
                    {
                        active360.angles.x = 0.0;
                    }

                    // else center pitch
                    else if (active360.angles.y != 0.0)
                    {
                        active360.angles.y = 0.0;
                    }
                    userSwipe.swipeVelocityX = 0.0;
                    userSwipe.swipeVelocityY = 0.0;
                    needsRefresh = true;
                }
                // touchIndex is reset before the match test below. The compass release therefore
                // only enters that block if theTouch.index is -1.
                touchProcess = AppTouchProcess.none;
                touchIndex = -1;
            }

            // match to current touch event
            if (theTouch.index == touchIndex)
            {
                // do select/unselect if no motion in print-preview mode
                if (printPreviewOn && theTouch.isQuickTouch)
                {
                    // In print preview, a quick touch that was tracked as a page move or item move
                    // acts as a click. The current selection is first copied into the snapshot.
                    // The click then toggles selection inside the item or clears it outside.
                    if ((touchProcess == AppTouchProcess.movePage) ||
                        (touchProcess == AppTouchProcess.moveItem))
                    {
                        // unselect
                        if (activeItem.snapshot != null)
                        {
                            activeItem.snapshot.selected = activeItem.selected;
                        }

                        // get app location
                        MathVec2 appLoc = new MathVec2();
                        // The click uses the release location, not the press location.
                        theDoc.mapViewportToScreen(theTouch.screenCurLocX, theTouch.screenCurLocY, appLoc);

                        // toggle if in item
                        if (activeItem.pointInItem(appLoc))
                        {
                            abortProcess(false);
                            activeItem.selected = !activeItem.selected;
                            needsRefresh = true;
                        }
                        // deselect 
                        else if (activeItem.selected)
                        {
                            abortProcess(false);
                            activeItem.selected = false;
                            needsRefresh = true;
                        }
                    }
                }

                // moving page
                if (touchProcess == AppTouchProcess.movePage || touchProcess == AppTouchProcess.move360)
                {
                    // The swipe ends here. In the shift case below, axes whose view did not change
                    // since the snapshot get their velocity cleared, so nothing animates along an
                    // unmoved axis.
                    userSwipe.swipeEnd();

                    // refresh for FrameMode change
                    if (touchProcess == AppTouchProcess.move360)
                    {
                        // The 360 case needs a redraw even when nothing else changes.
                        needsRefresh = true;
                    }

                    // end swipe/slide
                    if (isShiftKeyDown)
                    {
                        // 360 movement
                        if (touchProcess == AppTouchProcess.move360)
                        {
                            if (moveMode360 != Menus.MenuMoveMode360.Values.unrestricted)
                            {
                                // In a restricted 360 move mode, constrainAxis 2 clears the X
                                // velocity and constrainAxis 1 clears the Y velocity. Value 0
                                // keeps both.
                                if (constrainAxis == 2)
                                {
                                    userSwipe.swipeVelocityX = 0.0;
                                }
                                else if (constrainAxis == 1)
                                {
                                    userSwipe.swipeVelocityY = 0.0;
                                }
                            }

                            else
                            {
                                // don't animate if view has not changed
                                if (active360.angles.y == active360.snapshot.angles.y)
                                {
                                    // In unrestricted 360 mode, the y angle pairs with the X
                                    // velocity and the x angle pairs with the Y velocity.
                                    userSwipe.swipeVelocityX = 0.0;
                                }

                                // don't animate if view has not changed
                                if (active360.angles.x == active360.snapshot.angles.x)
                                {
                                    userSwipe.swipeVelocityY = 0.0;
                                }
                            }
                        }
                        // page movement
                        else
                        {
                            // don't animate if view has not changed
                            if (activePage.onscreenCenter.x == activePage.snapshot.onscreenCenter.x)
                            {
                                userSwipe.swipeVelocityX = 0.0;
                            }

                            // don't animate if view has not changed
                            if (activePage.onscreenCenter.y == activePage.snapshot.onscreenCenter.y)
                            {
                                userSwipe.swipeVelocityY = 0.0;
                            }
                        }
                    }
                }
                // rotating/zooming page
                else if (touchProcess == AppTouchProcess.rotatePage || touchProcess == AppTouchProcess.rotateItem ||
                         touchProcess == AppTouchProcess.rotate360)
                {
                    // A quick rotation press without motion resets the angle to 0 through
                    // setValuef.
                    if (theTouch.isQuickTouch)
                    {
                        setValuef(AppCmds.ValuesFloat.angleDegrees, 0);
                    }

                    // update user interface state
                    needToSetControls = true;
                    needsRefresh = true;
                }
                // moving margin
                else if (touchProcess == AppTouchProcess.moveMargin)
                {
                    // Ending a margin drag clears touchMargin and writes preferences, so the new
                    // margin is persisted.
                    touchMargin = AppCmds.ValuesFloat.none;

                    // write prefs
                    prefsWrite(false);
                    needsRefresh = true;
                    needToSetControls = true;
                }

                // sychronize source to touch release, if it is dropped
                if (sourceInstance != null)
                {
                    // When a drag from a source instance ends here, this instance takes over the
                    // source's playlist. Any pending playlist trigger is cancelled.
                    thePlaylist.copy(sourceInstance.thePlaylist);

                    // cancel any pending triggers
                    thePlaylist.pendingIndex = -1;

                    // copy top 360 or 2D model textures
                    modelMedia2D.materialArray[0].setTexture(MdlMaterial.MdlMapType.diffuse, 
                    	sourceInstance.modelMedia2D.materialArray[0].getTexture(MdlMaterial.MdlMapType.diffuse));

                    // The 2D material 0 pairs with 3D materials 0 and 2 (the front set), and 2D
                    // material 1 pairs with 3D materials 1 and 3 (the back set). Each 3D material
                    // receives the source's texture and its shader and background fields.
                    modelMedia3D.materialArray[0].setTexture(MdlMaterial.MdlMapType.background2D, 
                        sourceInstance.modelMedia3D.materialArray[0].getTexture(MdlMaterial.MdlMapType.background2D));
                    modelMedia3D.materialArray[2].setTexture(MdlMaterial.MdlMapType.background3D, 
                        sourceInstance.modelMedia3D.materialArray[2].getTexture(MdlMaterial.MdlMapType.background3D));
                    
                    // copy front types from source because media may have been just loaded
                    modelMedia3D.materialArray[0].shaderType = sourceInstance.modelMedia3D.materialArray[0].shaderType;
                    modelMedia3D.materialArray[0].backgroundType = sourceInstance.modelMedia3D.materialArray[0].backgroundType;
                    modelMedia3D.materialArray[0].backgroundStyle = sourceInstance.modelMedia3D.materialArray[0].backgroundStyle;
                    // setNullShader runs after the type fields are copied. The material's existing
                    // shader is replaced after the new types are in place.
                    modelMedia3D.materialArray[0].shader.setNullShader();

                    modelMedia3D.materialArray[2].shaderType = sourceInstance.modelMedia3D.materialArray[2].shaderType;
                    modelMedia3D.materialArray[2].backgroundType = sourceInstance.modelMedia3D.materialArray[2].backgroundType;
                    modelMedia3D.materialArray[2].backgroundStyle = sourceInstance.modelMedia3D.materialArray[2].backgroundStyle;
                    modelMedia3D.materialArray[2].shader.setNullShader();

                    // copy bottom 360 or 2D model textures
                    modelMedia2D.materialArray[1].setTexture(MdlMaterial.MdlMapType.diffuse, 
                    	sourceInstance.modelMedia2D.materialArray[1].getTexture(MdlMaterial.MdlMapType.diffuse));
                    
                    modelMedia3D.materialArray[1].setTexture(MdlMaterial.MdlMapType.background2D, 
                        sourceInstance.modelMedia3D.materialArray[1].getTexture(MdlMaterial.MdlMapType.background2D));
                    modelMedia3D.materialArray[3].setTexture(MdlMaterial.MdlMapType.background3D, 
                        sourceInstance.modelMedia3D.materialArray[3].getTexture(MdlMaterial.MdlMapType.background3D));

                    // copy back types from source because media may have been just loaded
                    modelMedia3D.materialArray[1].shaderType = sourceInstance.modelMedia3D.materialArray[1].shaderType;
                    modelMedia3D.materialArray[1].backgroundType = sourceInstance.modelMedia3D.materialArray[1].backgroundType;
                    modelMedia3D.materialArray[1].backgroundStyle = sourceInstance.modelMedia3D.materialArray[1].backgroundStyle;
                    modelMedia3D.materialArray[1].shader.setNullShader();

                    modelMedia3D.materialArray[3].shaderType = sourceInstance.modelMedia3D.materialArray[3].shaderType;
                    modelMedia3D.materialArray[3].backgroundType = sourceInstance.modelMedia3D.materialArray[3].backgroundType;
                    modelMedia3D.materialArray[3].backgroundStyle = sourceInstance.modelMedia3D.materialArray[3].backgroundStyle;
                    modelMedia3D.materialArray[3].shader.setNullShader();

                    // Clearing sourceInstance makes the copy happen once. It also makes later
                    // presses register in multiTouch again.
                    sourceInstance = null;
                    needToSetControls = true;
                    needToSetWindowTitle = true;
                }

                // The gesture that this touch owned ends here, whatever kind it was.
                touchProcess = AppTouchProcess.none;
                touchIndex = -1;
            }
            #endregion
            #region check multi-touch
            // remove from multitouch
            multiTouch.removeTouch(theTouch);
            // When a two-touch zoom drops to one finger, the remaining finger takes over as a page
            // move. Its app location is refreshed from its current screen location before a new
            // swipe begins there.
            if (multiTouch.numTouches == 1 && touchProcess == AppTouchProcess.twoTouchZoom)
            {
                // get remaining touch index
                int remainIndex = multiTouch.touchIndexes[0];
                // The remaining touch is found through the first index that multiTouch holds,
                // looked up in the touches collection.
                CmnTouch remainTouch = touches.touches[remainIndex];

                // map remain to its app display point
                MathVec2 appLoc3 = new MathVec2();
                theDoc.mapViewportToScreen(remainTouch.screenCurLocX, remainTouch.screenCurLocY, appLoc3);
                remainTouch.appCurLocX = appLoc3.x;
                remainTouch.appCurLocY = appLoc3.y;

                // jump to move here
                touchIndex = remainTouch.index;

                // The new page move does not set touchOffset here.
                touchProcess = AppTouchProcess.movePage;
                userSwipe.swipeBegin(remainTouch.appCurLocX, remainTouch.appCurLocY);
            }
            #endregion
        }
        #endregion

        // action: mouse wheel
        #region
        public bool processMouseWheel(double wheelDeltaY, double touchX, double touchY, int modifiers)
        {
            #region Check that in viewport
            // check if mouse wheel is within viewport
            if ((touchX < theDoc.origViewportCenter.x - theDoc.origViewportRadius.x) ||
                (touchX >= theDoc.origViewportCenter.x + theDoc.origViewportRadius.x) ||
                (touchY < theDoc.origViewportCenter.y - theDoc.origViewportRadius.y) ||
                (touchY >= theDoc.origViewportCenter.y + theDoc.origViewportRadius.y))
            {
                // The wheel uses the same half-open viewport test as a press, and it reports the
                // event as unhandled outside the viewport.
                return false;
            }
            #endregion
            #region Map mouse wheel loc
            // Bit 0 of modifiers is read as the shift key, as in the release path.
            bool isShiftKeyDown = (modifiers & 1) != 0;

            // map mouse wheel loc
            MathVec2 appLoc = new MathVec2();
            theDoc.mapViewportToScreen(touchX, touchY, appLoc);
            #endregion
            #region Let UI track the wheel
            // let uis track the mouse wheel - main before messages
            if (instancedUI)
            {
                // zoom UI visuals for wheel
                if (uiMain.processMouseWheel(wheelDeltaY, appLoc.x, appLoc.y, isShiftKeyDown))
                {
                    return true;
                }

                // zoom UI visuals for wheel
                if (uiMessage.processMouseWheel(wheelDeltaY, appLoc.x, appLoc.y, isShiftKeyDown))
                {
                    return true;
                }
            }
            #endregion

            // zoom document or item - track with multitouch
            #region Item zoom case
            if (printPreviewOn && activeItem.selected)
            {
                // map wheel delta value
                double scaler = wheelDeltaY * wheelDeltaY * (wheelDeltaY < 0 ? -1.0 : 1.0);

                double itemScaler = 1.0 - (scaler / 64.0);

                // get scale
                MathVec2 appLoc2 = new MathVec2();
                // The wheel point is converted into item coordinates and passed to setItemRadius
                // along with both scaled radii.
                activeItem.screenToItem(appLoc, appLoc2, true, false);
                activeItem.setItemRadius(activeItem.unitRadius.x * itemScaler,
                    activeItem.unitRadius.y * itemScaler, appLoc2);

                if (touchProcess == AppTouchProcess.moveItem)
                {
                    // During an item move, the grab offset is scaled by the same factor so that it
                    // stays proportional to the resized item.
                    touchOffset.x *= itemScaler;
                    touchOffset.y *= itemScaler;
                }
            }
            #endregion
            #region Page zoom case
            else
            {
                bool do360 = isViewing360();
                // Page zoom reads its current scale from the 360 view or from the document,
                // depending on what is showing.
                double currScale = (do360 ? active360.scale : theDoc.screenScale);

                // find closest scale to wheel position
                int i;
                if (wheelDeltaY < 0)
                {
                    // zoom in adjust in next numerically to higher value - note numeric not size sort
                    double checkScale = currScale * 1.05;
                    // A negative delta zooms in. The loop stops at the first level that exceeds
                    // 1.05 times the current scale, or at kZoomLevelMaxIndex. With levels of 1,
                    // 1.5 and 2 and a scale of 1.0, the check value is 1.05, so level 1 is skipped
                    // and i stops at 1.5. The 5% margin keeps the step from landing on the current
                    // level.
                    for (i = 0; (i < kZoomLevelMaxIndex && (checkScale >= kZoomLevel[i])); i++){}
                }
                else
                {
                    // zoom out adjust in next numerically to lower value - note numeric not size sort
                    double checkScale = currScale / 1.05;
                    // A positive delta zooms out. The loop scans down from the top and stops at
                    // the first level below the current scale divided by 1.05, or at index 0.
                    for (i = kZoomLevelMaxIndex; (i > 0 && (checkScale <= kZoomLevel[i])); i--){}
                }

                #region 360 mode
                if (do360)
                {
                    setValuef(AppCmds.ValuesFloat.zoomScale, kZoomLevel[i]);
                    // In 360 mode only the scale changes, and the screenshot bounds are refreshed
                    // afterward.
                    setScreenshotBounds();
                }
                #endregion
                #region 2D mode
                else
                {
                    // shift page to center on touch location based on scale factors
                    double centerX = activePage.onscreenCenter.x;
                    // The center before the zoom is saved so that a margin drag can be corrected
                    // for the shift the zoom causes.
                    double centerY = activePage.onscreenCenter.y;
                    activePage.onscreenCenter.x -= appLoc.x;
                    activePage.onscreenCenter.y -= appLoc.y;

                    // perform zoom
                    setValuef(AppCmds.ValuesFloat.zoomScale, kZoomLevel[i]);

                    // The same subtract, zoom, add sequence as the double tap makes the zoom
                    // relative to the wheel point.
                    activePage.onscreenCenter.x += appLoc.x;
                    activePage.onscreenCenter.y += appLoc.y;

                    // adjust current offset to current zoom for multitouch moving
                    if (touchProcess == AppTouchProcess.movePage)
                    {
                        // A page-move grab offset is scaled by the new scale divided by the old
                        // one. Going from a scale of 1 to 2 doubles the offset.
                        touchOffset.x *= theDoc.screenScale / currScale;
                        touchOffset.y *= theDoc.screenScale / currScale;
                    }
                    if (touchProcess == AppTouchProcess.moveMargin)
                    {
                        // A margin-drag offset is shifted by however far the page center moved, so
                        // the dragged margin stays under the pointer.
                        touchOffset.x += activePage.onscreenCenter.x - centerX;
                        touchOffset.y += activePage.onscreenCenter.y - centerY;
                    }
                }
                #endregion
            }
            #endregion
            #region Done
            // update user interface
            needToSetControls = true;
            // Every wheel event that reaches the zoom code is reported as handled.
            needsRefresh = true;
            return true;
            #endregion
        }
        #endregion

        // action: key press
        #region
        public bool processKeyPress(char theKey, int modifiers)
        {
            // Bit 0 of modifiers is read as the shift key.
            bool isShiftKeyDown = (modifiers & 1) != 0;

            // check for keyboard entries
            keyboardText = keyboardText + theKey;
            // Each key is appended to keyboardText, and keyboardTime is set to 2. Only an exact
            // match of the whole buffer triggers the action below.
            keyboardTime = 2;
            if (keyboardText.Equals("unass"))
            {
                if (getHelp() && !Platform.MyFileAssoc.requireAdmin)
                {
                    // The file-association toggle runs only while help is showing and admin rights
                    // are not required. The buffer is cleared on any match, whether or not the
                    // toggle ran.
                    unassociateFileTypes = !unassociateFileTypes;
                    needToSetControls = true;
                    needsRefresh = true;
                }
                keyboardText = "";
                keyboardTime = 0;
            }

            // let keyboard UI widget track the press
            if (instancedUI && uiMain.processKeyPress(theKey, isShiftKeyDown, true))
            {
                // The keyboard widget sees each key after the text buffer is updated and before
                // any command key is processed.
                return true;
            }

            #region X exit
            // exit
            if (theKey == 27)
            {
                // ESCAPE first aborts action or query
                if (!abortProcess(false))
                {
                    // Key 27 is Escape. An aborted process takes priority. Otherwise a single
                    // press dismisses the first of these that applies: the query, the message,
                    // help, or full screen (when MySystem.fullScreenAction(0) returns true).
                    // Escape is reported as handled even when nothing applied.
                    if (queryIsActive())
                    {
                        processCommand(AppCmds.CmdTypes.queryDismiss);
                    }
                    else if (messageIsActive())
                    {
                        processCommand(AppCmds.CmdTypes.messageDismiss);
                    }
                    else if (getHelp())
                    {
                        processCommand(AppCmds.CmdTypes.toggleHelp);
                    }
                    else if (MySystem.fullScreenAction(0))
                    {
                        processCommand(AppCmds.CmdTypes.toggleFullscreen);
                    }
                }
                return true;
            }
            #endregion
            #region ctrl X
            // control-key (cmd) command keys
            if ((modifiers & 2) != 0)
            {
                // find command
                AppCmds.CmdTypes cmd = AppCmds.CmdTypes.none;
                // Bit 1 of modifiers marks control or command. Each command accepts the upper- and
                // lower-case letter and also the control-character code (17, 19 or 16) that Ctrl
                // with Q, S or P produces.
                if (theKey == 'q' || theKey == 'Q' || theKey == 17) cmd = AppCmds.CmdTypes.quitApp;
                if (theKey == 's' || theKey == 'S' || theKey == 19) cmd = AppCmds.CmdTypes.saveAs;
                if (theKey == 'p' || theKey == 'P' || theKey == 16) cmd = AppCmds.CmdTypes.togglePrint;

                // process if not shift-multi
                if (cmd != AppCmds.CmdTypes.none)
                {
                    // The command runs only when bit 1 of its status is clear, but the key is
                    // consumed either way.
                    if ((getCommandStatus(cmd) & 2) == 0)
                    {
                        processCommand(cmd);
                    }
                    return true;
                }
            }
            #endregion
            #region arrow left
            // arrow left
            if (theKey == 8592)
            {
                // shift key rotates
                if (isShiftKeyDown)
                {
                    // Keys 8592 to 8595 are the Unicode left, up, right and down arrows. With
                    // shift held, left and right turn a 360 view by 5 on angles.y or pan the page
                    // by 10% of usableMinRadius. Without shift they change the active media.
                    if (mediaIsActive())
                    {
                        if (isViewing360())
                        {
                            active360.angles.y += 5;
                        }
                        else
                        {
                            activePage.onscreenCenter.x += 0.1 * theDoc.usableMinRadius;
                        }
                    }
                }
                else
                {
                    // The active media is set to the playlist's previous index.
                    setActiveMedia(thePlaylist.prevIndex());
                }
                return true;
            }
            #endregion
            #region arrow right
            // arrow right
            if (theKey == 8594)
            {
                // shift key rotates
                if (isShiftKeyDown)
                {
                    if (mediaIsActive())
                    {
                        if (isViewing360())
                        {
                            active360.angles.y -= 5;
                        }
                        else
                        {
                            activePage.onscreenCenter.x -= 0.1 * theDoc.usableMinRadius;
                        }
                    }
                }
                else
                {
                    // The active media is set to the playlist's next index.
                    setActiveMedia(thePlaylist.nextIndex());
                }
                return true;
            }
            #endregion
            #region arrow up
            // arrow up
            if (theKey == 8593)
            {
                // shift key rotates
                if (isShiftKeyDown)
                {
                    if (mediaIsActive())
                    {
                        if (isViewing360())
                        {
                            // With shift held, up and down change angles.x by 5 on a 360 view or
                            // pan the page vertically by 10% of usableMinRadius.
                            active360.angles.x += 5;
                        }
                        else
                        {
                            activePage.onscreenCenter.y -= 0.1 * theDoc.usableMinRadius;
                        }
                    }
                }
                else
                {
                    // Unshifted up zooms in through the wheel path at the viewport center with no
                    // modifiers. A delta of -1 gives one zoom step inward.
                    processMouseWheel(-1.0, theDoc.viewportCenter.x, theDoc.viewportCenter.y, 0);
                }
                return true;
            }
            #endregion
            #region arrow down
            // arrow down
            if (theKey == 8595)
            {
                // shift key rotates
                if (isShiftKeyDown)
                {
                    if (mediaIsActive())
                    {
                        if (isViewing360())
                        {
                            active360.angles.x -= 5;
                        }
                        else
                        {
                            activePage.onscreenCenter.y += 0.1 * theDoc.usableMinRadius;
                        }
                    }
                }
                else
                {
                    // Unshifted down sends a delta of +1 through the same wheel path, which gives
                    // one zoom step outward.
                    processMouseWheel(1.0, theDoc.viewportCenter.x, theDoc.viewportCenter.y, 0);
                }
                return true;
            }
            #endregion
            #region minus
            // minus: zoom out
            if (theKey == '-' || theKey == '_')
            {
                // Both minus and underscore zoom out, so the key works with or without shift.
                processMouseWheel(1.0, theDoc.viewportCenter.x, theDoc.viewportCenter.y, 0);
                return true;
            }
            #endregion
            #region plus
            // plus: zoom in
            if (theKey == '+' || theKey == '=')
            {
                // Both plus and equals zoom in, so the plus key works without shift.
                processMouseWheel(-1.0, theDoc.viewportCenter.x, theDoc.viewportCenter.y, 0);
                return true;
            }
            #endregion
            #region delete
            // delete:  control-del alone doesn't generate anything
            // some systems send alt-del as delete, some send backspace
            if (theKey == 127 || theKey == 8)
            {
                // Delete (127) and backspace (8) act only on an active item that has a texture and
                // while no promo is showing. The key is consumed in every case.
                if (activeItem != null && activeItem.textureIndex >= 0 && !showingPromo)
                {
                    string fileName = CoreTextures.theTextures[activeItem.textureIndex].fileName;
                    if (fileName.Length > 50)
                    {
                        // A name longer than 50 characters is shortened to its first 24 and last
                        // 24 characters joined by an ellipsis. A 60-character name becomes 51
                        // characters.
                        fileName = fileName.Substring(0, 24) + "..." + fileName.Substring(fileName.Length - 24);
                    }
                    // With shift held, the file is deleted permanently. Otherwise it is moved to
                    // the trash. Both ask the user first.
                    if (isShiftKeyDown)
                    {
                        setQueryToUser("Permanently delete this file?", fileName, AppCmds.CmdTypes.delete, null, 0);
                    }
                    else
                    {
                        setQueryToUser("Delete this file?", fileName, AppCmds.CmdTypes.moveToTrash, null, 0);
                    }
                }    
                return true;
            }
            #endregion
            #region enter etc OK
            // return
            if (theKey == '\r' || theKey == 3 || theKey == ' ')
            {
                // handle query/message confirm
                if (queryIsActive())
                {
                    // Return, code 3 and space confirm a pending query before a pending message.
                    processCommand(AppCmds.CmdTypes.queryConfirm);
                    return true;
                }
                if (messageIsActive())
                {
                    processCommand(AppCmds.CmdTypes.messageConfirm);
                    return true;
                }
            }
            #endregion

            #region Done
            // Returning false tells the caller that the key was not handled here.
            return false;
            #endregion
        }
        #endregion

        // action: key release
        #region
        public void processKeyRelease(char theKey, int modifiers)
        {
        }
        #endregion
    }
}
