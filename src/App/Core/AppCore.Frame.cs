/*
 * Advances the application by one frame and turns timers, loading state and touch input into
 * changes to the document, the 360 view and the on-screen text. Each call starts by finishing
 * playlist scans and draining queued file changes. It then advances the render clock, which fills
 * elapsedTime and the elapsedPow values that every later step uses to scale countdowns and easing.
 * Next it converts the mouse and touches into app coordinates and applies the active touchProcess
 * to pinch-zoom, rotation, margins, item scaling or panning. Last come inertia, page clamping and
 * the UI refresh. Many steps set needsRefresh; nothing in this method clears it.
 */
using System;
using System.Runtime.InteropServices;

using App.Menus;
using Tools;
using Tools.Common;
using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Core;
using App.UI;
using App.Doc;

namespace App.Core
{
	internal partial class AppCore
	{
		public void processFrame(double theTime, CmnTouches touches)
		{
			// Bit 1 of the modifiers is the key that snaps rotation to 15-degree steps, sets
			// margins with modKeyHeld, and locks drags to one axis.
			bool modKeyHeld = (touches.modifiers & 1) != 0;

			// An empty playlist path means nothing has been opened yet, so an empty path is handed
			// to openFile.
			if (thePlaylist.playlistPath.Length == 0)
			{
				openFile("");
			}

			// Both checks must pass in the same frame before the controls are reset and the scan
			// results (shuffle, empty message) are handled.
			bool showPickerReady = activeItem.textureIsReady(false) && thePlaylist.endFileScan();

			if (showPickerReady)
			{
				needToSetControls = true;

				if (slideshowShuffle)
				{
					shufflePlaylist();
				}

				if (thePlaylist.numEntries == 0)
				{
					string message;

					// A trailing backslash is dropped so the folder shown above the message reads
					// as a plain path, e.g. "C:\Pics\" is shown as "C:\Pics".
					if (thePlaylist.playlistPath.EndsWith("\\"))
					{
						message = thePlaylist.playlistPath.Substring(0, thePlaylist.playlistPath.Length - 1);
					}
					else
					{
						message = thePlaylist.playlistPath;
					}

					textMain.setText(message + "\n\n" + localizer.translate("No pictures found."));
				}
			}

			AppFileChange change;

			// Drains the whole queue in one frame: processFileChangeQueue is called until it
			// returns null, and each change is applied in order.
			do
			{
				change = processFileChangeQueue(null);

				if (change != null)
				{
					fileChanged(change, true);
				}
			}
			while (change != null);

			// In cases where the frame rate dips below the camera speed,
			// do intermediate renders, so the rendering doesn't jump further than a frame's worth during a drag.

			if (!internalTiming && renderEngine.clockSpeed >= 2.0)
			{
				// Example: clockSpeed 3, previousTime 1.0, theTime 1.3 gives recursive frames at
				// 1.1 and 1.2, and this call then finishes at 1.3. internalTiming stops those
				// nested calls from subdividing again.
				double previousTime = renderEngine.currentTime;
				double deltaTime = theTime - previousTime;
				int intervals = (int)renderEngine.clockSpeed;

				internalTiming = true;

				for (int i = 1; i < intervals; ++i)
				{
					processFrame(previousTime + ((deltaTime * i) / intervals), touches);
				}

				internalTiming = false;
			}

			renderEngine.setCurrentTime(theTime);

			if (theDoc.processFrame(renderEngine.elapsedTime, renderEngine.elapsedPow80, renderEngine.elapsedPow90))
			{
				needsRefresh = true;
			}

			if (view360Active)
			{
				if (active360.processFrame(renderEngine.elapsedTime, renderEngine.elapsedPow80))
				{
					needsRefresh = true;
				}
			}

			// Only when the frame rate display is on; a zero elapsed time shows "0.0" so the
			// reciprocal below never divides by zero.
			if (displayFPS)
			{
				if (renderEngine.elapsedTime == 0.0)
				{
					textFPS.setText("0.0");
				}
				else
				{
					double fps;

					// With clockSpeed of 2 or more, each call is one sub-frame, so the plain
					// reciprocal is used; below 2 it is scaled by clockSpeed, e.g. elapsed 0.02
					// and clockSpeed 1 gives 50.
					if (renderEngine.clockSpeed >= 2.0)
					{
						fps = 1.0 / renderEngine.elapsedTime;
					}
					else
					{
						fps = (1.0 / renderEngine.elapsedTime) * renderEngine.clockSpeed;
					}

					double total = fps;

					// Rolling average over a 30-slot history: the loop sums the older slots while
					// shifting them down one, and the new reading goes in the last slot.
					for (int i = 1; i < kNumFramesFPS; ++i)
					{
						total += framesFPS[i];
						framesFPS[i - 1] = framesFPS[i];
					}

					framesFPS[kNumFramesFPS - 1] = fps;

					// Averages the new reading with the kNumFramesFPS - 1 previous ones, then
					// rounds to the nearest integer for display (49.5 shows as 50).
					fps = total / kNumFramesFPS;

					int ifps = (int)(fps + 0.5);
					textFPS.setText(ifps.ToString());
				}
			}

			// keyboardTime, sphericalTime, transTime and the later focus, screenshot, file-name
			// and zoom times are countdowns where 0 means idle; each is clamped to exactly 0 when
			// it runs out so its test stays false afterwards.
			if (keyboardTime != 0.0)
			{
				keyboardTime -= renderEngine.elapsedTime;

				if (keyboardTime <= 0.0)
				{
					keyboardTime = 0.0;
					keyboardText = "";
				}
			}

			if (sphericalTime != 0.0)
			{
				needsRefresh = true;

				sphericalTime -= renderEngine.elapsedTime;

				if (sphericalTime <= 0.0)
				{
					sphericalTime = 0.0;
				}
			}

			if (transTime != 0.0)
			{
				needsRefresh = true;

				transTime -= renderEngine.elapsedTime;

				if (transTime <= 0.0)
				{
					transTime = 0.0;
					// When the transition countdown ends, CoreTextures.suppressRevoke is called
					// once.
					CoreTextures.suppressRevoke();
				}
			}

			// The slideshow clock only runs while the current picture is ready, no scan, promo or
			// help is showing, and no neighbour preload is pending.
			if (slideshowOn && !slideshowGoWhenReady && !thePlaylist.scanHasBegun && activeItem.textureIsReady(false) && !showingPromo && !getHelp())
			{
				slideshowTime -= renderEngine.elapsedTime;

				if (slideshowTime <= 0.0)
				{
					slideshowTime = slideshowInterval;

					int nextIndex = thePlaylist.activeIndex + 1;
					// Advancing past the last entry wraps back to index 0.
					setActiveMedia(nextIndex >= thePlaylist.numEntries ? 0 : nextIndex);
				}
			}

			// Waits until both neighbour textures are ready to render or have failed; a negative
			// index counts as done. The slideshow then resumes with a 0.25 second countdown.
			if (slideshowGoWhenReady)
			{
				CoreTextures.textureState tstate = CoreTextures.getState(textureIndexNext);

				if (textureIndexNext < 0 || tstate == CoreTextures.textureState.readyToRender || tstate == CoreTextures.textureState.failed)
				{
					tstate = CoreTextures.getState(textureIndexPrev);

					if (textureIndexPrev < 0 || tstate == CoreTextures.textureState.readyToRender || tstate == CoreTextures.textureState.failed)
					{
						slideshowGoWhenReady = false;
						slideshowTime = 0.25;
					}
				}
			}

			setPendingMedia();

			// The previous item is queried again with true only while the check with false still
			// reports it as not ready.
			if (!previousItem.textureIsReady(false))
			{
				previousItem.textureIsReady(true);
			}

			if (!mediaIsReady())
			{
				needsRefresh = true;
			}

			// Once the active animation's texture stops reporting partial frames, the controls and
			// the view are refreshed once.
			if (stillLoadingFrames)
			{
				MyTexture t = CoreTextures.getTexture(activeItem.textureIndex);

				if (t != null && !t.animIsStillLoading()) // no longer a lot of partial frames?
				{
					stillLoadingFrames = false;

					needToSetControls = true;
					needsRefresh = true;
				}
			}

			// Polls an in-progress save. A cubemap source exported to anything other than flat360
			// uses saveCubemap; every other export uses saveBitmap.
			if (saveState == MyBitmap.bitmapSaveState.loading || saveState == MyBitmap.bitmapSaveState.converting || saveState == MyBitmap.bitmapSaveState.saving)
			{
				if (saveSettings.exportSpecs.sourceSampler.uvType == MathUV360.cubemap && saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)
				{
					saveState = saveCubemap.getSaveState();
					needsRefresh = true;

					if (saveState == MyBitmap.bitmapSaveState.failed)
					{
						string message = saveCubemap.saveError;
						saveCubemap.resetSaveState();

						// Long error texts are cut to their first 255 characters and " ..." is
						// appended before the message is shown.
						const int kMaxMessageLength = 255;

						if (message.Length > kMaxMessageLength)
						{
							message = message.Substring(0, kMaxMessageLength) + " ...";
						}

						setMessageToUser(message, "Save error");
					}
					else if (saveState == MyBitmap.bitmapSaveState.aborted)
					{
						setMessageToUser("Aborted");
					}

					// Any state other than loading, converting or saving is final, so the saver is
					// disposed, released, and saveState goes back to none.
					if (saveState != MyBitmap.bitmapSaveState.loading && saveState != MyBitmap.bitmapSaveState.converting && saveState != MyBitmap.bitmapSaveState.saving)
					{
						saveCubemap.dispose();
						saveCubemap = null;
						saveState = MyBitmap.bitmapSaveState.none;

						needToSetControls = true;
					}
				}
				else
				{
					saveState = saveBitmap.getSaveState();
					needsRefresh = true;

					if (saveState == MyBitmap.bitmapSaveState.failed)
					{
						string message = saveBitmap.saveError;
						saveBitmap.resetSaveState();

						const int kMaxMessageLength = 255;

						if (message.Length > kMaxMessageLength)
						{
							message = message.Substring(0, kMaxMessageLength) + " ...";
						}

						setMessageToUser(message, "Save error");
					}
					else if (saveState == MyBitmap.bitmapSaveState.aborted)
					{
						setMessageToUser("Aborted");
					}

					if (saveState != MyBitmap.bitmapSaveState.loading && saveState != MyBitmap.bitmapSaveState.converting && saveState != MyBitmap.bitmapSaveState.saving)
					{
						saveBitmap.dispose();
						saveBitmap = null;
						saveState = MyBitmap.bitmapSaveState.none;

						needToSetControls = true;
					}
				}
			}

			// notCreating is true while the playlist builds an animation and media is not ready
			// yet. needToSetSpeed is true only on the frame where it changes from true to false,
			// so the animation speed is applied once after creation ends.
			bool notCreating = thePlaylist.isAnimCreation && !mediaIsReady();
			bool needToSetSpeed = isCreatingAnimation && !notCreating;

			isCreatingAnimation = notCreating;

			if (needToSetSpeed)
			{
				needToSetControls = true;

				if (thePlaylist.isAnimCreation)
				{
					processCommand(AppCmds.CmdTypes.setAnimationSpeed);
				}
			}


			if (needToSetWindowTitle)
			{
				needToSetWindowTitle = false;
				setWindowTitle();
			}

			// Without instancedUI the flag stays set and is handled on a later frame.
			if (needToSetControls)
			{
				if (instancedUI)
				{
					needToSetControls = false;

					uiMain.setControls(false);
					uiMain.setBounds(theDoc.screenRadiusFull, theDoc.screenRadiusUsable);
				}
			}

			// Mouse and touch positions arrive in viewport coordinates; app coordinates are
			// written back into touches for all the touch handling below. Up to four touch slots
			// are mapped, current and start positions alike.
			MathVec2 loc = new MathVec2();

			theDoc.mapViewportToScreen(touches.mouseLocX, touches.mouseLocY, loc);

			touches.mouseAppLocX = loc.x;
			touches.mouseAppLocY = loc.y;

			for (int i = 0; i < 4; ++i)
			{
				CmnTouch t = touches.touches[i];

				if (t.isActive)
				{
					theDoc.mapViewportToScreen(t.screenCurLocX, t.screenCurLocY, loc);

					t.appCurLocX = loc.x;
					t.appCurLocY = loc.y;

					theDoc.mapViewportToScreen(t.screenStartLocX, t.screenStartLocY, loc);

					t.appStartLocX = loc.x;
					t.appStartLocY = loc.y;
				}
			}

			// A negative touchIndex means no tracked touch, so slot 0 is used as a placeholder.
			CmnTouch thisTouch = touches.touches[touchIndex < 0 ? 0 : touchIndex];

			// Pinch distances below one eighth of the smallest usable radius are ignored, which
			// keeps newRadius / oldRadius from growing without bound.
			double minPinchRadius = theDoc.usableMinRadius * 0.125; // implies zoom min/max

			// The pinch is applied in two halves. First the stored location of touch 1 is the
			// fixed anchor and the scale follows the distance to touch 0's current point. Then
			// touch 0's stored location is the anchor for touch 1. Each time, the page center is
			// made relative to the anchor while the zoom value is set and then shifted back.
			if (touchProcess == AppTouchProcess.twoTouchZoom)
			{
				int index0 = 0;
				int index1 = 1;

				CmnTouch tp0 = touches.touches[multiTouch.touchIndexes[index0]];
				CmnTouch tp1 = touches.touches[multiTouch.touchIndexes[index1]];

				double dx = multiTouch.locX[index1] - multiTouch.locX[index0];
				double dy = multiTouch.locY[index1] - multiTouch.locY[index0];
				double oldRadius = Math.Sqrt((dx * dx) + (dy * dy));

				dx = multiTouch.locX[index1] - tp0.appCurLocX;
				dy = multiTouch.locY[index1] - tp0.appCurLocY;

				double newRadius = Math.Sqrt((dx * dx) + (dy * dy));

				if (newRadius > minPinchRadius)
				{
					activePage.onscreenCenter.x -= multiTouch.locX[index1];
					activePage.onscreenCenter.y -= multiTouch.locY[index1];

					setValuef(AppCmds.ValuesFloat.zoomScale, theDoc.screenScale * newRadius / oldRadius);

					activePage.onscreenCenter.x += multiTouch.locX[index1];
					activePage.onscreenCenter.y += multiTouch.locY[index1];
				}

				dx = tp1.appCurLocX - multiTouch.locX[index0];
				dy = tp1.appCurLocY - multiTouch.locY[index0];

				newRadius = Math.Sqrt((dx * dx) + (dy * dy));

				if (newRadius > minPinchRadius)
				{
					activePage.onscreenCenter.x -= multiTouch.locX[index0];
					activePage.onscreenCenter.y -= multiTouch.locY[index0];

					setValuef(AppCmds.ValuesFloat.zoomScale, theDoc.screenScale * newRadius / oldRadius);

					activePage.onscreenCenter.x += multiTouch.locX[index0];
					activePage.onscreenCenter.y += multiTouch.locY[index0];
				}

				// Pinch-zoom can be too fast on a small screen, all else equal.

				theDoc.chaseScale = theDoc.screenScale;

				activePage.chaseCenter.x = activePage.onscreenCenter.x;
				activePage.chaseCenter.y = activePage.onscreenCenter.y;
			}

			// Stores this frame's touch locations so the next frame's pinch compares against them.
			multiTouch.updateLocations(touches);

			int prevCursorNode = cursorNode;

			cursorNode = -1;

			// Hover detection only runs in print preview with no touch in progress. Squared
			// distances are compared with the squared touch radius. Item nodes are tested after
			// the margin nodes, so an item node replaces a margin node hit.
			if (printPreviewOn && touchProcess == AppTouchProcess.none)
			{
				double nodeRadius = nodeTouchRadius * nodeTouchRadius;
				double dy;
				MathVec2 nodeLoc = new MathVec2();

				if (editMargins)
				{
					for (int i = 0; i < 8; ++i)
					{
						activePage.getNodeLoc(DocPage.kMarginNodes[i], nodeLoc, nodeRenderRadius, true);

						double dx = touches.mouseAppLocX - nodeLoc.x;
						dy = touches.mouseAppLocY - nodeLoc.y;

						if (MathUtils.lengthSquared(dx, dy) < nodeRadius)
						{
							cursorNode = DocPage.kMarginNodes[i];
							break;
						}
					}
				}

				if (activeItem.selected)
				{
					for (int i = 0; i < 8; ++i)
					{
						activeItem.getNodeLoc(DocItem.kNodeDirs[i], nodeLoc, nodeRenderRadius, true);

						double dx = touches.mouseAppLocX - nodeLoc.x;
						dy = touches.mouseAppLocY - nodeLoc.y;

						if (MathUtils.lengthSquared(dx, dy) < nodeRadius)
						{
							cursorNode = DocItem.kNodeDirs[i];
							break;
						}
					}
				}
			}

			if (cursorNode != prevCursorNode)
			{
				needsRefresh = true;
			}

			if (touchProcess == AppTouchProcess.rotatePage || touchProcess == AppTouchProcess.rotateItem || touchProcess == AppTouchProcess.rotate360)
			{
				double originX;
				double originY;

				// Rotation is measured around the viewport center for pages and the 360 view. For
				// an item it is the item's screen center, mapped into viewport coordinates like
				// the touch positions.
				if (touchProcess == AppTouchProcess.rotate360)
				{
					originX = theDoc.viewportCenter.x;
					originY = theDoc.viewportCenter.y;
				}
				else if (touchProcess == AppTouchProcess.rotateItem)
				{
					MathVec2 pos = new MathVec2();
					theDoc.mapScreenToViewport(activePage.chaseCenter.x + activeItem.onscreenCenter.x, activePage.chaseCenter.y + activeItem.onscreenCenter.y, pos);
					originX = pos.x;
					originY = pos.y;
				}
				else
				{
					originX = theDoc.viewportCenter.x;
					originY = theDoc.viewportCenter.y;
				}

				double snapAngle;

				if (touchProcess == AppTouchProcess.rotate360)
				{
					snapAngle = -active360.snapshot.angles.z;
				}
				else if (touchProcess == AppTouchProcess.rotatePage)
				{
					snapAngle = activePage.snapshot.angle;
				}
				else
				{
					snapAngle = activeItem.snapshot.angle;
				}

				// New angle = angle of the touch now around the origin − its angle at touch start
				// + angle at touch start, so the object turns exactly as far as the finger.
				double touchStartAngle = MathVec2.getAngleDegrees(thisTouch.screenStartLocX - originX, thisTouch.screenStartLocY - originY);
				double newAngle = MathVec2.getAngleDegrees(thisTouch.screenCurLocX - originX, thisTouch.screenCurLocY - originY) - touchStartAngle + snapAngle;

				if (modKeyHeld)
				{
					const double angleStep = 15.0;

					// Rounds to the nearest 15 degrees away from zero: 37 → 2.47 + 0.5 → 2 → 30,
					// and −37 → −30.
					newAngle = ((int)((newAngle / angleStep) + (newAngle < 0.0 ? -0.5 : 0.5))) * angleStep;
				}

				while (newAngle > 180.0)
				{
					newAngle -= 360.0;
				}

				while (newAngle < -180.0)
				{
					newAngle += 360.0;
				}

				// If the wrapped angle lands more than 180 degrees from the chase angle, the chase
				// angle is moved by 360 to match, so easing takes the short way. Example: chase
				// 170, new −175 gives delta −345 → 15, so chase becomes −190 and eases 15 degrees.
				if (touchProcess == AppTouchProcess.rotate360)
				{
					double delta = newAngle - active360.chaseAngles.z;

					if (delta > 180.0)
					{
						delta -= 360.0;
						active360.chaseAngles.z = newAngle - delta;
					}
					else if (delta < -180.0)
					{
						delta += 360.0;
						active360.chaseAngles.z = newAngle - delta;
					}
				}
				else if (touchProcess == AppTouchProcess.rotatePage)
				{
					double delta = newAngle - activePage.chaseAngle;

					if (delta > 180.0)
					{
						delta -= 360.0;
						activePage.chaseAngle = newAngle - delta;
					}
					else if (delta < -180.0)
					{
						delta += 360.0;
						activePage.chaseAngle = newAngle - delta;
					}
				}
				else
				{
					double delta = newAngle - activeItem.chaseAngle;

					if (delta > 180.0)
					{
						delta -= 360.0;
						activeItem.chaseAngle = newAngle - delta;
					}
					else if (delta < -180.0)
					{
						delta += 360.0;
						activeItem.chaseAngle = newAngle - delta;
					}
				}

				setValuef(AppCmds.ValuesFloat.angleDegrees, newAngle);
			}

			bool is360 = isViewing360();

			const double kAppSnapCircle = 5.5; // points

			// The snap distance is 5.5 points on screen, converted to storage units; dividing by
			// screenScale keeps it constant on screen, e.g. at scale 2 it is 2.75 points on the
			// page.
			double minSnapXY = DocUnits.convert(kAppSnapCircle / theDoc.screenScale, DocUnits.DocUnit.point, theDoc.unitStorage);

			// Chase values are made relative to the current values here and restored near the end
			// of the frame. Any move applied in between carries into the chase too: chase 10,
			// center 8 → 2; dragging the center to 20 gives a chase of 22.
			if (is360)
			{
				active360.chaseAngles.x -= active360.angles.x;
				active360.chaseAngles.y -= active360.angles.y;
				active360.chaseAngles.z -= active360.angles.z;
			}
			else
			{
				activePage.chaseCenter.x -= activePage.onscreenCenter.x;
				activePage.chaseCenter.y -= activePage.onscreenCenter.y;
			}

			// touchNode bits: 4 left, 8 right, 1 bottom, 2 top. Each dragged edge is clamped
			// between the page edge and 5 mm short of the opposite margin. The margin is the
			// distance from its own page edge, e.g. radius 100 and loca.x −80 give a left margin
			// of 20.
			if (touchProcess == AppTouchProcess.moveMargin)
			{
				const double minDistanceMm = 5.0;
				double minDistance = DocUnits.convert(minDistanceMm, DocUnits.DocUnit.mm, theDoc.unitStorage);
				MathVec2 loca = new MathVec2();

				loca.x = thisTouch.appCurLocX - touchOffset.x;
				loca.y = thisTouch.appCurLocY - touchOffset.y;

				activePage.screenToPage(loca, loca, true, false);

				double resultMargin = 0.0;

				if ((touchNode & 4) != 0)
				{
					if (loca.x < -activePage.unitRadius.x)
					{
						loca.x = -activePage.unitRadius.x;
					}
					else if (loca.x > activePage.unitRadius.x - activePage.unitMarginR - minDistance)
					{
						loca.x = activePage.unitRadius.x - activePage.unitMarginR - minDistance;
					}

					setMargin(AppCmds.ValuesFloat.marginL, activePage.unitRadius.x + loca.x, modKeyHeld);

					resultMargin = activePage.unitMarginL;
				}
				else if ((touchNode & 8) != 0)
				{
					if (loca.x > activePage.unitRadius.x)
					{
						loca.x = activePage.unitRadius.x;
					}
					else if (loca.x < -activePage.unitRadius.x + activePage.unitMarginL + minDistance)
					{
						loca.x = -activePage.unitRadius.x + activePage.unitMarginL + minDistance;
					}

					setMargin(AppCmds.ValuesFloat.marginR, activePage.unitRadius.x - loca.x, modKeyHeld);

					resultMargin = activePage.unitMarginR;
				}

				if ((touchNode & 1) != 0)
				{
					if (loca.y < -activePage.unitRadius.y)
					{
						loca.y = -activePage.unitRadius.y;
					}
					else if (loca.y > activePage.unitRadius.y - activePage.unitMarginT - minDistance)
					{
						loca.y = activePage.unitRadius.y - activePage.unitMarginT - minDistance;
					}

					setMargin(AppCmds.ValuesFloat.marginB, activePage.unitRadius.y + loca.y, modKeyHeld);

					resultMargin = activePage.unitMarginB;
				}
				else if ((touchNode & 2) != 0)
				{
					if (loca.y > activePage.unitRadius.y)
					{
						loca.y = activePage.unitRadius.y;
					}
					else if (loca.y < -activePage.unitRadius.y + activePage.unitMarginB + minDistance)
					{
						loca.y = -activePage.unitRadius.y + activePage.unitMarginB + minDistance;
					}

					setMargin(AppCmds.ValuesFloat.marginT, activePage.unitRadius.y - loca.y, modKeyHeld);

					resultMargin = activePage.unitMarginT;
				}

				// The resulting margin is shown in display units with three decimals.
				resultMargin = DocUnits.convert(resultMargin, theDoc.unitStorage, theDoc.unitDisplay);
				textValue.setText(localizer.stringFromDouble(resultMargin, 3, 3, false));
				textUnit.setText(DocUnits.getUnitLabel(theDoc.unitDisplay, false));
			}
			else if (touchProcess == AppTouchProcess.scaleItem)
			{
				// xResize and yResize are −1, +1 or 0 for the dragged edge on each axis, using the
				// same node bits as the margins.
				int symmetrical = 1;
				double xResize;

				if ((touchNode & 4) != 0)
				{
					xResize = -1.0;
				}
				else if ((touchNode & 8) != 0)
				{
					xResize = +1.0;
				}
				else
				{
					xResize = 0.0;
				}

				double yResize;

				if ((touchNode & 1) != 0)
				{
					yResize = -1.0;
				}
				else if ((touchNode & 2) != 0)
				{
					yResize = +1.0;
				}
				else
				{
					yResize = 0.0;
				}

				MathVec2 loca = new MathVec2(thisTouch.appCurLocX - touchOffset.x, thisTouch.appCurLocY - touchOffset.y);

				activePage.screenToPage(loca, loca, true, false);

				// Snapping is skipped while modifier bit 2 is held. It only applies at 0, 180 or
				// ±90 degrees; at ±90 an item edge lies along the other page axis, so X and Y are
				// swapped.
				if ((touches.modifiers & 2) == 0)
				{
					// Snap to intersection of vertical/horizontal snapCircle and nearby origin 0 or 90 degree line.

					if (activeItem.angle == 0.0 || activeItem.angle == 180.0)
					{
						if (touchNode == 4 || touchNode == 8)
						{
							loca.x = activePage.snapLocX(loca.x, minSnapXY);
						}

						if (touchNode == 1 || touchNode == 2)
						{
							loca.y = activePage.snapLocY(loca.y, minSnapXY);
						}
					}
					else if (activeItem.angle == 90.0 || activeItem.angle == -90.0)
					{
						if (touchNode == 4 || touchNode == 8)
						{
							loca.y = activePage.snapLocY(loca.y, minSnapXY);
						}

						if (touchNode == 1 || touchNode == 2)
						{
							loca.x = activePage.snapLocX(loca.x, minSnapXY);
						}
					}
				}

				activeItem.pageToItem(loca, loca, true);

				// The point is projected onto the ray from the item center through the dragged
				// node, with the aspect ratio applied, so the drag keeps the item's proportions.
				if (symmetrical != 0)
				{
					MathVec2 vec = new MathVec2(activeItem.snapshot.aspectRatio * xResize, yResize);

					vec.normalize();
					loca.intersectRay(MathVec2.zero, vec, loca);
				}

				// Half the movement of the dragged edge goes into the radius and half into the
				// center, so the opposite edge stays fixed. Right edge, radius 50, point at 70:
				// loca.x = 10, radius 60, center +10, left edge stays at −50.
				loca.x = (loca.x - (activeItem.snapshot.unitRadius.x * xResize)) * 0.5;
				loca.y = (loca.y - (activeItem.snapshot.unitRadius.y * yResize)) * 0.5;

				activeItem.unitRadius.x = activeItem.snapshot.unitRadius.x + (loca.x * xResize);
				activeItem.unitRadius.y = activeItem.snapshot.unitRadius.y + (loca.y * yResize);

				// The center offset is rotated from item axes into page axes before it is added.
				loca.rotateDegrees(activeItem.angle);

				activeItem.unitCenter.x = activeItem.snapshot.unitCenter.x + loca.x;
				activeItem.unitCenter.y = activeItem.snapshot.unitCenter.y + loca.y;

				// The other radius is rebuilt from the dragged axis through the aspect ratio, so
				// rounding cannot skew the shape.
				if (symmetrical != 0)
				{
					if (xResize != 0.0)
					{
						activeItem.unitRadius.y = activeItem.unitRadius.x / activeItem.aspectRatio;
					}
					else
					{
						activeItem.unitRadius.x = activeItem.unitRadius.y * activeItem.aspectRatio;
					}
				}

				activeItem.setAngle(activeItem.angle, false);
			}
			else if (touchProcess == AppTouchProcess.moveItem)
			{
				activeItem.unitCenter.x = thisTouch.appCurLocX - touchOffset.x;
				activeItem.unitCenter.y = thisTouch.appCurLocY - touchOffset.y;

				activePage.screenToPage(activeItem.unitCenter, activeItem.unitCenter, true, false);

				if ((touches.modifiers & 2) == 0)
				{
					activeItem.snapLocation(minSnapXY);
				}
			}
			else if (touchProcess == AppTouchProcess.movePage)
			{
				// The time step passed to the swipe tracker is elapsed time divided by clockSpeed;
				// a zero clockSpeed passes 0 instead of dividing.
				userSwipe.swipeProcess(thisTouch.appCurLocX, thisTouch.appCurLocY, (renderEngine.clockSpeed == 0.0) ? 0.0 : (renderEngine.elapsedTime / renderEngine.clockSpeed));

				activePage.onscreenCenter.x = thisTouch.appCurLocX - touchOffset.x;
				activePage.onscreenCenter.y = thisTouch.appCurLocY - touchOffset.y;
			}
			else if (touchProcess == AppTouchProcess.move360)
			{
				userSwipe.swipeProcess(thisTouch.appCurLocX, thisTouch.appCurLocY, renderEngine.clockSpeed == 0.0 ? 0.0 : renderEngine.elapsedTime / renderEngine.clockSpeed);

				if (userSwipe.swipeDeltaX != 0.0 || userSwipe.swipeDeltaY != 0.0)
				{
					needsRefresh = true;
				}

				// Scales below 0.3 are blended toward 0.3: s = 0.15 gives blend 0.5 and 0.225, and
				// s = 0 gives 0.3. Degrees per swipe unit are kAngleView360 over that value, which
				// caps how fast a zoomed-in view turns.
				double angleMultiplier = active360.scale;
				const double kMinimumScaler360 = 0.3;

				if (angleMultiplier < kMinimumScaler360)
				{
					double blend = (kMinimumScaler360 - angleMultiplier) * (1.0 / kMinimumScaler360);
					angleMultiplier = (((1.0 - blend) * angleMultiplier) + (blend * kMinimumScaler360));
				}

				angleMultiplier = kAngleView360 / angleMultiplier;

				if (screenshotScale != 0.0)
				{
					angleMultiplier /= screenshotScale;
				}

				if ((int)moveMode360 != 0)
				{
					// With the modifier held, the first nonzero swipe fixes the axis: 1 for mostly
					// horizontal (no pitch), 2 for mostly vertical (no yaw).
					if (modKeyHeld && constrainAxis == 0)
					{
						if (userSwipe.swipeDeltaX != 0 || userSwipe.swipeDeltaY != 0)
						{
							double absX = userSwipe.swipeDeltaX < 0.0 ? -userSwipe.swipeDeltaX : userSwipe.swipeDeltaX;
							double absY = userSwipe.swipeDeltaY < 0.0 ? -userSwipe.swipeDeltaY : userSwipe.swipeDeltaY;

							if (absX > absY)
							{
								constrainAxis = 1;
							}
							else
							{
								constrainAxis = 2;
							}
						}
					}

					double prevPan = active360.angles.z;

					// In combination mode the stored roll offset is added in for the rotation.
					// Afterwards any roll change is moved into tempAngleZ, kept within ±180, and
					// the pan angle is put back.
					if (moveMode360 == MenuMoveMode360.Values.combination)
					{
						active360.angles.z += active360.tempAngleZ;
					}

					active360.rotation.createFromLatLong(active360.angles, true);

					if (!modKeyHeld || constrainAxis != 2)
					{
						active360.rotation.rotate(userSwipe.swipeDeltaX * angleMultiplier, 0.0, 1.0, 0.0);
					}

					if (!modKeyHeld || constrainAxis != 1)
					{
						active360.rotation.rotate(userSwipe.swipeDeltaY * -angleMultiplier, 1.0, 0.0, 0.0);
					}

					active360.rotation.getLatLongAngles(active360.angles, true);

					if (moveMode360 == MenuMoveMode360.Values.combination)
					{
						active360.angles.z -= active360.tempAngleZ;
						active360.tempAngleZ += active360.angles.z - prevPan;
						active360.angles.z = prevPan;

						if (active360.tempAngleZ > 180.0)
						{
							active360.tempAngleZ -= 360.0;
						}
						else if (active360.tempAngleZ < -180.0)
						{
							active360.tempAngleZ += 360.0;
						}
					}
				}
				else
				{
					active360.angles.y += userSwipe.swipeDeltaX * angleMultiplier;
					active360.angles.x -= userSwipe.swipeDeltaY * angleMultiplier;
				}
			}

			// Refreshes only when the touch moves into or out of the compass.
			if (touchProcess == AppTouchProcess.trackCompass)
			{
				bool touching = pointInCompass(thisTouch.appCurLocX, thisTouch.appCurLocY);

				if (touching != touchIsGood)
				{
					touchIsGood = touching;
					needsRefresh = true;
				}
			}

			// Check to see if we switch back and forth between constrained axis and not, during movement.

			if (!modKeyHeld)
			{
				constrainAxis = 0;
			}
			else if (touchProcess == AppTouchProcess.movePage || touchProcess == AppTouchProcess.moveItem || (touchProcess == AppTouchProcess.move360 && (int)moveMode360 == 0))
			{
				double locDeltaX = thisTouch.appCurLocX - thisTouch.appStartLocX;
				double locDeltaY = thisTouch.appCurLocY - thisTouch.appStartLocY;

				int resultAxis = constrainAxis;

				if (resultAxis == 0)
				{
					double absX = locDeltaX < 0.0 ? -locDeltaX : locDeltaX;
					double absY = locDeltaY < 0.0 ? -locDeltaY : locDeltaY;

					if (absX > absY)
					{
						resultAxis = 1;
					}
					else
					{
						resultAxis = 2;
					}

					const double kSnapThresholdDist_xy = 0.05;

					double distance = absX > absY ? absX : absY;

					if (distance >= theDoc.usableMinRadius * kSnapThresholdDist_xy)
					{
						constrainAxis = resultAxis;
					}
				}

				if (resultAxis == 1)
				{
					if (touchProcess == AppTouchProcess.move360)
					{
						active360.angles.x = active360.snapshot.angles.x;
					}
					else if (touchProcess == AppTouchProcess.moveItem)
					{
						activeItem.unitCenter.y = activeItem.snapshot.unitCenter.y;
					}
					else
					{
						activePage.onscreenCenter.y = activePage.snapshot.onscreenCenter.y;
					}
				}
				else
				{
					if (touchProcess == AppTouchProcess.move360)
					{
						active360.angles.y = active360.snapshot.angles.y;
					}
					else if (touchProcess == AppTouchProcess.moveItem)
					{
						activeItem.unitCenter.x = activeItem.snapshot.unitCenter.x;
					}
					else
					{
						activePage.onscreenCenter.x = activePage.snapshot.onscreenCenter.x;
					}
				}
			}

			// With no drag, or only compass tracking, swipe velocity coasts the view. Each frame
			// it is scaled by elapsedPow94 and set to zero once both components fall below
			// 0.00001.
			if (touchProcess == AppTouchProcess.none || touchProcess == AppTouchProcess.trackCompass)
			{
				if (userSwipe.swipeVelocityX != 0.0 || userSwipe.swipeVelocityY != 0.0)
				{
					needsRefresh = true;

					if (is360)
					{
						double angleMultiplier = active360.scale;
						const double kMinimumScaler360 = 0.3;

						if (angleMultiplier < kMinimumScaler360)
						{
							double blend = (kMinimumScaler360 - angleMultiplier) * (1.0 / kMinimumScaler360);
							angleMultiplier = (((1.0 - blend) * angleMultiplier) + (blend * kMinimumScaler360));
						}

						angleMultiplier = kAngleView360 / angleMultiplier;

						if (screenshotScale != 0)
						{
							angleMultiplier /= screenshotScale;
						}

						if ((int)moveMode360 != 0)
						{
							double prevPan = active360.angles.z;

							if (moveMode360 == MenuMoveMode360.Values.combination)
							{
								active360.angles.z += active360.tempAngleZ;
							}

							active360.rotation.createFromLatLong(active360.angles, true);
							active360.rotation.rotate(userSwipe.swipeVelocityX * renderEngine.elapsedTime * angleMultiplier, 0.0, 1.0, 0.0);
							active360.rotation.rotate(userSwipe.swipeVelocityY * renderEngine.elapsedTime * -angleMultiplier, 1.0, 0.0, 0.0);
							active360.rotation.getLatLongAngles(active360.angles, true);

							// Unlike the drag path, tempAngleZ is subtracted here whatever the
							// move mode is.
							active360.angles.z -= active360.tempAngleZ;

							if (moveMode360 == MenuMoveMode360.Values.combination)
							{
								active360.tempAngleZ += active360.angles.z - prevPan;
								active360.angles.z = prevPan;

								if (active360.tempAngleZ > 180.0)
								{
									active360.tempAngleZ -= 360.0;
								}
								else if (active360.tempAngleZ < -180.0)
								{
									active360.tempAngleZ += 360.0;
								}
							}
						}
						else
						{
							active360.angles.y += userSwipe.swipeVelocityX * renderEngine.elapsedTime * angleMultiplier;
							active360.angles.x -= userSwipe.swipeVelocityY * renderEngine.elapsedTime * angleMultiplier;
						}
					}
					else
					{
						activePage.onscreenCenter.x += userSwipe.swipeVelocityX * renderEngine.elapsedTime;
						activePage.onscreenCenter.y += userSwipe.swipeVelocityY * renderEngine.elapsedTime;
					}

					userSwipe.swipeVelocityX *= renderEngine.elapsedPow94; // arrived at by experimentation
					userSwipe.swipeVelocityY *= renderEngine.elapsedPow94;

					if (userSwipe.swipeVelocityX < 0.00001 && userSwipe.swipeVelocityX > -0.00001 && userSwipe.swipeVelocityY < 0.00001 && userSwipe.swipeVelocityY > -0.00001)
					{
						userSwipe.swipeVelocityX = 0.0;
						userSwipe.swipeVelocityY = 0.0;
					}
				}
			}

			double ft;
			double pt;

			if (is360)
			{
				// When not touching, the leftover roll offset decays by elapsedPow94 and is zeroed
				// below 0.0001.
				if (moveMode360 == MenuMoveMode360.Values.combination && active360.tempAngleZ != 0.0)
				{
					if (touchProcess == AppTouchProcess.none || touchProcess == AppTouchProcess.trackCompass)
					{
						active360.tempAngleZ *= renderEngine.elapsedPow94;

						if (active360.tempAngleZ < 0.0001 && active360.tempAngleZ > -0.0001)
						{
							active360.tempAngleZ = 0.0;
						}

						needsRefresh = true;
					}
				}

				// Puts back the current values taken out of the chase values earlier, which
				// completes the relative chase update.
				active360.chaseAngles.x += active360.angles.x;
				active360.chaseAngles.y += active360.angles.y;
				active360.chaseAngles.z += active360.angles.z;

				active360.adjustTransformations();
			}
			else
			{
				activePage.chaseCenter.x += activePage.onscreenCenter.x;
				activePage.chaseCenter.y += activePage.onscreenCenter.y;
			}

			// While morphTime360 counts down, materials 0 to 3 share a background mix from
			// smoothStep of twice the remaining time; it is set to exactly 0 once the countdown
			// ends.
			if (morphTime360 != 0.0)
			{
				morphTime360 -= renderEngine.elapsedTime;

				if (morphTime360 <= 0.0)
				{
					morphTime360 = 0.0;
					modelMedia3D.materialArray[0].backgroundStyleMix = 0.0;
				}
				else
				{
					modelMedia3D.materialArray[0].backgroundStyleMix = MathUtils.smoothStep(morphTime360 * 2.0);
				}

				modelMedia3D.materialArray[1].backgroundStyleMix = modelMedia3D.materialArray[0].backgroundStyleMix;
				modelMedia3D.materialArray[2].backgroundStyleMix = modelMedia3D.materialArray[0].backgroundStyleMix;
				modelMedia3D.materialArray[3].backgroundStyleMix = modelMedia3D.materialArray[0].backgroundStyleMix;

				needsRefresh = true;
			}

			const double kOverlayReturn = 0.0;
			const double kOverlayPan = 0.3;

			// Material 4's alpha eases toward 0.3 while the 360 view is panned or rotated and
			// toward 0 otherwise. New alpha = target − gap × elapsedPow90, e.g. gap 0.3 and factor
			// 0.9 give 0.03. A gap under 0.0001 snaps straight to the target.
			ft = (touchProcess == AppTouchProcess.move360 || touchProcess == AppTouchProcess.rotate360) ? kOverlayPan : kOverlayReturn;

			pt = ft - (modelMedia3D.materialArray[4].materialAlpha);

			if (pt != 0.0)
			{
				if (pt < 0.0001 && pt > -0.0001)
				{
					modelMedia3D.materialArray[4].materialAlpha = (float)ft;
				}
				else
				{
					modelMedia3D.materialArray[4].materialAlpha = (float)(ft - (pt * renderEngine.elapsedPow90));
				}

				needsRefresh = true;
			}

			if (is360)
			{
				string tstr1 = localizer.stringFromAngle(-active360.angles.y, 1, 1, false);
				string tstr2 = localizer.stringFromAngle(active360.angles.x, 1, 1, false);

				// Angle strings are padded on the left with figure spaces to seven characters, so
				// the readouts stay right-aligned; "12.5" gets three.
				if (tstr1.Length < 7)
				{
					tstr1 = "\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007".Substring(0, (7 - tstr1.Length)) + tstr1;
				}

				if (tstr2.Length < 7)
				{
					tstr2 = "\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007".Substring(0, (7 - tstr2.Length)) + tstr2;
				}

				textAngleX.setText("X: " + tstr1);
				textAngleY.setText("Y: " + tstr2);
			}

			// The limit is the page's rotated radius on screen plus the usable screen radius minus
			// an eighth of the smallest radius. At the limit, at least that eighth of the page
			// still overlaps the usable area.
			if (touchProcess == AppTouchProcess.none)
			{
				// Keep the page from being moved too far off screen.

				double snapThreshold = theDoc.convertUnitToScreenX(activePage.rotatedRadius.x, theDoc.unitStorage) * theDoc.screenScale;
				double snapThresholdY = theDoc.convertUnitToScreenY(activePage.rotatedRadius.y, theDoc.unitStorage) * theDoc.screenScale;

				snapThreshold += theDoc.screenRadiusUsable.x - (theDoc.usableMinRadius * 0.125);
				snapThresholdY += theDoc.screenRadiusUsable.y - (theDoc.usableMinRadius * 0.125);

				if (activePage.onscreenCenter.x > snapThreshold)
				{
					activePage.onscreenCenter.x = snapThreshold;
				}
				else if (activePage.onscreenCenter.x < -snapThreshold)
				{
					activePage.onscreenCenter.x = -snapThreshold;
				}

				if (activePage.onscreenCenter.y > snapThresholdY)
				{
					activePage.onscreenCenter.y = snapThresholdY;
				}
				else if (activePage.onscreenCenter.y < -snapThresholdY)
				{
					activePage.onscreenCenter.y = -snapThresholdY;
				}
			}

			// Screen dimensions are recomputed after every move, zoom and clamp in this frame, so
			// rendering uses the final values.
			activePage.computeScreenRadius();
			activeItem.computeScreenDimenions();

			if (focusTime != 0.0)
			{
				needsRefresh = true;

				focusTime -= renderEngine.elapsedTime;

				if (focusTime <= 0.0)
				{
					focusTime = 0.0;
				}
			}

			if (screenshotTime != 0.0)
			{
				needsRefresh = true;

				screenshotTime -= renderEngine.elapsedTime;

				if (screenshotTime <= 0.0)
				{
					screenshotTime = 0.0;
				}
			}

			if (fileNameTime != 0.0)
			{
				needsRefresh = true;

				fileNameTime -= renderEngine.elapsedTime;

				if (fileNameTime <= 0.0)
				{
					fileNameTime = 0.0;
				}
			}

			if (showZoomTime != 0.0)
			{
				needsRefresh = true;

				showZoomTime -= renderEngine.elapsedTime;

				if (showZoomTime <= 0.0)
				{
					showZoomTime = 0.0;
				}
			}

			processPrintSpecs();

			// Each UI layer is advanced with the same touches, and its own refresh request is
			// folded into needsRefresh.
			if (instancedUI)
			{
				uiMain.processFrame(renderEngine, touches);
				if (uiMain.refreshNeeded()) 
				{
					needsRefresh = true;
				}

				uiMessage.processFrame(renderEngine, touches);
				if (uiMessage.refreshNeeded())
				{
					needsRefresh = true;
				}
			}
		}

	}


}
