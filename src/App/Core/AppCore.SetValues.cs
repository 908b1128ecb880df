/*
 * Turns menu selections, each given as a menu key plus a raw integer, into changes to AppCore
 * state, into processCommand calls and into saved preferences. It also reports status bits for the
 * same menu items so the menus can show checks and unavailable entries. setValuei converts the
 * integer to the menu's own Values enum through that menu's convertIntToValue before acting, and
 * many branches call prefsWrite(false) after a change. setValueb passes booleans through setValuei
 * as 1 or 0. getValueiStatus and getValuefStatus build an int where bit 1 marks an item as on and
 * bit 2 marks it as not available in the current state.
 */
using System;

namespace App.Core
{
internal partial class AppCore
	{
	///////////////////////////////////////////////////////////////
	// 
	// access

	public void setValuei(AppCmds.ValuesInt typei,int valuei)
		{
		// All case labels share one scope, so f is declared once here and reused by the
		// orientation, masterMute and fullScreen cases, which each treat any nonzero value as
		// true. Unknown keys fall through the switch but still reach the needToSetControls
		// assignment at the end.
		bool f;

		switch(typei)
			{
			case AppCmds.ValuesInt.numInstances:			// App.cs 'Number of instances' menu
				AppEntry.setNumApps(valuei);
				break;

			case AppCmds.ValuesInt.language:				// App.cs 'Language' menu
				// The index is checked against kNumValues before it picks entries from two
				// parallel tables, kLanguageCodes and kLangRegionCodes. Out-of-range values are
				// ignored without any error.
				if(valuei >= 0 && valuei < App.Menus.MenuLanguage.kNumValues)
					AppEntry.classSetLanguage(App.Menus.MenuLanguage.kLanguageCodes[valuei],App.Menus.MenuLanguage.kLangRegionCodes[valuei]);
				break;

			case AppCmds.ValuesInt.options:					// Options menu
				{
				App.Menus.MenuOptions.Values msg=App.Menus.MenuOptions.convertIntToValue(valuei);

				if(msg == App.Menus.MenuOptions.Values.help)
					setHelp(!getHelp(),2);
				else if(msg == App.Menus.MenuOptions.Values.saveAs)
					{
					// While a 360 view is shown, Save As from this menu does nothing. The
					// saveOption case below reaches the same saveAs command without this check.
					if(!isViewing360())
						processCommand(AppCmds.CmdTypes.saveAs);
					}
				else if(msg == App.Menus.MenuOptions.Values.print)
					processCommand(AppCmds.CmdTypes.togglePrint);
				else if(msg == App.Menus.MenuOptions.Values.quitApp)
					processCommand(AppCmds.CmdTypes.quitApp);
				}
				break;

			case AppCmds.ValuesInt.settings:				// 'Settings' menu
				{
				App.Menus.MenuSettings.Values msg=App.Menus.MenuSettings.convertIntToValue(valuei);

				if(msg == App.Menus.MenuSettings.Values.viewMetadataUI)
					processCommand(AppCmds.CmdTypes.toggleMetadataUI);
				else if(msg == App.Menus.MenuSettings.Values.view360UI)
					processCommand(AppCmds.CmdTypes.toggle360UI);
				}
				break;

			case AppCmds.ValuesInt.saveOption:				// 'Save As/Export' menu
				// saveSettings is created on first use, and numSamples is set to 3 only at
				// creation. Later exports reuse the same object, so that field is not reset here.
				if(saveSettings == null)
					{
					saveSettings=new Rendering.Platform.MyBitmapSave();
					saveSettings.exportSpecs.numSamples=3;
					}

				// These progress fields are cleared on every export selection so an earlier
				// aborted or finished export does not carry into the new one.
				saveSettings.exportSpecs.abort=false;
				saveSettings.exportSpecs.isConverting=false;
				saveSettings.exportSpecs.progress=0.0;

				{
				App.Menus.MenuExport360.Values msg=App.Menus.MenuExport360.convertIntToValue(valuei);

				// The destination sampler takes its projection from the chosen menu entry, a
				// full-turn field of view of 2π radians, and its screen view from the current
				// view360 setting.
				saveSettings.exportSpecs.destSampler.uvType=App.Menus.MenuExport360.convertValueToType(msg);
				saveSettings.exportSpecs.destSampler.fieldOfView=Math.PI*2.0;
				saveSettings.exportSpecs.destSampler.screenView=App.Menus.MenuView360.convertValueToView360(active360.view360);
				}

				// The source sampler copies the active 360 settings. Angles stored in degrees are
				// converted to radians with π/180.
				saveSettings.exportSpecs.sourceSampler.uvType=getType360(false);
				saveSettings.exportSpecs.sourceSampler.sphereBounds=active360.sphereBounds;
				saveSettings.exportSpecs.sourceSampler.fieldOfView=active360.fieldOfView*(Math.PI/180.0);
				saveSettings.exportSpecs.sourceSampler.stitchingOverlap=active360.stitchingOverlap*(Math.PI/180.0);
				// flatAngleY is the reciprocal of the height angle in radians, and flatAngleX
				// scales it by texture height over width. For example, heightAngle 90 gives
				// 1/1.5708 ≈ 0.6366, and a 2000x1000 texture then gives flatAngleX ≈ 0.3183.
				saveSettings.exportSpecs.sourceSampler.flatAngleY=1.0/(active360.heightAngle*(Math.PI/180.0));
				saveSettings.exportSpecs.sourceSampler.flatAngleX=saveSettings.exportSpecs.sourceSampler.flatAngleY*activeItem.textureHeight/activeItem.textureWidth;
				// When flatAngleX falls below kMin360 it is raised to that floor, and flatAngleY
				// is recomputed from it with the width/height ratio. This keeps the same
				// proportion between the two angles.
				if(saveSettings.exportSpecs.sourceSampler.flatAngleX < kMin360)
					{
					saveSettings.exportSpecs.sourceSampler.flatAngleX=kMin360;
					saveSettings.exportSpecs.sourceSampler.flatAngleY=saveSettings.exportSpecs.sourceSampler.flatAngleX*activeItem.textureWidth/activeItem.textureHeight;
					}

				// Screen output uses the separate saveWidth and saveHeight. Every other projection
				// starts from a square of saveSize, and the width is then reshaped for that
				// layout.
				if(saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.screen)
					{
					saveSettings.exportSpecs.destWidth=saveWidth;
					saveSettings.exportSpecs.destHeight=saveHeight;
					}
				else
					{
					saveSettings.exportSpecs.destWidth=saveSize;
					saveSettings.exportSpecs.destHeight=saveSize;

					// Integer arithmetic applies to these widths. With saveSize 2048,
					// equirectangular gives 4096 and unstitchedVert gives 1024. The cubemap width
					// is 2048*3/2 = 3072, and multiplying before dividing means a height of 1001
					// gives 1501.
					if(saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.equirectangular ||
						 saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.elliptical ||
						 saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.unstitchedHorz)
						saveSettings.exportSpecs.destWidth=saveSettings.exportSpecs.destHeight*2;
					else if(saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.unstitchedVert)
						saveSettings.exportSpecs.destWidth=saveSettings.exportSpecs.destHeight/2;
					else if(saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.equiAngularCubemap)
						saveSettings.exportSpecs.destWidth=saveSettings.exportSpecs.destHeight*3/2;
					else						// azimuthal, or fisheye
						saveSettings.exportSpecs.destWidth=saveSettings.exportSpecs.destHeight;
					}

				// saveAs runs only after every export field above is filled.
				processCommand(AppCmds.CmdTypes.saveAs);
				break;

			case AppCmds.ValuesInt.animation:				// 'Animation' menu
				// Only raw values 0 and 1 act; any other animation value is ignored.
				if(valuei == 0)			// export
					processCommand(AppCmds.CmdTypes.createAnimation);
				else if(valuei == 1)	// speed
					processCommand(AppCmds.CmdTypes.setAnimationSpeed);
				break;

			case AppCmds.ValuesInt.printOption:				// 'Print' menu
				{
				App.Menus.MenuPrint.Values msg=App.Menus.MenuPrint.convertIntToValue(valuei);

				// The numValues entry of the Print menu is the print action itself, not a count.
				if(msg == App.Menus.MenuPrint.Values.numValues)
					processCommand(AppCmds.CmdTypes.print);
				else if(msg == App.Menus.MenuPrint.Values.exitPrinting)
					processCommand(AppCmds.CmdTypes.togglePrint);
				else if(msg == App.Menus.MenuPrint.Values.printerSettings)
					{
					// The document name is set only when the playlist has an active entry;
					// otherwise the previous name stays.
					if(thePlaylist.activeIndex >= 0)
						printDoc.documentName=Rendering.Platform.MyFile.getFullPath(thePlaylist.playlistPath,thePlaylist.fileNames[thePlaylist.activeIndex],true);

					Tools.Platform.MySystem.setCursorVisible(true);
					// The print state is changed only when queryPrintSetup returns true.
					// gettingPrintSpecs then makes printerSettings and orientation unavailable in
					// getValueiStatus until it is cleared.
					if(printDoc.queryPrintSetup())
						{
						gettingPrintSpecs=true;
						obtainPaperSpecs();
						refreshPrintInfo=true;
						needsRefresh=true;
						}
					}
				}
				break;

			case AppCmds.ValuesInt.orientation:				// 'Print Layout' menu
				// A nonzero value means landscape. The toggle runs only when the requested state
				// differs, so choosing the current orientation again changes nothing; without a
				// printDoc the case does nothing.
				f=valuei != 0;
				if(printDoc!=null && f != printDoc.landscape)
					processCommand(AppCmds.CmdTypes.toggleLandscape);
				break;

			case AppCmds.ValuesInt.pictureSize:				// Pic Size menu
				{
				App.Menus.MenuPictureSize.Values msg=App.Menus.MenuPictureSize.convertIntToValue(valuei);

				// The custom size toggles the item's selection and rescales the view to show the
				// item only when it becomes selected. Every other size is applied directly.
				if(msg == App.Menus.MenuPictureSize.Values.custom)
					{
					activeItem.selected=!activeItem.selected;
					if(activeItem.selected)
						scaleToShowItem(true);
					}
				else
					activeItem.setPictureSize(msg);
				}
				break;

			case AppCmds.ValuesInt.units:					// Units menu
				// Only the display unit changes here. Stored values stay in unitStorage, as the
				// margins case shows by converting between the two.
				theDoc.unitDisplay=App.Menus.MenuUnits.convertValueToUnit(App.Menus.MenuUnits.convertIntToValue(valuei));
				prefsWrite(false);
				break;

			case AppCmds.ValuesInt.margins:					// Margins menu
				// Toggling margin editing also clears uiMargin to none, so no margin value stays
				// picked from an earlier editing session.
				if(App.Menus.MenuMargins.convertIntToValue(valuei) == App.Menus.MenuMargins.Values.editMargins)
					{
					editMargins=!editMargins;
					uiMargin=AppCmds.ValuesFloat.none;
					}
				else
					{
					// The picture-size mode is read before the margins change so a preset size can
					// be applied again afterwards against the new margins. A custom size is left
					// as it is.
					App.Menus.MenuPictureSize.Values sizeMode=activeItem.getPictureSize();
					// The menu value is read in display units and converted to storage units, and
					// the same value is then given to all four margins.
					double v=App.Menus.MenuMargins.getValue(valuei,theDoc.unitDisplay);
					
					v=App.Doc.DocUnits.convert(v,theDoc.unitDisplay,theDoc.unitStorage);
					activePage.unitMarginL=v;
					activePage.unitMarginR=v;
					activePage.unitMarginB=v;
					activePage.unitMarginT=v;
					prefsWrite(false);

					if(sizeMode != App.Menus.MenuPictureSize.Values.custom)
						activeItem.setPictureSize(sizeMode);
					}
				break;

			case AppCmds.ValuesInt.promo:					// promotional
				// Slot 2 of the 2D model's materials gets a new diffuse texture. A value of 1
				// picks the first image and any other value picks the second. The active item then
				// takes that same texture. showingPromo is later used by getValueiStatus to make
				// the animation entries unavailable.
				modelMedia2D.materialArray[2].setTexture(Rendering.Model.MdlMaterial.MdlMapType.diffuse,"[APP_DATA]\\promo\\",
					(valuei == 1) ? "mira-blaze-31.png" : "tallarex-arcade-promo.png");

				activeItem.setTexture(modelMedia2D.materialArray[2].getTexture(Rendering.Model.MdlMaterial.MdlMapType.diffuse));
				promoIndex=valuei;
				showingPromo=true;
				break;

			case AppCmds.ValuesInt.background:				// background menu
				// The background choice is saved before applyColorsForUI repaints with it.
				activeBackground=App.Menus.MenuBGColor.convertIntToValue(valuei);
				prefsWrite(false);

				applyColorsForUI();
				break;

			case AppCmds.ValuesInt.playlistIndex:			// List menu
				setActiveMedia(valuei);
				break;

			case AppCmds.ValuesInt.playlistParent:			// Playlist's parent folder menu
				// Indices 0 to numParents-1 open a parent folder, and the index equal to
				// numParents steps up one level. With numParents 3, values 0 to 2 open folders, 3
				// steps up, and anything else is ignored.
				if(valuei >= 0 && valuei < thePlaylist.numParents)
					openFile(thePlaylist.parentNamesFull[valuei]);
				else if(valuei == thePlaylist.numParents)
					processCommand(AppCmds.CmdTypes.stepUp);
				break;

			case AppCmds.ValuesInt.playlistChild:			// Playlist's child folders menu
				// A child folder path is built from the playlist path and the child name, and
				// indices outside numChildren are ignored.
				if(valuei >= 0 && valuei < thePlaylist.numChildren)
					openFile(Rendering.Platform.MyFile.getFullPath(thePlaylist.playlistPath,thePlaylist.childrenNames[valuei],false));
				break;

			case AppCmds.ValuesInt.slideshow:				// 'Slideshow' menu
				{
				App.Menus.MenuSlideshow.Values msg=App.Menus.MenuSlideshow.convertIntToValue(valuei);

				// The numValues entry is the slideshow on/off action.
				if(msg == App.Menus.MenuSlideshow.Values.numValues)
					processCommand(AppCmds.CmdTypes.toggleSlideshow);
				else if(msg == App.Menus.MenuSlideshow.Values.shuffle)
					{
					slideshowShuffle=!slideshowShuffle;
					prefsWrite(false);

					// Turning shuffle off restores the order only if the playlist is currently
					// shuffled. Turning it on reshuffles immediately only while a slideshow is
					// running.
					if(thePlaylist.isShuffled && !slideshowShuffle)
						unshufflePlaylist();
					else if(slideshowShuffle && slideshowOn)
						{
						shufflePlaylist();
						slideshowGoWhenReady=false;		// it's playing so need to countdown before we move to next in new shuffled order
						}
					}
				else if(msg == App.Menus.MenuSlideshow.Values.subFolders)
					{										// include items in subfolders
					// Changing the subfolder option always stops the slideshow first.
					// getValueiStatus makes this item unavailable while a slideshow is on.
					slideshowOn=false;
					slideshowSubFolders=!slideshowSubFolders;

					// When subfolders are switched off while the playlist still includes them, the
					// active entry is opened again by its full path.
					if(!slideshowSubFolders && thePlaylist.includesSubFolders && thePlaylist.activeIndex >= 0)
						openFile(Rendering.Platform.MyFile.getFullPath(thePlaylist.playlistPath,thePlaylist.fileNames[thePlaylist.activeIndex],false));

					prefsWrite(false);
					}
				}
				break;

			case AppCmds.ValuesInt.slideshowInterval:		// 'Interval for Slideshow' menu
				slideshowInterval=valuei;

				// The running countdown is clamped to the new interval. For example, changing the
				// interval from 10 to 3 while slideshowTime is 8 sets it to 3.
				if(slideshowTime > slideshowInterval)
					slideshowTime=slideshowInterval;
				prefsWrite(false);
				break;

			case AppCmds.ValuesInt.scaleModeDefault:		// 'Zoom' menu
				if(isViewing360())
					{
					App.Menus.MenuZoomDefault.Values360 v=App.Menus.MenuZoomDefault.convertIntToValue360(valuei);

					// Choosing numValues or the value already stored skips saving, but the default
					// zoom below is still applied again. The 360 scale comes from the
					// kZoomScale360 table.
					if(v != initialZoom360 && v != App.Menus.MenuZoomDefault.Values360.numValues)
						{
						initialZoom360=v;
						prefsWrite(false);
						}

					int i=App.Menus.MenuZoomDefault.convertValueToInt360(initialZoom360);
					double scale=App.Menus.MenuZoomDefault.kZoomScale360[i];

					setValuef(AppCmds.ValuesFloat.zoomScale,scale);
					}
				else
					{
					App.Menus.MenuZoomDefault.Values v=App.Menus.MenuZoomDefault.convertIntToValue(valuei);

					if(v != initialZoom && v != App.Menus.MenuZoomDefault.Values.numValues)
						{
						initialZoom=v;
						prefsWrite(false);
						}

					// The three fill variants measure with fillScreen, and every other default
					// measures with fitInScreen.
					bool fill=(initialZoom == App.Menus.MenuZoomDefault.Values.fillScreen ||
										initialZoom == App.Menus.MenuZoomDefault.Values.fill_cap_100 ||
										initialZoom == App.Menus.MenuZoomDefault.Values.fill_cap_200);
						
					double scale=getDocScaleViaMode(fill ? App.Menus.MenuZoom.Values.fillScreen : App.Menus.MenuZoom.Values.fitInScreen);
					
					// The cap variants limit the measured scale. A fit scale of 3.2 with
					// fit_cap_200 becomes 2.0, while a fill scale of 0.8 with fill_cap_100 stays
					// 0.8.
					if(scale > 1.0 && (initialZoom == App.Menus.MenuZoomDefault.Values.fit_cap_100 || initialZoom == App.Menus.MenuZoomDefault.Values.fill_cap_100))
						scale=1.0;
					else if(scale > 2.0 && (initialZoom == App.Menus.MenuZoomDefault.Values.fit_cap_200 || initialZoom == App.Menus.MenuZoomDefault.Values.fill_cap_200))
						scale=2.0;

					setValuef(AppCmds.ValuesFloat.zoomScale,scale);
					}
				break;

			case AppCmds.ValuesInt.scaleMode:
				{
				App.Menus.MenuZoom.Values v=App.Menus.MenuZoom.convertIntToValue(valuei);

				// zoomDefault is ignored here and is handled by the scaleModeDefault key.
				if(v != App.Menus.MenuZoom.Values.zoomDefault)
					{
					if(isViewing360())
						{
						// Fit and fill are ignored in 360 viewing, which matches the bit 2 that
						// getValueiStatus sets for them.
						if(v != App.Menus.MenuZoom.Values.fitInScreen &&
							 v != App.Menus.MenuZoom.Values.fillScreen)
							setValuef(AppCmds.ValuesFloat.zoomScale,getDocScaleViaMode(v));
						}
					else
						{
						if(v == App.Menus.MenuZoom.Values.fitInScreen ||
							 v == App.Menus.MenuZoom.Values.fillScreen)
							{						// stay centered on screen
							// For flat media, fit and fill move the page back to the screen centre
							// before the scale is applied.
							activePage.onscreenCenter.x=0.0;
							activePage.onscreenCenter.y=0.0;
							}

						setValuef(AppCmds.ValuesFloat.zoomScale,getDocScaleViaMode(v));
						}
					}
				}
				break;

			case AppCmds.ValuesInt.rotation:
				{
				App.Menus.MenuRotation.Values msg=App.Menus.MenuRotation.convertIntToValue(valuei);

				if(msg == App.Menus.MenuRotation.Values.flipHorz)
					{
					// Flips act on the 360 view while one is shown, otherwise on the active item.
					if(isViewing360())
						active360.flipHorz=!active360.flipHorz;
					else
						activeItem.setFlipHorz(!activeItem.flipHorz,true);
					}
				else if(msg == App.Menus.MenuRotation.Values.flipVert)
					{
					if(isViewing360())
						active360.flipVert=!active360.flipVert;
					else
						activeItem.setFlipVert(!activeItem.flipVert,true);
					}
				else
					setValuef(AppCmds.ValuesFloat.angleDegrees,App.Menus.MenuRotation.kRotationValues[valuei]);
				}
				break;

			case AppCmds.ValuesInt.type360:					// type
				{
				App.Menus.MenuType360.Values v=App.Menus.MenuType360.convertIntToValue(valuei);

				// Work happens only when the type actually changes. Both active360 and previous360
				// take the new type.
				if(v != App.Menus.MenuType360.Values.numValues && v != active360.type360)
					{
					active360.type360=v;
					previous360.type360=v;

					Rendering.Mathe.MathUV360 type=active360.getType360(false);

					// Materials 0 and 1 get the new projection, and their shaders are cleared with
					// setNullShader.
					modelMedia3D.materialArray[0].backgroundType=type;
					modelMedia3D.materialArray[1].backgroundType=type;

					modelMedia3D.materialArray[0].shader.setNullShader();
					modelMedia3D.materialArray[1].shader.setNullShader();

					// Auto is the default, so its entry is removed from dataFile. Other types
					// store their identifier plus type-specific values: fisheye stores fov and
					// bounds scaled by 100 (0.95 becomes 95), and unstitched stores the overlap.
					if(active360.type360 == App.Menus.MenuType360.Values.auto)
						dataFile.removeEntry("type360");	// default, so no need
					else
						{
						int i=App.Menus.MenuType360.convertValueToInt(active360.type360);

						// A negative index from convertValueToInt skips every write to dataFile.
						if(i >= 0)
							{
							dataFile.setSubValueString("type360",App.Menus.MenuType360.kIdentifiers[i]);

							if(active360.type360 == App.Menus.MenuType360.Values.fisheye)
								{
								dataFile.setSubValueFloat("fov",active360.fieldOfView);
								dataFile.setSubValueFloat("bounds",active360.sphereBounds*100.0);
								}
							else if(active360.type360 == App.Menus.MenuType360.Values.unstitched)
								dataFile.setSubValueFloat("so",active360.stitchingOverlap);
							}
						}
					}
				}
				break;

			case AppCmds.ValuesInt.more360:
				// Only value 1 acts in this menu.
				if(valuei == 1)			// sphere bounds
					processCommand(AppCmds.CmdTypes.toggleSphereBounds);
				break;

			case AppCmds.ValuesInt.view360:					// view
				{
				App.Menus.MenuView360.Values v=App.Menus.MenuView360.convertIntToValue(valuei);

				// Nothing changes for numValues or for the view already active.
				if(v != App.Menus.MenuView360.Values.numValues && v != active360.view360)
					{
					active360.view360=v;
					previous360.view360=v;
					prefsWrite(false);

					// All four materials first copy material 0's current style into
					// backgroundStyle2, and only then is the new style set. Reversing these steps
					// would overwrite the old style before it is kept.
					modelMedia3D.materialArray[0].backgroundStyle2=modelMedia3D.materialArray[0].backgroundStyle;
					modelMedia3D.materialArray[1].backgroundStyle2=modelMedia3D.materialArray[0].backgroundStyle;
					modelMedia3D.materialArray[2].backgroundStyle2=modelMedia3D.materialArray[0].backgroundStyle;
					modelMedia3D.materialArray[3].backgroundStyle2=modelMedia3D.materialArray[0].backgroundStyle;

					modelMedia3D.materialArray[0].backgroundStyle=App.Menus.MenuView360.convertValueToView360(active360.view360);
					modelMedia3D.materialArray[1].backgroundStyle=modelMedia3D.materialArray[0].backgroundStyle;
					modelMedia3D.materialArray[2].backgroundStyle=modelMedia3D.materialArray[0].backgroundStyle;
					modelMedia3D.materialArray[3].backgroundStyle=modelMedia3D.materialArray[0].backgroundStyle;

					// morphTime360 is set to 0.5 on every view change.
					morphTime360=0.5;
					}
				}
				break;

			case AppCmds.ValuesInt.options360:
				{
				App.Menus.MenuOptions360.Values msg=App.Menus.MenuOptions360.convertIntToValue(valuei);

				// The numValues entry switches 360 viewing on or off.
				if(msg == App.Menus.MenuOptions360.Values.numValues)
					processCommand(AppCmds.CmdTypes.toggle360Viewing);
				else if(msg == App.Menus.MenuOptions360.Values.gridlines)
					{
					gridlines360=!gridlines360;
					prefsWrite(false);
					}
				else if(msg == App.Menus.MenuOptions360.Values.animate)
					active360.setAnimateOn(!active360.getAnimateOn());
				}
				break;

			case AppCmds.ValuesInt.viewDir360:
				{
				App.Menus.MenuViewDir360.Values msg=App.Menus.MenuViewDir360.convertIntToValue(valuei);

				if(msg == App.Menus.MenuViewDir360.Values.setForward)		// set forward
					{
					// Setting forward acts only when the current angles are nonzero. It folds them
					// into defaultView, zeroes angles and chaseAngles, and saves the quaternion as
					// a string under "forward".
					if(active360.angles.x != 0.0 || active360.angles.y != 0.0 || active360.angles.z != 0.0)
						{
						active360.rotation.createFromLatLong(active360.angles,true);
						active360.defaultView.multiply(active360.defaultView,active360.rotation);

						active360.angles.reset();
						active360.chaseAngles.reset();

						dataFile.setSubValueString("forward",active360.defaultView.quatToString());		// save
						}
					}
				else if(msg == App.Menus.MenuViewDir360.Values.restoreForward)	// restore forward
					{
					// Restoring combines defaultView with the current angles and writes the result
					// into chaseAngles. Then angles and defaultView return to zero and identity,
					// and the saved "forward" entry is dropped.
					active360.rotation.createFromLatLong(active360.angles,true);	// combine
					active360.rotation.multiply(active360.defaultView,active360.rotation);
					active360.rotation.getLatLongAngles(active360.chaseAngles,true);	// update

					active360.angles.reset();
					active360.defaultView.loadIdentity();
					
					dataFile.removeEntry("forward");
					}
				else if(msg == App.Menus.MenuViewDir360.Values.ahead)	// forward
					{
					// In these presets x is the vertical angle (90 up, -90 down) and y the
					// horizontal one (180 behind, 90 left, -90 right). getValueiStatus compares
					// against these exact values.
					active360.angles.x=0.0;
					active360.angles.y=0.0;
					active360.angles.z=0.0;
					}
				else if(msg == App.Menus.MenuViewDir360.Values.behind)	// behind
					{
					active360.angles.x=0.0;
					active360.angles.y=180.0;
					active360.angles.z=0.0;
					}
				else if(msg == App.Menus.MenuViewDir360.Values.up)	// up
					{
					active360.angles.x=90.0;
					active360.angles.y=0.0;
					active360.angles.z=0.0;
					}
				else if(msg == App.Menus.MenuViewDir360.Values.down)	// down
					{
					active360.angles.x=-90.0;
					active360.angles.y=0.0;
					active360.angles.z=0.0;
					}
				else if(msg == App.Menus.MenuViewDir360.Values.left)	// left
					{
					active360.angles.x=0.0;
					active360.angles.y=90.0;
					active360.angles.z=0.0;
					}
				else if(msg == App.Menus.MenuViewDir360.Values.right)	// right
					{
					active360.angles.x=0.0;
					active360.angles.y=-90.0;
					active360.angles.z=0.0;
					}
				}
				break;

			case AppCmds.ValuesInt.moveMode360:
				{
				App.Menus.MenuMoveMode360.Values msg=App.Menus.MenuMoveMode360.convertIntToValue(valuei);

				if(msg != App.Menus.MenuMoveMode360.Values.numValues && msg != moveMode360)
					{
					// Leaving unrestricted mode for any other mode clears the z roll angle.
					// Switching between restricted modes keeps it.
					if(msg != App.Menus.MenuMoveMode360.Values.unrestricted && moveMode360 == App.Menus.MenuMoveMode360.Values.unrestricted)
						active360.angles.z=0.0;					// reset z-roll to zero

					moveMode360=msg;
					prefsWrite(false);
					}
				}
				break;
			case AppCmds.ValuesInt.optionsMetadata:					// Image Info menu
				{
				App.Menus.MenuOptionsMeta.Values msg=App.Menus.MenuOptionsMeta.convertIntToValue(valuei);

				// The numValues entry switches metadata viewing on or off.
				if(msg == App.Menus.MenuOptionsMeta.Values.numValues)
					processCommand(AppCmds.CmdTypes.toggleMetadataViewing);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewEXIF)
					processCommand(AppCmds.CmdTypes.metadataEXIF);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewMaker)
					processCommand(AppCmds.CmdTypes.metadataMaker);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewXMP)
					processCommand(AppCmds.CmdTypes.metadataXMP);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewIPTC)
					processCommand(AppCmds.CmdTypes.metadataIPTC);
				else if(msg == App.Menus.MenuOptionsMeta.Values.showUnknown)
					{
					// Toggling unknown tags rebuilds the metadata with createMetadata so the list
					// reflects the new setting.
					metaShowUnknown=!metaShowUnknown;

					createMetadata();
					needToSetControls=true;
					}
				else if(msg == App.Menus.MenuOptionsMeta.Values.copyText)
					processCommand(AppCmds.CmdTypes.copy);
				}
				break;

			case AppCmds.ValuesInt.compression:						// compression type Save As/Export menu
				// The raw value indexes kCompressionTIFF directly.
				saveSettings.compressionTIFF=Rendering.Platform.MyBitmapSave.kCompressionTIFF[valuei];
				break;

			case AppCmds.ValuesInt.masterMute:						// Settings menu
				f=valuei != 0;
				// Preferences are written only when the mute state actually changes.
				if(f != renderEngine.audioMuted)
					{
					renderEngine.audioMuted=f;
					prefsWrite(false);
					}
				break;

			case AppCmds.ValuesInt.fullScreen:						// Settings menu
				f=valuei != 0;
				// The result of fullScreenAction(0) is compared with the requested state, and
				// fullScreenAction(3) is called only when the two differ.
				if(f != Tools.Platform.MySystem.fullScreenAction(0))
					Tools.Platform.MySystem.fullScreenAction(3);
				break;

			}

		// This runs after every key, including keys that no case matched.
		needToSetControls=true;
		}

	/// <summary>
	/// true maps to 1 and false to 0, so these booleans follow the same nonzero rules as setValuei.
	/// </summary>
	public void setValueb(AppCmds.ValuesInt typeb,bool value) { setValuei(typeb,value ? 1 : 0); }

	public int getValueiStatus(AppCmds.ValuesInt typei,int value)
		{
		// Bit 1 marks an item as on, and bit 2 as not available. Keys without a case return 0.
		int status=0;

		switch(typei)
			{
			case AppCmds.ValuesInt.scaleMode:
				{
				App.Menus.MenuZoom.Values v=App.Menus.MenuZoom.convertIntToValue(value);

				// Fit and fill are marked unavailable in 360 viewing because setValuei ignores
				// them there.
				if(v == App.Menus.MenuZoom.Values.fitInScreen || v == App.Menus.MenuZoom.Values.fillScreen)
					{
					if(isViewing360())
						status|=2;
					}
				}
				break;

			case AppCmds.ValuesInt.rotation:				// rotation/flip menu
				{
				App.Menus.MenuRotation.Values v=App.Menus.MenuRotation.convertIntToValue(value);

				if(v == App.Menus.MenuRotation.Values.flipHorz)
					{
					if(isViewing360())
						{
						if(active360.flipHorz)
							status|=1;
						}
					else
						{
						if(activeItem.flipHorz)
							status|=1;
						}
					}
				else if(v == App.Menus.MenuRotation.Values.flipVert)
					{
					if(isViewing360())
						{
						if(active360.flipVert)
							status|=1;
						}
					else
						{
						if(activeItem.flipVert)
							status|=1;
						}
					}
				}
				break;

			case AppCmds.ValuesInt.type360:
				{
				App.Menus.MenuType360.Values v=App.Menus.MenuType360.convertIntToValue(value);

				// Only cubemap versus non-cubemap is compared. A non-auto choice of cubemap when
				// auto360 detected another layout is flagged, but choosing fisheye when an
				// equirectangular image was detected is not.
				if(v != App.Menus.MenuType360.Values.auto && (
					v == App.Menus.MenuType360.Values.cubemap) != (active360.auto360 == Rendering.Mathe.MathUV360.cubemap))
					status|=2;		// detected type did not match selected type; user had selected a type
				}
				break;

			case AppCmds.ValuesInt.options360:
				{
				App.Menus.MenuOptions360.Values v=App.Menus.MenuOptions360.convertIntToValue(value);

				if(v == App.Menus.MenuOptions360.Values.numValues)
					{
					if(view360Active)
						status|=1;
					}
				else if(v == App.Menus.MenuOptions360.Values.gridlines)
					{
					if(gridlines360)
						status|=1;
					}
				else if(v == App.Menus.MenuOptions360.Values.animate)
					{
					if(active360.getAnimateOn())
						status|=1;
					}

				// Bit 2 is added on top of any bit 1 already set, so an item can show as both on
				// and unavailable.
				if(v != App.Menus.MenuOptions360.Values.numValues && !isViewing360())		// other options only available in 360 mode
					status|=2;
				}
				break;

			case AppCmds.ValuesInt.viewDir360:
				{
				App.Menus.MenuViewDir360.Values v=App.Menus.MenuViewDir360.convertIntToValue(value);

				if(v == App.Menus.MenuViewDir360.Values.restoreForward)		// reset
					{
					// Restore is unavailable when defaultView is the identity, since there is
					// nothing to restore.
					if(active360.defaultView.isIdentity())
						status|=2;
					}
				else if(v == App.Menus.MenuViewDir360.Values.ahead)	// forward
					{
					// Exact float comparison works here because setValuei assigns these same
					// literal values.
					if(active360.angles.x == 0.0 && active360.angles.y == 0.0 && active360.angles.z == 0.0)
						status|=1;
					}
				else if(v == App.Menus.MenuViewDir360.Values.behind)	// behind
					{
					if(active360.angles.x == 0.0 && active360.angles.y == 180.0 && active360.angles.z == 0.0)
						status|=1;
					}
				else if(v == App.Menus.MenuViewDir360.Values.up)	// up
					{
					if(active360.angles.x == 90.0 && active360.angles.y == 0.0 && active360.angles.z == 0.0)
						status|=1;
					}
				else if(v == App.Menus.MenuViewDir360.Values.down)	// down
					{
					if(active360.angles.x == -90.0 && active360.angles.y == 0.0 && active360.angles.z == 0.0)
						status|=1;
					}
				else if(v == App.Menus.MenuViewDir360.Values.left)	// left
					{
					if(active360.angles.x == 0.0 && active360.angles.y == 90.0 && active360.angles.z == 0.0)
						status|=1;
					}
				else if(v == App.Menus.MenuViewDir360.Values.right)	// right
					{
					if(active360.angles.x == 0.0 && active360.angles.y == -90.0 && active360.angles.z == 0.0)
						status|=1;
					}
				}
				break;

			case AppCmds.ValuesInt.optionsMetadata:					// Image Info menu
				{
				App.Menus.MenuOptionsMeta.Values msg=App.Menus.MenuOptionsMeta.convertIntToValue(value);

				if(msg == App.Menus.MenuOptionsMeta.Values.numValues)
					{
					if(viewMetadataActive)
						status|=1;
					}
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewEXIF)
					status|=getCommandStatus(AppCmds.CmdTypes.metadataEXIF);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewMaker)
					status|=getCommandStatus(AppCmds.CmdTypes.metadataMaker);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewXMP)
					status|=getCommandStatus(AppCmds.CmdTypes.metadataXMP);
				else if(msg == App.Menus.MenuOptionsMeta.Values.viewIPTC)
					status|=getCommandStatus(AppCmds.CmdTypes.metadataIPTC);
				else if(msg == App.Menus.MenuOptionsMeta.Values.showUnknown)
					{
					if(metaShowUnknown)
						status|=1;
					}

				// Every entry except the metadata toggle is unavailable unless metadata is being
				// viewed.
				if(msg != App.Menus.MenuOptionsMeta.Values.numValues && !isViewingMetadata())
					status|=2;
				}
				break;

			case AppCmds.ValuesInt.options:
				{
				App.Menus.MenuOptions.Values msg=App.Menus.MenuOptions.convertIntToValue(value);

				if(msg == App.Menus.MenuOptions.Values.saveAs)
					status|=getCommandStatus(AppCmds.CmdTypes.saveAs);
				else if(msg == App.Menus.MenuOptions.Values.print)
					status|=getCommandStatus(AppCmds.CmdTypes.togglePrint);
				}
				break;

			case AppCmds.ValuesInt.settings:				// 'Settings' menu
				{
				App.Menus.MenuSettings.Values msg=App.Menus.MenuSettings.convertIntToValue(value);

				if(msg == App.Menus.MenuSettings.Values.viewMetadataUI)
					status|=getCommandStatus(AppCmds.CmdTypes.toggleMetadataUI);
				else if(msg == App.Menus.MenuSettings.Values.view360UI)
					status|=getCommandStatus(AppCmds.CmdTypes.toggle360UI);
				}
				break;

			case AppCmds.ValuesInt.animation:				// 'Animation' menu
				if(value == 0)			// export
					{
					// Export is unavailable with fewer than two playlist entries, during a promo,
					// in print preview, before the media is ready, or while a bitmap save is in
					// progress.
					if(thePlaylist.numEntries < 2 || showingPromo || printPreviewOn || !mediaIsReady())
						status|=2;
					else if(saveState != Rendering.Platform.MyBitmap.bitmapSaveState.none)
						status|=2;
					}
				else if(value == 1)	// speed
					{
					if(thePlaylist.activeIndex < 0 || showingPromo || !mediaIsReady())
						status|=2;
					else
						{
						// A missing texture counts as zero frames, so speed is unavailable for
						// both missing textures and textures with no frames.
						Rendering.Platform.MyTexture tx=Rendering.Core.CoreTextures.getTexture(activeItem.textureIndex);
						int numFrames=(tx == null) ? 0 : tx.animGetNumFrames();

						if(numFrames == 0)
							status|=2;
						}
					}
				break;

			case AppCmds.ValuesInt.printOption:				// 'Print' menu
				{
				App.Menus.MenuPrint.Values msg=App.Menus.MenuPrint.convertIntToValue(value);

				if(msg == App.Menus.MenuPrint.Values.numValues)
					status|=getCommandStatus(AppCmds.CmdTypes.print);
				else if(msg == App.Menus.MenuPrint.Values.printerSettings)
					{
					if(gettingPrintSpecs)
						status|=2;
					}
				else if(msg == App.Menus.MenuPrint.Values.orientation)
					{
					if(gettingPrintSpecs)
						status|=2;
					}
				}
				break;

			case AppCmds.ValuesInt.orientation:				// orientation menu
				{
				bool f=value != 0;
				// The entry whose nonzero-ness matches printDoc.landscape is checked. With no
				// printDoc, neither entry is checked.
				if(printDoc != null && f == printDoc.landscape)
					status|=1;
				}
				break;

			case AppCmds.ValuesInt.margins:					// Margins menu
				if(App.Menus.MenuMargins.convertIntToValue(value) == App.Menus.MenuMargins.Values.editMargins)
					{
					if(editMargins)
						status|=1;
					}
				break;

			case AppCmds.ValuesInt.slideshow:				// 'Slideshow' menu
				{
				App.Menus.MenuSlideshow.Values msg=App.Menus.MenuSlideshow.convertIntToValue(value);

				if(msg == App.Menus.MenuSlideshow.Values.numValues)
					status|=getCommandStatus(AppCmds.CmdTypes.toggleSlideshow);
				else if(msg == App.Menus.MenuSlideshow.Values.shuffle)
					{
					if(slideshowShuffle)
						status|=1;
					}
				else if(msg == App.Menus.MenuSlideshow.Values.subFolders)
					{
					if(slideshowSubFolders)
						status|=1;

					if(slideshowOn)		// if slideshow is on, it forces it off so don't allow
						status|=2;
					}
				}
				break;
			}

		return(status);
		}

	public int getValuefStatus(AppCmds.ValuesFloat typef)
		{
		int status=0;

		// Float keys without a case return 0.
		switch(typef)
			{
			case AppCmds.ValuesFloat.zoomScale:
			case AppCmds.ValuesFloat.zoomPercent:
				// Zoom values are disabled before any export settings exist and
				// when the export target is flat360.
				if(saveSettings == null || saveSettings.exportSpecs.destSampler.uvType == Rendering.Mathe.MathUV360.flat360)
					status|=2;
				break;

			case AppCmds.ValuesFloat.quality:
				{
				// The extension is lowercased, so ".TIF" also matches. Quality is unavailable for
				// lossless TIFF compression or lossless WebP, and other formats return 0.
				string ext=Rendering.Platform.MyFile.getExtension(saveSettings.saveName).ToLower();
				if(ext.Equals(".tif") || ext.Equals(".tiff"))
					{
					if(Rendering.Platform.MyBitmapSave.compressionIsLossless(saveSettings.compressionTIFF))
						status|=2;
					}
				else if(ext.Equals(".webp") && saveSettings.lossless)
					status|=2;
				}
				break;
			}

		return(status);
		}

	/// <summary>
	/// This returns the display unit, not the unit that values are stored in.
	/// </summary>
	public App.Doc.DocUnits.DocUnit getUnits() { return(theDoc.unitDisplay); }
	}
}
