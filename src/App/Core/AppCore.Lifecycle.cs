/*
 * Runs the shared and per-instance lifecycle of the core viewer class. classInit must run before
 * classStartup: it builds the localizer, loads media usage data from the TextData setting, and
 * builds the title text and a three-arrow axis model. classStartup then prepares render resources,
 * and classDispose releases everything and writes the media data back to that setting. On each
 * instance, mediaIsReady sets up the view for a newly loaded item from texture specs and per-file
 * stored values. setBounds rebuilds viewport and camera state, a lock-guarded queue passes file
 * changes between callers, and dispose tears instance resources down in order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Platform;
using Rendering.Shapes;
using Rendering.Tools;

using App.Doc;
using App.Arcade;
using App.Menus;
using App.UI;

using Tools.Common;
using Tools.Platform;

using Platform.Properties;

namespace App.Core
{
    partial class AppCore
    {
        // Class methods.
        // 
        public static void classSetLanguage(string languageCode, string regionCode)
        {
            // The text file is read only when there is no localizer yet or it reports no data set,
            // so later language changes reuse the text already loaded.
            if ((localizer == null) || (localizer.noDataSetYet == true))
            {
                // The localization table is the whole text of this file in the app data folder; it
                // is handed over as a MyString.
                MyFile dataFile = new MyFile(@"[APP_DATA]\local", "general.local.txt");
                dataFile.loadTextFromFile();

                MyString theText = new MyString();
                theText.theString = dataFile.fileText;
                // The file object is disposed once its text has been copied into theText, which is
                // what the localizer receives.
                dataFile.dispose();
                dataFile = null;

                // An existing localizer, such as the empty one classInit creates, is given the
                // data instead of being replaced, so references to it stay valid.
                if (localizer == null)
                    localizer = new CmnLocalize(theText);
                else
                    localizer.setDataFile(theText);

                theText = null;
            }

            // localizer is non-null at this point on every path: either it already existed or the
            // block above created it.
            localizer.setLanguage(languageCode, regionCode);
            
            // Each subsystem and every menu's static labels are switched here. A menu that is not
            // listed keeps the strings of the previous language.
            MdlText.classSetLanguage(languageCode, regionCode);
            CmnDateTime.classSetLanguage(languageCode, regionCode);

            DocUnits.classSetLanguage(languageCode, regionCode);

            MenuOptionsMeta.localize(localizer);
            MenuOptions360.localize(localizer);
            MenuViewDir360.localize(localizer);
            MenuMoveMode360.localize(localizer);
            MenuType360.localize(localizer);
            MenuView360.localize(localizer);
            MenuExport360.localize(localizer);
            MenuBGColor.localize(localizer);
            MenuOptions.localize(localizer);
            MenuSettings.localize(localizer);
            MenuPictureSize.localize(localizer);
            MenuPrint.localize(localizer);
            MenuRotation.localize(localizer);
            MenuZoom.localize(localizer);
            MenuZoomDefault.localize(localizer);
            MenuSlideshow.localize(localizer);
            MenuUnits.localize();

            App.UI.UI_TextBox.classSetLanguage(languageCode, regionCode);

            // The playlist's label for the top level is a translated string, so it must be reset
            // after every language change.
            AppPlaylist.setThisPC(localizer.translate("This PC"));
        }

        public static void classInit()
        {
            // The flag is set before any work, so a second call returns at once and the media data
            // is not loaded twice.
            if (classIsInitialized == true)
                return;

            classIsInitialized = true;

            // Makes sure a localizer object exists even if classSetLanguage has not run yet;
            // classSetLanguage later supplies its data through setDataFile.
            if (localizer == null)
                localizer = new CmnLocalize(null);

            // Setup media file usage data.
            //
            dataMedia = new ToolData();

            MyString theText = new MyString();
            // Media usage data lives in the TextData setting. It is parsed only when non-empty,
            // and classDispose writes it back with fileSave.
            theText.theString = Settings.Default.TextData;
            if (theText.getLength(false) != 0)
                dataMedia.fileLoad(theText);
            theText.dispose();

            // Mode 0 is used here after loading; classDispose calls mode 1 just before saving.
            optimizeFileSettings(0);

            // Setup static classes.
            //
            CmnRender2D.classInit();

            // Setup title text.
            //
            titleText1 = new GameText(0.05f, 0.9f, 0.05f, false, false);
            // The second title line is split into a leading part and the rest, so the leading part
            // can have its own lineRadius, scaled to 0.75 of its initial value below.
            titleText2a = new GameText(1.0f, 0.05f, 0.05f, false, false);
            titleText2b = new GameText(1.0f, 0.05f, 0.05f, false, false);

            titleText2a.lineRadius *= 0.75;

            titleText1.setText("ORION'S");
            titleText2a.setText("G");
            titleText2b.setText("ALLERY");

            // Specular colour of each title's first material is set to white, (1, 1, 1) in RGB.
            titleText1.modelText.materialArray[0].materialSpecular[0] = 1.0f;
            titleText1.modelText.materialArray[0].materialSpecular[1] = 1.0f;
            titleText1.modelText.materialArray[0].materialSpecular[2] = 1.0f;

            titleText2a.modelText.materialArray[0].materialSpecular[0] = 1.0f;
            titleText2a.modelText.materialArray[0].materialSpecular[1] = 1.0f;
            titleText2a.modelText.materialArray[0].materialSpecular[2] = 1.0f;

            titleText2b.modelText.materialArray[0].materialSpecular[0] = 1.0f;
            titleText2b.modelText.materialArray[0].materialSpecular[1] = 1.0f;
            titleText2b.modelText.materialArray[0].materialSpecular[2] = 1.0f;

            // Setup 360 model.
            //
            model360 = new MdlModel();

            for (int i = 0; i < 3; i++)
            {
                int matIndex = model360.addNewMaterial();
                MdlMaterial theMaterial = model360.materialArray[matIndex];

                theMaterial.materialDiffuse[0] = (i == 0) ? 1.0f : 0.0f;
                theMaterial.materialDiffuse[1] = (i == 1) ? 1.0f : 0.0f;
                theMaterial.materialDiffuse[2] = (i == 2) ? 1.0f : 0.0f;

                if (i == 2)
                {
                    theMaterial.materialDiffuse[0] = 0.1f;
                    theMaterial.materialDiffuse[1] = 0.2f;
                }

                // Ambient copies diffuse, so each arrow keeps its hue in unlit areas.
                theMaterial.materialAmbient[0] = theMaterial.materialDiffuse[0];
                theMaterial.materialAmbient[1] = theMaterial.materialDiffuse[1];
                theMaterial.materialAmbient[2] = theMaterial.materialDiffuse[2];

                theMaterial.materialSpecular[0] = 0.2f;
                theMaterial.materialSpecular[1] = 0.2f;
                theMaterial.materialSpecular[2] = 0.2f;

                theMaterial.materialShininess = 12.0f;

                ShapeCore.ShapeAxis axis;

                switch (i)
                {
                    case 0: axis = ShapeCore.ShapeAxis.x; break;
                    case 1: axis = ShapeCore.ShapeAxis.y; break;
                    default: axis = ShapeCore.ShapeAxis.z; break;
                }

                // The long thin cylinder with a round cap is the shaft. It is kept as shapeArrow
                // before shapeAxis is reused for the head.
                ShapeCylinder shapeAxis = new ShapeCylinder(axis, 2.0, 0.075, 8);
                shapeAxis.appendRoundCap(1.0, 6, false);

                ShapeCore shapeArrow = shapeAxis;

                // The head is a shorter, wider cylinder with caps, tapered, then moved 1.0 along
                // its own axis only. For i = 1 the offset is (0, 1, 0).
                shapeAxis = new ShapeCylinder(axis, 0.25, 0.2, 4, 8, false);
                shapeAxis.appendRoundCap(1.0, 4, true);
                shapeAxis.appendRoundCap(0.25, 4, false);
                shapeAxis.taperEnds(1.0, 0.5, true);
                shapeAxis.offset((i == 0) ? 1.0 : 0.0, (i == 1) ? 1.0 : 0.0, (i == 2) ? 1.0 : 0.0);

                // Merging the head into the shaft makes one shape per axis, so each arrow gets a
                // single group and material.
                shapeArrow.merge(shapeAxis, true);
                shapeAxis = null;

                // Turning the z arrow 180 degrees about y makes it point the opposite way along z.
                if (i == 2)
                    shapeArrow.rotate180(ShapeCore.ShapeAxis.y);

                // The group's material index is taken from the shape index. This pairs shape i
                // with material i only while both arrays grow in step from empty, as they do in
                // this loop.
                int shapeIndex = model360.addShape(shapeArrow, 0, -1);
                model360.groupArray[shapeIndex].materialIndex = shapeIndex;
            }

            // After this the model is complete and can be prepared for rendering in classStartup.
            model360.setReadyState();
        }

        /// <summary>
        /// Returns false until classInit has run. Once preparation succeeds, later calls return
        /// true without redoing it.
        /// </summary>
        public static bool classStartup()
        {
            if (classIsInitialized == false)
                return false;

            if (classIsPrepared == true)
                return true;

            bool success = true;

            // Both steps run even if the first fails. A failure leaves classIsPrepared false, so
            // the next call tries both again.
            if (CmnRender2D.classStartup() == false)
                success = false;

            if (CoreRender.prepareModelForRender(model360) == false)
                success = false;

            classIsPrepared = success;

            return classIsPrepared;
        }

        /// <summary>
        /// Resources are released in roughly the reverse order of classInit. Every field is
        /// null-checked, so a second call, or a call after a partial init, skips what is already
        /// gone.
        /// </summary>
        public static void classDispose()
        {
            if (localizer != null)
            {
                localizer. dispose();
                localizer = null;
            }

            App.UI.UI_Main.classDispose();
            App.UI.UI_Control.classDispose();
            App.UI.UI_Menu.classDispose();
            App.UI.UI_Scrollbar.classDispose();

            CmnRender2D.classDispose();

            if (titleText1 != null)
            {
                titleText1.dispose();
                titleText1 = null;
            }

            if (titleText2a != null)
            {
                titleText2a.dispose();
                titleText2a = null;
            }

            if (titleText2b != null)
            {
                titleText2b.dispose();
                titleText2b = null;
            }

            if (model360 != null)
            {
                model360.dispose();
                model360 = null;
            }

            if (dataMedia != null)
            {
                // Mode 1 runs before the media data is serialised, matching mode 0 after loading
                // in classInit.
                optimizeFileSettings(1);

                MyString theText = new MyString();
                // The serialised media data is built into theText between builderBegin and
                // builderEnd, then stored back into the TextData setting.
                theText.builderBegin();
                dataMedia.fileSave(theText);
                theText.builderEnd();

                Settings.Default.TextData = theText.theString;
                theText.dispose();

                dataMedia.dispose();
                dataMedia = null;
            }
        }

        public static void classProcessFrame()
        {

        }
        
        // Instanced methods.
        // 
        bool mediaIsReady() // Get here *once* for each media file load.
        {
            if (activeItem.textureIsReady(false) == true)
                return true;

            if (activeItem.textureIsReady(true) == false)
                return false;

            // Show user the error message.
            //
            textStatus.setText(activeItem.errorText);

            // Configure DPI for screen.
            //
            MySystem.fetchScreenDPI();

            // Screen DPI is fetched again for each item, so DocUnits conversions follow the
            // current screen.
            DocUnits.setScreenDPI(MySystem.screenDPIy);

            // Configure 360 settings.
            //
            active360.type360 = MenuType360.Values.auto;

            MyTexture currentTexture = CoreTextures.getTexture(activeItem.textureIndex);

            // spec360 is the baseline with sphereBounds zeroed. A texture's own spec360 replaces
            // it; otherwise per-file values are read with the current values as defaults.
            spec360.sphereBounds = 0.0;

            active360.copyFromSpecs3D(spec360, false);

            if ((currentTexture != null) && (currentTexture.spec360 != null))
            {
                active360.copyFromSpecs3D(currentTexture.spec360, false);
            }
            else
            {
                if (thePlaylist.activeIndex >= 0)
                {
                    // Bounds are stored as a percentage and read back as a fraction. A stored 25
                    // gives 0.25; with no stored value the default is the current value times 100,
                    // so it comes back unchanged.
                    active360.sphereBounds = (double)dataFile.getSubValueFloat("bounds", active360.sphereBounds * 100.0f) / 100.0;
                    active360.fieldOfView = dataFile.getSubValueFloat("fov", active360.fieldOfView);
                    active360.stitchingOverlap = dataFile.getSubValueFloat("so", active360.stitchingOverlap);
                }
            }

            // Get image metadata if not already extracted.
            //
            if (currentTexture != null)
            {
                // Metadata from a texture belongs to that texture, so exifDataCreatedHere stays
                // unchanged and dispose does not free it.
                exifData = currentTexture.exifData;
            }
            else if (thePlaylist.activeIndex >= 0)
            {
                if (activeItem.hasFailed() == true)
                {
                    // When the texture failed to load, metadata is read straight from the file.
                    // Any exception is ignored, leaving whatever exifData holds at that point.
                    string fullName = MyFile.getFullPath(thePlaylist.playlistPath, thePlaylist.fileNames[thePlaylist.activeIndex], true);

                    try
                    {
                        using (FileStream theStream = new FileStream(fullName, FileMode.Open, FileAccess.Read))
                        {
                            // Marks exifData as owned by this instance, so dispose frees it.
                            exifDataCreatedHere = true;
                            exifData = new MyExifData();
                            exifData.extractMetadata(theStream, true, true, true);
                        }
                    }

                    catch (Exception)
                    {
                    }
                }
            }

            // createMetadata runs after exifData has been chosen for this item.
            createMetadata();

            // Set default 360 type.
            //
            if ((thePlaylist.activeIndex >= 0) && (thePlaylist.isCubemap(thePlaylist.activeIndex, null) == true))
            {
                active360.auto360 = MathUV360.cubemap;

                // A type already set to cubemap is kept; any other type is reset to auto.
                if (active360.type360 != MenuType360.Values.cubemap)
                    active360.type360 = MenuType360.Values.auto;
            }
            else if ((currentTexture != null) && (currentTexture.animGetDuration() != 0.0))
            {
                active360.auto360 = MathUV360.flat360;
            }
            else
            {
                // With no texture object, the registered texture's type360 is used, or flat360
                // when there is no texture index.
                if (currentTexture == null)
                {
                    if (activeItem.textureIndex >= 0)
                        active360.auto360 = CoreTextures.theTextures[activeItem.textureIndex].type360;
                    else
                        active360.auto360 = MathUV360.flat360;
                }
                else
                {
                    // A spec uvType other than none, screen or flat360 is taken directly, except
                    // elliptical, which becomes flat360.
                    if ((currentTexture.spec360 != null) &&
                        (currentTexture.spec360.uvType != MathUV360.none) && (currentTexture.spec360.uvType != MathUV360.screen) && (currentTexture.spec360.uvType != MathUV360.flat360))
                    {
                        active360.auto360 = (currentTexture.spec360.uvType != MathUV360.elliptical) ? currentTexture.spec360.uvType : MathUV360.flat360;
                    }
                    else if (activeItem.textureIndex >= 0)
                    {
                        active360.auto360 = CoreTextures.theTextures[activeItem.textureIndex].type360;
                    }
                    else
                    {
                        active360.auto360 = MathUV360.flat360;
                    }
                }

                if (thePlaylist.activeIndex >= 0)
                {
                    // A stored type360 string overrides the type. An identifier that converts to a
                    // negative value is ignored.
                    String type360 = dataFile.getSubValueString("type360", null);

                    if (type360 != null)
                    {
                        int cvt360 = MenuType360.convertIdentifierToInt(type360);

                        if (cvt360 >= 0)
                            active360.type360 = MenuType360.convertIntToValue(cvt360);
                    }
                }

                // An explicit type equal to what auto would pick is turned back into auto. For
                // example, a stored fisheye on an image whose auto360 is already fisheye ends as
                // auto.
                if ((active360.type360 != MenuType360.Values.auto) &&
                    (active360.type360 == MenuType360.convertType360ToValue(active360.auto360)))
                {
                    active360.type360 = MenuType360.Values.auto;
                }

                // In this branch cubemap is never kept as an explicit type; only the cubemap
                // branch above can keep it.
                if (active360.type360 == MenuType360.Values.cubemap)
                    active360.type360 = MenuType360.Values.auto;
            }

            // Set 360 texture alignment.
            //
            active360.verticalTexture = (activeItem.textureHeight > activeItem.textureWidth);

            // Save sphere 360 settings.
            //
            if ((thePlaylist.activeIndex >= 0) && (isViewing360() == true))
            {
                if ((active360.type360 == MenuType360.Values.fisheye) || (active360.auto360 == MathUV360.fisheye))
                {
                    dataFile.setSubValueFloat("fov", active360.fieldOfView);
                    dataFile.setSubValueFloat("bounds", active360.sphereBounds * 100.0);
                }

                if ((active360.type360 == MenuType360.Values.unstitched) ||
                    (active360.auto360 == MathUV360.unstitchedHorz) || (active360.auto360 == MathUV360.unstitchedVert))
                {
                    dataFile.setSubValueFloat("so", active360.stitchingOverlap);
                }
            }

            // Sort out background types.
            //
            modelMedia3D.materialArray[0].backgroundType = active360.getType360(false);
            modelMedia3D.materialArray[1].backgroundType = previous360.getType360(false);

            modelMedia3D.materialArray[0].shader.setNullShader();
            modelMedia3D.materialArray[1].shader.setNullShader();

            // Reset angle upon item change.
            //
            if (printPreviewOn == false)
                activePage.setAngle(0.0, false);

            activeItem.setAngle(0.0, false);

            activeItem.setFlipHorz(false, false);
            activeItem.setFlipVert(false, false);

            active360.resetTransformations(true);

            // Get default forward view if present.
            //
            string forward = dataFile.getSubValueString("forward", null);

            if (forward != null)
                active360.defaultView.quatFromString(forward);

            // Set defaults of page and content size.
            //
            if (printPreviewOn == true)
            {
                activeItem.setPictureSize(MenuPictureSize.Values.fitInMargins);
            }
            else
            {
                activeItem.matchScreenDPI(true);
                activePage.setPageRadius(activeItem.unitRadius.x, activeItem.unitRadius.y, theDoc.unitStorage);
            }

            // Get print specifications.
            //
            if (printPreviewOn == true)
            {
                obtainPaperSpecs();
            }

            // Set default 2D and 360 zoom.
            //
            else
            {
                activePage.onscreenCenter.x = 0.0;
                activePage.onscreenCenter.y = 0.0;

                // The fill modes start from the fill-screen scale and all others from
                // fit-in-screen. The caps then limit it: a fit scale of 3.0 with fit_cap_200
                // becomes 2.0, and a fill scale of 1.5 with fill_cap_100 becomes 1.0.
                bool bigAsScreen = (initialZoom == MenuZoomDefault.Values.fillScreen) ||
                                   (initialZoom == MenuZoomDefault.Values.fill_cap_100) || (initialZoom == MenuZoomDefault.Values.fill_cap_200);

                theDoc.screenScale = getDocScaleViaMode(bigAsScreen ? MenuZoom.Values.fillScreen : MenuZoom.Values.fitInScreen);

                if ((theDoc.screenScale > 1.0) &&
                    ((initialZoom == MenuZoomDefault.Values.fit_cap_100) || (initialZoom == MenuZoomDefault.Values.fill_cap_100)))
                {
                    theDoc.screenScale = 1.0;
                }
                else if ((theDoc.screenScale > 2.0) &&
                         ((initialZoom == MenuZoomDefault.Values.fit_cap_200) || (initialZoom == MenuZoomDefault.Values.fill_cap_200)))
                {
                    theDoc.screenScale = 2.0;
                }

                // The chase scale and centre are set equal to the on-screen values, so both start
                // at the new item's settings.
                theDoc.chaseScale = theDoc.screenScale;

                activePage.chaseCenter.x = activePage.onscreenCenter.x;
                activePage.chaseCenter.y = activePage.onscreenCenter.y;

                // The default 360 zoom is looked up in kZoomScale360 by the index of
                // initialZoom360.
                int zoomIndex = MenuZoomDefault.convertValueToInt360(initialZoom360);

                active360.scale = MenuZoomDefault.kZoomScale360[zoomIndex];
                active360.chaseScale = active360.scale;
            }

            needsRefresh = true;
            needToSetControls = true;

            // A running slideshow restarts its timer at the full interval for the new item.
            if (slideshowOn == true)
                slideshowTime = slideshowInterval;

            // stillLoadingFrames is true only for a texture whose animation is still loading.
            if ((currentTexture != null) && (currentTexture.animIsStillLoading() == true))
                stillLoadingFrames = true;
            else
                stillLoadingFrames = false;

            needToSetWindowTitle = true;

            return true;
        }

        void obtainPaperSpecs()
        {
            // Printer margins come in hundredths of an inch and are converted to the document's
            // storage unit.
            activePage.unitHardMarginL = DocUnits.convert(printDoc.hardMarginL, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
            activePage.unitHardMarginR = DocUnits.convert(printDoc.hardMarginR, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
            activePage.unitHardMarginB = DocUnits.convert(printDoc.hardMarginB, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
            activePage.unitHardMarginT = DocUnits.convert(printDoc.hardMarginT, DocUnits.DocUnit.inch100th, theDoc.unitStorage);

            // The page radius is half the paper size. Paper of 850 x 1100 hundredths of an inch
            // gives a radius of 425 x 550.
            if (printPreviewOn == true)
                activePage.setPageRadius(printDoc.paperSizeX / 2.0, printDoc.paperSizeY / 2.0, DocUnits.DocUnit.inch100th);

            // The snapshot gets the same margins, and in print preview the same radius, so it
            // matches the page.
            if (activePage.snapshot != null)
            {
                if (printPreviewOn == true)
                {
                    activePage.snapshot.unitRadius.x = activePage.unitRadius.x;
                    activePage.snapshot.unitRadius.y = activePage.unitRadius.y;
                }

                activePage.snapshot.unitHardMarginL = activePage.unitHardMarginL;
                activePage.snapshot.unitHardMarginR = activePage.unitHardMarginR;
                activePage.snapshot.unitHardMarginB = activePage.unitHardMarginB;
                activePage.snapshot.unitHardMarginT = activePage.unitHardMarginT;
            }
        }

        void processPrintSpecs()
        {
            // Work happens only when obtainingSpecs differs from the last value seen, so each
            // change is handled once. A null printDoc does nothing.
            if ((printDoc == null) || (gettingPrintSpecs == printDoc.obtainingSpecs))
                return;

            gettingPrintSpecs = printDoc.obtainingSpecs;

            if (gettingPrintSpecs == false)
            {
                // Paper is read when the fetch ends, that is, when obtainingSpecs changes to
                // false.
                obtainPaperSpecs();

                // The pending auto-fit is re-applied to the paper just read, even when the paper
                // was read before (toggleLandscape reads it too, and the fetch may have ended by
                // then). Afterwards the pending fit is reset to custom.
                activeItem.setPictureSize(printAutoFit);

                printAutoFit = MenuPictureSize.Values.custom;
            }

            refreshPrintInfo = true;

            needsRefresh = true;
            needToSetControls = true;
        }

        void shufflePlaylist()
        {
            // Tells whether the playlist had no active entry before the shuffle, so the first
            // active entry's texture can be loaded below.
            bool wasEmpty = (thePlaylist.activeIndex < 0);

            thePlaylist.shufflePlaylist();

            if ((wasEmpty == true) && (thePlaylist.activeIndex >= 0))
            {
                // The newly active entry is loaded with "?metadata" added to its file name, and
                // the item takes the same texture from the 2D model.
                modelMedia2D.materialArray[0].setTexture(MdlMaterial.MdlMapType.diffuse, thePlaylist.playlistPath, thePlaylist.fileNames[thePlaylist.activeIndex] + "?metadata");
                activeItem.setTexture(modelMedia2D.materialArray[0].getTexture(MdlMaterial.MdlMapType.diffuse));
            }

            if (thePlaylist.numEntries != 0)
            {
                // Update preloaded textures.
                //
                int prevIndex = thePlaylist.prevIndex();
                int nextIndex = thePlaylist.nextIndex();

                CoreTextures.unregisterTexture(textureIndexPrev);
                CoreTextures.unregisterTexture(textureIndexNext);

                textureIndexPrev = CoreTextures.registerTexture(thePlaylist.playlistPath, thePlaylist.fileNames[prevIndex] + "?metadata", true, false, true);
                textureIndexNext = CoreTextures.registerTexture(thePlaylist.playlistPath, thePlaylist.fileNames[nextIndex] + "?metadata", true, false, true);
            }

            // With an active entry, the slideshow is flagged to start once the item is ready.
            if (thePlaylist.activeIndex >= 0)
                slideshowGoWhenReady = true;
        }

        void unshufflePlaylist()
        {
            // Nothing changes when the playlist is not shuffled.
            if (thePlaylist.isShuffled == false)
                return;

            thePlaylist.unshufflePlaylist();

            // Update preloaded textures.
            //
            if (thePlaylist.numEntries != 0)
            {
                // As in shufflePlaylist, the neighbour preloads are rebuilt for the restored
                // order.
                int prevIndex = thePlaylist.prevIndex();
                int nextIndex = thePlaylist.nextIndex();

                CoreTextures.unregisterTexture(textureIndexPrev);
                CoreTextures.unregisterTexture(textureIndexNext);

                textureIndexPrev = CoreTextures.registerTexture(thePlaylist.playlistPath, thePlaylist.fileNames[prevIndex] + "?metadata", true, false, true);
                textureIndexNext = CoreTextures.registerTexture(thePlaylist.playlistPath, thePlaylist.fileNames[nextIndex] + "?metadata", true, false, true);
            }
        }

        void queryAnimationSpeed()
        {
            MyTexture currentTexture = CoreTextures.getTexture(activeItem.textureIndex);

            if (currentTexture != null)
            {
                // Timing state is saved before the dialog is built.
                currentTexture.animTimingSave();

                int numFrames = currentTexture.animGetNumFrames();
                double duration = currentTexture.animGetDuration();

                if ((numFrames != 0) && (duration != 0.0))
                    frameDelay = (int)(duration * 100.0 / numFrames + 0.5);
            }

            // The dialog has three controls: a delay slider from 0 to kAnimDelayMaxIndex in steps
            // of 1, a frame slider from 0 to numFrames minus 1, and a checkbox. setQueryToUser
            // receives them with the count 3.
            UI_Control[] theControls = new UI_Control[3];
            UI_Control theControl;

            theControl = new UI_Control(this, UI_Control.ControlTypes.slider);

            theControl.commandFloat = AppCmds.ValuesFloat.delaySlider;
            theControl.displayFloat = AppCmds.ValuesFloat.delay;

            theControl.setValueInterval(1.0);
            theControl.setMinMaxValue(0.0, kAnimDelayMaxIndex);

            theControl.sliderShowValue = true;
            theControl.labelOnLeft = true;

            theControl.setLabel("Delay:");
            theControl.setValue(getValuef(theControl.commandFloat));

            theControls[0] = theControl;

            theControl = new UI_Control(this, UI_Control.ControlTypes.slider);

            theControl.commandFloat = AppCmds.ValuesFloat.currentFrame;

            theControl.setValueInterval(1.0);
            theControl.setMinMaxValue(0.0, getValuef(AppCmds.ValuesFloat.numFrames) - 1.0f);

            theControl.sliderShowValue = true;
            theControl.labelOnLeft = true;

            theControl.setLabel("Frame:");
            theControl.setValue(getValuef(theControl.commandFloat));

            theControls[1] = theControl;

            theControl = new UI_Control(this, UI_Control.ControlTypes.checkbox);

            theControl.command = AppCmds.CmdTypes.toggleAllFrames;

            theControl.setLabel("Set all frames");
            theControls[2] = theControl;

            setQueryToUser("Set the delay between frames.", "Animation speed", AppCmds.CmdTypes.setAnimationSpeed, theControls, 3);
        }

        bool pointInCompass(double locX, double locY)
        {
            // The compass centre sits near the top left of the usable area, at 0.15 of the smaller
            // usable radius in from the left and 0.30 down from the top. Its hit radius is 0.09 of
            // that radius.
            MathVec2 compassLoc = new MathVec2(-theDoc.screenRadiusUsable.x + (theDoc.usableMinRadius * 0.15), theDoc.screenRadiusUsable.y - (theDoc.usableMinRadius * 0.30));

            double len = theDoc.usableMinRadius * 0.09;

            // A nonzero screenshotScale scales centre and radius alike. With a smaller radius of
            // 1.0 and usable radius (1.6, 1.0), the centre is (-1.45, 0.70) and a scale of 2 gives
            // (-2.9, 1.4) with radius 0.18.
            if (screenshotScale != 0.0)
            {
                compassLoc.x *= screenshotScale;
                compassLoc.y *= screenshotScale;
                len *= screenshotScale;
            }

            // Only points strictly inside the circle count; a point exactly on the edge is
            // outside.
            if (MathUtils.length(locX - compassLoc.x, locY - compassLoc.y) < len)
                return true;

            return false;
        }

        /// <summary>
        /// One method is both the queue's enqueue and dequeue. The Synchronized attribute locks the
        /// instance, so calls from different threads run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        AppFileChange processFileChangeQueue(AppFileChange fileChange)
        {
            // A null argument dequeues. It returns the oldest entry, shifting the rest down by
            // one, or null when the queue is empty.
            if (fileChange == null)
            {
                if (numFileChanges == 0)
                    return null;

                fileChange = fileChanges[0];

                numFileChanges--;

                for (int i = 0; i < numFileChanges; i++)
                    fileChanges[i] = fileChanges[i + 1];

                return fileChange;
            }

            // Storage starts at 16 entries and doubles when full, so the 17th enqueue grows it to
            // 32 and copies the existing entries.
            if (numFileChangesAlloc == 0)
            {
                numFileChanges = 0;
                numFileChangesAlloc = 16;

                fileChanges = new AppFileChange[numFileChangesAlloc];
            }
            else if (numFileChangesAlloc <= numFileChanges)
            {
                numFileChangesAlloc *= 2;
                AppFileChange[] newFileChanges = new AppFileChange[numFileChangesAlloc];

                for (int i = 0; i < numFileChanges; i++)
                    newFileChanges[i] = fileChanges[i];

                fileChanges = newFileChanges;
            }

            fileChanges[numFileChanges] = fileChange;
            numFileChanges++;

            // An enqueue returns its own argument; only a dequeue can return null.
            return fileChange;
        }

        public void dispose()
        {
            // Neighbour preloads are released first, and their indexes set to -1 so they no longer
            // refer to released textures.
            CoreTextures.unregisterTexture(textureIndexPrev);
            CoreTextures.unregisterTexture(textureIndexNext);

            textureIndexPrev = -1;
            textureIndexNext = -1;

            if (fileWatcher != null)
            {
                fileWatcher.dispose();
                fileWatcher = null;
            }

            if (theDoc != null)
            {
                // The active page's items are disposed before the page, and the page before the
                // document.
                if (theDoc.activePage != null)
                {
                    if (theDoc.activePage.activeItem != null)
                    {
                        theDoc.activePage.activeItem.dispose();
                        theDoc.activePage.activeItem = null;
                    }

                    if (theDoc.activePage.previousItem != null)
                    {
                        theDoc.activePage.previousItem.dispose();
                        theDoc.activePage.previousItem = null;
                    }

                    theDoc.activePage.dispose();
                    theDoc.activePage = null;
                }

                theDoc.dispose();
                theDoc = null;
            }

            if (active360 != null)
            {
                active360.dispose();
                active360 = null;
            }

            if (previous360 != null)
            {
                previous360.dispose();
                previous360 = null;
            }

            if (userSwipe != null)
            {
                userSwipe = null;
            }

            if (touchOffset != null)
            {
                touchOffset = null;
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

            // exifData is freed only when this instance created it; metadata taken from a texture
            // stays with the texture.
            if ((exifData != null) && (exifDataCreatedHere == true))
                exifData.dispose();

            exifData = null;
            exifDataCreatedHere = false;

            if (multiTouch != null)
            {
                multiTouch.dispose();
                multiTouch = null;
            }

            if (modelMedia2D != null)
            {
                modelMedia2D. dispose();
                modelMedia2D = null;
            }

            if (modelMedia3D != null)
            {
                modelMedia3D. dispose();
                modelMedia3D = null;
            }

            if (modelRect != null)
            {
                modelRect.dispose();
                modelRect = null;
            }

            if (textFileInfo != null)
            {
                // textFileInfo is cleared as four entries, and null entries are skipped.
                for (int i = 0; i < 4; i++)
                {
                    if (textFileInfo[i] != null)
                    {
                        textFileInfo[i].dispose();
                        textFileInfo[i] = null;
                    }
                }

                textFileInfo = null;
            }

            if (textMain != null)
            {
                textMain.dispose();
                textMain = null;
            }

            if (textValue != null)
            {
                textValue.dispose();
                textValue = null;
            }

            if (textUnit != null)
            {
                textUnit.dispose();
                textUnit = null;
            }

            if (textProgress != null)
            {
                textProgress.dispose();
                textProgress = null;
            }

            if (textStatus != null)
            {
                textStatus.dispose();
                textStatus = null;
            }

            if (textAngleX != null)
            {
                textAngleX.dispose();
                textAngleX = null;
            }

            if (textAngleY != null)
            {
                textAngleY.dispose();
                textAngleY = null;
            }

            if (textFPS != null)
            {
                textFPS.dispose();
                textFPS = null;
            }

            if (thePlaylist != null)
            {
                thePlaylist.dispose();
                thePlaylist = null;
            }

            // The fields cleared from here on are references only: they are set to null without
            // dispose.
            sourceInstance = null;

            dataPlaylist = null;
            dataFile = null;

            activePage = null;
            activeItem = null;
            previousItem = null;
        }

        public bool isThis(AppCore source)
        {
            // Two cores count as the same when all four viewport values of their active cameras
            // match. Object identity is not compared.
            CoreCamera sc = source.renderEngine.activeCamera;
            CoreCamera dc = renderEngine.activeCamera;

            if ((sc.envViewport[0] != dc.envViewport[0]) || (sc.envViewport[1] != dc.envViewport[1]) || (sc.envViewport[2] != dc.envViewport[2]) || (sc.envViewport[3] != dc.envViewport[3]))
                return false;

            return true;
        }

        public void setBounds(double[] fullBounds, double[] usableBounds = null)
        {
            // With no usable bounds, the full bounds are used for both, and the stored bounds and
            // screenshot check are skipped. With both given, they are copied, and a nonzero
            // screenshotScale ends the call before any layout change.
            if (usableBounds == null)
            {
                usableBounds = fullBounds;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    this.fullBounds[i] = fullBounds[i];
                    this.usableBounds[i] = usableBounds[i];
                }

                setScreenshotBounds();

                if (screenshotScale != 0.0)
                    return;
            }

            bool reZoomFit = false;
            bool reZoomFill = false;

            // Before the viewport changes, checks whether the current 2D scale matches fit or fill
            // within 0.00001, so that mode can be applied again after the resize and the image
            // stays fitted or filled.
            if ((isViewing360() == false) && (activeItem.textureIsReady(false) == true))
            {
                if ((thePlaylist.numEntries != 0) || (showingPromo == true))
                {
                    if ((activeItem.textureWidth != 0) && (activeItem.textureHeight != 0))
                    {
                        double dif;

                        dif = theDoc.screenScale - getDocScaleViaMode(MenuZoom.Values.fitInScreen);

                        if ((dif > -0.00001) && (dif < 0.00001))
                        {
                            reZoomFit = true;
                        }
                        else
                        {
                            dif = theDoc.screenScale - getDocScaleViaMode(MenuZoom.Values.fillScreen);

                            if ((dif > -0.00001) && (dif < 0.00001))
                                reZoomFill = true;
                        }
                    }
                }
            }

            theDoc.setViewport(fullBounds, usableBounds);
            theDoc.computePixelRadius();

            theDoc.computePointRadius();

            // Node sizes follow the point radius: drawn at 18 points and touched within 36.
            nodeRenderRadius = theDoc.pointRadius * 18.0;
            nodeTouchRadius = theDoc.pointRadius * 36.0;

            CoreCamera theCamera = renderEngine.activeCamera;

            // The camera viewport starts at centre minus radius and spans twice the radius. A
            // centre of (400,300) with radius (400,300) gives (0, 0, 800, 600).
            theCamera.setViewPort(theDoc.viewportCenter.x - theDoc.viewportRadiusFull.x, theDoc.viewportCenter.y - theDoc.viewportRadiusFull.y, theDoc.viewportRadiusFull.x * 2.0, theDoc.viewportRadiusFull.y * 2.0);
            // The frustum is symmetric about the full screen radius, and the camera sits at minus
            // the near plane on z.
            theCamera.matrixFrustum(-theDoc.screenRadiusFull.x, theDoc.screenRadiusFull.x, -theDoc.screenRadiusFull.y, theDoc.screenRadiusFull.y, renderEngine.renderNearPlane, renderEngine.renderFarPlane);
            theCamera.reset(true);
            theCamera.setScale(renderEngine.renderScale);
            theCamera.setLoc(0.0, 0.0, -renderEngine.renderNearPlane);

            theCamera.createUnprojectMatrix();

            if (reZoomFit == true)
                setValuei(AppCmds.ValuesInt.scaleMode, MenuZoom.convertValueToInt(MenuZoom.Values.fitInScreen));
            else if (reZoomFill == true)
                setValuei(AppCmds.ValuesInt.scaleMode, MenuZoom.convertValueToInt(MenuZoom.Values.fillScreen));

            // Keeps the chase scale equal to any scale set above.
            theDoc.chaseScale = theDoc.screenScale;

            needToSetControls = true;

            // The UI and message objects are resized only when the UI is instanced.
            if (instancedUI == true)
            {
                uiMain.setBounds(theDoc.screenRadiusFull, theDoc.screenRadiusUsable);
                uiMessage.setBounds(theDoc.screenRadiusUsable.x, theDoc.screenRadiusUsable.y);
            }
        }

        public void setLanguage()
        {
            thePlaylist.setLanguage();

            // The main text is the drop prompt at the top level. Otherwise it is the folder name
            // followed by a note that no pictures were found.
            if (showingTopLevel() == true)
            {
                textMain.setText(localizer.translate("Drag a picture or folder here."));
            }
            else
            {
                string folder;

                // A trailing backslash is dropped before display, so "D:\Photos\" shows as
                // "D:\Photos".
                if (thePlaylist.playlistPath.EndsWith(@"\") == true)
                    folder = thePlaylist.playlistPath.Substring(0, thePlaylist.playlistPath.Length - 1);
                else
                    folder = thePlaylist.playlistPath;

                textMain.setText(folder + "\n\n" + localizer.translate("No pictures found."));
            }

            if (instancedUI == true)
            {
                uiMain.setLanguage();
                uiMessage.setLanguage();
            }

            needToSetWindowTitle = true;
        }

        public bool locationInBounds(double locX, double locY, double margin, bool checkEntireScreen)
        {
            // Checks either the whole screen through AppEntry or only this document's viewport.
            if (checkEntireScreen == true)
                return AppEntry.locationInBounds(locX, locY, margin);

            return theDoc.locationInViewport(locX, locY, margin);
        }

        public int dragHasLeftBounds(CmnTouches touches)
        {
            // Returns the tracked touch index only while a page or 360 move is in progress, a
            // touch is tracked, no promo is showing, and the touch's current point lies outside
            // the viewport with a margin of 0. Otherwise it returns -1.
            if ((touchProcess != AppTouchProcess.movePage) && (touchProcess != AppTouchProcess.move360))
                return -1;

            if ((touchIndex < 0) || (showingPromo == true))
                return -1;

            CmnTouch curTouch = touches.touches[touchIndex];

            if (theDoc.locationInViewport(curTouch.screenCurLocX, curTouch.screenCurLocY, 0.0) == true)
                return -1;

            return touchIndex;
        }
    }
}
