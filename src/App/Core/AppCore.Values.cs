/*
 * Maps menu queries onto the app's live state and applies numeric control input back to it.
 * getValuei turns the current document, page, item, 360 view, playlist and export settings into
 * the integer index a menu shows as its selected entry, using -1 where no entry matches or the
 * menu has no single selection; getValueb reads the same index as a flag. setValuef writes a
 * slider, field or gesture value into the matching state. For zoom changes it rescales the page's
 * on-screen center by the same ratio. Several 360 branches mirror values into spec360 and persist
 * them through dataFile and prefsWrite, and every call ends by flagging the controls for refresh.
 */
using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Core;
using Rendering.Tools;
using Tools.Common;
using Tools.Platform;

using OpenTK;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Input;

using System;
using System.Windows.Forms;
using App.Menus;
using App.Doc;

namespace App.Core {
   //----------------------------------------------------------------------

   partial class AppCore {
      /// <summary>
      /// Returns the menu index for the requested setting; any case not handled below falls through
      /// to 0.
      /// </summary>
      public int getValuei(AppCmds.ValuesInt typei) {
         switch (typei) {
            case AppCmds.ValuesInt.numInstances: {
               return AppEntry.getNumApps();
            }
            // The first entry matching both language and region wins outright. Otherwise index
            // ends on the last entry matching the language alone. If no language matches, the last
            // "en" entry is used, or 0 when there is none.
            case AppCmds.ValuesInt.language: {
               int index = -1;
               int indexEnglish = 0;
               for (int i = 0; i < MenuLanguage.kNumValues; i++) {
                  if (localizer.targetLanguage.Equals(MenuLanguage.kLanguageCodes[i])) {
                     if (localizer.targetRegion.Equals(MenuLanguage.kLangRegionCodes[i])) {
                        return i;
                     }
                     else {
                        index = i;  // keep looking
                     }
                  }
                  if (MenuLanguage.kLanguageCodes[i].Equals("en")) {
                     indexEnglish = i;
                  }
               }
               return index < 0 ? indexEnglish : index;
            }
            // These menus have no single selected entry, so -1 marks nothing as chosen.
            case AppCmds.ValuesInt.options:
            case AppCmds.ValuesInt.settings: 
            case AppCmds.ValuesInt.saveOption: 
            case AppCmds.ValuesInt.animation: 
            case AppCmds.ValuesInt.printOption: {
               return -1;
            }
            case AppCmds.ValuesInt.orientation: {
               // 1 means landscape; portrait and the case with no print document both give 0.
               return printDoc == null ? 0 : printDoc.landscape ? 1 : 0;
            }
            case AppCmds.ValuesInt.pictureSize: {
               return MenuPictureSize.convertValueToInt(activeItem.getPictureSize());
            }
            case AppCmds.ValuesInt.units: {
               return MenuUnits.convertValueToInt(MenuUnits.convertUnitToValue(theDoc.unitDisplay));
            }
            // Margins are compared in display units rounded to three decimals, so a converted
            // value like 0.99999 still matches 1.0. A preset can only be selected when all four
            // sides agree; otherwise -1 shows a custom margin.
            case AppCmds.ValuesInt.margins: {
               double margin = MathUtils.roundDouble3(DocUnits.convert(activePage.unitMarginL, theDoc.unitStorage, theDoc.unitDisplay));
               double margin2 = MathUtils.roundDouble3(DocUnits.convert(activePage.unitMarginR, theDoc.unitStorage, theDoc.unitDisplay));
               double margin3 = MathUtils.roundDouble3(DocUnits.convert(activePage.unitMarginB, theDoc.unitStorage, theDoc.unitDisplay));
               double margin4 = MathUtils.roundDouble3(DocUnits.convert(activePage.unitMarginT, theDoc.unitStorage, theDoc.unitDisplay));
               if (margin != margin2 || margin != margin3 || margin != margin4) {
                  return -1;
               }
               // Searches the first ten margin presets, expressed in the current display unit, and
               // returns the first whose rounded value equals the shared margin.
               for (int i = 0; i < 10; i++) {
                  double value2 = MenuMargins.getValue(i, theDoc.unitDisplay);
                  if (margin == MathUtils.roundDouble3(value2)) {
                     return i;
                  }
               }
               return -1;
            }
            case AppCmds.ValuesInt.promo: {
               return promoIndex;
            }
            case AppCmds.ValuesInt.background: {
               return MenuBGColor.convertValueToInt(activeBackground);
            }
            case AppCmds.ValuesInt.playlistIndex: {
               // A pending selection takes precedence over the active one while it is set
               // (non-negative).
               return thePlaylist.pendingIndex < 0 ? thePlaylist.activeIndex : thePlaylist.pendingIndex;
            }
            case AppCmds.ValuesInt.playlistParent: {
               return thePlaylist.numParents - 1;
            }
            case AppCmds.ValuesInt.playlistChild: {
               return thePlaylist.childIndex;
            }
            case AppCmds.ValuesInt.slideshow: {
               return -1;
            }
            case AppCmds.ValuesInt.slideshowInterval: {
               return (int)slideshowInterval;
            }
            case AppCmds.ValuesInt.scaleModeDefault: {
               // The 360 view and the flat document keep separate default zoom settings, each with
               // its own index conversion.
               return isViewing360() ? MenuZoomDefault.convertValueToInt360(initialZoom360) : MenuZoomDefault.convertValueToInt(initialZoom);
            }
            case AppCmds.ValuesInt.scaleMode: {
               // Fit and fill are tested first, with a tolerance of 0.00001, because those scales
               // depend on window size. Fixed percentages follow, compared exactly. With no match,
               // numValues is passed on to the converter.
               double scale, distanceFit, distanceFill;
               if (isViewing360()) {
                  // In 360 view the scale is rounded to two decimals, and both distances are set
                  // to 1.0 so fit and fill can never be chosen there.
                  scale = MyString.roundDouble(active360.scale, 2);
                  distanceFit = 1.0f;
                  distanceFill = 1.0f;
               }
               else {
                  scale = theDoc.screenScale;
                  double scaleFitWindow = getDocScaleViaMode(MenuZoom.Values.fitInScreen);
                  double scaleFillWindow = getDocScaleViaMode(MenuZoom.Values.fillScreen);
                  // Example: screen scale 0.5 with a fit scale of 0.5 gives distanceFit 0, which
                  // selects fitInScreen ahead of scale50.
                  distanceFit = scale - scaleFitWindow;
                  distanceFill = scale - scaleFillWindow;
               }

               MenuZoom.Values value = MenuZoom.Values.numValues;
               if (distanceFit < 0.00001 && distanceFit > -0.00001) {
                  value = MenuZoom.Values.fitInScreen;
               }
               else if (distanceFill < 0.00001 && distanceFill > -0.00001) {
                  value = MenuZoom.Values.fillScreen;
               }
               else if (scale == 0.25f) {
                  value = MenuZoom.Values.scale25;
               }
               else if (scale == 0.50f) {
                  value = MenuZoom.Values.scale50;
               }
               else if (scale == 1.0f) {
                  value = MenuZoom.Values.scale100;
               }
               else if (scale == 2.0f) {
                  value = MenuZoom.Values.scale200;
               }
               else if (scale == 4.0f) {
                  value = MenuZoom.Values.scale400;
               }

               return MenuZoom.convertValueToInt(value);
            }
            case AppCmds.ValuesInt.rotation: {
               // The 360 roll is negated because setValuef stores 360 angles as -degrees. In print
               // preview the item's angle is shown; otherwise the page's angle is shown.
               double angle = (isViewing360() ? -active360.angles.z : (printPreviewOn ? activeItem.angle : activePage.angle));
               MenuRotation.Values value = MenuRotation.Values.numValues;
               // Only exact multiples of 90 map to an entry; any other angle leaves numValues.
               if (angle == 0f) {
                  value = MenuRotation.Values.normal;
               }
               else if (angle == 90f) {
                  value = MenuRotation.Values.counterClockwise90;
               }
               else if (angle == -90f) {
                  value = MenuRotation.Values.clockwise90;
               }
               else if (angle == 180f || angle == -180f) {
                  value = MenuRotation.Values.upsideDown;
               }
               return MenuRotation.convertValueToInt(value);
            }
            case AppCmds.ValuesInt.type360: {
               return MenuType360.convertValueToInt(active360.type360);
            }
            case AppCmds.ValuesInt.view360: {
               return MenuView360.convertValueToInt(active360.view360);
            }
            case AppCmds.ValuesInt.options360: {
               return -1;
            }
            case AppCmds.ValuesInt.viewDir360: {
               return -1;
            }
            case AppCmds.ValuesInt.moveMode360: {
               return MenuMoveMode360.convertValueToInt(moveMode360);
            }
            case AppCmds.ValuesInt.optionsMetadata: {
               return -1;
            }
            case AppCmds.ValuesInt.compression: {
               // Finds the position of the current TIFF compression in the compression table,
               // falling back to entry 0 when it is not listed.
               for (int i = 0; i<MyBitmapSave.kCompressionTIFF.Length; i++) {
                   if (saveSettings.compressionTIFF == MyBitmapSave.kCompressionTIFF[i]) {
                      return i;
                   }
               }
               return 0;
            }
            case AppCmds.ValuesInt.masterMute: {
               return renderEngine.audioMuted ? 1 : 0;
            }
            case AppCmds.ValuesInt.fullScreen: {
               return MySystem.fullScreenAction(0) ? 1 : 0;
            }
         }
         return 0;
      }
      /// <summary>
      /// Nonzero is true, so cases that return -1 also read as true.
      /// </summary>
      public bool getValueb(AppCmds.ValuesInt typeb) {
         return (0 != getValuei(typeb));
      }
      /// <summary>
      /// Applies a float from a control to the state named by typef. ps stays custom except in the
      /// margin branches, which capture the current picture size so it can be re-applied after the
      /// margin changes.
      /// </summary>
      public void setValuef(AppCmds.ValuesFloat typef, double valuef) {
         MenuPictureSize.Values ps = MenuPictureSize.Values.custom;
         if (typef == AppCmds.ValuesFloat.zoomScale) {
            if (isViewing360()) {
               active360.scale = valuef;
            }
            else {
               // The page center is multiplied by new/old scale so the view keeps its relative
               // position. Example: scale 1.0 to 2.0 moves center (10,5) to (20,10). When the old
               // scale is near zero, the division is skipped and the center is left unchanged.
               double oldScreenScale = theDoc.screenScale;
               // Negative input clamps to 0, and the scale is rounded to six decimals.
               theDoc.screenScale = MyString.roundDouble(valuef < 0f ? 0f : valuef, 6);
               if (oldScreenScale > 0.000001) {
                  activePage.onscreenCenter.x *= theDoc.screenScale / oldScreenScale;
                  activePage.onscreenCenter.y *= theDoc.screenScale / oldScreenScale;
               }
            }
            // Keeps the zoom indicator visible for 1.5 seconds; only this branch sets it.
            showZoomTime = 1.5f;
            needToSetWindowTitle = true;
         }
         else if (typef == AppCmds.ValuesFloat.zoomPercent) {
            if (isViewing360()) {
               active360.scale = valuef / 100f;
            }
            else {
               double oldScreenScale = theDoc.screenScale;
               // Percent becomes a scale factor, so 150 gives 1.5; a negative percent clamps to 0
               // before the division.
               theDoc.screenScale = MyString.roundDouble(valuef < 0f ? 0f : valuef / 100f, 6);
               if (oldScreenScale > 0.000001) {
                  activePage.onscreenCenter.x *= theDoc.screenScale / oldScreenScale;
                  activePage.onscreenCenter.y *= theDoc.screenScale / oldScreenScale;
               }
            }
            needToSetWindowTitle = true;
         }
         else if (typef == AppCmds.ValuesFloat.zoomSlider) {
            // The slider position indexes the zoom table; positions past the last entry are capped
            // at kZoomLevelMaxIndex.
            int zoomIndex = (int)valuef;
            if (isViewing360()) {
               active360.scale = kZoomLevel[zoomIndex > kZoomLevelMaxIndex ? kZoomLevelMaxIndex : zoomIndex];
            }
            else {
               double oldScreenScale = theDoc.screenScale;
               theDoc.screenScale = kZoomLevel[zoomIndex > kZoomLevelMaxIndex ? kZoomLevelMaxIndex : zoomIndex];
               if (oldScreenScale > 0.000001) {
                  activePage.onscreenCenter.x *= theDoc.screenScale / oldScreenScale;
                  activePage.onscreenCenter.y *= theDoc.screenScale / oldScreenScale;
               }
            }
            needToSetWindowTitle = true;
         }
         else if (typef == AppCmds.ValuesFloat.scaleSlider) {
            // Uses the separate kAnimScale table, and it applies to the flat document even while
            // viewing 360.
            int scaleIndex = (int)valuef;
            double oldScreenScale = theDoc.screenScale;
            theDoc.screenScale = kAnimScale[ scaleIndex > kAnimScaleMaxIndex ? kAnimScaleMaxIndex : scaleIndex];
            if (oldScreenScale > 0.000001) {
               activePage.onscreenCenter.x *= theDoc.screenScale / oldScreenScale;
               activePage.onscreenCenter.y *= theDoc.screenScale / oldScreenScale;
            }
            needToSetWindowTitle = true;
         }
         else if (typef == AppCmds.ValuesFloat.angleRatio) {
            // The ratio is scaled to degrees, so 0.5 gives 90. In 360 view it is stored negated,
            // matching the negation in getValuei.
            if (isViewing360()) {
               active360.angles.z = -valuef * 180f;
            }
            else {
               // Rotates the item when a touch gesture is rotating the item, or in print preview
               // unless the gesture is rotating the page; in all other cases the page rotates.
               if (touchProcess == AppTouchProcess.rotateItem || (touchProcess != AppTouchProcess.rotatePage && printPreviewOn)) {
                  activeItem.setAngle(valuef * 180f, true);
               }
               else {
                  activePage.setAngle(valuef * 180f, true);
               }
            }
         }
         else if (typef == AppCmds.ValuesFloat.angleDegrees) {
            if (isViewing360()) {
               active360.angles.z = -valuef;
            }
            else {
               if (touchProcess == AppTouchProcess.rotateItem || (touchProcess != AppTouchProcess.rotatePage  && printPreviewOn)) {
                  activeItem.setAngle(valuef, true);
               }
               else {
                  // Sets anchorChaseAngle before the page angle, unlike the ratio branch.
                  activePage.anchorChaseAngle = true;
                  activePage.setAngle(valuef, true);
               }
            }
         }
         else if (typef == AppCmds.ValuesFloat.heightAngle) {
            // Writes only on change and mirrors the value into spec360; unlike fieldOfView, it is
            // not persisted here.
            if (valuef != active360.heightAngle) {
               active360.heightAngle = valuef;
               spec360.heightAngle = active360.heightAngle;
            }
         }
         else if (typef == AppCmds.ValuesFloat.sphereBounds || typef == AppCmds.ValuesFloat.sphereBounds100) {
            // The percent variant divides by 100, so 50 gives bounds 0.5.
            double newSphereBounds = (typef == AppCmds.ValuesFloat.sphereBounds100 ? valuef / 100f : valuef);
            if (newSphereBounds != active360.sphereBounds) {
               // Bounds interpolate an overlap radius from half the texture's shorter side to half
               // its diagonal, and the field of view scales by the ratio of new to old radius.
               // Example: a 200x100 texture gives 50 and about 111.8. Moving bounds from 0 to 1
               // multiplies the field of view by about 2.236.
               double oldCornerRadius = 0.5 * (activeItem.textureWidth < activeItem.textureHeight ? activeItem.textureWidth : activeItem.textureHeight);
               double oldMaxCornerRadius = MathUtils.length(activeItem.textureWidth, activeItem.textureHeight) / 2f;
               double overlapArea = oldMaxCornerRadius - oldCornerRadius;
               double oldOverlapRadius = oldCornerRadius + overlapArea * active360.sphereBounds;
               double newOverlapRadius = oldCornerRadius + overlapArea * newSphereBounds;
               active360.fieldOfView *= newOverlapRadius / oldOverlapRadius;
               spec360.fieldOfView = active360.fieldOfView;
               dataFile.setSubValueFloat("fov", System.Math.Round(active360.fieldOfView, 6));

               active360.sphereBounds = newSphereBounds;
               spec360.sphereBounds = active360.sphereBounds;
               // The bounds are persisted as a percentage, while the field of view above is
               // rounded to six decimals.
               dataFile.setSubValueFloat("bounds", active360.sphereBounds * 100f);

               prefsWrite(false);
            }
            // Set even when the bounds are unchanged, so the icon reappears on every adjustment.
            sphericalTime = 1.5;   // show icon for the duration of seeing the zoom indicator
         }
         else if (typef == AppCmds.ValuesFloat.fieldOfView) {
            if (valuef != active360.fieldOfView) {
               active360.fieldOfView = valuef;
               spec360.fieldOfView = active360.fieldOfView;
               dataFile.setSubValueFloat("fov", active360.fieldOfView);
               prefsWrite(false);
            }
         }
         else if (typef == AppCmds.ValuesFloat.stitchingOverlap) {
            if (valuef != active360.stitchingOverlap) {
               active360.stitchingOverlap = valuef;
               spec360.stitchingOverlap = active360.stitchingOverlap;
               dataFile.setSubValueFloat("so", active360.stitchingOverlap);
               prefsWrite(false);
            }
         }
         else if (typef == AppCmds.ValuesFloat.quality) {
            saveSettings.qualityImage = (int)(valuef + 0.5f);
         }
         else if (typef == AppCmds.ValuesFloat.size360 || typef == AppCmds.ValuesFloat.size360Slider) {
            // Sets a square size first, then widens or narrows it for the projection. Example:
            // 2048 becomes 4096x2048 for equirectangular, 1024x2048 for vertical unstitched, and
            // 3072x2048 for the cubemap, using integer division.
            saveSize = (int)(valuef);
            if (typef == AppCmds.ValuesFloat.size360Slider) {
               saveSize = kSize360[ saveSize > kSize360MaxIndex ? kSize360MaxIndex : saveSize];
            }
            saveSettings.exportSpecs.destWidth = saveSize;
            saveSettings.exportSpecs.destHeight = saveSize;
            if (saveSettings.exportSpecs.destSampler.uvType == MathUV360.equirectangular || saveSettings.exportSpecs.destSampler.uvType == MathUV360.elliptical || saveSettings.exportSpecs.destSampler.uvType == MathUV360.unstitchedHorz) {
               saveSettings.exportSpecs.destWidth *= 2;
            }
            else if (saveSettings.exportSpecs.destSampler.uvType == MathUV360.unstitchedVert) {
               saveSettings.exportSpecs.destWidth /= 2;
            }
            else if (saveSettings.exportSpecs.destSampler.uvType == MathUV360.equiAngularCubemap) {
               saveSettings.exportSpecs.destWidth = saveSettings.exportSpecs.destHeight * 3 / 2;
            }
         }
         else if (typef == AppCmds.ValuesFloat.width360 || typef == AppCmds.ValuesFloat.width360Slider) {
            // The slider variant indexes kWidthHeight, capped at its last entry. Screenshot bounds
            // are recomputed after the width changes.
            saveWidth = (int)(valuef);
            if (typef == AppCmds.ValuesFloat.width360Slider) {
               saveWidth = kWidthHeight[saveWidth > kWidthHeightMaxIndex ? kWidthHeightMaxIndex : saveWidth];
            }
            saveSettings.exportSpecs.destWidth = saveWidth;
            needToSetControls = true; // in case of unit match
            setScreenshotBounds();
         }
         else if (typef == AppCmds.ValuesFloat.height360 || typef == AppCmds.ValuesFloat.height360Slider) {
            saveHeight = (int)(valuef);
            if (typef == AppCmds.ValuesFloat.height360Slider) {
               saveHeight = kWidthHeight[saveHeight > kWidthHeightMaxIndex ? kWidthHeightMaxIndex : saveHeight];
            }
            saveSettings.exportSpecs.destHeight = saveHeight;
            setScreenshotBounds();
         }
         else if (typef == AppCmds.ValuesFloat.delay || typef == AppCmds.ValuesFloat.delaySlider) {
            // The delay is in centiseconds. A paused animation changes only the current frame's
            // delay, in seconds. A running one spreads the delay evenly: 10 frames at 5 cs give a
            // 0.5 s duration, and frameDelay remembers the per-frame value.
            MyTexture texture = CoreTextures.getTexture(activeItem.textureIndex);
            int numFrames = (texture == null ? 0 : texture.animGetNumFrames());
            int frameCentiSeconds = (int)(valuef);
            if (typef == AppCmds.ValuesFloat.delaySlider) {
               frameCentiSeconds = kAnimDelay[frameCentiSeconds > kAnimDelayMaxIndex ? kAnimDelayMaxIndex : frameCentiSeconds];
            }
            if (texture != null && texture.animIsPaused()) {
               texture.animSetFrameDelay(texture.animGetCurFrame(), frameCentiSeconds / 100.0);
            }
            else if (numFrames != 0) {
               texture.animSetDuration(numFrames * frameCentiSeconds / 100.0);
               frameDelay = frameCentiSeconds;
            }
         }
         else if (typef == AppCmds.ValuesFloat.dpi) {
            // Pixels divided by dpi give inches, converted to storage units and halved into a
            // radius. Example: 300 px at 150 dpi is 2 inches, so the radius is 1 inch.
            double desiredItemWidth = DocUnits.convert(activeItem.textureWidth / valuef, DocUnits.DocUnit.inch, theDoc.unitStorage) / 2f;
            double desiredItemHeight = DocUnits.convert(activeItem.textureHeight / valuef, DocUnits.DocUnit.inch, theDoc.unitStorage) / 2f;
            MathVec2 itemCenterOld = new MathVec2();

            // The page origin is mapped through pageToItem into itemCenterOld, which setItemRadius
            // then receives together with the new radii.
            activeItem.pageToItem(MathVec2.zero, itemCenterOld, false);
            activeItem.setItemRadius(desiredItemWidth, desiredItemHeight, itemCenterOld);
            needsRefresh = true;
         }
         else if (typef == AppCmds.ValuesFloat.marginL) {
            ps = activeItem.getPictureSize();
            // Input arrives in display units and is stored in storage units; prefsWrite persists
            // each margin change.
            activePage.unitMarginL = DocUnits.convert(valuef, theDoc.unitDisplay, theDoc.unitStorage);
            prefsWrite(false);
         }
         else if (typef == AppCmds.ValuesFloat.marginR) {
            ps = activeItem.getPictureSize();
            activePage.unitMarginR = DocUnits.convert(valuef, theDoc.unitDisplay, theDoc.unitStorage);
            prefsWrite(false);
         }
         else if (typef == AppCmds.ValuesFloat.marginB) {
            ps = activeItem.getPictureSize();
            activePage.unitMarginB = DocUnits.convert(valuef, theDoc.unitDisplay, theDoc.unitStorage);
            prefsWrite(false);
         }
         else if (typef == AppCmds.ValuesFloat.marginT) {
            ps = activeItem.getPictureSize();
            activePage.unitMarginT = DocUnits.convert(valuef, theDoc.unitDisplay, theDoc.unitStorage);
            prefsWrite(false);
         }
         else if (typef == AppCmds.ValuesFloat.currentFrame) {
            MyTexture texture = CoreTextures.getTexture(activeItem.textureIndex);
            if (texture != null) {
               texture.animSetCurFrame((int)valuef);
            }
         }
         // Re-applies the picture size captured before a margin changed, now with the new margin
         // in place.
         if (ps != MenuPictureSize.Values.custom) {
            activeItem.setPictureSize(ps);
         }
         // Runs after every branch, including unmatched types and unchanged values.
         needToSetControls = true;
      }
   }
}
