/*
 * Carries the render state shared by drawing code: unit scale and clip planes, a frame clock with
 * clamped elapsed time and precomputed per-60th multipliers, display flags, and the active camera
 * and lighting. Drawing and GPU state calls are forwarded to the platform MyRender. Static members
 * ration model preparation per cycle. prepareModelBeginCycle sets a budget, prepareModelForRender
 * runs per model, and prepareModelEndCycle reports whether every model checked was settled. An
 * optional one120th companion is refreshed by update120th to the same state shifted back by 1/120
 * s.
 */
using System;

using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Model;

namespace Rendering.Core {
	public class CoreRender {
		// Remains null unless created
		public CoreRender one120th = null;
		public const double k120th = 1.0 / 120.0;

		// Environmental/Camera Parameters
		public double renderNearPlane;
		public double renderFarPlane;
		public double renderScale;
		/// <summary>
		/// Reciprocal of renderScale and its square; at 512 these are 1/512 and 1/262144, used by
		/// CoreLight.applyCamera.
		/// </summary>
		public double renderScaleLinear;
		public double renderScaleSquared;

		// Clock Parameters
		public double clockSpeed;
		public double currentTime;
		public double previousTime;
		public double clockTime;
		public double elapsedTime;
		/// <summary>
		/// Elapsed time in 60ths of a second.
		/// </summary>
		public double elapsed60ths;
		/// <summary>
		/// Each elapsedPowN is 0.N raised to elapsed60ths, so a per-60th multiplier can be applied
		/// for any frame length; a 1/30 s frame gives elapsedPow90 = 0.9² = 0.81.
		/// </summary>
		public double elapsedPow999;
		public double elapsedPow995;
		public double elapsedPow99;
		public double elapsedPow985;
		public double elapsedPow98;
		public double elapsedPow97;
		public double elapsedPow96;
		public double elapsedPow95;
		public double elapsedPow94;
		public double elapsedPow90;
		public double elapsedPow80;

		// General render flags
		public bool paused;
		public bool audioMuted;
		public bool hideHUD;
		public bool hideFrills;

		public CoreCamera activeCamera;
		public CoreLighting activeLights;
		// Single model prepared marker
		static int maxModelsPrepared;
		static int numModelsPrepared;
		static bool preparationIsComplete;

		public enum CoreRenderMode {
			normal, shadow, wireframe, wireframeAndFill
		}
		public enum CoreCycle {
			loop, loopNeg, pingPong, pingPongNeg
		}
		public enum CoreDepthTest {
			reset, resetNear,
			closerOrEqual, closer, furtherOrEqual, further, equal, notEqual, always, never, disabled
		}
		public enum CoreStencil {
			reset, resetFull,
			creation, removal, renderInside, renderOutside, disabled
		}

		public CoreRender(bool create120th) {
			renderNearPlane = 3.0;
			renderScale = 512;
			renderScaleLinear = 1.0 / renderScale;
			renderScaleSquared = renderScaleLinear * renderScaleLinear;
			// 512 × 72 = 36864.
			renderFarPlane = renderScale * 72.0;

			activeCamera = new CoreCamera();
			activeLights = new CoreLighting();
			clockSpeed = 1.0;
			clockTime = 0;
			currentTime = previousTime = 0.0;
			elapsedTime = elapsed60ths = 0.0;
			paused = false;
			audioMuted = false;
			hideHUD = false;
			hideFrills = false;

			if (create120th == true) {
				this.one120th = new CoreRender(false);
				// Starting from time 0 this gives the companion an elapsed and clock time of 1/120
				// s.
				this.one120th.setCurrentTime(k120th);
			} else {
				one120th = null;
			}

			setNearPlane(3);
		}

		/// <summary>
		/// Defaults to an unlimited preparation budget.
		/// </summary>
		public static void classInit() {
			maxModelsPrepared = int.MaxValue;
			numModelsPrepared = 0;
			preparationIsComplete = true;
			MyRender.classInit();
		}

		public static int getMaxTextureSize() {
			return MyRender.getMaxTextureSize();
		}

		public static void disposeModelBuffers(MdlModel theModel) {
			MyRender.disposeModelBuffers(theModel);
		}

		public static void prepareModelViaPlatform(MdlModel theModel) {
			MyRender.prepareModelViaPlatform(theModel);
		}

		public static void prepareModelBeginCycle(int maxModelsToPrepare) {
			maxModelsPrepared = maxModelsToPrepare;
			numModelsPrepared = 0;
			// Assumed complete until some model checked in this cycle is not settled.
			preparationIsComplete = true;
		}

		public static bool prepareModelEndCycle() {
			return preparationIsComplete;
		}

		/// <summary>
		/// A null model counts as unfinished. Only models in readyToPrepare are prepared, and only
		/// while the budget lasts. readyToRender and failed both count as settled and return true.
		/// With a budget of 2 and three models waiting, the third returns false and the cycle ends
		/// incomplete.
		/// </summary>
		public static bool prepareModelForRender(
			MdlModel theModel
		) {
			if (theModel == null) {
				preparationIsComplete = false;
				return false;
			}
			MdlModel.MdlState modelState = theModel.getState();
			if (modelState == MdlModel.MdlState.readyToPrepare && numModelsPrepared < maxModelsPrepared) {
				numModelsPrepared++;
				theModel.prepareForRender();
				modelState = theModel.getState();
			}
			if (modelState != MdlModel.MdlState.readyToRender &&
					modelState != MdlModel.MdlState.failed
			) {
				preparationIsComplete = false;
				return false;
			}
			return true;
		}

		public static bool prepareTextForRender(
			MdlText theText
		) {
			if (theText == null) {
				preparationIsComplete = false;
				return false;
			}
			// Text whose model isn't created yet is reported ready and leaves the cycle flag
			// alone.
			if (theText.modelCreated() == false) {
				return true;
			}
			return prepareModelForRender(theText.model);
		}

		public void dispose() {
			this.activeCamera = null;
			this.activeLights = null;
		}

		/// <summary>
		/// Needs a companion from constructing with true. Camera and lights are shared by
		/// reference, and the elapsed and multiplier fields are not copied.
		/// </summary>
		public void update120th() {
			this.one120th.activeCamera = this.activeCamera;
			this.one120th.activeLights = this.activeLights;
			this.one120th.currentTime = this.currentTime - k120th;
			this.one120th.previousTime = this.previousTime - k120th;
			this.one120th.clockTime = this.clockTime - k120th;
			this.one120th.paused = this.paused;
			this.one120th.audioMuted = this.audioMuted;
			this.one120th.hideHUD = this.hideHUD;
			this.one120th.hideFrills = this.hideFrills;
		}

		public void setCurrentTime(
			double theTime
		) {
			this.previousTime = this.currentTime;
			this.currentTime = theTime;
			this.elapsedTime = this.currentTime - this.previousTime;
			// A gap over 1 s counts as a single 60th; a gap between 0.4 and 1 s is clamped to 0.4.
			// The result is then scaled by clockSpeed, so a 0.5 s gap at speed 2 gives 0.8 s, or
			// 48 sixtieths.
			if (this.elapsedTime > 1.0) {
				this.elapsedTime = 1.0 / 60.0;
			} else if (this.elapsedTime > 0.4) {
				this.elapsedTime = 0.4;
			}
			this.elapsedTime *= this.clockSpeed;
			this.clockTime += this.elapsedTime;
			this.elapsed60ths = this.elapsedTime * 60.0;
			this.elapsedPow999 = Math.Pow (0.999, this.elapsed60ths);
			this.elapsedPow995 = Math.Pow (0.995, this.elapsed60ths);
			this.elapsedPow99 = Math.Pow (0.99, this.elapsed60ths);
			this.elapsedPow985 = Math.Pow (0.985, this.elapsed60ths);
			this.elapsedPow98 = Math.Pow (0.98, this.elapsed60ths);
			this.elapsedPow97 = Math.Pow (0.97, this.elapsed60ths);
			this.elapsedPow96 = Math.Pow (0.96, this.elapsed60ths);
			this.elapsedPow95 = Math.Pow (0.95, this.elapsed60ths);
			this.elapsedPow94 = Math.Pow (0.94, this.elapsed60ths);
			this.elapsedPow90 = Math.Pow (0.90, this.elapsed60ths);
			this.elapsedPow80 = Math.Pow (0.80, this.elapsed60ths);
		}

		public void setElapsedTime(
			double theTime,
			double elapsed
		) {
			// Backdates currentTime so the next step sees exactly this elapsed value, still
			// subject to the clamps.
			this.currentTime = theTime - elapsed;
			this.setCurrentTime (theTime);
		}

		/// <summary>
		/// Only the near plane comes from the argument; scale and far plane are always reset to 512
		/// and 36864.
		/// </summary>
		public void setNearPlane(
			double nearPlane
		) {
			this.renderNearPlane = nearPlane;
			this.renderScale = 512;
			this.renderScaleLinear = (1.0 / this.renderScale);
			this.renderScaleSquared = (this.renderScaleLinear * this.renderScaleLinear);
			this.renderFarPlane = this.renderScale * 72.0;
		}

		public void setViewPort(
			double[] viewPort
		) {
			// viewPort needs four values, passed in order to the camera.
			MyRender.setViewPort(viewPort);
			if (this.activeCamera != null) {
				this.activeCamera.setViewPort(
					viewPort[0], viewPort[1], viewPort[2], viewPort[3]
				);
			}
		}

		public void clearScreen(
			float[] colorRGBA,
			bool clearDepthAlso
		) {
			MyRender.clearScreen(colorRGBA, clearDepthAlso);
		}

		// Core (Platform-specific doco is contained in Platform.MyRender)
		public void setMirrorMode(
			bool enableMirrorMode, double translucence
		) {
			MyRender.setMirrorMode(enableMirrorMode, translucence);
		}

		public void setColorMode(
			bool enableColor
		) {
			MyRender.setColorMode(enableColor);
		}

		public void setDepthMode(
			bool enableDepth
		) {
			MyRender.setDepthMode(enableDepth);
		}

		public void setDepthTestMode(
			CoreDepthTest mode
		) {
			MyRender.setDepthTestMode(mode);
		}

		// Core (Platform-specific doco is contained in Platform.MyRender)
		public void setStencilMode(
			CoreStencil mode
		) {
			MyRender.setStencilMode(mode);
		}

		public void renderModel(
			MdlSkeleton skeleton,
			MdlModel theModel,
			CoreRenderMode renderMode
		) {
			MyRender.renderModel(this, skeleton, theModel, renderMode);
		}

		public void renderModel(
			MdlSkeleton skeleton,
			MdlModel theModel
		) {
			MyRender.renderModel(this, skeleton, theModel, CoreRenderMode.normal);
		}

		public void renderGroup(
			MdlSkeleton skeleton,
			MdlModel theModel,
			int groupIndex,
			CoreRenderMode renderMode
		) {
			MyRender.renderGroup(this, skeleton, theModel, groupIndex, renderMode);
		}

		public void renderGroup(
			MdlSkeleton skeleton,
			MdlModel theModel,
			int groupIndex
		) {
			MyRender.renderGroup(this, skeleton, theModel, groupIndex, CoreRenderMode.normal);
		}

		public void renderText(
			MdlSkeleton skeleton,
			MdlText theText
		) {
			MyRender.renderModel(this, skeleton, theText.model, CoreRenderMode.normal);
		}

		public double timingCycle(
			double duration, CoreCycle cycle
		) {
			double value;
			// IEEERemainder gives a result between -duration/2 and duration/2, so negatives are
			// shifted up by 1. With clockTime 7 and duration 4 the remainder is -1, giving -0.25
			// and then 0.75. That yields loop 0.75, loopNeg 0.5, pingPong 0.5 and pingPongNeg 0.
			value = Math.IEEERemainder (this.clockTime, duration) / duration;
			if (value < 0.0) {
				value++;
			}
			switch (cycle) {
				case CoreCycle.loop:
					return value;
				case CoreCycle.loopNeg:
					return value * 2 - 1;
				case CoreCycle.pingPong:
					value *= 2.0;
					if (value > 1.0) {
						value = 2.0 - value;
					}
					return value;
				case CoreCycle.pingPongNeg:
					value *= 4.0;
					if (value > 2.0) {
						value = 4.0 - value;
					}
					return value - 1.0;
			}
			return 0.0;
		}

		public double timingAngle(double duration) {
			// The remainder is centred on zero, so angles run from -180 to 180; clockTime 7 with
			// duration 4 gives -90.
			return Math.IEEERemainder (this.clockTime, duration) * (360.0 / duration);
		}

		/// <summary>
		/// The caller supplies 360 / duration precomputed.
		/// </summary>
		public double timingAngle(double duration, double threeSixtyDividedByDuration) {
			return Math.IEEERemainder (this.clockTime, duration) * threeSixtyDividedByDuration;
		}

	}
}
