using System;
using System.Windows.Forms;
using App.Doc;
using App.Menus;
using Tools.Platform;
using Tools.Common;
using Tools.Metadata;
using App.UI;
using OpenTK;
using Rendering.FileIO;
using Rendering.Model;
using Rendering.Platform;
using Rendering.Tools;
using Rendering.Core;
using Rendering.Mathe;

namespace App.Core
{
	// Main management object of the application.

	partial class AppCore
	{
		// Show a file-save dialog for doing Save As, returning the path
		// of the file to which to save, or ""
		private string saveAsQuery()
		{
			MyTexture texture = CoreTextures.getTexture(activeItem.textureIndex);
			// An item counts as video only when it has a nonzero animation duration and is being
			// exported flat; a 360 destination always takes the 360 naming branch below.
			bool sourceVideo = texture != null &&
				texture.animGetDuration() != 0.0 &&
				saveSettings.exportSpecs.destSampler.uvType == MathUV360.flat360;

			string path = CoreTextures.theTextures[activeItem.textureIndex].fileName;

			// special case to query a skybox using six images...
			if (saveSettings.exportSpecs.sourceSampler.uvType == MathUV360.cubemap &&
				saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)
			{
				// determine the file name from the background3D 360 coordinates...
				const int kBackground = 2;
				// For a cubemap source the suggested name comes from the cube's common name on the
				// background3D texture rather than from the 2D item, since the 2D item names only
				// one face.
				int index = modelMedia3D.materialArray[kBackground].getTexture(MdlMaterial.MdlMapType.background3D);
				CoreCubeRef cubemapFile = CoreTextures.theTextures[index].cubemapFile;
				if (cubemapFile != null)
				{
					path = cubemapFile.getCommonName(true, true);
				}
			}

			// strip any current extension from the file name...
			string extension = MyFile.getExtension(path).ToLower();
			// Substring assumes getExtension returns the trailing text of path including its dot,
			// so only the extension is removed; an empty extension leaves the path unchanged.
			path = path.Substring(0, path.Length - extension.Length);

			// provide an appropriate default extension...
			if (saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)
			{
				switch (saveSettings.exportSpecs.destSampler.uvType)
				{
				case MathUV360.equiAngularCubemap:
					path += " [eac]";
					break;
				case MathUV360.equirectangular:
					path += " [equi]";
					break;
				case MathUV360.elliptical:
					path += " [ellipse]";
					break;
				case MathUV360.fisheye:
					path += " [fisheye]";
					break;
				case MathUV360.screen:
					path += " [screen]";
					break;
				// A cubemap destination gets no tag, because its six output names are derived from
				// this base name rather than from a single file.
				case MathUV360.cubemap:
					break;
				default:
					path += " [360]";
					break;
				}
				// Every 360 destination, cubemap included, falls back to .png when no 360 suffix
				// has been configured.
				path += saveSuffix360.Length != 0 ? saveSuffix360 : ".png";

			}
			else if (sourceVideo)
			{
				if (saveSuffixAnim.Length == 0 || extension.Equals(saveSuffixAnim))
				{
					// When no animation suffix is configured, or the configured one matches the
					// source, the default is swapped so Save As never proposes overwriting the
					// source in its own format: a .gif source gets .webp, anything else gets .gif.
					path += extension.Equals(".gif") ? ".webp" : ".gif";
				}
				else
				{
					path += saveSuffixAnim;
				}
			}
			else
			{
				if (saveSuffixStill.Length == 0 || extension.Equals(saveSuffixStill))
				{
					// Same rule for stills: a .png source defaults to .jpg, any other source
					// defaults to .png, so the suggested name differs from the file being viewed.
					path += extension.Equals(".png") ? ".jpg" : ".png";
				}
				else
				{
					path += saveSuffixStill;
				}
			}

			// put up a save-file dialog...
			//	(accepts conversion flags for animation and for 2D vs. 360)
			string folderPath = thePlaylist.isTopLevel ? null : thePlaylist.playlistPath;

			// ensure that the user can interact with a modal dialog...
			MySystem.setCursorVisible(true);

			// ensure that the SaveAs dialog is not impacted by FileWatcher events...
			string restorePath = fileWatcher.getPath();
			// The watcher is emptied for the life of the modal dialog so folder events raised
			// while the user browses or writes the file do not reload the playlist underneath it;
			// it is always restored below, even when the dialog returns "".
			fileWatcher.setPath("");		// stops the watcher

			string dest = MyFile.querySaveImage(localizer.translate("Save image file"),
				folderPath, path, sourceVideo,
				saveSettings.exportSpecs.destSampler.uvType != MathUV360.cubemap);

			// resume using the previous folder path (or a new one from the Save As)...
			fileWatcher.setPath(restorePath);

			// An empty string means the user cancelled.
			return dest;
		}

		// Scale the size of the document to show clearly the active item
		private void scaleToShowItem(bool doNotEnlarge)
		{
			// establish the rotated bounds of the image, including its margins...
			//	(doesn't search rotated corners of the media,
			//	 the areas between them are fairly well represented)
			double l = activeItem.unitCenter.x - activeItem.rotatedRadius.x;
			// The bounds are the union of the item's rotated box and the page's rotated box, so
			// the page margins stay in view even when the image is smaller than the page.
			double r = activeItem.unitCenter.x + activeItem.rotatedRadius.x;
			double b = activeItem.unitCenter.y - activeItem.rotatedRadius.y;
			double t = activeItem.unitCenter.y + activeItem.rotatedRadius.y;
			if (-activePage.rotatedRadius.x < l) l = -activePage.rotatedRadius.x;
			if (activePage.rotatedRadius.x > r) r = activePage.rotatedRadius.x;
			if (-activePage.rotatedRadius.y < b) b = -activePage.rotatedRadius.y;
			if (activePage.rotatedRadius.y > t) t = activePage.rotatedRadius.y;

			// allow for the corner rendering adjustment in the open state...
			double adjust = !printPreviewOn ? 0.0 : nodeTouchRadius + nodeRenderRadius;

			// establish the size of the visible area in unit terms...
			MathVec2 radius = new MathVec2();
			// Print preview draws corner handles, so their touch and render radii are reserved on
			// every side; outside print preview the adjustment is zero.
			theDoc.convertScreenToUnit(theDoc.screenRadiusUsable.x - adjust,
				theDoc.screenRadiusUsable.y - adjust, theDoc.unitStorage, radius);
			double cx = (r + l) / 2.0;
			double cy = (t + b) / 2.0;
			double x = (r - l) / 2.0;
			double y = (t - b) / 2.0;
			// A zero-width or zero-height extent makes this ratio infinite; the smaller ratio
			// below then decides the scale.
			double ratioH = radius.x / x;
			double ratioV = radius.y / y;

			// set the new scale so that x and y dimensions all get shown...
			double desiredScale = MyString.roundDouble(ratioH < ratioV ? ratioH : ratioV, 6);
			// With doNotEnlarge set, the call may only shrink the view; an existing scale at or
			// below the fitting scale is kept, and the title and centre are left alone.
			if (doNotEnlarge && theDoc.screenScale <= desiredScale)
			{
				return;
			}
			theDoc.screenScale = desiredScale;
			setWindowTitle();

			// apply the new scale with the requested image centered in the page...
			activePage.onscreenCenter.x =  -theDoc.convertUnitToScreenX(cx, theDoc.unitStorage) * theDoc.screenScale;
			activePage.onscreenCenter.y =  -theDoc.convertUnitToScreenY(cy, theDoc.unitStorage) * theDoc.screenScale;
			activePage.computeScreenRadius();
			activeItem.computeScreenDimenions();
		}

		// Compute a DocScaleViaMode value based on client mode
		private double getDocScaleViaMode(MenuZoom.Values mode)
		{
			double desiredScale;

			switch (mode)
			{
			case MenuZoom.Values.fitInScreen:
				double adjust = !printPreviewOn ? 0.0 : nodeTouchRadius + nodeRenderRadius;
				MathVec2 radius = new MathVec2();
				theDoc.convertScreenToUnit(theDoc.screenRadiusUsable.x - adjust,
					theDoc.screenRadiusUsable.y - adjust, theDoc.unitStorage,
					radius);
				// Fit uses the corner-handle margin just as scaleToShowItem does; fill below uses
				// the full usable radius, because filling is allowed to crop.
				desiredScale = activePage.computeFitInBounds(radius, true);

				break;
			case MenuZoom.Values.fillScreen:
				radius = new MathVec2();
				theDoc.convertScreenToUnit(theDoc.screenRadiusUsable.x,
					theDoc.screenRadiusUsable.y, theDoc.unitStorage, radius);
				desiredScale = activePage.computeFillBounds(radius, true);

				break;
			case MenuZoom.Values.scale25:
				desiredScale = 0.25;
				break;
			case MenuZoom.Values.scale50:
				desiredScale = 0.5;
				break;
			case MenuZoom.Values.scale100:
				desiredScale = 1.0;
				break;
			case MenuZoom.Values.scale200:
				desiredScale = 2.0;
				break;
			case MenuZoom.Values.scale400:
				desiredScale = 4.0;
				break;
			// Unknown modes fall back to 100%.
			default:
				desiredScale = 1.0;
				break;
			}
			return MyString.roundDouble(desiredScale, 6);
		}

		// Set the specified margin and mark UI as needing update; value is in display units
		private void setMargin(AppCmds.ValuesFloat whichMargin, double value, bool constrain)
		{
			// convert from display to storage, restricting precision
			value = DocUnits.convert(value, theDoc.unitStorage, theDoc.unitDisplay);
			if (constrain)
			{
				// The value is rounded half away from zero in display units, to 0.1 when
				// constrained and to 0.001 otherwise, and then converted back. For example, 1.25
				// becomes 1.3, and -1.25 becomes -1.3.
				value = (int)((value * 10.0) + (value < 0.0 ? -0.5 : 0.5)) / 10.0;
			}
			else
			{
				value = (int)((value * 1000.0) + (value < 0.0 ? -0.5 : 0.5)) / 1000.0;
			}
			value = DocUnits.convert(value, theDoc.unitDisplay, theDoc.unitStorage);

			// bail if the value isn't really changing...
			double current;
			switch (whichMargin)
			{
			case AppCmds.ValuesFloat.marginL:
				current = activePage.unitMarginL;
				break;
			case AppCmds.ValuesFloat.marginR:
				current = activePage.unitMarginR;
				break;
			case AppCmds.ValuesFloat.marginB:
				current = activePage.unitMarginB;
				break;
			case AppCmds.ValuesFloat.marginT:
				current = activePage.unitMarginT;
				break;
			default:
				return;
			}
			// The comparison is made after rounding, so a request that rounds to the stored margin
			// changes nothing and does not trigger the control refresh.
			if (current == value)
			{
				return;
			}

			// set the value...
			switch (whichMargin)
			{
			case AppCmds.ValuesFloat.marginL:
				activePage.unitMarginL = value;
				break;
			case AppCmds.ValuesFloat.marginR:
				activePage.unitMarginR = value;
				break;
			case AppCmds.ValuesFloat.marginB:
				activePage.unitMarginB = value;
				break;
			case AppCmds.ValuesFloat.marginT:
				activePage.unitMarginT = value;
				break;
			default:
				return;
			}

			// margin change could invalidate "fit/fill" choice...
			if (editFitMargin != MenuPictureSize.Values.custom)
			{
				// A fit or fill picture size depends on the margins, so it is reapplied; a custom
				// size is left as it is.
				activeItem.setPictureSize(editFitMargin);
			}

			// this sets applyChanges and applyAll appropriately...
			needToSetControls = true;
		}

		// Update the titlebar based on the current item
		private void setWindowTitle()
		{
			if (!hasFocus)
			{
				// The title is not rebuilt while the window is unfocused; the next focused call
				// refreshes it.
				return;		// when transitioning to/from full screen
			}

			string fileWindow;

			string index1 = "";		// playlist item name
			string index2 = "";		// playlist item size (when the model exists)
			string index3 = "";		// playlist item zoom scale (when a texture exists)

			// determine the playlist index based on whether there is a pending playlist...
			bool hasPending = thePlaylist.pendingIndex >= 0;
			// A pending index is shown ahead of the active one so the title names the item being
			// loaded. No texture is read while a load is pending, so the size and zoom parts stay
			// blank.
			int index = hasPending ? thePlaylist.pendingIndex : thePlaylist.activeIndex;

			if (!showingPromo && showingTopLevel())
			{
				// title for top level -- no folder or file...
				fileWindow = MyFile.appName;
				fileNameTime = 0.0;
			}
			else if (!showingPromo && (thePlaylist.scanHasBegun || index < 0))
			{
				// title for scanning -- no file yet...
				fileWindow = thePlaylist.playlistPath;
			}
			else
			{
				// title with file name and zoom setting...
				MyTexture texture = null;
				if (!hasPending)
				{
					texture = CoreTextures.getTexture(activeItem.textureIndex);
				}

				if (texture != null)
				{
					index2 = texture.specWidth.ToString() + " × " + texture.specHeight.ToString();
					index3 = localizer.stringFromPercent(getValuef(AppCmds.ValuesFloat.zoomPercent), 0, 0, false);
				}
				else
				{
					index2 = "";
					index3 = "";
				}

				// files don't attach in promo mode...
				if (showingPromo)
				{
					fileWindow = "";
					index1 = CoreTextures.theTextures[activeItem.textureIndex].fileName;
				}
				else
				{
					fileWindow = MyFile.getFileName(thePlaylist.playlistPath);
					index1 = thePlaylist.fileNames[index];
				}
			}

			// Each later part is appended only after a non-empty prefix, so in promo mode, where
			// fileWindow is "", the window title stays empty while the render text below still
			// shows the item name.
			string titlebar = fileWindow;
			if (titlebar.Length != 0 && index1.Length != 0)
			{
				titlebar = titlebar + " | " + index1;
			}
			if (titlebar.Length != 0 && index2.Length != 0)
			{
				titlebar = titlebar + " | " + index2;
			}
			if (titlebar.Length != 0 && index3.Length != 0)
			{
				titlebar = titlebar + " | " + index3;
			}
			MySystem.setWindowTitle(titlebar);

			// do the same for the render text...
			textFileInfo[0].setText(fileWindow);
			textFileInfo[1].setText(index1);
			textFileInfo[2].setText(index2);
			// The zoom text is bracketed only when present, so no empty "()" is drawn.
			if (index3.Length == 0)
			{
				textFileInfo[3].setText(index3);
			}
			else
			{
				textFileInfo[3].setText("(" + index3 + ")");
			}
		}


		// Prefs

		// Read user preferences from persistent memory; if not found, defaults apply
		private void prefsRead()
		{
			// set explicit defaults not existing in the pref file...
			moveMode360 = MenuMoveMode360.Values.normal;
			gridlines360 = true;

			// read any stored data in memory...
			MyString tagString = new MyString();
			if (!MyPrefs.readMyString("settings", tagString))
			{
				tagString.dispose();
				tagString = null;
				return;
			}

			// parse the tag data to obtain user preferences...
			FileReader parser = new FileReader(tagString);
			// The first tag is the instance-data header that prefsWrite opens with.
			parser.readNextTag();		// skip header block

			// Reading stops at the end tag or when no tag remains; unknown tags are skipped with
			// their scope, so files from other builds still load.
			while (parser.readNextTag() && parser.readTag != FileReader.kIntEndTag)
			{
				if (parser.readTag == kTagBackground)
				{
					int value = MenuBGColor.convertIdentifierToInt(parser.readData);
					// The numValues sentinel means the identifier was not recognised, and the
					// current value is kept; the numValues and numUnits checks below work the
					// same way.
					if (value != (int) MenuBGColor.Values.numValues)
					{
						activeBackground = MenuBGColor.convertIntToValue(value);
					}
				}
				else if (parser.readTag == kTagInitialZoom)
				{
					int value = MenuZoomDefault.convertIdentifierToInt(parser.readData);
					if (value != (int) MenuZoomDefault.Values.numValues)
					{
						initialZoom = MenuZoomDefault.convertIntToValue(value);
					}
				}
				else if (parser.readTag == kTagInitialZoom360)
				{
					int value = MenuZoomDefault.convertIdentifierToInt360(parser.readData);
					if (value != (int) MenuZoomDefault.Values360.numValues)
					{
						initialZoom360 = MenuZoomDefault.convertIntToValue360(value);
					}
				}
				else if (parser.readTag == kTagEnable360UI)
				{
					// play back as if it were a command, other than UserPrefs...
					if (instancedUI)
					{
						uiMain.enable360UI = true;
					}
					else if ((AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1) == 0)
					{
						AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
					}
				}
				else if (parser.readTag == kTagEnableMetadataUI)
				{
					if (instancedUI)
					{
						uiMain.enableMetadataUI = true;
					}
					else if ((AppEntry.getCommandStatus(AppCmds.CmdTypes.toggleMetadataUI) & 1) == 0)
					{
						AppEntry.processCommand(AppCmds.CmdTypes.toggleMetadataUI);
					}
				}
				else if (parser.readTag == kTagLockMetadata)
				{
					if (instancedUI)
					{
						uiMain.metadataLock = true;
					}
					else if ((AppEntry.getCommandStatus(AppCmds.CmdTypes.toggleLock) & 1) == 0)
					{
						AppEntry.processCommand(AppCmds.CmdTypes.toggleLock);
					}
				}
				else if (parser.readTag == kTagDisplayUnit)
				{
					DocUnits.DocUnit unit = DocUnits.convertIdentifierToUnit(parser.readData);
					if (unit != DocUnits.DocUnit.numUnits)
					{
						theDoc.unitDisplay = unit;
					}
				}
				else if (parser.readTag == kTagMarginL)
				{
					double inch100th = DocUnits.convert(activePage.unitMarginL, theDoc.unitStorage, DocUnits.DocUnit.inch100th);
					inch100th = parser.readDataAsDouble(inch100th);
					// Margins are stored in hundredths of an inch and accepted from 0 to 1500,
					// that is 0 to 15 inches. The current margin is passed as the read default, so
					// data that cannot be parsed leaves the margin unchanged.
					if (inch100th >= 0.0 && inch100th <= 1500.0)
					{
						activePage.unitMarginL = DocUnits.convert(inch100th, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
					}
				}
				else if (parser.readTag == kTagMarginR)
				{
					double inch100th = DocUnits.convert(activePage.unitMarginR, theDoc.unitStorage, DocUnits.DocUnit.inch100th);
					inch100th = parser.readDataAsDouble(inch100th);
					if (inch100th >= 0.0 && inch100th <= 1500.0)
					{
						activePage.unitMarginR = DocUnits.convert(inch100th, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
					}
				}
				else if (parser.readTag == kTagMarginB)
				{
					double inch100th = DocUnits.convert(activePage.unitMarginB, theDoc.unitStorage, DocUnits.DocUnit.inch100th);
					inch100th = parser.readDataAsDouble(inch100th);
					if (inch100th >= 0.0 && inch100th <= 1500.0)
					{
						activePage.unitMarginB = DocUnits.convert(inch100th, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
					}
				}
				else if (parser.readTag == kTagMarginT)
				{
					double inch100th = DocUnits.convert(activePage.unitMarginT, theDoc.unitStorage, DocUnits.DocUnit.inch100th);
					inch100th = parser.readDataAsDouble(inch100th);
					if (inch100th >= 0.0 && inch100th <= 1500.0)
					{
						activePage.unitMarginT = DocUnits.convert(inch100th, DocUnits.DocUnit.inch100th, theDoc.unitStorage);
					}
				}
				else if (parser.readTag == kTagSSInterval)
				{
					double interval = parser.readDataAsDouble(slideshowInterval);
					// The slideshow interval must be above 0 and at most 600 seconds.
					if (interval > 0.0 && interval <= 600.0)
					{
						slideshowInterval = interval;
					}
				}
				else if (parser.readTag == kTag360ViewMode)
				{
					int value = MenuView360.convertIdentifierToInt(parser.readData);
					if (value != (int) MenuView360.Values.numValues)
					{
						// The materials and shaders are touched only on a real change. All four 3D
						// materials share one background style, and their shaders are nulled so
						// they are rebuilt for the new view.
						if (active360.view360 != MenuView360.convertIntToValue(value))
						{
							active360.view360 = MenuView360.convertIntToValue(value);
							previous360.view360 = active360.view360;

							modelMedia3D.materialArray[0].backgroundStyle = MenuView360.convertValueToView360(active360.view360);
							modelMedia3D.materialArray[1].backgroundStyle = modelMedia3D.materialArray[0].backgroundStyle;
							modelMedia3D.materialArray[2].backgroundStyle = modelMedia3D.materialArray[0].backgroundStyle;
							modelMedia3D.materialArray[3].backgroundStyle = modelMedia3D.materialArray[0].backgroundStyle;

							modelMedia3D.materialArray[0].shader.setNullShader();
							modelMedia3D.materialArray[1].shader.setNullShader();
							modelMedia3D.materialArray[2].shader.setNullShader();
							modelMedia3D.materialArray[3].shader.setNullShader();
						}
					}
				}
				else if (parser.readTag == kTag360MoveMode)
				{
					int value = MenuMoveMode360.convertIdentifierToInt(parser.readData);
					if (value != (int) MenuMoveMode360.Values.numValues)
					{
						moveMode360 = MenuMoveMode360.convertIntToValue(value);
					}
				}
				else if (parser.readTag == kTag360FieldOfView)
				{
					double value = parser.readDataAsDouble(active360.fieldOfView);
					if (value >= 0.0 && value <= 360.0)
					{
						active360.fieldOfView = value;
						spec360.fieldOfView = active360.fieldOfView;
					}
				}
				else if (parser.readTag == kTag360StitchingOverlap)
				{
					double value = parser.readDataAsDouble(active360.stitchingOverlap);
					if (value >= 0.0 && value <= 30.0)
					{
						active360.stitchingOverlap = value;
						spec360.stitchingOverlap = active360.stitchingOverlap;
					}
				}
				else if (parser.readTag == kTag360Gridlines)
				{
					gridlines360 = false;
				}
				else
				{
					parser.skipScopeOfTag();
				}
			}
			parser.dispose();
			parser = null;
			tagString.dispose();
			tagString = null;
		}

		// Write the user preferences to persistent memory
		private void prefsWrite(bool doFlush)
		{
			// encode the user preferences as tags in a string...
			MyString tagString = new MyString();
			FileWriter encoder = new FileWriter(tagString);

			// The header tag must stay first, because prefsRead skips it blindly.
			encoder.writeTag(kTagInstanceData, '[');

			int value = MenuBGColor.convertValueToInt(activeBackground);
			// The identifier strings are written quoted, and prefsRead maps them back through the
			// matching convertIdentifierToInt.
			encoder.writeTagWithString(kTagBackground, "\"" + MenuBGColor.kIdentifiers[value] + "\"", ' ');

			value = MenuZoomDefault.convertValueToInt(initialZoom);
			encoder.writeTagWithString(kTagInitialZoom, "\"" + MenuZoomDefault.kIdentifiers[value] + "\"", ' ');

			value = MenuZoomDefault.convertValueToInt360(initialZoom360);
			encoder.writeTagWithString(kTagInitialZoom360, "\"" + MenuZoomDefault.kIdentifiers360[value] + "\"", ' ');

			// because the commands can be played back using commands...
			bool active360UI;
			if (instancedUI)
			{
				active360UI = uiMain.enable360UI;
			}
			else
			{
				active360UI = (AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1) != 0;
			}
			if (active360UI)
			{
				encoder.writeTag(kTagEnable360UI, ' ');
			}

			bool activeMetadataUI;
			if (instancedUI)
			{
				activeMetadataUI = uiMain.enableMetadataUI;
			}
			else
			{
				activeMetadataUI = (AppEntry.getCommandStatus(AppCmds.CmdTypes.toggleMetadataUI) & 1) != 0;
			}
			if (activeMetadataUI)
			{
				encoder.writeTag(kTagEnableMetadataUI, ' ');
			}

			bool metadataLock;
			if (instancedUI)
			{
				metadataLock = uiMain.metadataLock;
			}
			else
			{
				metadataLock = (AppEntry.getCommandStatus(AppCmds.CmdTypes.toggleLock) & 1) != 0;
			}
			if (metadataLock)
			{
				encoder.writeTag(kTagLockMetadata, ' ');
			}

			encoder.writeTagWithString(kTagDisplayUnit, "\"" + DocUnits.convertUnitToIdentifier(theDoc.unitDisplay) + "\"", ' ');

			// Writing with 4 decimals in hundredths of an inch keeps the margin round trip in
			// prefsRead exact to 0.0001 of a hundredth of an inch.
			encoder.writeTagWithDouble(kTagMarginL, DocUnits.convert(activePage.unitMarginL, theDoc.unitStorage, DocUnits.DocUnit.inch100th), ' ', 4);
			encoder.writeTagWithDouble(kTagMarginR, DocUnits.convert(activePage.unitMarginR, theDoc.unitStorage, DocUnits.DocUnit.inch100th), ' ', 4);
			encoder.writeTagWithDouble(kTagMarginB, DocUnits.convert(activePage.unitMarginB, theDoc.unitStorage, DocUnits.DocUnit.inch100th), ' ', 4);
			encoder.writeTagWithDouble(kTagMarginT, DocUnits.convert(activePage.unitMarginT, theDoc.unitStorage, DocUnits.DocUnit.inch100th), ' ', 4);

			encoder.writeTagWithDouble(kTagSSInterval, slideshowInterval, ' ', 3);

			value = MenuView360.convertValueToInt(active360.view360);
			encoder.writeTagWithString(kTag360ViewMode, "\"" + MenuView360.kIdentifiers[value] + "\"", ' ');

			value = MenuMoveMode360.convertValueToInt(moveMode360);
			encoder.writeTagWithString(kTag360MoveMode, "\"" + MenuMoveMode360.kIdentifiers[value] + "\"", ' ');

			encoder.writeTagWithDouble(kTag360FieldOfView, active360.fieldOfView, ' ', 3);
			encoder.writeTagWithDouble(kTag360StitchingOverlap, active360.stitchingOverlap, ' ', 3);

			// The gridlines tag is written only when gridlines are off; its presence alone means
			// off.
			if (!gridlines360)
			{
				encoder.writeTag(kTag360Gridlines, ' ');
			}
			encoder.writeEndTag();

			// store the string in the struct of prefs info...
			MyPrefs.writeMyString("settings", tagString);
			// The flush is optional so that callers can batch writes.
			if (doFlush)
			{
				MyPrefs.flush();
			}

			encoder.dispose();
			encoder = null;
			tagString.dispose();
			tagString = null;
		}

		// Set the backgrounds of the text mats based on the current background
		private void applyColorsForUI()
		{
			// update window background...
			MenuBGColor.applyColorsForUI(activeBackground);

			// update and menu texts...
			MdlMaterial mat = textMain.getStyleMat(0, false);
			// Dark backgrounds get light grey text, and light backgrounds get dark grey text. Any
			// other background gets green text.
			if (activeBackground == MenuBGColor.Values.black ||
				activeBackground == MenuBGColor.Values.darkGray ||
				activeBackground == MenuBGColor.Values.darkerGray)
			{
				mat.materialDiffuse[0] = 0.8f;
				mat.materialDiffuse[1] = 0.8f;
				mat.materialDiffuse[2] = 0.8f;
			}
			else if (activeBackground == MenuBGColor.Values.white ||
				activeBackground == MenuBGColor.Values.lightGray ||
				activeBackground == MenuBGColor.Values.lighterGray)
			{
				mat.materialDiffuse[0] = 0.2f;
				mat.materialDiffuse[1] = 0.2f;
				mat.materialDiffuse[2] = 0.2f;
			}
			else
			{
				mat.materialDiffuse[0] = 0.0f;
				mat.materialDiffuse[1] = 0.8f;
				mat.materialDiffuse[2] = 0.0f;
			}

			// and the angle texts...
			float[] color = UI_Control.getColorUI(UI_Control.UI_Colors.fore, 0);
			mat = textAngleX.getStyleMat(0, false);
			mat.materialDiffuse[0] = color[0];
			mat.materialDiffuse[1] = color[1];
			mat.materialDiffuse[2] = color[2];
			mat.materialAlpha = color[3];
			color = UI_Control.getColorUI(UI_Control.UI_Colors.stroke, 0);
			// Style 8 holds the outline stroke, while style 0 holds the fill.
			mat = textAngleX.getStyleMat(8, false);
			mat.materialDiffuse[0] = color[0];
			mat.materialDiffuse[1] = color[1];
			mat.materialDiffuse[2] = color[2];
			mat.materialAlpha = color[3];

			color = UI_Control.getColorUI(UI_Control.UI_Colors.fore, 0);
			mat = textAngleY.getStyleMat(0, false);
			mat.materialDiffuse[0] = color[0];
			mat.materialDiffuse[1] = color[1];
			mat.materialDiffuse[2] = color[2];
			mat.materialAlpha = color[3];
			color = UI_Control.getColorUI(UI_Control.UI_Colors.stroke, 0);
			mat = textAngleY.getStyleMat(8, false);
			mat.materialDiffuse[0] = color[0];
			mat.materialDiffuse[1] = color[1];
			mat.materialDiffuse[2] = color[2];
			mat.materialAlpha = color[3];
		}

		private void setClockSpeed(int speed)
		{
		}


		//
		// Private methods
		//

		// Prepare for a playlist index change by checking for item validity and pending slideshow
		private void setPendingMedia()
		{
			if (thePlaylist.pendingIndex < 0)
			{
				return;		// nothing to do...
			}

			// A request for the item already showing is dropped and the pending state is cleared.
			if (thePlaylist.pendingIndex == thePlaylist.activeIndex)
			{
				thePlaylist.pendingIndex = -1;
				return;		// invalid request...
			}

			// establish whether the degree of 360 implementation...
			CoreCubeRef cr = new CoreCubeRef();
			cr.autoArrangeSides = true;
			// cr is kept only for a cubemap item; otherwise it is passed as null to setCubemap.
			if (!thePlaylist.isCubemap(thePlaylist.pendingIndex, cr))
			{
				cr.dispose();
				cr = null;
			}

			// set the material for the media and stickups model...
			const int kForeground = 0;
			const int kBackground = 2;

			const int kPrevious = 1;
			MdlMaterial mat = modelMedia2D.materialArray[kForeground];

			int prevItemQR;
			// In a slideshow the outgoing textures and transforms are copied into the previous
			// slots for the transition. The outgoing centre is shifted by the page centre, so the
			// outgoing item keeps its on-screen position after the page recentres. Without a
			// slideshow those slots are cleared.
			if (slideshowOn)
			{
				// save old item for use in transitions...
				int srcTextureIndex = mat.getTexture(MdlMaterial.MdlMapType.diffuse);
				modelMedia2D.materialArray[kPrevious].setTexture(MdlMaterial.MdlMapType.diffuse, srcTextureIndex);
				previousItem.copy(activeItem, true);
				previousItem.onscreenCenter.x += activePage.onscreenCenter.x;
				previousItem.onscreenCenter.y += activePage.onscreenCenter.y;
				modelMedia3D.materialArray[kPrevious].setTexture(MdlMaterial.MdlMapType.background2D, srcTextureIndex);
				previous360.copy(active360, true);

				// retrieve the previous 3D background texture index...
				int srcTextureIndex3D = modelMedia3D.materialArray[kBackground].getTexture(MdlMaterial.MdlMapType.background3D);
				const int kForegroundLOD = 3;
				modelMedia3D.materialArray[kForegroundLOD].setTexture(MdlMaterial.MdlMapType.background3D, srcTextureIndex3D);
				prevItemQR = srcTextureIndex;
			}
			else
			{
				modelMedia2D.materialArray[kPrevious].setTexture(MdlMaterial.MdlMapType.diffuse, -1);
				previousItem.setTexture(-1);
				prevItemQR = -1;

				modelMedia3D.materialArray[kPrevious].setTexture(MdlMaterial.MdlMapType.background2D, -1);
				previous360.resetTransformations(true);
				const int kForegroundLOD = 3;
				modelMedia3D.materialArray[kForegroundLOD].setTexture(MdlMaterial.MdlMapType.background3D, -1);
			}

			// The "?metadata" suffix is part of the texture request name here, and the same form
			// is used for the prefetch below.
			mat.setTexture(MdlMaterial.MdlMapType.diffuse,
				thePlaylist.playlistPath, thePlaylist.fileNames[thePlaylist.pendingIndex] + "?metadata");
			int texIndex = mat.getTexture(MdlMaterial.MdlMapType.diffuse);
			activeItem.setTexture(texIndex);
			modelMedia3D.materialArray[kForeground].setTexture(
				MdlMaterial.MdlMapType.background2D, texIndex);
			modelMedia3D.materialArray[kBackground].setCubemap(
				MdlMaterial.MdlMapType.background3D, cr, view360Active);
			if (cr != null)
			{
				cr.dispose();
				cr = null;
			}

			// set pause/play state for video...
			if (printPreviewOn)
			{
				MyTexture texture = CoreTextures.getTexture(texIndex);
				if (texture != null && !texture.animIsPaused())
				{
					texture.animTogglePause(true);
				}
				texture = CoreTextures.getTexture(prevItemQR);
				if (texture != null && texture.animIsPaused())
				{
					texture.animTogglePause(false);
				}
			}

			// mark the change as complete...
			thePlaylist.activeIndex = thePlaylist.pendingIndex;
			thePlaylist.pendingIndex = -1;
			needToSetControls = true;

			// retrieve the metadata for the new item...
			int fileIndex = dataPlaylist.getEntryIndex(thePlaylist.fileNames[thePlaylist.activeIndex], true);
			dataFile = dataPlaylist.getSubData(fileIndex);

			// compute or retrieve metadata...
			if (!mediaIsReady())
			{
				// file isn't ready yet, show the file name inside bracket tags...
				metadataEXIF = MdlText.makeTagString(4) + thePlaylist.fileNames[thePlaylist.activeIndex] + MdlText.makeTagString(0);
				metadataMaker = metadataEXIF;
				metadataXMP = metadataEXIF;
				metadataIPTC = metadataEXIF;
			}

			// prime the prev/next file caches...
			int prevIndex = thePlaylist.prevIndex();
			int nextIndex = thePlaylist.nextIndex();
			// The old neighbour textures are released before the new ones are registered, so each
			// neighbour holds at most one registration.
			CoreTextures.unregisterTexture(textureIndexPrev);				// may be -1, safely no-ops
			CoreTextures.unregisterTexture(textureIndexNext);
			textureIndexPrev = CoreTextures.registerTexture(thePlaylist.playlistPath,
				thePlaylist.fileNames[prevIndex] + "?metadata", true, false, true);
			textureIndexNext = CoreTextures.registerTexture(thePlaylist.playlistPath,
				thePlaylist.fileNames[nextIndex] + "?metadata", true, false, true);
			if (textureIndexPrev != -1)
			{
				CoreTextures.theTextures[textureIndexPrev].estimateType360 = true;
			}
			if (textureIndexNext != -1)
			{
				CoreTextures.theTextures[textureIndexNext].estimateType360 = true;
			}

			// start the slideshow transition...
			if (slideshowOn && previousItem.textureIndex >= 0 &&
				activeItem.textureIndex >= 0 &&
				previousItem.textureIsReady(false) &&
				mediaIsReady())
			{
				// The invoke is suppressed only when a transition starts from rest, not when one
				// is restarted midway.
				if (transTime == 0.0)
				{
					CoreTextures.suppressInvoke();
				}
				transTime = 0.5;		// seconds
			}
		}

		// Create metadata descriptions for display in upper left of window
		private void createMetadata()
		{
			metadataEXIF = "";
			metadataMaker = "";
			metadataXMP = "";
			metadataIPTC = "";
			if (exifData == null)
			{
				return;
			}
			// The high byte selects unknown-tag display: 0xFF00 shows them all and 0x0100 shows
			// the default set. The low bits choose the section, with 1 for EXIF and 2 for maker
			// notes.
			int showAny = metaShowUnknown ? 0xFF00 : 0x0100;
			MyString dest = new MyString();

			dest.builderBegin();
			if (MetaEXIF.descriptionEXIF(exifData, dest,
				1 | showAny, MdlText.makeTagString(0),
				MdlText.makeTagString(3), MdlText.makeTagString(4)))
			{
				dest.builderFlush();
				metadataEXIF = dest.theString;
			}
			// The builder is reset between sections, so each string holds only its own section; a
			// section that reports nothing stays "".
			dest.reset(false);
			if (MetaEXIF.descriptionEXIF(exifData, dest,
				2 | showAny, MdlText.makeTagString(0),
				MdlText.makeTagString(3), MdlText.makeTagString(4)))
			{
				dest.builderFlush();
				metadataMaker = dest.theString;
			}
			dest.reset(false);
			if (MetaXMP.descriptionXMP(exifData, dest,
				MdlText.makeTagString(0), MdlText.makeTagString(3),
				MdlText.makeTagString(4)))
			{
				dest.builderFlush();
				metadataXMP = dest.theString;
			}
			dest.reset(false);
			if (MetaIPTC.descriptionIPTC(exifData, dest,
				MdlText.makeTagString(0), MdlText.makeTagString(3),
				MdlText.makeTagString(4)))
			{
				dest.builderFlush();
				metadataIPTC = dest.theString;
			}
			dest.dispose();
		}
	}
}
