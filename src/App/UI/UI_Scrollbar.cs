/*\
 * Scrolling controls! Put them in a scrolling UI class to make
 * it easier to configure, refresh, process, and render them.
\*/
using System;
using Rendering.Core;
using Rendering.Model;
using Rendering.Shapes;
using Tools.Common;

namespace App.UI {
	internal class UI_Scrollbar {

		public enum scrollbarParts {
			none = 0,
			thumb = 1,
			scrollUp = 2,
			scrollDown = 3,
			pageUp = 4,
			pageDown = 5,
		}

		// Find scrollbar parts:
		public double centerX;
		public double centerY;
		public double fullRadiusX;
		public double fullRadiusY;
		public double touchMargin;
		public bool isVertical;
		public bool disabled;
		public bool trackingTouch;
		public bool trackingIsGood;

		// Resources:
		private static bool classIsInitialized;
		private static bool classIsPrepared;
		private static MdlModel modelRect;

		// Range of motion and dimensions:
		private double scrollMin;
		private double scrollMax;
		private double scrollOffset;
		private double boundsMin;
		private double boundsMax;
		private double thumbLoc;
		private double thumbMin;
		private double thumbMax;
		private double thumbRadius;
		private double arrowRadius;
		private double pageUpRadius;
		private double pageDownRadius;

		// Touch tracking:
		private double startThumb;
		private double startLocX;
		private double startLocY;
		private int touchIndex;
		private scrollbarParts trackTouchItem;

		// Rendering optimization:
		private bool touched;
		private bool needsRefresh;

		// Constructors / Destructors
		public UI_Scrollbar(bool vertical) {
			classInit();
			this.centerX = 0.0;
			this.centerY = 0.0;
			this.fullRadiusX = 0.0;
			this.fullRadiusY = 0.0;
			this.touchMargin = 0.0;
			this.isVertical = vertical;
			this.scrollMin = 0.0;
			this.scrollMax = 0.0;
			this.scrollOffset = 0.0;
			this.boundsMin = 0.0;
			this.boundsMax = 0.0;
			this.thumbLoc = 0.0;
			this.thumbMin = 0.0;
			this.thumbMax = 0.0;
			this.thumbRadius = 0.0;
			this.arrowRadius = 0.0;
			this.pageUpRadius = 0.0;
			this.pageDownRadius = 0.0;
			this.startThumb = 0.0;
			this.startLocX = 0.0;
			this.startLocY = 0.0;
			this.touchIndex = -1;
			this.trackTouchItem = scrollbarParts.none;
			this.disabled = false;
			this.trackingTouch = false;
			this.trackingIsGood = false;
			this.touched = true;
			this.needsRefresh = false;
		}

		// Compute Scrollbar Dimensions.
		// Add this just before processing frame, rendering frame, or processing taps.
		private void computeDimensions() {
			// Layout is recomputed lazily; every setter that changes geometry or scroll state sets
			// touched, and each recompute asks for a redraw.
			if (!this.touched) {
				return;
			}
			this.touched = false;
			this.needsRefresh = true;
			// Arrow button:
			this.arrowRadius = (this.isVertical ? this.fullRadiusX : this.fullRadiusY) * 1.5;
			// Range bounds:
			this.boundsMin = (this.isVertical ? (this.centerY - this.fullRadiusY) : (this.centerX - this.fullRadiusX)) + (this.arrowRadius * 2.0);
			this.boundsMax = (this.isVertical ? (this.centerY + this.fullRadiusY) : (this.centerX + this.fullRadiusX)) - (this.arrowRadius * 2.0);
			// Preliminary thumb size:
			double scrollBounds = this.boundsMax - this.boundsMin;
			double scrollRange = this.scrollMax - this.scrollMin;
			// Thumb sizing treats the bar's full length along its axis as the visible span, so
			// viewDimens is that span plus the scrollable range and thumbRatio maps content units
			// to track units. Example: bounds 100, span 200, range 300 gives ratio 0.2 and radius
			// 20.
			double viewDimens = (this.isVertical ? this.fullRadiusY : this.fullRadiusX) * 2.0 + scrollRange;
			double thumbRatio = scrollBounds / viewDimens;
			// viewDimens minus scrollRange is just the visible span, so the thumb covers the
			// visible share of the track; with a zero range it fills the whole track.
			this.thumbRadius = (viewDimens - scrollRange) * thumbRatio / 2.0;
			double minThumbSize = this.isVertical ? this.fullRadiusX : this.fullRadiusY;
			// A thumb never shrinks below the bar's thickness, so it stays grabbable when the
			// range is huge; the overlap correction below may still shrink it when the track is
			// shorter than that.
			if (this.thumbRadius < minThumbSize) {
				this.thumbRadius = minThumbSize;
			}
			// Thumb location and bounds:
			double thumbPosition = scrollRange == 0.0 ? 0.0 : 1.0 - ((this.scrollOffset - this.scrollMin) / scrollRange);
			this.thumbMin = this.boundsMin + this.thumbRadius;
			this.thumbMax = this.boundsMax - this.thumbRadius;
			this.thumbLoc = ((this.thumbMax - this.thumbMin) * thumbPosition) + this.thumbMin;
			// Thumb size correction
			double overLap = (this.thumbLoc - this.thumbRadius) - this.boundsMin;
			if (overLap < 0.0) {
				this.thumbRadius += overLap / 2.0;
				this.thumbLoc -= overLap / 2.0;
			}
			overLap = (this.thumbLoc + this.thumbRadius) - this.boundsMax;
			if (overLap > 0.0) {
				this.thumbRadius -= overLap / 2.0;
				this.thumbLoc -= overLap / 2.0;
			}
			// Page button size adjustment:
			this.pageUpRadius = (this.boundsMax - (this.thumbLoc + this.thumbRadius)) / 2.0;
			this.pageDownRadius = (this.thumbLoc - this.thumbRadius - this.boundsMin) / 2.0;
		}

		// Class Initialization.
		// Call this once after engine initialization is complete.
		public static void classInit() {
			// Bail on duplicate calls:
			if (classIsInitialized) {
				return;
			}
			classIsInitialized = true;
			// Read models:
			modelRect = new MdlModel();
			// Material 0 is a plain colour for rectangles and material 1 carries the arrow
			// texture; renderRect and renderArrow switch the single group between them by index,
			// so this order must stay.
			int meshIndex = modelRect.addShape(new ShapeRect(1.0, 1.0, 1.0, false), 0, -1);
			int matIndex = modelRect.addNewMaterial();
			modelRect.groupArray[meshIndex].materialIndex = matIndex;
			MdlMaterial materialObj = modelRect.materialArray[matIndex];
			materialObj.suppressDepth = true;
			materialObj.culling = MdlMaterial.MdlCullType.noCull;

			matIndex = modelRect.addNewMaterial();
			materialObj = modelRect.materialArray[matIndex];
			materialObj.suppressDepth = true;
			materialObj.textureRepeat = false;
			materialObj.culling = MdlMaterial.MdlCullType.noCull;
			materialObj.setTexture(MdlMaterial.MdlMapType.diffuse, "[APP_DATA]\\ui", "arrow-45.png");

			modelRect.setReadyState();
		}

		//Class Startup.
		// Call this after class initialization, when the Window class is ready for the first time.
		public static bool classStartup() {
			// Can't prepare without class initialization:
			if (!classIsInitialized) {
				return false;
			}
			// Bail on duplicate calls:
			if (classIsPrepared) {
				return true;
			}
			classIsPrepared = true;
			// Prepare models for rendering:
			if (!CoreRender.prepareModelForRender(modelRect)) {
				classIsPrepared = false;
			}
			return classIsPrepared;
		}

		// Class Dispose.
		// Call this to release shared assets.
		public static void classDispose() {
			if (!classIsInitialized) {
				return;
			}
			// Shared model is released for all instances; classInit must run again before any
			// scrollbar renders.
			if (modelRect != null) {
				modelRect.dispose();
				modelRect = null;
			}
			classIsInitialized = false;
			classIsPrepared = false;
		}

		// Render rectangular shape with specified color and alpha.
		public static void renderRect(CoreRender renderEngine, double locX, double locY, double radiusX, double radiusY, float[] colorRGBA) {
			// Shared material is overwritten per call, so every rectangle is drawn immediately
			// with its own colour before the next call changes it.
			MdlMaterial materialObj = modelRect.materialArray[0];
			materialObj.materialDiffuse[0] = colorRGBA[0];
			materialObj.materialDiffuse[1] = colorRGBA[1];
			materialObj.materialDiffuse[2] = colorRGBA[2];
			materialObj.materialAlpha = colorRGBA[3];
			modelRect.groupArray[0].materialIndex = 0;
			// Send it to model renderer:
			CoreCamera camera = renderEngine.activeCamera;
			camera.push();
			// Set scale:
			camera.setLoc(locX, locY, 0.0);
			camera.setScale(radiusX, radiusY, 1.0);
			modelRect.render(renderEngine);
			// Restore matrix.
			camera.pop();
		}

		// Render arrow rectangular shape with specified angle and alpha.
		public static void renderArrow(CoreRender renderEngine, double direction, float alpha, bool isTracking) {
			// Set material:
			float[] arrowColorTint = UI_Control.getColorUI(UI_Control.UI_Colors.fore2, isTracking ? 1 : 0);
			MdlMaterial materialObj = modelRect.materialArray[1];
			materialObj.materialDiffuse[0] = arrowColorTint[0];
			materialObj.materialDiffuse[1] = arrowColorTint[1];
			materialObj.materialDiffuse[2] = arrowColorTint[2];
			materialObj.materialAlpha = arrowColorTint[3] * alpha;
			// Send it to model renderer:
			CoreCamera camera = renderEngine.activeCamera;
			camera.push();
			// Set scale & location:
			camera.setAngle(direction - 45.0, 0.0, 0.0, 1.0);
			camera.setLoc(-0.25, -0.25, 0.0);
			modelRect.groupArray[0].materialIndex = 1;
			modelRect.render(renderEngine);
			// Restore matrix.
			camera.pop();
		}


		// Dispose.
		// Call this to release this scrollbar's assets.
		public void dispose() {

		}

		// Set Scrollbar Bounds:
		// Use this to match scrollbar borders to the UI element its attached to.
		public void setBounds(double centerX, double centerY, double radiusX, double radiusY, double touchMargin) {
			// Unchanged bounds leave touched alone so an unchanged layout isn't recomputed each
			// frame.
			if (this.centerX == centerX && this.centerY == centerY && this.fullRadiusX == radiusX && this.fullRadiusY == radiusY && this.touchMargin == touchMargin) {
				return;
			}
			this.centerX = centerX;
			this.centerY = centerY;
			this.fullRadiusX = radiusX;
			this.fullRadiusY = radiusY;
			this.touchMargin = touchMargin;
			this.touched = true;
		}

		// Get Scroll Offset.
		// Reports scroll position added to Scroll Min property.
		public double getScrollOffset() {
			return this.scrollOffset;
		}

		// Set Scroll Offset.
		// Tracking areas will move to match new scroll offset.
		public void setScrollOffset(double scrollOffset) {
			if (this.scrollOffset != scrollOffset) {
				this.scrollOffset = scrollOffset;
				this.touched = true;
			}
		}

		// Set Scroll Min & Max Range.
		// Scrolling UI will flip around if range moves.
		// Scroll Offset will be added to Min to create absolute scrolling offset.
		// When the thumb is in the middle, absolute offset will equal (Max - Min) / 2.
		public void setScrollRange(double scrollMin, double scrollMax) {
			if (this.scrollMin != scrollMin || this.scrollMax != scrollMax) {
				this.scrollMin = scrollMin;
				this.scrollMax = scrollMax;
				this.touched = true;
			}
		}

		// Process Frame
		// Call this in the interface's process frame function to track any active touches.
		public scrollbarParts processFrame(CmnTouches touches) {
			// Refresh layout, if needed:
			computeDimensions();
			// Bail if we're not tracking anything:
			if (!this.trackingTouch || this.trackTouchItem == scrollbarParts.none) {
				return scrollbarParts.none;
			}
			// touchIndex is set on press and only read while trackingTouch is true, so it indexes
			// a live touch here.
			CmnTouch touch = touches.touches[this.touchIndex];
			double curTouchX = touch.appCurLocX;
			double curTouchY = touch.appCurLocY;
			bool touchChanged = false;
			bool wasGood = this.trackingIsGood;
			scrollbarParts pointPart = pointInScrollbar(touch.appCurLocX, touch.appCurLocY);
			// Increase touch capture area when draggning, if the drag is going good:
			if (this.trackTouchItem == scrollbarParts.thumb) {
				// A thumb drag only needs to stay within the enlarged capture area; when it
				// leaves, the thumb snaps back to where the drag started instead of stopping
				// tracking.
				this.trackingIsGood = pointPart != scrollbarParts.none;
				// Bail if the drag is going bad:
				if (!this.trackingIsGood) {
					touchChanged = true;
					curTouchX = this.startLocX;
					curTouchY = this.startLocY;
				}
			} else {
				// This control requires a tap event.
				// Bail if the drag moved off the control:
				this.trackingIsGood = pointPart == this.trackTouchItem;
			}
			if (wasGood != this.trackingIsGood) {
				this.needsRefresh = true;
			}
			// Bail if nothing is good:
			if (!this.trackingIsGood && !touchChanged) {
				return scrollbarParts.none;
			}
			// Process thumb tracking:
			if (this.trackTouchItem == scrollbarParts.thumb) {
				// Measure drag distance:
				double dragDist = this.startThumb + (this.isVertical ? (curTouchY - this.startLocY) : (curTouchX - this.startLocX));
				// Bounds check:
				if (dragDist < this.thumbMin) {
					dragDist = this.thumbMin;
				} else if (dragDist > this.thumbMax) {
					dragDist = this.thumbMax;
				}
				// Check for updates:
				double thumbDrag = dragDist - this.thumbLoc;
				// Tiny moves are ignored to avoid redraws from floating point jitter.
				if (thumbDrag > 0.00001 || thumbDrag < -0.00001) {
					// Move thumb to new location:
					this.thumbLoc = dragDist;
					// Get thumb location as a normal offset:
					double thumbPosition = 1.0 - ((this.thumbLoc - this.thumbMin) / (this.thumbMax - this.thumbMin));
					this.scrollOffset = ((this.scrollMax - this.scrollMin) * thumbPosition) + this.scrollMin;
					this.touched = true;
					// Recomputing right away keeps thumbLoc and the page areas consistent with the
					// new offset within this frame.
					computeDimensions();
				}
			}
			// Returns the tracked part every frame while it is held, so callers can repeat arrow
			// or page steps while pressed.
			return this.trackTouchItem;
		}

		// Process Tap Event: Press
		// Use this to process the first stage of a click.
		// Returns scrollbar part that was tapped.
		public scrollbarParts processTouchPress(CmnTouch theTouch) {
			if (this.disabled) {
				return scrollbarParts.none;
			}
			this.trackTouchItem = pointInScrollbar(theTouch.appCurLocX, theTouch.appCurLocY);
			if (this.trackTouchItem == scrollbarParts.none) {
				return this.trackTouchItem;
			}
			// Press state is only stored for a hit; a miss leaves any previous tracking untouched.
			this.startThumb = this.thumbLoc;
			this.startLocX = theTouch.appCurLocX;
			this.startLocY = theTouch.appCurLocY;
			this.touchIndex = theTouch.index;
			this.trackingTouch = true;
			this.trackingIsGood = true;
			this.needsRefresh = true;
			return this.trackTouchItem;
		}

		// Resolve Tap Event: Release
		// Call this whenever a touch is released anywhere in the app.
		// Processing multiple touches is also supported.
		public void processTouchRelease(CmnTouch theTouch) {
			// Releases from other touches are ignored so multitouch does not cancel an active
			// drag.
			if (!this.trackingTouch || theTouch.index != this.touchIndex) {
				return;
			}
			this.trackingTouch = false;
			this.trackingIsGood = false;
			this.trackTouchItem = scrollbarParts.none;
			this.needsRefresh = true;
		}

		// Refresh Needed?
		// Returns flag indicating if a refresh is needed due to processing a touch event.
		public bool refreshNeeded() {
			// Reading the flag clears it, so only one caller per frame should poll it.
			bool doRefresh = this.needsRefresh;
			this.needsRefresh = false;
			return doRefresh;
		}


		// Render Step:
		// Used internally to render the scrollbar to the game screen.
		public void renderFrame(CoreRender renderEngine, float alpha) {
			// Get drawing camera:
			CoreCamera camera = renderEngine.activeCamera;
			// Reduce alpha if disabled:
			if (this.disabled) {
				// A disabled bar is still drawn, at a third of the opacity; touches are rejected
				// on press.
				alpha *= 1.0f / 3.0f;
			}
			// Draw pages up area:
			bool isTouched = this.trackingTouch && this.trackingIsGood && this.trackTouchItem == scrollbarParts.pageUp;
			float[] rangeColorTint = UI_Control.getColorUI(UI_Control.UI_Colors.page, isTouched ? 1 : 0);
			if (this.isVertical) {
				UI_Control.renderRect(this.centerX, this.boundsMax - (this.pageUpRadius), this.fullRadiusX, this.pageUpRadius, rangeColorTint, alpha);
			} else {
				UI_Control.renderRect(this.boundsMax - (this.pageUpRadius), this.centerY, this.pageUpRadius, this.fullRadiusY, rangeColorTint, alpha);
			}
			// Draw pages down area:
			isTouched = this.trackingTouch && this.trackingIsGood && this.trackTouchItem == scrollbarParts.pageDown;
			rangeColorTint = UI_Control.getColorUI(UI_Control.UI_Colors.page, isTouched ? 1 : 0);
			if (this.isVertical) {
				UI_Control.renderRect(this.centerX, this.boundsMin + (this.pageDownRadius), this.fullRadiusX, this.pageDownRadius, rangeColorTint, alpha);
			} else {
				UI_Control.renderRect(this.boundsMin + (this.pageDownRadius), this.centerY, this.pageDownRadius, this.fullRadiusY, rangeColorTint, alpha);
			}
			// Draw up arrow area:
			isTouched = this.trackingTouch && this.trackingIsGood && this.trackTouchItem == scrollbarParts.scrollUp;
			rangeColorTint = UI_Control.getColorUI(UI_Control.UI_Colors.back2, isTouched ? 1 : 0);
			if (this.isVertical) {
				UI_Control.renderRect(this.centerX, this.boundsMax + this.arrowRadius, this.fullRadiusX, this.arrowRadius, rangeColorTint, alpha);
			} else {
				UI_Control.renderRect(this.boundsMax + this.arrowRadius, this.centerY, this.arrowRadius, this.fullRadiusY, rangeColorTint, alpha);
			}
			// Set location:
			camera.push();
			if (this.isVertical) {
				camera.setLoc(this.centerX, this.boundsMax + this.arrowRadius, 0.0);
				camera.setScale(this.fullRadiusX, this.arrowRadius, 1.0);
			} else {
				camera.setLoc(this.boundsMax + this.arrowRadius, this.centerY, 0.0);
				camera.setScale(this.arrowRadius, this.fullRadiusY, 1.0);
			}
			// Uniform 0.4 scale shrinks the arrow inside its button on top of the button scale.
			camera.setScale(0.4);
			renderArrow(renderEngine, this.isVertical ? 90.0 : 0.0, alpha, isTouched);
			camera.pop();
			// Draw down arrow:
			isTouched = this.trackingTouch && this.trackingIsGood && this.trackTouchItem == scrollbarParts.scrollDown;
			rangeColorTint = UI_Control.getColorUI(UI_Control.UI_Colors.back2, isTouched ? 1 : 0);
			if (this.isVertical) {
				UI_Control.renderRect(this.centerX, this.boundsMin - this.arrowRadius, this.fullRadiusX, this.arrowRadius, rangeColorTint, alpha);
			} else {
				UI_Control.renderRect(this.boundsMin - this.arrowRadius, this.centerY, this.arrowRadius, this.fullRadiusY, rangeColorTint, alpha);
			}
			// Set location:
			camera.push();
			if (this.isVertical) {
				camera.setLoc(this.centerX, this.boundsMin - this.arrowRadius, 0.0);
				camera.setScale(this.fullRadiusX, this.arrowRadius, 1.0);
			} else {
				camera.setLoc(this.boundsMin - this.arrowRadius, this.centerY, 0.0);
				camera.setScale(this.arrowRadius, this.fullRadiusY, 1.0);
			}
			camera.setScale(0.4);
			renderArrow(renderEngine, this.isVertical ? -90.0 : 180.0, alpha, isTouched);
			camera.pop();
			// Draw scroll thumb:
			isTouched = this.trackingTouch && this.trackingIsGood && this.trackTouchItem == scrollbarParts.thumb;
			rangeColorTint = UI_Control.getColorUI(UI_Control.UI_Colors.thumb, isTouched ? 1 : 0);
			if (this.isVertical) {
				UI_Control.renderRect(this.centerX, this.thumbLoc, this.fullRadiusX, this.thumbRadius, rangeColorTint, alpha);
			} else {
				UI_Control.renderRect(this.thumbLoc, this.centerY, this.thumbRadius, this.fullRadiusY, rangeColorTint, alpha);
			}
		}

		// Point in Scrollbar.
		// Used to find where a point lies within a scrollbar element, or "none" if nowhere.
		public scrollbarParts pointInScrollbar(double pointX, double pointY) {
			// Refresh layout, if needed:
			computeDimensions();
			// Horizontal or vertical check:
			if (this.isVertical) {
				// First, increase touch area if tracking a touch wthin this scrollbar:
				double touchIncrease = this.trackingTouch && this.trackTouchItem == scrollbarParts.thumb ? this.fullRadiusX * 8.0 : this.touchMargin;
				// Total interface bounds and range:
				if (pointX < this.centerX - this.fullRadiusX - touchIncrease || pointX > this.centerX + this.fullRadiusX + touchIncrease) {
					return scrollbarParts.none;
				}
				// Scroll Range Area:
				if (pointY > this.thumbLoc - this.thumbRadius && pointY < this.thumbLoc + this.thumbRadius) {
					return scrollbarParts.thumb;
				}
				// Scroll Up Arrow:
				if (pointY > this.boundsMax && pointY < this.boundsMax + (this.arrowRadius * 2.0) + touchIncrease) {
					return scrollbarParts.scrollUp;
				}
				// Scroll Down Arrow:
				if (pointY > this.boundsMin - (this.arrowRadius * 2.0) - touchIncrease && pointY < this.boundsMin) {
					return scrollbarParts.scrollDown;
				}
				// Page Up:
				double pageSize = ((this.boundsMax - (this.thumbLoc + this.thumbRadius)) / 2.0);
				if (pointY > this.boundsMax - (pageSize * 2.0) && pointY < this.boundsMax) {
					return scrollbarParts.pageUp;
				}
				// Page Down:
				pageSize = ((this.thumbLoc - this.thumbRadius - this.boundsMin) / 2.0);
				if (pointY > this.boundsMin && pointY < this.boundsMin + (pageSize * 2.0)) {
					return scrollbarParts.pageDown;
				}
			} else {
				// First, increase touch area if tracking a touch wthin this scrollbar:
				double touchIncrease = this.trackingTouch && this.trackTouchItem == scrollbarParts.thumb ? this.fullRadiusY * 8.0 : this.touchMargin;
				// Total interface bounds and range:
				if (pointY < this.centerY - this.fullRadiusY - touchIncrease || pointY > this.centerY + this.fullRadiusY + touchIncrease) {
					return scrollbarParts.none;
				}
				// Scroll Range Area:
				if (pointX > this.thumbLoc - this.thumbRadius && pointX < this.thumbLoc + this.thumbRadius) {
					return scrollbarParts.thumb;
				}
				// Scroll Up Arrow:
				if (pointX > this.boundsMax && pointX < this.boundsMax + (this.arrowRadius * 2.0) + touchIncrease) {
					return scrollbarParts.scrollUp;
				}
				// Scroll Down Arrow:
				if (pointX > this.boundsMin - (this.arrowRadius * 2.0) - touchIncrease && pointX < this.boundsMin) {
					return scrollbarParts.scrollDown;
				}
				// Page Up:
				double pageSize = ((this.boundsMax - (this.thumbLoc + this.thumbRadius)) / 2.0);
				if (pointX > this.boundsMax - (pageSize * 2.0) && pointX < this.boundsMax) {
					return scrollbarParts.pageUp;
				}
				// Page Down:
				pageSize = ((this.thumbLoc - this.thumbRadius - this.boundsMin) / 2.0);
				if (pointX > this.boundsMin && pointX < this.boundsMin + (pageSize * 2.0)) {
					return scrollbarParts.pageDown;
				}
			}
			// No match:
			return scrollbarParts.none;
		}
	}
}
