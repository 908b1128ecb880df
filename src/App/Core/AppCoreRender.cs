/*
 * Draws one complete frame in layers. The layers are a full-screen background in the chosen
 * colour, then exactly one main state (title logo and text, empty-playlist text, failure status
 * text, or the media view), then overlays: the 360 orientation marker, busy spinner, margin
 * readout, rotation crosshair, help dimming, UI, loading bar, FPS and focus flash. The camera
 * works as a transform stack: most steps push, set location, angle and scale, render, and pop, so
 * the next step starts from the same base. The shared models modelRect, modelMedia2D and
 * modelMedia3D are reconfigured per draw through their group material index, material alpha and
 * matrices, and those settings persist until something overwrites them. During screenshots the
 * viewport is switched to fullBounds only while the background is drawn, then restored.
 */
using System;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Platform;
using Tools.Common;
using App.Doc;
using App.Menus;
using App.UI;

namespace App.Core {
	internal partial class AppCore {
		/// <summary>
		/// Builds the frame into renderEngine's active camera. Some state is read through core
		/// (playlist, promo, failure status, help, the 360 mesh) and some through this instance's
		/// own fields, so both must be kept consistent when this runs as an addin.
		/// </summary>
		public void renderFrame() {
			CoreCamera camera = renderEngine.activeCamera;
			AppCore core = sourceInstance != null ? sourceInstance : this; // If this instance is addin, then it's references to values should point to source instance.
			bool showMedia = false;
			// Stays null unless a screenshot is in progress; it is only read inside the matching
			// screenshot branch after the background is drawn.
			double[] backupBounds = null;

			if (screenshotScale != 0.00) { // During screenshot process, overridden display does not effect the camera.
				// The four viewport values are copied one by one, because setBounds changes
				// camera.envViewport and the copy is what restores it afterwards.
				backupBounds = new double[4];
				backupBounds[0] = camera.envViewport[0];
				backupBounds[1] = camera.envViewport[1];
				backupBounds[2] = camera.envViewport[2];
				backupBounds[3] = camera.envViewport[3];
				setBounds(fullBounds, null); // Use override dimensions while rendering screenshot and animations.
			}

			// For screenshots this is the full-bounds viewport, so the background covers the whole
			// override area rather than the normal view.
			renderEngine.setViewPort(camera.envViewport);

			// bgIdx is also reused by the help overlay near the end, so both quads share the same
			// colour.
			int bgIdx = App.Menus.MenuBGColor.convertValueToInt(activeBackground);
			camera.push();
			// modelRect is scaled by the full screen radii to cover the whole screen; material 0
			// carries the background colour.
			camera.setScale(theDoc.screenRadiusFull.x, theDoc.screenRadiusFull.y, 1.0);
			modelRect.materialArray[0].materialDiffuse[0] = App.Menus.MenuBGColor.kBackgroundColors[bgIdx][0];
			modelRect.materialArray[0].materialDiffuse[1] = App.Menus.MenuBGColor.kBackgroundColors[bgIdx][1];
			modelRect.materialArray[0].materialDiffuse[2] = App.Menus.MenuBGColor.kBackgroundColors[bgIdx][2];
			// Alpha is forced back to 1 here because the help overlay sets material 0 to 0.925 and
			// that value would otherwise carry into this frame's background.
			modelRect.materialArray[0].materialAlpha = 1f;
			// The group index must be reset because other steps leave modelRect pointing at
			// material 1 (crosshair) or 3 (spinner).
			modelRect.groupArray[0].materialIndex = 0;
			modelRect.render(renderEngine);
			camera.pop();

			if (screenshotScale != 0.00) { // During screenshot process, overridden display does not effect the camera.
				// Restores the saved viewport and re-applies it, so everything after the
				// background draws in the normal view rather than the override bounds.
				setBounds(backupBounds, null);
				renderEngine.setViewPort(camera.envViewport);
			}

			if (core.showingTitle()) {
				// Lighting is rebuilt on every title frame: a 0.35 grey ambient plus one light
				// whose placement and attenuation are multiples of usableMinRadius, so the lit
				// logo looks the same at any screen size.
				CoreLighting lights = renderEngine.activeLights;
				lights.lightShaderAmbient[0] = 0.35F;
				lights.lightShaderAmbient[1] = 0.35F;
				lights.lightShaderAmbient[2] = 0.35F;
				float[] rgb = { 0.8f, 0.8f, 0.8f };
				lights.reset();
				lights.setLightSource(0, 0.00, theDoc.usableMinRadius * 1.5, theDoc.usableMinRadius * 4.00, theDoc.usableMinRadius * 8.00, rgb, rgb);
				lights.setLightAttenuation(0, 1.00, 0.00, 0.00, theDoc.usableMinRadius);
				lights.applyCamera(renderEngine);
				lights.setLightsForLocation(8);

				// The logo sits above centre (0.3 × usableMinRadius up, scale 0.25 ×) and the main
				// text below it (0.4 × down, scale 0.15 ×).
				camera.push();
				camera.setLoc(0.00, theDoc.usableMinRadius * 0.3, 0.00);
				camera.setScale(theDoc.usableMinRadius * 0.25);
				renderAppLogo(renderEngine, 1.0f);
				camera.pop();

				camera.push();
				camera.setLoc(0.00, theDoc.usableMinRadius * -0.4, 0.00);
				camera.setScale(theDoc.usableMinRadius * 0.15);
				textMain.render(renderEngine);
				camera.pop();

				renderEngine.setDepthTestMode(CoreRender.CoreDepthTest.reset);
			} else if ((core.thePlaylist.numEntries == 0) && !core.showingPromo) {
				camera.push();
				camera.setScale(theDoc.usableMinRadius * 0.15);
				textMain.render(renderEngine);
				camera.pop();
			} else if (core.activeItem.hasFailed()) {
				camera.push();
				camera.setScale(theDoc.usableMinRadius * 0.15);
				core.textStatus.render(renderEngine);
				camera.pop();
			} else {
				// Media view. mediaIsReady is sampled once here, and later blocks all test this
				// same value so they agree within the frame.
				bool mediaIsRenderable = mediaIsReady();
				double ringRadius = theDoc.pointRadius * 1.5;
				double pixRadius = theDoc.pixelRadius.y * 2.0;
				// smallScreenRadius is the shorter of the two full-screen radii.
				double smallScreenRadius = theDoc.screenRadiusFull.x < theDoc.screenRadiusFull.y ? theDoc.screenRadiusFull.x : theDoc.screenRadiusFull.y;
				// The feather is about two pixels expressed relative to the ring radius. Example:
				// pixelRadius.y 0.001, screen radii (1.5, 1), pointRadius 0.002 gives ringRadius
				// 0.003, pixRadius 0.002 and ringFeather 0.002 × 1 / 0.003 ≈ 0.67. Only
				// ringFeather is capped at 1; nodeFeather is not.
				double ringFeather = pixRadius * smallScreenRadius / ringRadius;
				double nodeFeather = pixRadius * smallScreenRadius / nodeRenderRadius;

				if (ringFeather > 1.00) {
					ringFeather = 1.00;
				}

				// Outer push for the page transform; it is popped at the end of the media branch,
				// so all media-branch drawing inherits the page location and angle.
				camera.push();

				// In 360 view the page's chase centre and angle are skipped, because 360 media is
				// drawn full-screen.
				if (!isViewing360()) {
					camera.setLoc(activePage.chaseCenter.x, activePage.chaseCenter.y, 0.00);
					camera.setAngle(activePage.chaseAngle, 0.00, 0.00, 1.00);
				}

				if (printPreviewOn & mediaIsRenderable) {
					camera.push();
					// The item transform moves to the item's onscreen centre, then rotates about
					// Z, Y and X in that order; the same sequence is repeated wherever an item is
					// drawn.
					camera.setLoc(activeItem.onscreenCenter.x, activeItem.onscreenCenter.y, 0.00);
					camera.setAngle(activeItem.chaseAngle, 0.00, 0.00, 1.00);
					camera.setAngle(activeItem.chaseAngleY, 0.00, 1.00, 0.00);
					camera.setAngle(activeItem.chaseAngleX, 1.00, 0.00, 0.00);

					if (activeItem.selected) { // When selected, output a screen filling spotlight.
						// Translating to (0.5, 0.5), scaling, then translating back scales the
						// spotlight texture about its centre; the 16 × onscreen radius factor
						// makes the texture shrink as the item grows.
						modelRect.materialArray[2].uvMatrix.createTranslateMatrix(0.50, 0.50);
						modelRect.materialArray[2].uvMatrix.scaleMatrix(activeItem.onscreenRadius.x * 16.00, activeItem.onscreenRadius.y * 16.00);
						modelRect.materialArray[2].uvMatrix.translateMatrix(-0.50, -0.50);
						modelRect.groupArray[0].materialIndex = 2;
						camera.push();
						camera.setScale(activeItem.onscreenRadius.x, activeItem.onscreenRadius.y, 1.00);
						modelRect.render(renderEngine);
						camera.pop();
					}

					// Draws a feathered frame ringRadius thick around the item's rectangle in
					// item-local coordinates.
					CmnRender2D.renderRectFrameFeather(renderEngine, 0.00, 0.00, activeItem.onscreenRadius.x, activeItem.onscreenRadius.y, ringRadius, ringFeather, kColorFrameItem);
					camera.pop();
				}

				if (printPreviewOn) { // When in printpreview mode, assign stencil mask to ensure items do not render outside.
					// The stencil is cleared and then written by drawing the rounded page shape.
					// After that, renderInside limits following draws to that shape until the
					// stencil is disabled after the media.
					renderEngine.setStencilMode(CoreRender.CoreStencil.reset);
					renderEngine.setStencilMode(CoreRender.CoreStencil.creation);
					double pageLensRadius = activePage.onscreenRadius.x < activePage.onscreenRadius.y ? activePage.onscreenRadius.x : activePage.onscreenRadius.y;
					// The lens feather uses the shorter page radius, and the same value is passed
					// as both corner size and feather.
					double lensFeather = pixRadius * smallScreenRadius / pageLensRadius;
					CmnRender2D.renderRoundRect(renderEngine, 0.00, 0.00, activePage.onscreenRadius.x, activePage.onscreenRadius.y, lensFeather, lensFeather, lensFeather, kColorFillPage);
					renderEngine.setStencilMode(CoreRender.CoreStencil.renderInside);
				}

				// A nonzero transTime means a cross-fade is in progress. transAlpha is (1 −
				// transTime / 0.5)²; for example, transTime 0.25 gives 0.5² = 0.25, so the active
				// item draws at 0.25 and the previous at 0.75. If the previous texture is not
				// ready, transAlpha stays 1 and no fade is shown.
				bool isFading = transTime != 0.00;
				float transAlpha = 1.00f;

				if (isFading && previousItem.textureIsReady(false)) {
					transAlpha = (float)(1.00 - transTime / 0.50);
					transAlpha *= transAlpha;

					if (isViewing360()) {
						// The previous 360 item uses materials 1 or 3 while the active one uses 0
						// or 2, so both can be configured in the same frame without overwriting
						// each other's values.
						int usedMatIndex = previous360.auto360 == MathUV360.cubemap ? 3 : 1;
						modelMedia3D.groupArray[0].materialIndex = usedMatIndex;
						MdlMaterial usedMaterial = core.modelMedia3D.materialArray[usedMatIndex];
						usedMaterial.materialAlpha = 1.00f - transAlpha;

						if (usedMaterial.backgroundType == MathUV360.flat360) {
							// With no known texture size, both values fall back to 2/π.
							if ((previousItem.textureWidth == 0.00) || (previousItem.textureHeight == 0.00)) {
								usedMaterial.customValue = 2.00 / Math.PI;
								usedMaterial.customValue2 = 2.00 / Math.PI;
							} else {
								// customValue2 is the reciprocal of the height angle in radians,
								// and customValue scales it by height/width. Example: 90° gives
								// 1/(π/2) ≈ 0.637; with a 2000×1000 texture customValue is ≈
								// 0.318.
								usedMaterial.customValue2 = 1.00 / (previous360.heightAngle * MathUtils.kDegreesToRadian);
								usedMaterial.customValue = usedMaterial.customValue2 * previousItem.textureHeight / previousItem.textureWidth;	// If this makes magnification >100%, set to 100% and base angle off image width.
								// When clamped to kMin360, customValue2 is recomputed from the
								// width/height ratio, so customValue / customValue2 still equals
								// height / width.
								if (usedMaterial.customValue < kMin360) {
									usedMaterial.customValue = kMin360;
									usedMaterial.customValue2 = usedMaterial.customValue * previousItem.textureWidth / previousItem.textureHeight;
								}
							}
						} else if ((usedMaterial.backgroundType == MathUV360.unstitchedHorz) || (usedMaterial.backgroundType == MathUV360.unstitchedVert)) {
							usedMaterial.customValue = previous360.stitchingOverlap;
						} else if (usedMaterial.backgroundType == MathUV360.fisheye) {
							usedMaterial.customValue = previous360.fieldOfView;
							usedMaterial.customValue2 = previous360.sphereBounds;
						}

						// A larger chaseScale gives a smaller UV scale; for example, usable radius
						// 1.0 with chaseScale 2 gives 0.5.
						usedMaterial.uvMatrix.createScaleMatrix(theDoc.screenRadiusUsable.x / previous360.chaseScale, theDoc.screenRadiusUsable.y / previous360.chaseScale);
						// Rebuilt from identity every frame: flips become −1 scales, then Y, X and
						// Z rotations come from chaseAngles. Unlike the active item, this path
						// applies no defaultView or tempAngleZ.
						usedMaterial.backgroundMatrix.loadIdentity();
						usedMaterial.backgroundMatrix.scaleMatrix(previous360.flipHorz ? -1.00 : 1.00, previous360.flipVert ? -1.00 : 1.00);
						usedMaterial.backgroundMatrix.rotateMatrix(previous360.chaseAngles.y, 0.00, 1.00, 0.00);
						usedMaterial.backgroundMatrix.rotateMatrix(previous360.chaseAngles.x, 1.00, 0.00, 0.00);
						usedMaterial.backgroundMatrix.rotateMatrix(previous360.chaseAngles.z, 0.00, 0.00, 1.00);
						camera.push();
						camera.setScale(theDoc.screenRadiusFull.x, theDoc.screenRadiusFull.y, 1.0);
						modelMedia3D.render(renderEngine);
						camera.pop();
					} else {
						// For a 2D previous item, the item transform is applied and material 1 is
						// drawn at the complementary alpha 1 − transAlpha.
						camera.push();
						camera.setLoc(previousItem.onscreenCenter.x, previousItem.onscreenCenter.y, 0.00);
						camera.setAngle(previousItem.chaseAngle, 0.00, 0.00, 1.00);
						camera.setAngle(previousItem.chaseAngleY, 0.00, 1.00, 0.00);
						camera.setAngle(previousItem.chaseAngleX, 1.00, 0.00, 0.00);
						camera.setScale(previousItem.onscreenRadius.x, previousItem.onscreenRadius.y, 1.0);
						modelMedia2D.groupArray[0].materialIndex = 1;
						modelMedia2D.materialArray[1].materialAlpha = 1.00f - transAlpha;
						modelMedia2D.render(renderEngine);
						camera.pop();
					}
				}

				if (mediaIsRenderable && isViewing360()) {
					// 360 files display differently from the 2D version in that they
					// do not use a quad as a display mesh, but a sphere.
					// For this reason, a specific 360 display mesh is shared globally.
					// 360 files also do not use a per-item transform, as they are always full-screen.

					if (screenshotScale != 0.00) {
						// This scale is set without its own push, so it stays in effect for the
						// rest of the media branch, including the screenshot outline below, until
						// the outer pop.
						camera.setScale(screenshotScale, screenshotScale, 1.0);
					}

					// Active 360 media uses material 2 for cubemaps and 0 otherwise; material 4 is
					// reserved for the gridline pass further down.
					int usedMatIndex = active360.auto360 == MathUV360.cubemap ? 2 : 0;
					core.modelMedia3D.groupArray[0].materialIndex = usedMatIndex;
					MdlMaterial usedMaterial = core.modelMedia3D.materialArray[usedMatIndex];
					// transAlpha is 1 unless a cross-fade set it lower.
					usedMaterial.materialAlpha = transAlpha;

					// Update 360 camera.
					if (usedMaterial.backgroundType == MathUV360.flat360) {
						if ((activeItem.textureWidth == 0.00) || (activeItem.textureHeight == 0.00)) {
							usedMaterial.customValue = 2.00 / Math.PI;
							usedMaterial.customValue2 = 2.00 / Math.PI;
						} else {
							// Same height-angle and aspect derivation as for the previous item,
							// including the kMin360 clamp that keeps the height/width ratio.
							usedMaterial.customValue2 = 1.00 / (active360.heightAngle * MathUtils.kDegreesToRadian);
							usedMaterial.customValue = usedMaterial.customValue2 * activeItem.textureHeight / activeItem.textureWidth; // If this makes magnification >100%, set to 100% and base angle off image width.

							if (usedMaterial.customValue < kMin360) {
								usedMaterial.customValue = kMin360;
								usedMaterial.customValue2 = usedMaterial.customValue * activeItem.textureWidth / activeItem.textureHeight;
							}
						}
					} else if ((usedMaterial.backgroundType == MathUV360.unstitchedHorz) || (usedMaterial.backgroundType == MathUV360.unstitchedVert)) {
						usedMaterial.customValue = active360.stitchingOverlap;
					} else if (usedMaterial.backgroundType == MathUV360.fisheye) {
						usedMaterial.customValue = active360.fieldOfView;
						usedMaterial.customValue2 = active360.sphereBounds;
					}

					usedMaterial.uvMatrix.createScaleMatrix(theDoc.screenRadiusUsable.x / active360.chaseScale, theDoc.screenRadiusUsable.y / active360.chaseScale);
					usedMaterial.backgroundMatrix.loadIdentity();
					usedMaterial.backgroundMatrix.scaleMatrix(active360.flipHorz ? -1.00 : 1.00, active360.flipVert ? -1.00 : 1.00);
					// The active item starts from its defaultView rotation, and the chase rotation
					// is then applied on top.
					usedMaterial.backgroundMatrix.rotateMatrix(active360.defaultView);
					double angleBackupZ = active360.chaseAngles.z;
					active360.chaseAngles.z += active360.tempAngleZ;
					// createFromLatLong fills active360.rotation from the angles including the
					// gesture twist; that rotation is reused by the gridline pass and stays set
					// after the angle is restored.
					active360.rotation.createFromLatLong(active360.chaseAngles, true);
					active360.chaseAngles.z = angleBackupZ; // Restore state of chase angle, because temp angle (set by rotating gesture) should be drawn as overlay over the chase angle.
					usedMaterial.backgroundMatrix.rotateMatrix(active360.rotation);
					camera.push();
					camera.setScale(theDoc.screenRadiusFull.x, theDoc.screenRadiusFull.y, 1.0);
					core.modelMedia3D.render(renderEngine);
					// Gridlines are drawn as a second pass only when enabled and material 4 has
					// nonzero alpha. They copy the UV matrix and background style so the grid
					// follows the same projection, but their background matrix gets only the
					// rotation, without the flips or default view.
					MdlMaterial gridMat = core.modelMedia3D.materialArray[4];

					if (gridlines360 && (gridMat.materialAlpha != 0.0f)) {
						gridMat.backgroundMatrix.loadIdentity();
						gridMat.backgroundMatrix.rotateMatrix(active360.rotation);
						gridMat.uvMatrix.copyMatrix(usedMaterial.uvMatrix);
						gridMat.backgroundStyle = usedMaterial.backgroundStyle;
						gridMat.backgroundStyle2 = usedMaterial.backgroundStyle2;
						gridMat.backgroundStyleMix = usedMaterial.backgroundStyleMix;
						// The group index is left at 4 after this pass, and the next frame resets
						// it when choosing material 0 or 2.
						core.modelMedia3D.groupArray[0].materialIndex = 4;
						core.modelMedia3D.render(renderEngine);
					}

					camera.pop();

					if (screenshotTime != 0.0) {
						// During screenshot animation, display a smalll loading bar frame.

						double screenshotOutlineScale = theDoc.usableMinRadius * 0.01;
						double screenshotFlashDur = 0.75;
						// The outline fades in over 0.75 s and then stays opaque; for example,
						// screenshotTime 0.3 gives alpha 0.4.
						double outlineAlpha = screenshotTime < screenshotFlashDur ? screenshotTime / screenshotFlashDur : 1.0;
						float[] outlineColor = { 0.4f, 0.8f, 0.0f, (float)outlineAlpha };
						// The vertical bars sit one thickness inside the left and right edges. The
						// horizontal bars are shortened by two thicknesses so they meet the
						// vertical bars without overlapping at the corners.
						CmnRender2D.renderRect(renderEngine, -theDoc.screenRadiusFull.x + screenshotOutlineScale, 0.00, screenshotOutlineScale, theDoc.screenRadiusFull.y, outlineColor);
						CmnRender2D.renderRect(renderEngine, theDoc.screenRadiusFull.x - screenshotOutlineScale, 0.00, screenshotOutlineScale, theDoc.screenRadiusFull.y, outlineColor);
						CmnRender2D.renderRect(renderEngine, 0.00, -theDoc.screenRadiusFull.y + screenshotOutlineScale, theDoc.screenRadiusFull.x - screenshotOutlineScale * 2.00, screenshotOutlineScale, outlineColor);
						CmnRender2D.renderRect(renderEngine, 0.00, theDoc.screenRadiusFull.y - screenshotOutlineScale, theDoc.screenRadiusFull.x - screenshotOutlineScale * 2.00, screenshotOutlineScale, outlineColor);
					}
				} else if (mediaIsRenderable) {
					// Promo media uses material 2 of the 2D quad and normal media material 0; both
					// take the cross-fade alpha.
					int usedMatIndex = showingPromo ? 2 : 0;
					core.modelMedia2D.groupArray[0].materialIndex = usedMatIndex;
					core.modelMedia2D.materialArray[usedMatIndex].materialAlpha = transAlpha;
					camera.push();
					camera.setLoc(activeItem.onscreenCenter.x, activeItem.onscreenCenter.y, 0.00);
					camera.setAngle(activeItem.chaseAngle, 0.00, 0.00, 1.00);
					camera.setAngle(activeItem.chaseAngleY, 0.00, 1.00, 0.00);
					camera.setAngle(activeItem.chaseAngleX, 1.00, 0.00, 0.00);
					camera.setScale(activeItem.onscreenRadius.x, activeItem.onscreenRadius.y, 1.0);
					core.modelMedia2D.render(renderEngine);
					camera.pop();
				} else {
					// Reached only when media is not renderable yet; showMedia then keeps the
					// busy-spinner timer running.
					showMedia = true;
				}

				if (printPreviewOn) {
					// Turning the stencil off here leaves page borders, margins and handles
					// unclipped.
					renderEngine.setStencilMode(CoreRender.CoreStencil.disabled);
				}

				if (mediaIsRenderable && (sphericalTime != 0.00) && isViewing360()) {
					// A type360 of zero defers to the auto-detected auto360, so the fisheye intro
					// also shows for images detected as fisheye.
					if ((active360.type360 == MenuType360.Values.fisheye) || (((int)active360.type360 == 0) && (active360.auto360 == MathUV360.fisheye))) {
						// When switching view modes, fisheye image will shrink along with
						// photo size transition, and also fade in ring of blurry image outside
						// photo. Ring should always remain a constant width relative to the
						// screen.

						double sphericalOutRadiusClear = 0.30; // (30%) Screen fraction taken up by total volume of fisheye + ring.
						double sphericalOutRadiusVoid = 0.001; // Screen fraction taken up by clear photo.
						double sphericalOutRadiusInk = 0.005; // Screen fraction taken up by ink ring.
						double sphericalOutRadiusInk_2 = sphericalOutRadiusInk / 2.00;
						// The intro alpha follows sphericalTime but is capped at 1.
						float sphericalInk_Alpha = (float)(sphericalTime < 1.00 ? sphericalTime : 1.00);
						float[] sphericalInk_Void = { 0.00F, 1.00F, 0.00F, 1.00F * sphericalInk_Alpha };
						float[] sphericalInk_Color = { 0.00f, 0.00f, 1.00f, 1.00f * sphericalInk_Alpha };
						float[] sphericalInk_Blank = { 0.00f, 0.00f, 1.00f, 0.50f * sphericalInk_Alpha };

						double sphericalRatioX, sphericalRatioY;
						double sphericalRatioLengthX, sphericalRatioLengthY;

						// The shorter texture side gets a ratio below 1 and the longer side a
						// length above 1. Example: 2000×1000 gives ratioX 0.5, ratioY 1, lengthX
						// 1, lengthY 2.
						if (activeItem.textureWidth > activeItem.textureHeight) {
							sphericalRatioX = (double)activeItem.textureHeight / (double)activeItem.textureWidth;
							sphericalRatioY = 1.00;
							sphericalRatioLengthX = 1.00;
							sphericalRatioLengthY = (double)activeItem.textureWidth / (double)activeItem.textureHeight;
						} else {
							sphericalRatioX = 1.00;
							sphericalRatioY = (double)activeItem.textureWidth / (double)activeItem.textureHeight;
							sphericalRatioLengthX = (double)activeItem.textureHeight / (double)activeItem.textureWidth;
							sphericalRatioLengthY = 1.00;
						}

						double sphericalRatioDiagonal = Math.Sqrt(sphericalRatioLengthX * sphericalRatioLengthX + sphericalRatioLengthY * sphericalRatioLengthY);
						// The diagonal is blended in by sphereBounds. Continuing the example:
						// diagonal √5 ≈ 2.236, and with sphereBounds 0.5 the length is 1 + 1.236 ×
						// 0.5 ≈ 1.618.
						double sphericalRatioLength = 1.00 + (sphericalRatioDiagonal - 1.00) * active360.sphereBounds;

						double sphericalFinalScaleX = sphericalOutRadiusClear / sphericalRatioX;
						double sphericalFinalScaleY = sphericalOutRadiusClear / sphericalRatioY;
						// The round region uses the smaller of the two rectangle scales times the
						// length; in the example min(0.6, 0.3) × 1.618 ≈ 0.485.
						double sphericalFinalScale = (sphericalFinalScaleX < sphericalFinalScaleY ? sphericalFinalScaleX : sphericalFinalScaleY) * sphericalRatioLength;

						camera.push();
						camera.setScale(sphericalFinalScaleX, sphericalFinalScaleY, 1.00);
						core.modelMedia2D.materialArray[0].materialAlpha = (float)sphericalInk_Alpha;
						core.modelMedia2D.render(renderEngine);
						// Material 0 alpha is restored to 1 right after drawing, so the faded
						// intro alpha does not leak into later uses of the quad.
						core.modelMedia2D.materialArray[0].materialAlpha = 1.00f;
						camera.pop();

						renderEngine.setStencilMode(CoreRender.CoreStencil.reset);
						renderEngine.setStencilMode(CoreRender.CoreStencil.creation);
						renderEngine.setColorMode(false);
						// With colour writes off, the round region is only marked in the stencil.
						// renderOutside then lets the half-alpha fill darken the photo rectangle
						// everywhere except that region.
						CmnRender2D.renderRoundRect(renderEngine, 0.00, 0.00, sphericalFinalScale, sphericalFinalScale, 1.00, 1.00, sphericalOutRadiusVoid, sphericalInk_Void);
						renderEngine.setColorMode(true);
						renderEngine.setStencilMode(CoreRender.CoreStencil.renderOutside);
						CmnRender2D.renderRect(renderEngine, 0.00, 0.00, sphericalFinalScaleX, sphericalFinalScaleY, sphericalInk_Blank);
						renderEngine.setStencilMode(CoreRender.CoreStencil.disabled);
						// After the stencil is disabled, an ink frame is drawn just outside the
						// photo rectangle, centred half an ink width beyond its edge.
						CmnRender2D.renderRectFrame(renderEngine, 0.00, 0.00, sphericalFinalScaleX + sphericalOutRadiusInk_2, sphericalFinalScaleY + sphericalOutRadiusInk_2, sphericalOutRadiusInk_2, sphericalInk_Color);

						// The round frame is pushed outward by one ink width, and its thickness is
						// passed as a fraction of the enlarged radius (ink / scale).
						sphericalFinalScale += sphericalOutRadiusInk;
						CmnRender2D.renderRoundRectFrame(renderEngine, 0.00, 0.00, sphericalFinalScale, sphericalFinalScale, 1.00, 1.00, sphericalOutRadiusVoid, sphericalOutRadiusInk / sphericalFinalScale, sphericalInk_Void);
					}
				}

				if (printPreviewOn) {
					// Render outer border of page return it to working depth.

					double borderStandardizedX = 0.00;
					double borderStandardizedY = 0.00;
					double pageRadiusX = activePage.onscreenRadius.x;
					double pageRadiusY = activePage.onscreenRadius.y;
					CmnRender2D.renderRectFrameFeather(renderEngine, borderStandardizedX, borderStandardizedY, pageRadiusX + ringRadius, pageRadiusY + ringRadius, ringRadius, ringFeather, kColorFramePage);

					// Margins are converted from page units to screen units by the ratio to the
					// page's unit radius. Example: pageRadiusX 0.8, unitRadius.x 4.25, margin 0.25
					// gives 0.25 / 4.25 × 0.8 ≈ 0.047, so the left edge is at −0.753.
					double hardMarginL = borderStandardizedX - pageRadiusX + activePage.unitHardMarginL / activePage.unitRadius.x * pageRadiusX;
					double hardMarginR = borderStandardizedX + pageRadiusX - activePage.unitHardMarginR / activePage.unitRadius.x * pageRadiusX;
					double hardMarginB = borderStandardizedY - pageRadiusY + activePage.unitHardMarginB / activePage.unitRadius.y * pageRadiusY;
					double hardMarginT = borderStandardizedY + pageRadiusY - activePage.unitHardMarginT / activePage.unitRadius.y * pageRadiusY;
					// The hard-margin frame is centred between the computed edges, with
					// half-extents widened by ringRadius so the line sits just outside them.
					CmnRender2D.renderRectFrameFeather(renderEngine, (hardMarginR + hardMarginL) / 2.00, (hardMarginT + hardMarginB) / 2.00, (hardMarginR - hardMarginL) / 2.00 + ringRadius, (hardMarginT - hardMarginB) / 2.00 + ringRadius, ringRadius, ringFeather, kColorHardMargins);

					double borderMarginL = borderStandardizedX - pageRadiusX + activePage.unitMarginL / activePage.unitRadius.x * pageRadiusX;
					double borderMarginR = borderStandardizedX + pageRadiusX - activePage.unitMarginR / activePage.unitRadius.x * pageRadiusX;
					double borderMarginB = borderStandardizedY - pageRadiusY + activePage.unitMarginB / activePage.unitRadius.y * pageRadiusY;
					double borderMarginT = borderStandardizedY + pageRadiusY - activePage.unitMarginT / activePage.unitRadius.y * pageRadiusY;
					// Each margin is a thin bar spanning the page; the bar matching uiMargin is
					// drawn in kColorActive.
					CmnRender2D.renderRoundRect(renderEngine, borderMarginL, borderStandardizedY, ringRadius, pageRadiusY, ringFeather, ringFeather, ringFeather, uiMargin == AppCmds.ValuesFloat.marginL ? kColorActive : kColorMargins);
					CmnRender2D.renderRoundRect(renderEngine, borderMarginR, borderStandardizedY, ringRadius, pageRadiusY, ringFeather, ringFeather, ringFeather, uiMargin == AppCmds.ValuesFloat.marginR ? kColorActive : kColorMargins);
					CmnRender2D.renderRoundRect(renderEngine, borderStandardizedX, borderMarginB, pageRadiusX, ringRadius, ringFeather, ringFeather, ringFeather, uiMargin == AppCmds.ValuesFloat.marginB ? kColorActive : kColorMargins);
					CmnRender2D.renderRoundRect(renderEngine, borderStandardizedX, borderMarginT, pageRadiusX, ringRadius, ringFeather, ringFeather, ringFeather, uiMargin == AppCmds.ValuesFloat.marginT ? kColorActive : kColorMargins);

					if (editMargins) {
						// Render buttons for updating margins.

						MathVec2 tempDir = new MathVec2();

						// kMarginNodes and kMarginValues are read with the same index, so they
						// must stay in matching order; the node under the cursor is enlarged to
						// nodeTouchRadius.
						for (int a = 0; a < 8; a++) {
							double nodeRadius = (cursorNode == App.Doc.DocPage.kMarginNodes[a] ? nodeTouchRadius : nodeRenderRadius);
							// getNodeLoc writes the node position into tempDir, which is reused on
							// every pass of the loop.
							activePage.getNodeLoc(App.Doc.DocPage.kMarginNodes[a], tempDir, nodeRenderRadius, false);
							CmnRender2D.renderRoundRect(renderEngine, tempDir.x, tempDir.y, nodeRadius, nodeRadius, 0.5, 0.5, nodeFeather, (uiMargin == App.Doc.DocPage.kMarginValues[a] ? kColorActive : kColorMarginNode));
						}
					}
				}

				// Resize handles for the selected item only use location and Z angle, not the Y/X
				// tilt used when drawing the media itself.
				if (printPreviewOn && activeItem.selected && mediaIsRenderable) {
					camera.push();
					camera.setLoc(activeItem.onscreenCenter.x, activeItem.onscreenCenter.y, 0.00);
					camera.setAngle(activeItem.chaseAngle, 0.00, 0.00, 1.00);
					MathVec2 tempDir = new MathVec2();

					for (int a = 0; a < 8; a++) {
						double nodeRadius = cursorNode == App.Doc.DocItem.kNodeDirs[a] ? nodeTouchRadius : nodeRenderRadius;
						activeItem.getNodeLoc(App.Doc.DocItem.kNodeDirs[a], tempDir, nodeRenderRadius, false);
						CmnRender2D.renderRoundRect(renderEngine, tempDir.x, tempDir.y, nodeRadius, nodeRadius, 0.5, 0.5, nodeFeather, kColorItemNode);
					}

					camera.pop();
				}

				// Closes the page transform pushed at the start of the media branch.
				camera.pop();
			}

			if (mediaIsActive() && isViewing360() && hasFocus && !getUIMenuOpen()) {
				float overlayEffect;

				// If watching 360 is mode, then display by default 360 angle UI in the upper-left.
				// Fade out over 5 seconds. While dragging, always display in full.
				// If showing menu, then do not display at all.

				if ((touchProcess == AppCore.AppTouchProcess.move360) || (touchProcess == AppCore.AppTouchProcess.rotate360) || (touchProcess == AppCore.AppTouchProcess.trackCompass)) {
					overlayEffect = 1.00f;
				} else {
					// Outside drag gestures, the marker follows the shared UI fade level.
					overlayEffect = (float)getUIFadeLevel();
				}

				if (overlayEffect != 0.00f) {
					// The screenshot camera scale was popped with the media branch, so the marker
					// position and size are multiplied by screenshotScale here by hand.
					double markerX = -theDoc.screenRadiusUsable.x + theDoc.usableMinRadius * 0.15;
					double markerY = theDoc.screenRadiusUsable.y - theDoc.usableMinRadius * 0.30;
					double markerScale = theDoc.usableMinRadius * 0.09;

					if (screenshotScale != 0.00) {
						markerX *= screenshotScale;
						markerY *= screenshotScale;
						markerScale *= screenshotScale;
					}

					// The compass look needs both the trackCompass gesture and touchIsGood;
					// isCompassInt selects the colour variant from getColorUI.
					bool isCompass = touchProcess == AppCore.AppTouchProcess.trackCompass && touchIsGood;
					int isCompassInt = isCompass ? 1 : 0;
					// The feather is two pixels rescaled to the marker's size.
					double ringFeather = theDoc.pixelRadius.y * 2.00;
					ringFeather *= theDoc.usableMinRadius / markerScale;
					float[] drawColor;
					float savedAlpha;

					drawColor = App.UI.UI_Control.getColorUI(App.UI.UI_Control.UI_Colors.back, isCompassInt);
					// The alpha is saved and written back after drawing, so the array returned by
					// getColorUI is left as it was found.
					savedAlpha = drawColor[3];
					// The backing disc is faint (0.125) normally and stronger (0.5) while the
					// compass is tracking, scaled by the overlay fade.
					drawColor[3] *= overlayEffect * (isCompass ? 0.5f : 0.125f);
					CmnRender2D.renderRoundRect(renderEngine, markerX, markerY, markerScale, markerScale, 1.00, 1.00, ringFeather, drawColor);

					drawColor[3] = savedAlpha;
					drawColor = App.UI.UI_Control.getColorUI(App.UI.UI_Control.UI_Colors.fore, isCompassInt);
					savedAlpha = drawColor[3];
					drawColor[3] *= overlayEffect * (isCompass ? 1.00f : 0.75f) * 0.65f;
					CmnRender2D.renderRoundRectFrame(renderEngine, markerX, markerY, markerScale, markerScale, 1.00, 1.00, ringFeather, 0.00040625 * 10.00, drawColor);
					drawColor[3] = savedAlpha;

					// The outer push places and scales the marker. The inner push rotates model360
					// by the negated view angles, including the gesture twist, so the marker
					// counter-rotates against the view; the angle texts are drawn after the inner
					// pop so they stay upright.
					camera.push();
					camera.setLoc(markerX, markerY, 0.00);
					camera.setScale(theDoc.usableMinRadius * (screenshotScale != 0.00 ? screenshotScale * 0.05 : 0.05));
					camera.push();
					camera.setAngle(-active360.chaseAngles.z - active360.tempAngleZ, 0.00, 0.00, 1.00);
					camera.setAngle(-active360.chaseAngles.x, 1.00, 0.00, 0.00);
					camera.setAngle(-active360.chaseAngles.y, 0.00, 1.00, 0.00);
					model360.materialArray[0].materialAlpha = overlayEffect;
					model360.materialArray[1].materialAlpha = overlayEffect;
					model360.materialArray[2].materialAlpha = overlayEffect;
					model360.render(renderEngine);
					camera.pop();
					camera.setLoc(0.00, -2.75, 0.00);
					camera.setScale(0.85);
					textAngleX.render(renderEngine, overlayEffect);
					camera.setLoc(0.00, -1.00, 0.00);
					textAngleY.render(renderEngine, overlayEffect);
					camera.pop();
				}
			}

			// busyTime accumulates only while media is not renderable or a bitmap load, convert or
			// save is running; any other frame resets it to zero.
			if (showMedia || (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.loading) || (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.converting) || (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.saving)) {
				busyTime += renderEngine.elapsedTime;
			} else {
				busyTime = 0.00;
			}

			// The spinner appears only after 0.75 s of continuous busy time, so short waits show
			// nothing.
			if (busyTime > 0.75) {
				int usedMatIndex = 3;
				core.modelRect.groupArray[0].materialIndex = usedMatIndex;
				// Material 3 is forced opaque, and its diffuse colour is overwritten for each of
				// the two planes below.
				core.modelRect.materialArray[usedMatIndex].materialAlpha = 1.00f;

				camera.push();
				camera.setAngle(30.00, 1.00, 0.00, 0.00);
				camera.setAngle(15.00, 0.00, 0.00, 1.00);
				double finalScale = theDoc.usableMinRadius * 0.4;

				double finalAngle = -renderEngine.timingAngle(2.00, 180.00);

				for (int q = 0; q < 2; q++) {
					camera.push();

					// The XOR swaps which pose is drawn first as the angle crosses ±90°. With the
					// angle in [−90, 90), the darker plane draws first (q 0) and the lighter
					// second; outside that range the order flips.
					if ((q == 0) != ((finalAngle >= -90.00) && (finalAngle < +90.00))) {
						camera.setAngle(45.00, 0.00, 1.00, 0.00);
						camera.setAngle(finalAngle, 0.00, 0.00, 1.00);
						camera.setScale(finalScale);
						core.modelRect.materialArray[usedMatIndex].materialDiffuse[0] = 0.5f;
						core.modelRect.materialArray[usedMatIndex].materialDiffuse[1] = 0.55f;
						core.modelRect.materialArray[usedMatIndex].materialDiffuse[2] = 0.6f;
					} else {
						camera.setAngle(-45.00, 0.00, 1.00, 0.00);
						camera.setAngle(90.00, 1.00, 0.00, 0.00);
						camera.setAngle(finalAngle + 90.00, 0.00, 0.00, 1.00);
						camera.setScale(finalScale);
						core.modelRect.materialArray[usedMatIndex].materialDiffuse[0] = 0.3f;
						core.modelRect.materialArray[usedMatIndex].materialDiffuse[1] = 0.35f;
						core.modelRect.materialArray[usedMatIndex].materialDiffuse[2] = 0.4f;
					}

					core.modelRect.render(renderEngine);
					camera.pop();
				}

				camera.pop();
			}

			if (touchProcess == AppCore.AppTouchProcess.moveMargin) {
				// Drag reading of margin.

				double drawNumberScale = theDoc.usableMinRadius * 0.06;
				double drawNumberPadding = 0.0625;
				double calcValueRadiusX = textValue.getRadiusX();
				double calcValueRadiusY = textValue.getRadiusY();
				double calcUnitRadiusX = textUnit.getRadiusX();
				double calcUnitRadiusY = textUnit.getRadiusY();

				double calcNumberRadiusX = calcValueRadiusX + drawNumberPadding + calcUnitRadiusX;
				double calcNumberRadiusY = calcValueRadiusY + drawNumberPadding + calcUnitRadiusY;

				MathVec2 finalDir = new MathVec2();
				activePage.getNodeLoc(touchNode, finalDir, 0.000, true);
				double margin_margin = theDoc.pointRadius * 64.00;
				// Bits 4 or 8 of touchNode move the readout vertically and bits 1 or 2
				// horizontally; bit 32 picks the outward sign. The offset is 64 point radii plus
				// half the text size on that axis.
				bool drawNumberOutward = (touchNode & 32) != 0;

				if (((touchNode & 4) != 0) || ((touchNode & 8) != 0)) {
					finalDir.y += (margin_margin + calcNumberRadiusY * drawNumberScale) * (drawNumberOutward ? 1.00 : -1.00);
				}

				if (((touchNode & 1) != 0) || ((touchNode & 2) != 0)) {
					finalDir.x += (margin_margin + calcNumberRadiusX * drawNumberScale) * (drawNumberOutward ? 1.00 : -1.00);
				}

				camera.push();
				camera.setLoc(finalDir.x, finalDir.y, 0.00f);
				camera.setScale(drawNumberScale);

				// The offsets mirror the left-to-right case, so value and unit swap sides for
				// right-to-left locales.
				if (localizer.rightToLeft) {
					camera.setLoc(calcNumberRadiusX - calcValueRadiusX, 0.00f, 0.00f);
					textValue.render(renderEngine);
					camera.setLoc(calcNumberRadiusX * -2 + calcValueRadiusX + calcUnitRadiusX, 0.00f, 0.00f);
					textUnit.render(renderEngine);
				} else {
					camera.setLoc(-calcNumberRadiusX + calcValueRadiusX, 0.00f, 0.00f);
					textValue.render(renderEngine);
					camera.setLoc(calcNumberRadiusX * 2 - calcValueRadiusX - calcUnitRadiusX, 0.00f, 0.00f);
					textUnit.render(renderEngine);
				}

				camera.pop();
			}

			if ((touchProcess == AppCore.AppTouchProcess.rotateItem) || (touchProcess == AppCore.AppTouchProcess.rotatePage) || (touchProcess == AppCore.AppTouchProcess.rotate360)) {
				// Drag rotation.
				double drawElementScale = 0.01 * 4;

				camera.push();

				// Given the outer test, this centres the crosshair on the item when rotating an
				// item, or when rotating a 360 view with print preview on; otherwise it stays at
				// the screen origin.
				if ((touchProcess == AppCore.AppTouchProcess.rotateItem) || ((touchProcess != AppCore.AppTouchProcess.rotatePage) && printPreviewOn)) {
					MathVec2 finalDir = new MathVec2();
					activeItem.itemToScreen(MathVec2.zero, finalDir, true);
					camera.setLoc(finalDir.x, finalDir.y, 0.00f);
				}

				camera.setScale(0.01 * 4.0625);
				// Four dark copies are drawn offset around the centre, then one white copy on top,
				// giving an outlined marker. Material 1 is left white and is the group index
				// afterwards.
				modelRect.groupArray[0].materialIndex = 1;
				modelRect.materialArray[1].materialDiffuse[0] = 0.1f;
				modelRect.materialArray[1].materialDiffuse[1] = 0.1f;
				modelRect.materialArray[1].materialDiffuse[2] = 0.1f;
				camera.push();
				camera.setLoc(-drawElementScale, 0.00f, 0.00f);
				modelRect.render(renderEngine);
				camera.setLoc(drawElementScale + drawElementScale, 0.00f, 0.00f);
				modelRect.render(renderEngine);
				camera.setLoc(-drawElementScale, -drawElementScale, 0.00f);
				modelRect.render(renderEngine);
				camera.setLoc(0.00f, drawElementScale + drawElementScale, 0.00f);
				modelRect.render(renderEngine);
				camera.pop();
				modelRect.materialArray[1].materialDiffuse[0] = 1.00f;
				modelRect.materialArray[1].materialDiffuse[1] = 1.00f;
				modelRect.materialArray[1].materialDiffuse[2] = 1.00f;
				modelRect.render(renderEngine);
				camera.pop();
			}

			// Help dims everything drawn so far with the background colour at 0.925 alpha. The UI
			// and loading bar are drawn after it, so they stay visible.
			if (core.getHelp()) {
				camera.push();
				camera.setScale(theDoc.screenRadiusFull.x, theDoc.screenRadiusFull.y, 1.0);
				modelRect.materialArray[0].materialDiffuse[0] = App.Menus.MenuBGColor.kBackgroundColors[bgIdx][0];
				modelRect.materialArray[0].materialDiffuse[1] = App.Menus.MenuBGColor.kBackgroundColors[bgIdx][1];
				modelRect.materialArray[0].materialDiffuse[2] = App.Menus.MenuBGColor.kBackgroundColors[bgIdx][2];
				modelRect.materialArray[0].materialAlpha = 0.925f;
				modelRect.groupArray[0].materialIndex = 0;
				modelRect.render(renderEngine);
				camera.pop();
			}

			if (instancedUI) {
				if (uiMain.popupIsOpen) { // Render popup window on top of wait message.
					uiMessage.renderFrame(renderEngine);
					uiMain.renderFrame(renderEngine);
				} else {
					// Without a popup, the message is drawn after the main UI so it appears on
					// top.
					uiMain.renderFrame(renderEngine);

					uiMessage.renderFrame(renderEngine);
				}
			}

			if (isCreatingAnimation || (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.loading) || (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.converting) || (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.saving)) {
				// Roughly halfway through creating an animation, or during media loading, show loading bar.

				double loadingBarRadiusMax = theDoc.usableMinRadius * 0.5;
				double loadingBarRadiusY = theDoc.usableMinRadius * 0.035;
				double loadingBarPosX = 0.00;
				double loadingBarPosY = theDoc.usableMinRadius * -0.65;
				double loadingBarRadiusX;
				int loadingBarFrame;
				int loadingBarFrames;

				if (isCreatingAnimation) {
					// Animation progress comes from the active item's texture bitmap. A missing
					// texture or bitmap gives an empty bar, and frame −1 suppresses the frame
					// counter.
					MyTexture sourceTexture = CoreTextures.theTextures[activeItem.textureIndex].theTexture;

					if ((sourceTexture == null) || (sourceTexture.bitmapImage == null)) {
						loadingBarRadiusX = 0.00;
						loadingBarFrame = -1;
						loadingBarFrames = 0;
					} else {
						loadingBarRadiusX = sourceTexture.bitmapImage.getProgress();
						loadingBarFrame = sourceTexture.bitmapImage.getProgressFrame();
						loadingBarFrames = sourceTexture.bitmapImage.numFrames();
					}

				} else {
					// A cubemap source exported to anything other than flat360 reports progress
					// through saveCubemap, which gives no frame index.
					if ((saveSettings.exportSpecs.sourceSampler.uvType == Rendering.Mathe.MathUV360.cubemap) && (saveSettings.exportSpecs.destSampler.uvType != Rendering.Mathe.MathUV360.flat360)) {
						loadingBarRadiusX = saveCubemap.getProgress();
						loadingBarFrame = -1;
						loadingBarFrames = 1;
					} else {
						loadingBarRadiusX = saveBitmap.getProgress();
						loadingBarFrame = saveBitmap.getProgressFrame();
						loadingBarFrames = saveBitmap.numFrames();
					}
				}

				// Progress 0..1 is mapped between the bar's height and its maximum half-width, so
				// the fill is never narrower than its rounded ends. Example: usableMinRadius 1 and
				// progress 0.5 give 0.5 × 0.465 + 0.035 = 0.2675.
				loadingBarRadiusX = loadingBarRadiusX * (loadingBarRadiusMax - loadingBarRadiusY) + loadingBarRadiusY;
				double ringFeather = theDoc.pixelRadius.y * 2.00;
				ringFeather *= theDoc.usableMinRadius / loadingBarRadiusY;
				float[] loadingBarOutColor = { 0.00f, 0.00f, 0.00f, 0.7f };
				float[] loadingBarInColor = { 0.00f, 0.30f, 0.90f, 1.00f };
				float[] loadingBarFinColor = { 0.30f, 0.90f, 0.00f, 1.00f };
				float[] loadingBarStrikeColor = { 0.00f, 0.00f, 0.00f, 1.00f };

				CmnRender2D.renderRoundRect(renderEngine, loadingBarPosX, loadingBarPosY, loadingBarRadiusMax, loadingBarRadiusY, 1.00, 1.00, ringFeather, loadingBarOutColor);

				if (saveState != Rendering.Platform.MyBitmap.bitmapSaveState.loading) {
					// The fill is left-aligned by placing its centre one fill radius right of the
					// bar's left edge. It is skipped while loading, and is green while saving and
					// blue otherwise.
					CmnRender2D.renderRoundRect(renderEngine, loadingBarPosX - loadingBarRadiusMax + loadingBarRadiusX, loadingBarPosY, loadingBarRadiusX, loadingBarRadiusY, 1.00, 1.00, ringFeather, (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.saving) ? loadingBarFinColor : loadingBarInColor);
				}

				CmnRender2D.renderRoundRectFrame(renderEngine, loadingBarPosX, loadingBarPosY, loadingBarRadiusMax, loadingBarRadiusY, 1.00, 1.00, ringFeather, loadingBarRadiusY * 0.10, loadingBarStrikeColor);

				// Multi-frame progress shows a 1-based counter such as "3 / 10". Otherwise the
				// text names the save state, or is cleared with null.
				if ((loadingBarFrames > 1) && (loadingBarFrame >= 0)) {
					textProgress.setText((loadingBarFrame + 1).ToString() + " / " + loadingBarFrames.ToString());
				} else if (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.loading) {
					textProgress.setText(localizer.translate("Loading") + "...");
				} else if (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.converting) {
					textProgress.setText(localizer.translate("Converting") + "...");
				} else if (saveState == Rendering.Platform.MyBitmap.bitmapSaveState.saving) {
					textProgress.setText(localizer.translate("Saving") + "...");
				} else {
					textProgress.setText(null);
				}

				camera.push();
				camera.setLoc(loadingBarPosX, loadingBarPosY, 0.00);
				camera.setScale(loadingBarRadiusY * 1.25);
				textProgress.render(renderEngine);
				camera.pop();
			}

			if (displayFPS) {
				// FPS counter.

				double textFPSScale = theDoc.usableMinRadius * 0.05;
				camera.push();
				camera.setLoc(-theDoc.screenRadiusUsable.x + textFPSScale * (0.05 + textFPS.getRadiusX()), theDoc.screenRadiusUsable.y - textFPSScale * 0.65, 0.00f);
				camera.setLoc(theDoc.usableMinRadius * 0.5, 0.00f, 0.00f);
				camera.setScale(textFPSScale);
				textFPS.render(renderEngine);
				camera.pop();
			}

			if (focusTime != 0.00) {
				// Fade-in colored edge when focus is applied.

				double edgeRadius = theDoc.usableMinRadius * 0.01; // 1% 
				double flashDuration = 0.50; // Seconds for lightflash.
				// ratio runs from 0 to 1 over the 0.5 s flash and also drives the red channel of
				// the edge colour.
				double ratio = focusTime / flashDuration;
				// flashAlpha = (1 - r)²·r² peaks at r = 0.5 with 0.0625, and is 0 at the start and end
				// of the 0.5 s flash.
				double flashAlpha = (1.00 - ratio) * (1.00 - ratio) * (ratio * ratio);

				float[] edgeColor = { (float)ratio, 0x09, 0x00, (float)flashAlpha };
				// Same four-bar edge layout as the screenshot outline, but sized to the usable
				// screen radius instead of the full one.
				CmnRender2D.renderRect(renderEngine, -theDoc.screenRadiusUsable.x + edgeRadius, 0.00, edgeRadius, theDoc.screenRadiusUsable.y, edgeColor);
				CmnRender2D.renderRect(renderEngine, theDoc.screenRadiusUsable.x - edgeRadius, 0.00, edgeRadius, theDoc.screenRadiusUsable.y, edgeColor);
				CmnRender2D.renderRect(renderEngine, 0.00, -theDoc.screenRadiusUsable.y + edgeRadius, theDoc.screenRadiusUsable.x - edgeRadius * 2.00, edgeRadius, edgeColor);
				CmnRender2D.renderRect(renderEngine, 0.00, theDoc.screenRadiusUsable.y - edgeRadius, theDoc.screenRadiusUsable.x - edgeRadius * 2.00, edgeRadius, edgeColor);
			}
		}
	}
}
