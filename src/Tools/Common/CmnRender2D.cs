/*
 * Draws flat 2D primitives: solid rects, rect outlines, shader-rounded rects and frames, and soft
 * drop shadows. It builds four small unit-size models once and redraws them with per-call colour
 * and shader settings. classInit builds the models, classStartup hands each one to CoreRender for
 * preparation, and classDispose frees them and clears both flags so the cycle can run again. Each
 * model draw is wrapped in a push of the active camera, a move and scale to the target rect, and a
 * pop. The materials are shared static state, so each call overwrites the colour and shader values
 * the previous call left.
 */
using OpenTK.Graphics.OpenGL4;
using Rendering.Core;
using Rendering.Model;
using Rendering.Shapes;

namespace Tools.Common
{
	/// <summary>
	/// Static holder of the shared unit models. The render methods place and size a model by moving
	/// and scaling the active camera, not by changing vertices.
	/// </summary>
	internal static class CmnRender2D
	{
		//
		// Helpers and utilities.
		//
		static bool					classIsInitialized									=	false;
		/// <summary>
		/// classIsInitialized is set once the four models below exist. classIsPrepared is set only
		/// when the last classStartup call prepared all four for rendering.
		/// </summary>
		static bool					classIsPrepared										=	false;
		static MdlModel				modelRect											=	null;
		static MdlModel				modelRndRect										=	null;
		static MdlModel				modelRndRectFrame									=	null;
		static MdlModel				modelShadow											=	null;

		// Support

		public static void			classInit											()
		{
			// Repeated calls do nothing after the first, so renderRect can call this before every
			// draw at the cost of one flag test.
			if (classIsInitialized == true) {
				return;
			}
			// The flag is raised before the models are built, so a nested or repeated call during
			// construction returns at once.
			classIsInitialized								=	true;

			// Make the rect. Has a single rect-shape and a corresponding single material.

			MdlMaterial					rectMaterial;
			int							rectMaterialIndex;
			MdlGroup					rectGroup;
			int							rectGroupIndex;
			ShapeRect					rectShape;

			modelRect										=	new MdlModel();

			rectMaterialIndex								=	modelRect.addNewMaterial();
			rectMaterial									=	modelRect.materialArray[rectMaterialIndex];
			rectMaterial.culling							=	MdlMaterial.MdlCullType.noCull;
			rectMaterial.suppressDepth						=	true;

			rectShape										=	new ShapeRect(1.0, 1.0);

			// The group takes the shape's geometry and is then tied to the single material through
			// the returned group index.
			rectGroupIndex									=	modelRect.addShape(rectShape, 0, -1);

			rectGroup										=	modelRect.groupArray[rectGroupIndex];
			rectGroup.materialIndex							=	rectMaterialIndex;

			// We are now ready to use the single material of our new model.

			modelRect.setReadyState();

			//
			//
			//

			MdlMaterial					materialRndRect;
			int							materialRndRectIndex;
			MdlGroup					groupRndRect;
			int							groupRndRectIndex;
			ShapeRect					shapeRndRect;

			modelRndRect									=	new MdlModel();

			materialRndRectIndex							=	modelRndRect.addNewMaterial();
			materialRndRect									=	modelRndRect.materialArray[materialRndRectIndex];
			// The rounded shader draws the corner ellipses that renderRoundRect sizes through
			// material.shader.
			materialRndRect.shaderType						=	CoreShader.shaderRequest.rounded;
			materialRndRect.culling							=	MdlMaterial.MdlCullType.noCull;
			materialRndRect.suppressDepth					=	true;
			materialRndRect.textureRepeat					=	false;

			shapeRndRect									=	new ShapeRect(1.0, 1.0, 1.0);

			groupRndRectIndex								=	modelRndRect.addShape(shapeRndRect, 0, -1);

			groupRndRect									=	modelRndRect.groupArray[groupRndRectIndex];
			groupRndRect.materialIndex						=	materialRndRectIndex;

			// We are now ready to use the single material of our new model.

			modelRndRect.setReadyState();

			//
			//
			//

			MdlMaterial					materialRndRectFrame;
			int							materialRndRectFrameIndex;
			MdlGroup					groupRndRectFrame;
			int							groupRndRectFrameIndex;
			ShapeRect					shapeRndRectFrame;

			modelRndRectFrame								=	new MdlModel();

			materialRndRectFrameIndex						=	modelRndRectFrame.addNewMaterial();
			materialRndRectFrame							=	modelRndRectFrame.materialArray[materialRndRectFrameIndex];
			// The stroke variant of the rounded shader also takes strokeSize values, which
			// renderRoundRectFrame fills in.
			materialRndRectFrame.shaderType					=	CoreShader.shaderRequest.roundedStroke;
			materialRndRectFrame.culling					=	MdlMaterial.MdlCullType.noCull;
			materialRndRectFrame.suppressDepth				=	true;
			materialRndRectFrame.textureRepeat				=	false;

			shapeRndRectFrame								=	new ShapeRect(1.0, 1.0, 1.0);

			groupRndRectFrameIndex							=	modelRndRectFrame.addShape(shapeRndRectFrame, 0, -1);

			groupRndRectFrame								=	modelRndRectFrame.groupArray[groupRndRectFrameIndex];
			groupRndRectFrame.materialIndex					=	materialRndRectFrameIndex;

			// We are now ready to use the single material of our new model.

			modelRndRectFrame.setReadyState();

			//
			//
			//

			int							materialShadowIndex;
			MdlMaterial					materialShadowH;
			MdlMaterial					materialShadowR;

			modelShadow										=	new MdlModel();

			materialShadowIndex								=	modelShadow.addNewMaterial();
			materialShadowH									=	modelShadow.materialArray[materialShadowIndex];
			// Diffuse is black, so the fade textures only supply how much shadow is seen.
			// renderShadow sets the alpha per call.
			materialShadowH.materialDiffuse[0]				=	0.0f;
			materialShadowH.materialDiffuse[1]				=	0.0f;
			materialShadowH.materialDiffuse[2]				=	0.0f;
			materialShadowH.culling							=	MdlMaterial.MdlCullType.noCull;
			materialShadowH.suppressDepth					=	true;
			materialShadowH.textureRepeat					=	false;
			materialShadowH.setTexture(MdlMaterial.MdlMapType.diffuse, @"[APP_DATA]\ui", "fade-edge.png");

			materialShadowIndex								=	modelShadow.addNewMaterial();
			materialShadowR									=	modelShadow.materialArray[materialShadowIndex];
			materialShadowR.materialDiffuse[0]				=	0.0f;
			materialShadowR.materialDiffuse[1]				=	0.0f;
			materialShadowR.materialDiffuse[2]				=	0.0f;
			materialShadowR.culling							=	MdlMaterial.MdlCullType.noCull;
			materialShadowR.suppressDepth					=	true;
			materialShadowR.textureRepeat					=	false;
			materialShadowR.setTexture(MdlMaterial.MdlMapType.diffuse, @"[APP_DATA]\ui", "fade-corner.png");

			// A single unit-sized rect is shared by the edge and corner pieces; the group's material
			// index is switched between the edge and the corner texture at render time.

			ShapeRect					shapeRect;
			int							groupIndex;
			MdlGroup					group;

			shapeRect										=	new ShapeRect(1.0, 1.0, 1.0, false);

			groupIndex										=	modelShadow.addShape(shapeRect, 0, -1);

			group											=	modelShadow.groupArray[groupIndex];
			// Starts on material 0, the edge fade. renderShadow switches this index to 1 for the
			// corners and back to 0 on its next call.
			group.materialIndex								=	0;

			modelShadow.setReadyState();

			return;
		}

		/// <summary>
		/// Returns false until classInit has built the models. Each model is still attempted when
		/// an earlier one fails, and any failure leaves classIsPrepared false, so the next call
		/// retries all four.
		/// </summary>
		public static bool			classStartup										()
		{
			// Once this returns true, it will always return true.

			if (classIsInitialized == false) {
				return (false);
			}
			if (classIsPrepared == true) {
				return (true);
			}
			classIsPrepared									=	true;

			if (CoreRender.prepareModelForRender(modelRect) == false) {
				classIsPrepared								=	false;
			}
			if (CoreRender.prepareModelForRender(modelRndRect) == false) {
				classIsPrepared								=	false;
			}
			if (CoreRender.prepareModelForRender(modelRndRectFrame) == false) {
				classIsPrepared								=	false;
			}
			if (CoreRender.prepareModelForRender(modelShadow) == false) {
				classIsPrepared								=	false;
			}

			return (classIsPrepared);
		}

		/// <summary>
		/// Disposes each model that exists and clears both flags, so a later classInit builds fresh
		/// models and classStartup must prepare them again.
		/// </summary>
		public static void			classDispose										()
		{
			if (classIsInitialized == false) {
				return;
			}

			if (modelRect != null) {
				modelRect.dispose();
				modelRect										=	null;
			}
			if (modelRndRect != null) {
				modelRndRect.dispose();
				modelRndRect									=	null;
			}
			if (modelRndRectFrame != null) {
				modelRndRectFrame.dispose();
				modelRndRectFrame								=	null;
			}
			if (modelShadow != null) {
				modelShadow.dispose();
				modelShadow										=	null;
			}

			classIsInitialized									=	false;
			classIsPrepared										=	false;

			return;
		}

		//
		//
		//

		public static void			renderRect											(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			float[]								colorRGB,
			float								alpha)
		{
			// Builds the models on first use. The methods that draw rounded rects and shadows do
			// not make this call, so the models must already exist when those run.
			classInit();

			MdlMaterial					material;
			CoreCamera					camera;

			// Make the material.

			material										=	modelRect.materialArray[modelRect.groupArray[0].materialIndex];

			// colorRGB must hold at least three entries. Only those three are read here, with the
			// alpha passed separately.
			material.materialDiffuse[0]						=	colorRGB[0];
			material.materialDiffuse[1]						=	colorRGB[1];
			material.materialDiffuse[2]						=	colorRGB[2];
			material.materialAlpha							=	alpha;

			camera											=	renderEngine.activeCamera;
			camera.push();
			camera.setLoc(centerX, centerY, 0.0);
			// The radius arguments are half-extents. For example, centre (50, 20) with radii (10,
			// 5) covers x 40..60 and y 15..25, assuming the unit rect is scaled about its centre.
			camera.setScale(radiusX, radiusY, 1.0);

			modelRect.render(renderEngine);

			camera.pop();
		}

		/// <summary>
		/// colorRGBA must hold four entries, and the fourth becomes the alpha.
		/// </summary>
		public static void			renderRect											(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			float[]								colorRGBA)
		{
			renderRect(renderEngine, centerX, centerY, radiusX, radiusY, colorRGBA, colorRGBA[3]);
		}

		/// <summary>
		/// Builds an outline from four solid bars of half-thickness strokeRadius. The side bars
		/// reach radiusY + strokeRadius vertically, so they cover the corners. The top and bottom
		/// bars stop at radiusX - strokeRadius, right where the side bars begin. For example,
		/// radiusX 50 and stroke 2 put the side bars over x 48..52 and the top bar's ends at ±48,
		/// so no area is drawn twice.
		/// </summary>
		public static void			renderRectFrame										(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			double								strokeRadius,
			float[]								colorRGBA)
		{
			renderRect(renderEngine, centerX - radiusX, centerY, strokeRadius, radiusY + strokeRadius, colorRGBA, colorRGBA[3]);
			renderRect(renderEngine, centerX + radiusX, centerY, strokeRadius, radiusY + strokeRadius, colorRGBA, colorRGBA[3]);
			renderRect(renderEngine, centerX, centerY - radiusY, radiusX - strokeRadius, strokeRadius, colorRGBA, colorRGBA[3]);
			renderRect(renderEngine, centerX, centerY + radiusY, radiusX - strokeRadius, strokeRadius, colorRGBA, colorRGBA[3]);
		}

		public static void			renderRoundRect										(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			double								cornerFactorL,
			double								cornerFactorR,
			double								featherFactor,
			float[]								colorRGBA)
		{
			MdlMaterial					material;
			CoreCamera					camera;

			// Uses materialArray[0] directly, which is the only material this model has.
			material										=	modelRndRect.materialArray[0];
			material.materialDiffuse[0]						=	colorRGBA[0];
			material.materialDiffuse[1]						=	colorRGBA[1];
			material.materialDiffuse[2]						=	colorRGBA[2];
			material.materialAlpha							=	colorRGBA[3];

			// Materials for rounded-rects have a shader, whose corner-ellipse sizes must be set.
			// The ellipse semi-radii are w.r.t. the un-stretched rectangle, so they must be trimmed
			// via the scaling factors.

			double						radius;

			// The smaller half-extent sets the corner size, so corners stay round whatever the
			// aspect ratio. For example, radii (100, 20) give radius 20, semiX 0.1 and semiY 0.5.
			// With cornerFactorL 1, the left corners get (0.1, 0.5), which is the same length on
			// both axes once the camera stretches x by 100 and y by 20.
			radius											=	(radiusX < radiusY) ? radiusX : radiusY;
			double						semiX				=	radius/(radiusX*2.0);
			double						semiY				=	radius/(radiusY*2.0);

			material.shader.cornerRadiusX1					=	(float) (semiX*cornerFactorL);
			material.shader.cornerRadiusY1					=	(float) (semiY*cornerFactorL);

			material.shader.cornerRadiusX2					=	(float) (semiX*cornerFactorR);
			material.shader.cornerRadiusY2					=	(float) (semiY*cornerFactorR);

			// Feathering is relative to the corner factor, and none without a corner.

			material.shader.featherSize1					=	(float) ((cornerFactorL == 0.0) ? 0.0 : (featherFactor/cornerFactorL));
			material.shader.featherSize2					=	(float) ((cornerFactorR == 0.0) ? 0.0 : (featherFactor/cornerFactorR));

			camera											=	renderEngine.activeCamera;
			camera.push();
			camera.setLoc(centerX, centerY, 0.0);
			camera.setScale(radiusX, radiusY, 1.0);

			modelRndRect.render(renderEngine);

			camera.pop();

			return;
		}

		/// <summary>
		/// Same corner and feather set-up as renderRoundRect, using the stroke material, plus
		/// stroke sizes scaled by the corner factor in the same way.
		/// </summary>
		public static void			renderRoundRectFrame								(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			double								cornerFactorL,
			double								cornerFactorR,
			double								featherFactor,
			double								frameSize,
			float[]								colorRGBA)
		{
			MdlMaterial					material;
			CoreCamera					camera;

			material										=	modelRndRectFrame.materialArray[0];
			material.materialDiffuse[0]						=	colorRGBA[0];
			material.materialDiffuse[1]						=	colorRGBA[1];
			material.materialDiffuse[2]						=	colorRGBA[2];
			material.materialAlpha							=	colorRGBA[3];

			// Materials for rounded-rects have a shader, whose corner-ellipse sizes must be set.
			// The ellipse semi-radii are w.r.t. the un-stretched rectangle, so they must be trimmed
			// via the scaling factors.

			double						radius;

			radius											=	(radiusX < radiusY) ? radiusX : radiusY;
			double						semiX				=	radius/(radiusX*2.0);
			double						semiY				=	radius/(radiusY*2.0);

			material.shader.cornerRadiusX1					=	(float) (semiX*cornerFactorL);
			material.shader.cornerRadiusY1					=	(float) (semiY*cornerFactorL);

			material.shader.cornerRadiusX2					=	(float) (semiX*cornerFactorR);
			material.shader.cornerRadiusY2					=	(float) (semiY*cornerFactorR);

			// Feathering is relative to the corner factor, and none without a corner.

			material.shader.featherSize1					=	(float) ((cornerFactorL == 0.0) ? 0.0 : (featherFactor/cornerFactorL));
			material.shader.featherSize2					=	(float) ((cornerFactorR == 0.0) ? 0.0 : (featherFactor/cornerFactorR));

			// Same for the stroke frame factor.

			material.shader.strokeSize1					=	(float) ((cornerFactorL == 0.0) ? 0.0 : (frameSize/cornerFactorL));
			material.shader.strokeSize2					=	(float) ((cornerFactorR == 0.0) ? 0.0 : (frameSize/cornerFactorR));

			camera											=	renderEngine.activeCamera;
			camera.push();
			camera.setLoc(centerX, centerY, 0.0);
			camera.setScale(radiusX, radiusY, 1.0);

			modelRndRectFrame.render(renderEngine);

			camera.pop();

			return;
		}

		/// <summary>
		/// Same four-bar layout and sizes as renderRectFrame, but each bar is a rounded rect. The
		/// corner factors equal featherFactor, so each featherSize is featherFactor/featherFactor =
		/// 1. With featherFactor 0, both the corners and the feather are zero and the bars draw
		/// square.
		/// </summary>
		public static void			renderRectFrameFeather								(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			double								strokeRadius,
			double								featherFactor,
			float[]								colorRGBA)
		{
			double						cornerFactorL, cornerFactorR;

			cornerFactorL									=	featherFactor;
			cornerFactorR									=	featherFactor;

			renderRoundRect(renderEngine, centerX - radiusX, centerY, strokeRadius, radiusY + strokeRadius, cornerFactorL, cornerFactorR, featherFactor, colorRGBA);
			renderRoundRect(renderEngine, centerX + radiusX, centerY, strokeRadius, radiusY + strokeRadius, cornerFactorL, cornerFactorR, featherFactor, colorRGBA);
			renderRoundRect(renderEngine, centerX, centerY - radiusY, radiusX - strokeRadius, strokeRadius, cornerFactorL, cornerFactorR, featherFactor, colorRGBA);
			renderRoundRect(renderEngine, centerX, centerY + radiusY, radiusX - strokeRadius, strokeRadius, cornerFactorL, cornerFactorR, featherFactor, colorRGBA);
		}

		/// <summary>
		/// Draws up to nine pieces. The inner end of each edge piece, its centre minus its scale,
		/// stays on the rect's border, and the offset moves only the outer end. For example,
		/// centerX 0, radiusX 50, fadeRadius 10 and offsetX 3 put the right edge's centre at 63
		/// with scale 13, covering 50..76. The left edge has centre -57 and scale 7, covering
		/// -64..-50. So the shadow reaches further on the right.
		/// </summary>
		public static void			renderShadow										(
			CoreRender							renderEngine,
			double								centerX,
			double								centerY,
			double								radiusX,
			double								radiusY,
			double								fadeRadius,
			double								offsetX,
			double								offsetY,
			double								opacity,
			bool								fillInterior)
		{
			CoreCamera					camera;

			camera											=	renderEngine.activeCamera;

			// The shadow is an optional central rect and eight perimeter rects: four sides, each
			// centered on an axis of the central rect (3, 6, 9 and 12 o'clock), and four corners.

			if (fillInterior == true) {
				// This reuses the solid-rect model, so its colour is overwritten here. Any later
				// renderRect sets its own colour again before drawing.
				modelRect.materialArray[0].materialDiffuse[0]	=	0.0f;
				modelRect.materialArray[0].materialDiffuse[1]	=	0.0f;
				modelRect.materialArray[0].materialDiffuse[2]	=	0.0f;
				modelRect.materialArray[0].materialAlpha		=	(float) opacity;
				modelRect.groupArray[0].materialIndex			=	0;

				camera.push();
				camera.setLoc(centerX, centerY, 0.0);
				camera.setScale(radiusX, radiusY, 1.0);
				modelRect.render(renderEngine);
				camera.pop();
			}

			// Sides use the edge-fade material.

			modelShadow.materialArray[0].materialAlpha		=	(float) opacity;
			modelShadow.groupArray[0].materialIndex			=	0;

			// Right-edge rect (3 o'clock).

			camera.push();
			// The right edge uses the unrotated texture. The other three edges reuse it, rotated
			// about z by -90, 180 and 90 degrees.
			camera.setLoc(centerX + radiusX + fadeRadius + offsetX, centerY, 0.0);
			camera.setScale(fadeRadius + offsetX, radiusY, 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Bottom-edge rect (6 o'clock).

			camera.push();
			camera.setLoc(centerX, centerY - radiusY - fadeRadius + offsetY, 0.0);
			camera.setScale(radiusX, fadeRadius - offsetY, 1.0);
			camera.setAngle(-90.0, 0.0, 0.0, 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Left-edge rect (9 o'clock).

			camera.push();
			camera.setLoc(centerX - radiusX - fadeRadius + offsetX, centerY, 0.0);
			camera.setScale(fadeRadius - offsetX, radiusY, 1.0);
			camera.setAngle(180.0, 0.0, 0.0, 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Top-edge rect (12 o'clock).

			camera.push();
			camera.setLoc(centerX, centerY + radiusY + fadeRadius + offsetY, 0.0);
			camera.setScale(radiusX, fadeRadius + offsetY, 1.0);
			camera.setAngle(90.0, 0.0, 0.0, 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Corners use the corner-fade material.

			modelShadow.materialArray[1].materialAlpha		=	(float) opacity;
			modelShadow.groupArray[0].materialIndex			=	1;

			// Lower-right corner rect (4:30 o'clock).

			camera.push();
			camera.setLoc(centerX + radiusX + fadeRadius + offsetX, centerY - radiusY - fadeRadius + offsetY, 0.0);
			// A negative scale mirrors the one corner rect. The upper-right corner uses positive x
			// and y, and the other corners flip x, y or both, so one corner texture serves all
			// four.
			camera.setScale(fadeRadius + offsetX, -(fadeRadius - offsetY), 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Lower-left corner rect (7:30 o'clock).

			camera.push();
			camera.setLoc(centerX - radiusX - fadeRadius + offsetX, centerY - radiusY - fadeRadius + offsetY, 0.0);
			camera.setScale(-(fadeRadius - offsetX), -(fadeRadius - offsetY), 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Upper-left corner rect (10:30 o'clock).

			camera.push();
			camera.setLoc(centerX - radiusX - fadeRadius + offsetX, centerY + radiusY + fadeRadius + offsetY, 0.0);
			camera.setScale(-(fadeRadius - offsetX), fadeRadius + offsetY, 1.0);
			modelShadow.render(renderEngine);
			camera.pop();

			// Upper-right corner rect (1:30 o'clock).

			camera.push();
			camera.setLoc(centerX + radiusX + fadeRadius + offsetX, centerY + radiusY + fadeRadius + offsetY, 0.0);
			camera.setScale(fadeRadius + offsetX, fadeRadius + offsetY, 1.0);
			modelShadow.render(renderEngine);
			camera.pop();
		}
	}
}
