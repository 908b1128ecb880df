/*
 * Dispatches the viewer's commands and reports their state and numeric values. processCommand acts
 * on a command: it flips viewer or export settings, opens confirmation queries, saves, prints,
 * builds animations and moves through the playlist. Query and message confirmations come back into
 * it as queryConfirm or messageConfirm, and it replays the pending command from there.
 * getCommandStatus returns a bit set for each command: 0x1 when its toggle is on, and 0x2 under
 * conditions where the command has nothing to act on or is busy. getValuef maps current state to
 * display values and slider indices. Several commands end by raising needToSetControls so these
 * readings are refreshed.
 */
using System;
using System.Windows.Forms;
using App.Doc;
using Tools.Common;
using Tools.Platform;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using MyBitmap = Rendering.Platform.MyBitmap;
using Rendering.Platform;
using Platform;

namespace App.Core
{
    internal partial class AppCore
    {
        /// <summary>
        /// Some commands call back into this method to reuse another command's handling, such as
        /// togglePrint stopping a slideshow or export re-entering saveAs. These nested calls run
        /// synchronously, in the order they are written.
        /// </summary>
        public void processCommand(AppCmds.CmdTypes command)
        {
            switch (command)
            {
                // Update and quit commands are passed whole to AppEntry. They return at once, so
                // they are the only commands here that skip setting needToSetControls at the end.
                case AppCmds.CmdTypes.checkForUpdate:
                case AppCmds.CmdTypes.downloadUpdate:
                case AppCmds.CmdTypes.applyUpdate:
                case AppCmds.CmdTypes.pauseUpdate:
                case AppCmds.CmdTypes.remindMeLater:
                case AppCmds.CmdTypes.quitApp:
                    AppEntry.processCommand(command);
                    return;
                case AppCmds.CmdTypes.associate:
                    {
                        // When associating needs elevation, the work is handed to a new elevated
                        // instance of the program, and only its returned alert text is shown here.
                        if (MyFileAssoc.requireAdmin)
                        {
                            // The argument string separates fields with spaces. Each localized
                            // message has its spaces replaced by underscores so it stays a single
                            // argument. The arguments are the verb "associate", then the success
                            // text, then the "already complete" text.
                            string alert = Platform.MyFileAssoc.launchSelfAsAdmin("associate " +
                                localizer.translate("Success").Replace(' ', '_') + " " +
                                localizer.translate("File association is already complete. No changes were made.").Replace(' ', '_'));
                            // A null or empty alert shows nothing. "Canceled" is the one reply
                            // translated here before it is displayed; any other text is shown as
                            // returned.
                            if (alert != null && alert.Length != 0)
                            {
                                if (alert.Equals("Canceled"))
                                {
                                    alert = localizer.translate(alert);
                                }
                                MessageBox.Show(alert);
                            }
                        }
                        else
                        {
                            string alert;
                            // The unassociateFileTypes flag picks the direction. A true result
                            // from the Program call reports "Success". A false result reports that
                            // nothing changed.
                            if (this.unassociateFileTypes)
                            {
                                alert = Program.unassociateFileTypes() ? "Success" : "File unassociation is already complete. No changes were made.";
                            }
                            else
                            {
                                alert = Program.associateFileTypes() ? "Success" : "File association is already complete. No changes were made.";
                            }
                            this.setMessageToUser(localizer.translate(alert));
                        }
                    }
                    break;
                case AppCmds.CmdTypes.abort:
                    {
                        this.abortProcess(false);
                    }
                    break;
                case AppCmds.CmdTypes.dismiss:
                    {
                        // Any open query is closed first. Then only one mode is left per dismiss,
                        // checked in this order: help, then print preview, then the promo.
                        this.closeQuery();
                        if (this.getHelp())
                            this.processCommand(AppCmds.CmdTypes.toggleHelp);
                        else if (this.printPreviewOn)
                            this.processCommand(AppCmds.CmdTypes.togglePrint);
                        else if (this.showingPromo)
                        {
                            this.showingPromo = false;
                            // Hiding the promo puts back the diffuse texture of the 2D model's
                            // first material on the active item.
                            this.activeItem.setTexture(this.modelMedia2D.materialArray[0].getTexture(MdlMaterial.MdlMapType.diffuse));
                            if (this.thePlaylist.activeIndex < 0 && this.thePlaylist.pendingIndex < 0 && this.printPreviewOn)
                                processCommand(AppCmds.CmdTypes.togglePrint);
                        }
                    }
                    break;
                case AppCmds.CmdTypes.messageDismiss:
                    {
                        // Dismissing a message that was opened for setAnimationSpeed calls
                        // animTimingRestore on the active texture. The messageConfirm path below
                        // does not make this call.
                        if (this.messageCommand == AppCmds.CmdTypes.setAnimationSpeed)
                        {
                            MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                            if (imageTex != null)
                                imageTex.animTimingRestore();
                        }
                        this.closeMessage();
                    }
                    break;
                case AppCmds.CmdTypes.queryDismiss:
                    {
                        this.closeQuery();
                    }
                    break;
                case AppCmds.CmdTypes.queryConfirm:
                case AppCmds.CmdTypes.messageConfirm:
                    {
                        // The pending command is read before the query or message is closed. The
                        // dispatch below then uses the command that was pending when the user
                        // confirmed.
                        AppCmds.CmdTypes confirmCommand;
                        if (command == AppCmds.CmdTypes.messageConfirm)
                        {
                            confirmCommand = messageCommand;
                            this.closeMessage();
                        }
                        else
                        {
                            confirmCommand = this.queryCommand;
                            this.closeQuery();
                        }
                        // Confirming the multi-frame warning goes straight to the saveAs method.
                        // Confirming a saveAs query goes to saveMedia.
                        if (confirmCommand == AppCmds.CmdTypes.saveMultiFrame)
                            this.saveAs();
                        else if (confirmCommand == AppCmds.CmdTypes.saveAs)
                            this.saveMedia();
                        else if (confirmCommand == AppCmds.CmdTypes.export)
                        {
                            // exportDidQuery stays true only for the nested saveAs. That makes
                            // saveAs skip both export queries and go to the file dialog, and it is
                            // cleared again afterward so the next saveAs asks again.
                            this.saveSettings.exportDidQuery = true;
                            this.processCommand(AppCmds.CmdTypes.saveAs);
                            this.saveSettings.exportDidQuery = false;
                        }
                        else if (confirmCommand == AppCmds.CmdTypes.createAnimation)
                        {
                            // Builds the animation from every file in the playlist folder at the
                            // document's current screen scale. The temporary bitmap is disposed
                            // right after, and the result is opened as a new playlist through the
                            // queued sequence name.
                            MyBitmap regenBMP = new MyBitmap();
                            regenBMP.loadAsAnimation(this.thePlaylist.playlistPath, this.thePlaylist.fileNames, this.theDoc.screenScale, 3840, 25, true);
                            regenBMP.dispose();
                            this.thePlaylist.openFile(MyBitmap.getQueuedSequenceName());
                            // activeIndex is set to -1 before setActiveMedia is called with the
                            // old index. This makes the same index count as a new selection, so
                            // the media is loaded again. The delete branch below uses the same
                            // step.
                            int prevIndex = this.thePlaylist.activeIndex;
                            this.thePlaylist.activeIndex = -1;
                            this.setActiveMedia(prevIndex);
                        }
                        else if (confirmCommand == AppCmds.CmdTypes.print)
                        {
                            // The print job is named after the full path of the active file only
                            // when one is selected. Otherwise printDoc keeps the name it already
                            // had.
                            if (this.thePlaylist.activeIndex >= 0)
                                this.printDoc.documentName = MyFile.getFullPath(this.thePlaylist.playlistPath, this.thePlaylist.fileNames[this.thePlaylist.activeIndex], true);
                            this.printDoc.printDocument();
                        }
                        else if (confirmCommand == AppCmds.CmdTypes.delete ||
                                 confirmCommand == AppCmds.CmdTypes.moveToTrash)
                        {
                            // The second argument is 1 for moveToTrash and -1 for a plain delete.
                            // Either way the entry at the active index is removed, and the item
                            // now at that index is selected.
                            this.thePlaylist.removeEntry(this.thePlaylist.activeIndex, confirmCommand == AppCmds.CmdTypes.moveToTrash ? 1 : -1);
                            int prevIndex = this.thePlaylist.activeIndex;
                            this.thePlaylist.activeIndex = -1;
                            this.setActiveMedia(prevIndex);
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleAudio:
                case AppCmds.CmdTypes.toggleMute:
                    {
                        // toggleAudio and toggleMute flip the same audioMuted flag.
                        // getCommandStatus reports them the opposite way round: toggleAudio is
                        // checked when audio is on, and toggleMute when it is muted.
                        this.renderEngine.audioMuted = !this.renderEngine.audioMuted;
                    }
                    break;
                case AppCmds.CmdTypes.togglePause:
                    {
                        this.renderEngine.paused = !this.renderEngine.paused;
                    }
                    break;
                case AppCmds.CmdTypes.toggleFullscreen:
                    Tools.Platform.MySystem.fullScreenAction(3);
                    break;
                case AppCmds.CmdTypes.toggleSlideshow:
                    {
                        this.slideshowOn = !this.slideshowOn;
                        // The slideshow timer restarts on every toggle, on or off.
                        this.slideshowTime = 0;
                        if (this.slideshowOn)
                        {
                            // Turning the slideshow on either starts a subfolder scan or shuffles,
                            // never both in one call. When a scan is needed, the shuffle check is
                            // skipped.
                            if (this.slideshowSubFolders && !this.thePlaylist.includesSubFolders)
                            {
                                this.textMain.setText(localizer.translate("Scanning subfolders..."));
                                this.thePlaylist.beginFileScan();
                            }
                            else if (slideshowShuffle && !this.thePlaylist.isShuffled)
                            {
                                this.shufflePlaylist();
                            }
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleLandscape:
                    {
                        if (this.printDoc != null)
                        {
                            // The current picture-size choice is stored in printAutoFit before the
                            // orientation flips. gettingPrintSpecs is then set, which keeps print
                            // unavailable in getCommandStatus until the new paper specs arrive.
                            this.printAutoFit = this.activeItem.getPictureSize();
                            this.printDoc.setLandscape(!this.printDoc.landscape, false);
                            this.gettingPrintSpecs = true;
                            if (this.printPreviewOn)
                                obtainPaperSpecs();
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleMipmaps:
                    {
                        this.saveSettings.includeMipmaps = !this.saveSettings.includeMipmaps;
                    }
                    break;
                case AppCmds.CmdTypes.toggleLossless:
                    {
                        this.saveSettings.lossless = !this.saveSettings.lossless;
                    }
                    break;
                case AppCmds.CmdTypes.toggleCompression:
                    {
                        // Alternates between rle and none. Any value other than rle becomes rle.
                        this.saveSettings.compressionTGA = this.saveSettings.compressionTGA == BitmapCompression.rle ? BitmapCompression.none : BitmapCompression.rle;
                    }
                    break;
                case AppCmds.CmdTypes.toggleAllFrames:
                    {
                        MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                        if (imageTex != null)
                            imageTex.animTogglePause(false);
                    }
                    break;
                case AppCmds.CmdTypes.toggleAntialias:
                    {
                        if (this.saveSettings != null)
                        {
                            // Toggles between 1 and 3 samples, for example 3 becomes 1 and 1
                            // becomes 3. Any count of 1 or less is treated as off.
                            // getCommandStatus reports anything above 1 as on.
                            this.saveSettings.exportSpecs.numSamples = this.saveSettings.exportSpecs.numSamples <= 1 ? 3 : 1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleApplyAngle:
                    {
                        if (this.saveSettings != null)
                        {
                            this.saveSettings.exportSpecs.applyRotation = !this.saveSettings.exportSpecs.applyRotation;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleTransparency:
                    {
                        if (this.saveSettings != null)
                        {
                            this.saveSettings.exportSpecs.applyTransparency = !this.saveSettings.exportSpecs.applyTransparency;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggle360Viewing:
                    {
                        this.view360Active = !this.view360Active;
                        // Cubemap textures are requested from the 3D model's third material only
                        // when 360 viewing turns on with a cubemap source.
                        if (this.view360Active && this.active360.auto360 == MathUV360.cubemap)
                            modelMedia3D.materialArray[2].requestTextures();
                        if (this.active360.getAnimateOn())
                            this.active360.setAnimateOn(false);
                        this.needToSetWindowTitle = true;
                        // Auto-animation is stopped and swipe velocity is zeroed on every switch,
                        // so motion from the previous view does not carry into the new one.
                        this.userSwipe.swipeVelocityX = this.userSwipe.swipeVelocityY = 0;
                    }
                    break;
                case AppCmds.CmdTypes.toggleMetadataViewing:
                    {
                        this.viewMetadataActive = !this.viewMetadataActive;
                    }
                    break;
                case AppCmds.CmdTypes.toggle360UI:
                case AppCmds.CmdTypes.toggleSphereBounds:
                case AppCmds.CmdTypes.toggleMetadataUI:
                case AppCmds.CmdTypes.toggleLock:
                case AppCmds.CmdTypes.metadataEXIF:
                case AppCmds.CmdTypes.metadataMaker:
                case AppCmds.CmdTypes.metadataXMP:
                case AppCmds.CmdTypes.metadataIPTC:
                    {
                        // These UI and metadata toggles are owned by uiMain when the UI is
                        // instanced, and by AppEntry otherwise. commandWasProcessed saves
                        // preferences for three of them.
                        if (instancedUI)
                            this.uiMain.processCommand(command);
                        else
                            AppEntry.processCommand(command);
                    }
                    break;
                case AppCmds.CmdTypes.toggleHelp:
                    // toggleHelp flips the help state and passes 2. toggleAbout keeps the current
                    // state and passes 3.
                    this.setHelp(!this.getHelp(), 2);
                    break;
                case AppCmds.CmdTypes.toggleAbout:
                    this.setHelp(this.getHelp(), 3);
                    break;
                case AppCmds.CmdTypes.togglePrint:
                    {
                        // Entering or leaving print preview first stops any slideshow and closes
                        // open queries and messages. The screen DPI is then read again for the
                        // layout that follows.
                        if (this.slideshowOn)
                            this.processCommand(AppCmds.CmdTypes.toggleSlideshow);
                        this.processCommand(AppCmds.CmdTypes.queryDismiss);
                        this.processCommand(AppCmds.CmdTypes.messageDismiss);
                        Tools.Platform.MySystem.fetchScreenDPI();
                        // The print document is created on first use. Creating it sets
                        // gettingPrintSpecs, so print stays unavailable until specs are obtained.
                        if (this.printDoc == null)
                        {
                            this.printDoc = new Tools.Platform.MyPrint(false);
                            this.gettingPrintSpecs = true;
                            this.printDoc.theDoc = this.theDoc;
                        }
                        this.printPreviewOn = !this.printPreviewOn;
                        this.editMargins = false;
                        this.uiMargin = AppCmds.ValuesFloat.none;
                        MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                        // The animation is paused while print preview is on and resumed when it is
                        // off. The pause is toggled only when its current state differs from the
                        // preview state.
                        if (imageTex != null && imageTex.animIsPaused() != this.printPreviewOn)
                            imageTex.animTogglePause(true);
                        // Rotation moves between page and item. Entering preview hands the page
                        // angle to the item and zeroes the page. Leaving hands the item angle and
                        // size back to the page and zeroes the item. This matches getValuef, which
                        // reads the item angle while in preview.
                        if (this.printPreviewOn)
                        {
                            printAutoFit = App.Menus.MenuPictureSize.Values.fitInMargins;
                            obtainPaperSpecs();
                            this.activeItem.setAngle(this.activePage.angle, false);
                            this.activePage.setAngle(0, false);
                            this.activeItem.setPictureSize(App.Menus.MenuPictureSize.Values.fitInMargins);
                        }
                        else
                        {
                            this.activeItem.matchScreenDPI(true);
                            this.activePage.unitRadius.x = this.activeItem.unitRadius.x;
                            this.activePage.unitRadius.y = this.activeItem.unitRadius.y;
                            this.activePage.setAngle(this.activeItem.angle, false);
                            this.activeItem.setAngle(0, false);
                        }
                        // Both directions end zoomed to fit the screen. chaseScale is set to
                        // screenScale so the two start out equal after the mode change.
                        this.setValuei(AppCmds.ValuesInt.scaleMode, App.Menus.MenuZoom.convertValueToInt(App.Menus.MenuZoom.Values.fitInScreen));
                        this.theDoc.chaseScale = this.theDoc.screenScale;
                        this.refreshPrintInfo = true;
                        this.needsRefresh = true;
                    }
                    break;
                case AppCmds.CmdTypes.saveAs:
                    {
                        if (this.slideshowOn)
                            this.processCommand(AppCmds.CmdTypes.toggleSlideshow);
                        // Export settings are created lazily with 3 samples, so anti-aliasing
                        // starts on.
                        if (this.saveSettings == null)
                        {
                            this.saveSettings = new Rendering.Platform.MyBitmapSave();
                            this.saveSettings.exportSpecs.numSamples = 3;
                        }
                        // Outside 360 viewing the export destination is always flat, which leads
                        // to the plain file-save path below.
                        bool flag = this.isViewing360();
                        if (!flag)
                        {
                            this.saveSettings.exportSpecs.destSampler.uvType = MathUV360.flat360;
                            this.saveSettings.exportSpecs.destSampler.uvType = MathUV360.flat360;
                        }
                        // A 360 view with a screen destination gets the "Screenshot" query on
                        // first entry. Confirming it returns as export with exportDidQuery set,
                        // and that reaches the file dialog.
                        if (flag && !this.saveSettings.exportDidQuery && this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.screen)
                        {
                            // The transparency checkbox is offered only for elliptical, fisheye
                            // and globe screen views. For those the array grows from 3 to 4
                            // controls, and the same count is passed to setQueryToUser.
                            bool onEdge = (this.saveSettings.exportSpecs.destSampler.screenView == MathView360.elliptical ||
                                           this.saveSettings.exportSpecs.destSampler.screenView == MathView360.fisheye ||
                                           this.saveSettings.exportSpecs.destSampler.screenView == MathView360.globe);
                            // Width and height sliders hold indices into kWidthHeight, from 0 to
                            // kWidthHeightMaxIndex, in steps of 1. Each starts at the index
                            // getValuef computes from the current save size.
                            UI.UI_Control[] uiArray = new UI.UI_Control[onEdge ? 4 : 3];
                            UI.UI_Control ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.slider);
                            ui.commandFloat = AppCmds.ValuesFloat.width360Slider;
                            ui.displayFloat = AppCmds.ValuesFloat.width360;
                            ui.setValueInterval(1);
                            ui.setMinMaxValue(0, kWidthHeightMaxIndex);
                            ui.setLabel("Width:");
                            ui.sliderShowValue = true;
                            ui.labelOnLeft = true;
                            ui.setValue(this.getValuef(ui.commandFloat));
                            uiArray[0] = ui;
                            ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.slider);
                            ui.commandFloat = AppCmds.ValuesFloat.height360Slider;
                            ui.displayFloat = AppCmds.ValuesFloat.height360;
                            ui.setValueInterval(1);
                            ui.setMinMaxValue(0, kWidthHeightMaxIndex);
                            ui.setLabel("Height:");
                            ui.sliderShowValue = true;
                            ui.labelOnLeft = true;
                            ui.setValue(this.getValuef(ui.commandFloat));
                            uiArray[1] = ui;
                            ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.checkbox);
                            ui.command = AppCmds.CmdTypes.toggleAntialias;
                            ui.setLabel("Anti-aliased");
                            uiArray[2] = ui;
                            if (onEdge)
                            {
                                ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.checkbox);
                                ui.command = AppCmds.CmdTypes.toggleTransparency;
                                ui.setLabel("Transparency");
                                uiArray[3] = ui;
                            }
                            this.setQueryToUser(null, "Screenshot", AppCmds.CmdTypes.export, uiArray, onEdge ? 4 : 3);
                            this.setScreenshotBounds();
                        }
                        else if (flag && !this.saveSettings.exportDidQuery)
                        {
                            // Other 360 destinations get a single size slider, anti-alias and
                            // apply-angle checkboxes, and a transparency checkbox only for
                            // elliptical output.
                            bool transparent = this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.elliptical;
                            UI.UI_Control[] uiArray = new UI.UI_Control[transparent ? 4 : 3];
                            UI.UI_Control ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.slider);
                            ui.commandFloat = AppCmds.ValuesFloat.size360Slider;
                            ui.displayFloat = AppCmds.ValuesFloat.height360;
                            ui.setValueInterval(1);
                            ui.setMinMaxValue(0, kSize360MaxIndex);
                            ui.setLabel("Size:");
                            ui.sliderShowValue = true;
                            ui.labelOnLeft = true;
                            ui.setValue(this.getValuef(ui.commandFloat));
                            uiArray[0] = ui;
                            ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.checkbox);
                            ui.command = AppCmds.CmdTypes.toggleAntialias;
                            ui.setLabel("Anti-aliased");
                            uiArray[1] = ui;
                            ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.checkbox);
                            ui.command = AppCmds.CmdTypes.toggleApplyAngle;
                            ui.setLabel("Apply the current viewing angle");
                            uiArray[2] = ui;
                            if (transparent)
                            {
                                ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.checkbox);
                                ui.command = AppCmds.CmdTypes.toggleTransparency;
                                ui.setLabel("Transparency");
                                uiArray[3] = ui;
                            }
                            string queryName;
                            // The query title names the destination projection. Any projection not
                            // listed here is titled "Export".
                            if (this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.cubemap)
                                queryName = "Cubemap";
                            else if (this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.equiAngularCubemap)
                                queryName = "Equi-angular cubemap";
                            else if (this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.equirectangular)
                                queryName = "Equirectangular";
                            else if (this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.elliptical)
                                queryName = "Elliptical";
                            else if (this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.fisheye)
                                queryName = "Fisheye";
                            else
                                queryName = "Export";
                            this.setQueryToUser(null, queryName, AppCmds.CmdTypes.export, uiArray, transparent ? 4 : 3);
                        }
                        else
                        {
                            // An empty name from the save dialog means nothing is saved.
                            this.saveSettings.saveName = this.saveAsQuery();
                            if (this.saveSettings.saveName.Length != 0)
                            {
                                MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                                // The multi-frame warning appears only for an animated texture
                                // being saved flat to a format that cannot hold animation. If the
                                // user confirms, the request returns as saveMultiFrame and
                                // queryConfirm calls saveAs.
                                if (imageTex != null && imageTex.animGetDuration() != 0 &&
                                    this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.flat360 && !MyBitmap.fileTypeCanAnimate(this.saveSettings.saveName))
                                {
                                    this.setQueryToUser("This file format does not support animation. A new file will be saved for each animation frame. Continue?", MyFile.getExtension(this.saveSettings.saveName), AppCmds.CmdTypes.saveMultiFrame, null, 0);
                                }
                                else
                                {
                                    this.saveAs();
                                }
                            }
                        }
                    }
                    break;
                case AppCmds.CmdTypes.print:
                    {
                        // Print behaves as a toggle. If a print query or message is already open
                        // it is closed, and otherwise the user is asked to confirm printing.
                        if (this.queryCommand == AppCmds.CmdTypes.print)
                            closeQuery();
                        else if (this.messageCommand == AppCmds.CmdTypes.print)
                            closeMessage();
                        else
                            setQueryToUser("Print this picture?", "Print", AppCmds.CmdTypes.print, null, 0);
                    }
                    break;
                case AppCmds.CmdTypes.createAnimation:
                    {
                        // Creating an animation leaves 360 viewing first. The scale slider is then
                        // read from the flat document scale.
                        if (this.view360Active)
                        {
                            this.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                        }
                        UI.UI_Control[] uiArray = new UI.UI_Control[1];
                        UI.UI_Control ui = new UI.UI_Control(this, UI.UI_Control.ControlTypes.slider);
                        ui.commandFloat = AppCmds.ValuesFloat.scaleSlider;
                        ui.displayFloat = AppCmds.ValuesFloat.zoomPercent;
                        ui.setValueInterval(1);
                        ui.setMinMaxValue(0, kAnimScaleMaxIndex);
                        ui.setLabel("Scale");
                        ui.sliderShowValue = true;
                        ui.labelOnLeft = true;
                        ui.setValue(this.getValuef(ui.commandFloat));
                        uiArray[0] = ui;
                        // The localized "7 images" text has every digit 7 replaced by the entry
                        // count. For example, 12 entries give "12 images".
                        this.setQueryToUser("Create animation from all images.", localizer.translate("7 images").Replace("7", this.thePlaylist.numEntries.ToString()), AppCmds.CmdTypes.createAnimation, uiArray, 1);
                    }
                    break;
                case AppCmds.CmdTypes.setAnimationSpeed:
                    queryAnimationSpeed();
                    break;
                case AppCmds.CmdTypes.copy:
                    {
                        string text = clipboardCopy();
                        // Clipboard.SetText rejects an empty string, so an empty result leaves the
                        // clipboard unchanged.
                        if (text.Length != 0) Clipboard.SetText(text);
                    }
                    break;
                case AppCmds.CmdTypes.invokeLink:
                    {
                        // The page opened depends on context: help, then the promo, then a
                        // default. A promo index other than 0 or 1 opens nothing.
                        if (this.getHelp())
                            MySystem.launchURL("http://www.maker-site.example/photo-viewer");
                        else if (this.showingPromo)
                        {
                            if (this.promoIndex == 1)
                                MySystem.launchURL("http://www.maker-site.example/");
                            else if (this.promoIndex == 0)
                                MySystem.launchURL("http://www.maker-site.example/arcade");
                        }
                        else
                            MySystem.launchURL("http://www.maker-site.example/apps");
                    }
                    break;
                case AppCmds.CmdTypes.stepBack:
                    {
                        this.setActiveMedia(this.thePlaylist.prevIndex());
                    }
                    break;
                case AppCmds.CmdTypes.stepForward:
                    {
                        this.setActiveMedia(this.thePlaylist.nextIndex());
                    }
                    break;
                case AppCmds.CmdTypes.stepUp:
                    {
                        // In a playlist built for animation creation, stepping up reopens the
                        // source folder. Otherwise it opens the entry before the last in
                        // parentNamesFull, for example index 1 when numParents is 3. It needs at
                        // least two parents and the playlist not to be at top level.
                        if (this.thePlaylist.isAnimCreation)
                            this.openFile(this.thePlaylist.playlistPath);
                        else if (this.thePlaylist.numParents >= 2 && !this.thePlaylist.isTopLevel)
                            this.openFile(this.thePlaylist.parentNamesFull[this.thePlaylist.numParents - 2]);
                    }
                    break;
            }
            // Every handled command, and any command not listed, marks the controls for refresh.
            this.needToSetControls = true;
        }

        /// <summary>
        /// Runs after a command has been handled. Preferences are written only for the 360 UI,
        /// metadata UI and lock toggles, which persist between runs.
        /// </summary>
        public void commandWasProcessed(AppCmds.CmdTypes command)
        {
            switch (command)
            {
                case AppCmds.CmdTypes.toggle360UI:
                case AppCmds.CmdTypes.toggleMetadataUI:
                case AppCmds.CmdTypes.toggleLock:
                    prefsWrite(false);
                    break;
            }
        }

        /// <summary>
        /// Returns 0 for any command not listed. Cases that delegate to uiMain or AppEntry combine
        /// those flags with the ones set here using OR.
        /// </summary>
        public int getCommandStatus(AppCmds.CmdTypes command)
        {
            int flags = 0;
            switch (command)
            {
                case AppCmds.CmdTypes.abort:
                    {
                        // Abort is reported with 0x2 only when nothing abortable is running: no
                        // playlist scan, no animation creation, and no save, convert or load in
                        // progress.
                        if (!this.thePlaylist.scanHasBegun && !this.isCreatingAnimation &&
                            this.saveState != MyBitmap.bitmapSaveState.saving &&
                            this.saveState != MyBitmap.bitmapSaveState.converting &&
                            this.saveState != MyBitmap.bitmapSaveState.loading)
                        {
                            flags |= 0x2;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.remindMeLater:
                    {
                        if (AppUpdate.getRemindMeLater())
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleAudio:
                    {
                        if (!this.renderEngine.audioMuted)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleMute:
                    {
                        if (this.renderEngine.audioMuted)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.togglePause:
                    {
                        if (this.renderEngine.paused)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleFullscreen:
                    {
                        if (Tools.Platform.MySystem.fullScreenAction(0))
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleSlideshow:
                    {
                        if (this.slideshowOn)
                        {
                            flags |= 0x1;
                        }
                        // At top level the slideshow always gets 0x2. Below top level it gets 0x2
                        // only with fewer than two entries and no usable subfolders. For example,
                        // one entry with child folders and slideshowSubFolders on is not flagged.
                        if (this.thePlaylist.isTopLevel)
                        {
                            flags |= 0x2;
                        }
                        else if (this.thePlaylist.numEntries < 2)
                        {
                            if (this.thePlaylist.numChildren == 0 || !this.slideshowSubFolders)
                            {
                                flags |= 0x2;
                            }
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleLandscape:
                    {
                        if (this.printDoc != null && this.printDoc.landscape)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleMipmaps:
                    {
                        if (this.saveSettings.includeMipmaps)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleLossless:
                    {
                        if (this.saveSettings.lossless)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleCompression:
                    {
                        if (this.saveSettings.compressionTGA == BitmapCompression.rle)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleAllFrames:
                    {
                        MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                        if (imageTex != null && !imageTex.animIsPaused())
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleAntialias:
                    {
                        // Anti-aliasing is on when more than one sample is used. It and
                        // apply-angle get 0x2 when there are no export settings or the destination
                        // is flat, since their options apply only to 360 output.
                        if (this.saveSettings != null && this.saveSettings.exportSpecs.numSamples > 1)
                        {
                            flags |= 0x1;
                        }
                        if (this.saveSettings == null || this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.flat360)
                        {
                            flags |= 0x2;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleApplyAngle:
                    {
                        if (this.saveSettings != null && this.saveSettings.exportSpecs.applyRotation)
                        {
                            flags |= 0x1;
                        }
                        if (this.saveSettings == null || this.saveSettings.exportSpecs.destSampler.uvType == MathUV360.flat360)
                        {
                            flags |= 0x2;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleTransparency:
                    {
                        if (this.saveSettings != null && this.saveSettings.exportSpecs.applyTransparency)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggle360Viewing:
                    {
                        if (this.view360Active)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggleMetadataViewing:
                    {
                        if (this.viewMetadataActive)
                        {
                            flags |= 0x1;
                        }
                    }
                    break;
                case AppCmds.CmdTypes.toggle360UI:
                case AppCmds.CmdTypes.toggleMetadataUI:
                case AppCmds.CmdTypes.toggleLock:
                case AppCmds.CmdTypes.metadataEXIF:
                case AppCmds.CmdTypes.metadataMaker:
                case AppCmds.CmdTypes.metadataXMP:
                case AppCmds.CmdTypes.metadataIPTC:
                    {
                        if (instancedUI)
                        {
                            flags |= this.uiMain.getCommandStatus(command);
                        }
                        else
                        {
                            flags |= AppEntry.getCommandStatus(command);
                        }
                    }
                    break;
                case AppCmds.CmdTypes.togglePrint:
                    // Print preview needs an active or pending item, or the promo on screen.
                    if (this.thePlaylist.activeIndex < 0 && this.thePlaylist.pendingIndex < 0 && !this.showingPromo)
                        flags |= 0x2;
                    break;
                case AppCmds.CmdTypes.print:
                    // Print waits for paper specs, is unavailable in an animation-creation
                    // playlist, and requires the media to be ready.
                    if (this.gettingPrintSpecs || this.thePlaylist.isAnimCreation || !mediaIsReady())
                        flags |= 0x2;
                    break;
                case AppCmds.CmdTypes.saveAs:
                case AppCmds.CmdTypes.export:
                    // Save and export are checked in order: something to save, media ready, no
                    // save under way and no frames still loading. The order only decides which
                    // condition is hit first, since each one alone sets 0x2.
                    if (this.thePlaylist.activeIndex < 0 && this.thePlaylist.pendingIndex < 0 && !this.showingPromo)
                        flags |= 0x2;
                    else if (!this.mediaIsReady())
                        flags |= 0x2;
                    else if (this.saveState != MyBitmap.bitmapSaveState.none || this.stillLoadingFrames)
                    {
                        flags |= 0x2;
                    }
                    else if (this.thePlaylist.isAnimCreation)
                    {
                        // In an animation-creation playlist, saving also needs the active texture
                        // and its bitmap to exist.
                        MyTexture tempTexture = CoreTextures.getTexture(this.activeItem.textureIndex);
                        if (tempTexture == null || tempTexture.bitmapImage == null)
                            flags |= 0x2;
                    }
                    break;
            }
            return flags;
        }

        /// <summary>
        /// Returns display values and slider positions for the controls. Slider cases convert a
        /// stored value into an index into the matching table. Any type not listed returns 0.
        /// </summary>
        public double getValuef(AppCmds.ValuesFloat typef)
        {
            switch (typef)
            {
                case AppCmds.ValuesFloat.zoomScale:
                    {
                        if (!this.isViewing360())
                        {
                            return this.theDoc.screenScale;
                        }
                        return this.active360.scale;
                    }
                case AppCmds.ValuesFloat.zoomPercent:
                    {
                        return (this.isViewing360() ? this.active360.scale : this.theDoc.screenScale) * 100;
                    }
                case AppCmds.ValuesFloat.zoomSlider:
                    {
                        // Zoom follows the 360 scale while viewing 360, and the document screen
                        // scale otherwise.
                        double scaleValue = this.isViewing360() ? this.active360.scale : this.theDoc.screenScale;
                        if (scaleValue <= kZoomLevel[0])
                            return 0;
                        // A value strictly between table entries a-1 and a+1 maps to index a, and
                        // the first match wins. With an ascending table, a value equal to entry a
                        // returns a. A value between entries a and a+1 returns a for a of 1 or
                        // more. A value between entries 0 and 1 returns 1. Values past the last
                        // window return the max index. The scale, size, width, height and delay
                        // sliders below use the same search.
                        for (int a = 1; a < kZoomLevelMaxIndex; ++a)
                        {
                            if (scaleValue > kZoomLevel[a - 1] && scaleValue < kZoomLevel[a + 1])
                                return a;
                        }
                        return kZoomLevelMaxIndex;
                    }
                case AppCmds.ValuesFloat.scaleSlider:
                    {
                        if (this.theDoc.screenScale <= kAnimScale[0])
                            return 0;
                        for (int sliderIndex = 1; sliderIndex < kAnimScaleMaxIndex; ++sliderIndex)
                        {
                            if (this.theDoc.screenScale > kAnimScale[sliderIndex - 1] && this.theDoc.screenScale < kAnimScale[sliderIndex + 1])
                                return sliderIndex;
                        }
                        return kAnimScaleMaxIndex;
                    }
                // The angle is divided by 180, so 90 degrees gives 0.5. While viewing 360 the sign
                // of the z angle is flipped.
                case AppCmds.ValuesFloat.angleRatio:
                    {
                        if (this.isViewing360())
                        {
                            return -this.active360.angles.z / 180;
                        }
                        // The item angle is reported when the item is being rotated, or in print
                        // preview unless the page is being rotated. Otherwise the page angle is
                        // used, matching how togglePrint moves rotation between them.
                        if (this.touchProcess == AppCore.AppTouchProcess.rotateItem || (this.touchProcess != AppCore.AppTouchProcess.rotatePage && this.printPreviewOn))
                        {
                            return this.activeItem.angle / 180;
                        }
                        return this.activePage.angle / 180;
                    }
                case AppCmds.ValuesFloat.angleDegrees:
                    {
                        if (this.isViewing360())
                        {
                            return -this.active360.angles.z;
                        }
                        if (this.touchProcess == AppCore.AppTouchProcess.rotateItem || (this.touchProcess != AppCore.AppTouchProcess.rotatePage && this.printPreviewOn))
                        {
                            return this.activeItem.angle;
                        }
                        return this.activePage.angle;
                    }
                case AppCmds.ValuesFloat.heightAngle:
                    {
                        return this.active360.heightAngle;
                    }
                case AppCmds.ValuesFloat.sphereBounds:
                    {
                        return this.active360.sphereBounds;
                    }
                case AppCmds.ValuesFloat.sphereBounds100:
                    {
                        return this.active360.sphereBounds * 100;
                    }
                case AppCmds.ValuesFloat.fieldOfView:
                    {
                        return this.active360.fieldOfView;
                    }
                case AppCmds.ValuesFloat.stitchingOverlap:
                    {
                        return this.active360.stitchingOverlap;
                    }
                case AppCmds.ValuesFloat.quality:
                    {
                        return this.saveSettings.qualityImage;
                    }
                case AppCmds.ValuesFloat.size360:
                case AppCmds.ValuesFloat.size360Slider:
                    {
                        // size360 returns the stored save size. The slider variant maps that size
                        // to a kSize360 index.
                        if (typef == AppCmds.ValuesFloat.size360)
                            return this.saveSize;
                        if (this.saveSize <= kSize360[0])
                            return 0;
                        for (int sizeIndex = 1; sizeIndex < kSize360MaxIndex; ++sizeIndex)
                        {
                            if (this.saveSize > kSize360[sizeIndex - 1] && this.saveSize < kSize360[sizeIndex + 1])
                                return sizeIndex;
                        }
                        return kSize360MaxIndex;
                    }
                case AppCmds.ValuesFloat.width360:
                case AppCmds.ValuesFloat.width360Slider:
                    {
                        // The width360 value is read from the export specs, while the slider index
                        // is computed from saveWidth. The height cases follow the same split.
                        if (typef == AppCmds.ValuesFloat.width360)
                            return this.saveSettings.exportSpecs.destWidth;
                        if (this.saveWidth <= kWidthHeight[0])
                            return 0;
                        for (int widthIndex = 1; widthIndex < kWidthHeightMaxIndex; ++widthIndex)
                        {
                            if (this.saveWidth > kWidthHeight[widthIndex - 1] && this.saveWidth < kWidthHeight[widthIndex + 1])
                                return widthIndex;
                        }
                        return kWidthHeightMaxIndex;
                    }
                case AppCmds.ValuesFloat.height360:
                case AppCmds.ValuesFloat.height360Slider:
                    {
                        if (typef == AppCmds.ValuesFloat.height360)
                            return this.saveSettings.exportSpecs.destHeight;
                        if (this.saveHeight <= kWidthHeight[0])
                            return 0;
                        for (int heightIndex = 1; heightIndex < kWidthHeightMaxIndex; ++heightIndex)
                        {
                            if (this.saveHeight > kWidthHeight[heightIndex - 1] && this.saveHeight < kWidthHeight[heightIndex + 1])
                                return heightIndex;
                        }
                        return kWidthHeightMaxIndex;
                    }
                case AppCmds.ValuesFloat.delay:
                case AppCmds.ValuesFloat.delaySlider:
                    {
                        // While the animation is paused, the delay shows the current frame's own
                        // delay times 100, rounded to the nearest integer. For example, 0.066
                        // becomes 7. Otherwise the stored frameDelay is used.
                        int delayValue = this.frameDelay;
                        MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                        if (imageTex != null && imageTex.animIsPaused())
                            delayValue = (int)(imageTex.animGetFrameDelay(imageTex.animGetCurFrame()) * 100 + 0.5);
                        if (typef == AppCmds.ValuesFloat.delay)
                            return delayValue;
                        if (delayValue <= kAnimDelay[0])
                            return 0;
                        for (int delayIndex = 1; delayIndex < kAnimDelayMaxIndex; ++delayIndex)
                        {
                            if (delayValue > kAnimDelay[delayIndex - 1] && delayValue < kAnimDelay[delayIndex + 1])
                                return delayIndex;
                        }
                        return kAnimDelayMaxIndex;
                    }
                case AppCmds.ValuesFloat.dpi:
                    {
                        // The fallback of 72 covers both having no active media and a zero texture
                        // height, so the division below never divides by a zero texture height.
                        if (!this.mediaIsActive() || this.activeItem.textureHeight == 0)
                            return 72;
                        // Pixel height divided by printed height in inches. For example, 3000
                        // pixels over a radius of 5 inches, which is 10 inches tall, gives 300.
                        return this.activeItem.textureHeight / DocUnits.convert(this.activeItem.unitRadius.y * 2, this.theDoc.unitStorage, DocUnits.DocUnit.inch);
                    }
                // Margins are stored in the document's storage unit and converted to the display
                // unit for the controls.
                case AppCmds.ValuesFloat.marginL:
                    {
                        return DocUnits.convert(this.activePage.unitMarginL, this.theDoc.unitStorage, this.theDoc.unitDisplay);
                    }
                case AppCmds.ValuesFloat.marginR:
                    {
                        return DocUnits.convert(this.activePage.unitMarginR, this.theDoc.unitStorage, this.theDoc.unitDisplay);
                    }
                case AppCmds.ValuesFloat.marginB:
                    {
                        return DocUnits.convert(this.activePage.unitMarginB, this.theDoc.unitStorage, this.theDoc.unitDisplay);
                    }
                case AppCmds.ValuesFloat.marginT:
                    {
                        return DocUnits.convert(this.activePage.unitMarginT, this.theDoc.unitStorage, this.theDoc.unitDisplay);
                    }
                // Frame count and current frame are 0 when the active item has no texture.
                case AppCmds.ValuesFloat.numFrames:
                    {
                        MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                        return imageTex == null ? 0 : imageTex.animGetNumFrames();
                    }
                case AppCmds.ValuesFloat.currentFrame:
                    {
                        MyTexture imageTex = CoreTextures.getTexture(this.activeItem.textureIndex);
                        return imageTex == null ? 0 : imageTex.animGetCurFrame();
                    }
            }
            return 0;
        }
    }
}
