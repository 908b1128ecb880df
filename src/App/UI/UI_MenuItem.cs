using System;

using App.Core;

using Tools;
using Tools.Common;



using Rendering;
using Rendering.Core;
using Rendering.Model;
using Rendering.Shapes;
using Rendering.Tools;





namespace App.UI
{
	class UI_MenuItem
	{
		public static MdlFonts textFont = MdlFonts.normal;
		public static MdlText.MdlTextDisplay textStyle;

		 // the parent menu
		 public UI_Menu parent = null;
		 public int itemIndex = -1;

		 // a render item is directly (primary/secondary) text
		 public MdlText modelPrimary = null;
		 public MdlText modelSecondary = null;

		 // or a message/indication type label
		 public MdlText modelMessage = null;

		 // or a custom control
		 public UI_Control theControl = null;

		 // the menu item may be for another language
		 public string language = null;
		 public string country = null;

		 // or have an image associated with it
		 public int textureIndex = -1;
		 public double textureRadius = 1.75;
		 public double textureMargin = 0.125;
		 private MdlModel modelGraphic = null;

		 // optional integer value
		 public int userValueInt = 0;

		 // a command may open a sub menu
		 private UI_Menu subMenu = null;

		 // location relative to parent menu
		 public double centerX = 0.0;
		 public double centerY = 0.0;
		 
		 // it can just be a color
		 public float[] graphicColor = new float[] { 1.0f, 1.0f, 1.0f };
		 public float[] graphicColorFore = new float[] { 0.0f, 0.0f, 0.0f, (float) (0.0) };
		 public bool graphicIsColor = false;

		 // or an icon that changes color based on highlight
		 public bool graphicIsIcon = false;

		 // state
		 public bool isHighlighted = false;
		 public bool isDisabled = false;
		 public bool isADivider = false;

		 // remember formatted font sizes
		 private double fontSize = 0.0;
		 private double fontSizeSecondary = 0.0;
		 private double fontSizeMessage = 0.0;

		 // refresh needed
		 private bool needsRefresh = false;

		 // class initialization
		 static bool classIsInitialized = false;
		 static bool classIsPrepared = false;
		 static MdlModel modelRect = null;

		 public UI_MenuItem(UI_Menu parent)
		 {
			 classInit();
			 this.parent = parent;
		 }

		 /// <summary>
		 /// Builds the shared rectangle model once for all items. Material 0 is a depth-suppressed
		 /// mask and material 1 carries the arrow texture that renderArrow tints.
		 /// </summary>
		 public static void classInit()
		 {
			 if (classIsInitialized)
				 return;
			 classIsInitialized = true;


			 // create the rectangle model
			 modelRect = new MdlModel();
			 int sh = modelRect.addShape(new ShapeRect(1, 1, 1, false), 0, -1);


			 // a masked material
			 int mat = modelRect.addNewMaterial();
			 modelRect.groupArray[sh].materialIndex = mat;
			 MdlMaterial rectMask = modelRect.materialArray[mat];
			 rectMask.suppressDepth = true;
			 rectMask.culling = MdlMaterial.MdlCullType.noCull;


			 // a material for the rect
			 mat = modelRect.addNewMaterial();
			 MdlMaterial theMat = modelRect.materialArray[mat];
			 theMat.materialDiffuse[0] = 1.0F;
			 theMat.materialDiffuse[1] = 1.0F;
			 theMat.materialDiffuse[2] = 1.0F;
			 theMat.materialAlpha = 1.0F;
			 theMat.suppressDepth = true;
			 theMat.textureRepeat = false;
			 theMat.culling = MdlMaterial.MdlCullType.noCull;
			 theMat.setTexture(MdlMaterial.MdlMapType.diffuse, @"[APP_DATA]\ui", @"arrow-45.png");


			 // ready
			 modelRect.setReadyState();
		 }

		 /// <summary>
		 /// Returns false before classInit. A failed prepare clears classIsPrepared, so a later
		 /// call tries again.
		 /// </summary>
		 public static bool classStartup()
		 {
			 // is it ready
			 if (!classIsInitialized)
				 return false;

			 // already prepared?
			 if (classIsPrepared)
				 return true;
			 classIsPrepared = true;

			 // prepare
			 if (!CoreRender.prepareModelForRender(modelRect))
				 classIsPrepared = false;

			 return classIsPrepared;
		 }

		 /// <summary>
		 /// Clears both flags, so a later classInit builds the model again.
		 /// </summary>
		 public static void classDispose()
		 {
			 if (!classIsInitialized)
				 return;

			 if (modelRect != null)
			 {
				 modelRect.dispose();
				 modelRect = null;
			 }

			 classIsInitialized = false;
			 classIsPrepared = false;
		 }

		 /// <summary>
		 /// Draws the shared arrow through the caller's camera; the caller sets location and scale
		 /// first. The texture points at 45 degrees, which is why the angle is offset by 45; the
		 /// -0.25 move shifts the pivot before the quad is drawn.
		 /// </summary>
		 public static void renderArrow(CoreRender renderEngine, double direction, float alpha, bool secondaryColor, bool isTracking, bool highlighted)
		 {
			 // decide color
			 float[] renderColor = null;
			 if (secondaryColor)
				 renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore2, isTracking ? 1 : highlighted ? 2 : 0);
			 else renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, isTracking ? 1 : highlighted ? 2 : 0);

			 // default to the fore color
			 MdlMaterial matRect = modelRect.materialArray[1];
			 matRect.materialDiffuse[0] = renderColor[0];
			 matRect.materialDiffuse[1] = renderColor[1];
			 matRect.materialDiffuse[2] = renderColor[2];
			 matRect.materialAlpha = renderColor[3] * alpha;

			 // render border
			 CoreCamera theCam = renderEngine.activeCamera;
			 theCam.push();
			 theCam.setAngle(direction - 45.0, 0, 0, 1.0);
			 theCam.setLoc(-0.25, -0.25, 0.0);
			 modelRect.groupArray[0].materialIndex = 1;
			 modelRect.render(renderEngine);
			 theCam.pop();
		 }

		 /// <summary>
		 /// Disposes the sub menu and all owned models; theControl is not disposed here.
		 /// </summary>
		 public void dispose()
		 {
			 if (subMenu != null)
			 {
				 subMenu.dispose();
				 subMenu = null;
			 }

			 if (modelPrimary != null)
			 {
				 modelPrimary.dispose();
				 modelPrimary = null;
			 }

			 if (modelSecondary != null)
			 {
				 modelSecondary.dispose();
				 modelSecondary = null;
			 }

			 if (modelMessage != null)
			 {
				 modelMessage.dispose();
				 modelMessage = null;
			 }

			 if (modelGraphic != null)
			 {
				 modelGraphic.dispose();
				 modelGraphic = null;
			 }
		 }

		 public void setOwner(AppCore appInstance)
		 {
			 // for any attached control
			 if (theControl != null)
				 theControl.setOwner(appInstance);

			 // for any submenu
			 if (subMenu != null)
				 subMenu.setOwner(appInstance);
		 }

		 public UI_Menu getTopParent()
		 {
			 // Walks up through the sub-menu owners; parent.parent is the item that owns the
			 // parent menu, so the result is the root menu.
			 if (parent.parent != null)
				 return parent.parent.getTopParent();
			 return parent;
		 }

		 public bool hasSubMenu()
		 {
			 return (subMenu != null);
		 }

		 /// <summary>
		 /// A new sub menu is centered on this item, takes the open width of the parent menu, the
		 /// parent's closed height, and its touch margin.
		 /// </summary>
		 public UI_Menu getSubMenu(bool autoCreate)
		 {
			 // create it if requested
			 if (autoCreate && subMenu == null)
			 {
				 subMenu = new UI_Menu();

				 subMenu.parent = this;
				 // define size of the sub-menu to open
				 subMenu.setBounds(getRenderCenterX(), getRenderCenterY(), parent.getRadiusX(true),

				 // openAbove/openBelow: size of the menu matches parent
				 // openToTheLeft/openToTheRight: the rendered size matches the items
				 parent.getRadiusY(false),

				 // and drag margin
				 parent.touchMargin);
			 }

			 // return what we have
			 return subMenu;
		 }

		 public UI_Menu getSubMenu()
		 {
			 return subMenu;
		 }

		 /// <summary>
		 /// The previous sub menu is disposed only when it is being replaced by a different menu,
		 /// so passing the current one again keeps it alive.
		 /// </summary>
		 public void setSubMenu(UI_Menu subMenu)
		 {
			 // dispose of current
			 if (this.subMenu != null && this.subMenu != subMenu)
			 {
				 this.subMenu.dispose();
				 this.subMenu = null;
			 }

			 // set new
			 this.subMenu = subMenu;
		 }

		 /// <summary>
		 /// True when theMenu is this item's menu or any menu above it in the chain.
		 /// </summary>
		 public bool menuIsAParent(UI_Menu theMenu)
		 {
			 // is it this menu
			 if (theMenu == parent)
				 return true;

			 // if no parent
			 if (parent.parent == null)
				 return false;

			 // continue recursion
			 return parent.parent.menuIsAParent(theMenu);
		 }

		 public UI_Control createControl(AppCore owner, UI_Control.ControlTypes theType)
		 {
			 // if no control is defined
			 if (theControl == null)
			 {
				 theControl = new UI_Control(owner, theType);

				 // set the menu item link
				 theControl.menuItem = this;

				 // for the time being, adopt the style of this menu
				 theControl.textFont = textFont;
				 // The control is sized from the current font size; if fontSize is still 0 here,
				 // setFontSize later updates these values.
				 theControl.renderRadius = fontSize / 1.0;
				 theControl.touchRadius = getRenderRadiusY(true);

				 // slider default starts at 4 characters wide
				 if (theControl.controlType == UI_Control.ControlTypes.slider)
					 theControl.horzRadius = fontSize * 5.5;
			 }

			 // return what we have
			 return theControl;
		 }

		 public void setLocation(double centerX, double centerY)
		 {
			 // save
			 this.centerX = centerX;
			 this.centerY = centerY;
		 }

		 /// <summary>
		 /// The secondary line is drawn at 70% and the message at 60% of the primary size, the same
		 /// ratios setText uses to adjust the wrap width.
		 /// </summary>
		 public void setFontSize(double fontSize)
		 {
			 // save
			 this.fontSize = fontSize;
			 this.fontSizeSecondary = fontSize * 0.7;
			 this.fontSizeMessage = fontSize * 0.6;

			 // also for any control
			 if (theControl != null)
			 {
				 theControl.renderRadius = fontSize / 1.0;
				 theControl.touchRadius = getRenderRadiusY(true);

				 // sliders default to 4 characters wide
				 if (theControl.controlType == UI_Control.ControlTypes.slider && theControl.horzRadius == 0.0f)
					 theControl.horzRadius = fontSize * 5.5;
			 }

			 // and also for any sub menu
			 if (subMenu != null)
				 subMenu.setFontSize(fontSize);
		 }

		 /// <summary>
		 /// For the open menu, every item takes the menu's width. Otherwise the width is the widest
		 /// text line plus room for the graphic and arrow: a control instead reports its own width
		 /// plus half a font size of end margin.
		 /// </summary>
		 public double getRadiusX(bool forOpenMenu)
		 {
			 // if this is the open-menu state
			 if (forOpenMenu)
				 return parent.getRadiusX(true);

			 // for any control
			 if (theControl != null)
			 {
				 double endMargin = fontSize * 0.5;
				 double horzRadius = theControl.getFullRadiusX(false);

				 // include the margin for the slider value
				 if (theControl.controlType == UI_Control.ControlTypes.slider &&
				 theControl.sliderShowValue && !theControl.sliderValueAbove)
					 horzRadius += fontSize * 1.1;

				 // return what we have
				 return horzRadius + endMargin;
			 }

			 // compute the main label width if any
			 double mainWidth = 0.0;
			 if (modelPrimary != null)
				 mainWidth = modelPrimary.getRadiusX() * fontSize;

			 // also check secondary width
			 if (modelSecondary != null)
			 {
				 double secondaryWidth = modelSecondary.getRadiusX() * fontSizeSecondary;
				 if (secondaryWidth > mainWidth)
					 mainWidth = secondaryWidth;
			 }

			 // or message width
			 if (modelMessage != null)
			 {
				 double messageWidth = modelMessage.getRadiusX() * fontSizeMessage;
				 if (messageWidth > mainWidth)
					 mainWidth = messageWidth;
			 }

			 // calculate radius as the margin for the text from the end
			 // could be from the text being shorter than the menu
			 // or the placement of the graphic abutting or overlapping the text
			 double itemWidth = 0.0;
			 // With text and a graphic, the graphic overlaps the text by (0.75 - textureMargin)
			 // font sizes. For example, fontSize 1, margin 0.125 and radius 1.75 add 0.625 + 1.75
			 // = 2.375.
			 if (textureIndex >= 0 || graphicIsColor)
			 {
				 // add the margin (overlap) between text and graphic
				 if (mainWidth != 0.0)
					 itemWidth += (0.75 - textureMargin) * fontSize;

				 // add the graphic width (in the form of a radius)
				 itemWidth += fontSize * textureRadius;
			 }
			 else itemWidth += fontSize;

			 // add some more for an arrow
			 if (subMenu != null || textureIndex >= 0)
				 itemWidth += fontSize * 0.5;

			 // return both widths
			 return mainWidth + itemWidth;
		 }

		 public double getRadiusY(bool forOpenMenu)
		 {
			 // determine height
			 double renderY = parent.getRadiusY(false);
			 // Items are 1.398 times the closed menu's height when open; a divider is 1/16 of it.
			 double normal = 1.398;
			 if (forOpenMenu)
				 renderY *= isADivider ? (1 / 16.0) : normal;
			 else
			 {
				 if (getTopParent().fullHeightClosed)
					 renderY *= normal;
			 }

			 // also full height for any texture
			 if (textureIndex >= 0 || graphicIsColor)
			 {
				 // compute and use the bigger
				 double textureY = fontSize * textureRadius;
				 if (textureY > renderY)
					 renderY = textureY;
			 }

			 // return what we have
			 return renderY;
		 }

		 public double getRenderRadiusX(bool forOpenMenu)
		 {
			 // get the X radius
			 UI_Menu baseMenu = forOpenMenu ? parent : getTopParent();
			 double renderX = baseMenu.getRadiusX(forOpenMenu);

			 // for the base menu
			 if (!forOpenMenu)
			 {
				 // maybe expand to the width of any arrow
				 double textureX = getRadiusY(forOpenMenu);
				 if (textureX > renderX)
					 renderX = textureX;
			 }

			 // return what we have
			 return renderX;
		 }

		 public double getRenderRadiusY(bool forOpenMenu)
		 {
			 // for the item height
			 double renderY = getRadiusY(forOpenMenu);

			 // for any button menu
			 if (!forOpenMenu)
			 {
				 // compare with the header item height
				 double rowY = getTopParent().getRadiusY(forOpenMenu);
				 if (rowY > renderY)
					 renderY = rowY;
			 }

			 // return what we have
			 return renderY;
		 }

		 public double getRenderCenterX()
		 {
			 return parent.getCenterX(true) + centerX;
		 }

		 public double getRenderCenterY()
		 {
			 return parent.getCenterY(true) + centerY;
		 }

		 public void setText(string theText, int whichText = 0)
		 {
			 // is this some brute-force method of doing the locales
			 if (whichText == 0 &&
				 theText.EndsWith(")") && theText.Contains(" (") &&
				 language == null)
			 {
				 // find the matching open paren
				 int len = theText.Length;
				 len--;
				 int firstQuote = 0;
				 // Scans backward from the last ')', balancing nested parentheses, to find the '('
				 // that opens the trailing group. The loop stops at index 1, so a '(' at index 0
				 // is never matched. firstQuote stays 0 when there is no match, and the split
				 // below is then skipped.
				 for (int lev = 1; len > 0 && lev != 0; len--)
				 {
					 if (theText[len] == '(')
					 {
						 firstQuote = len;
						 lev--;
					 }
					 else if (theText[len] == ')')
						 lev++;
				 }

				 // if we are proceeded with a space
				 if (firstQuote > 2 && theText[firstQuote - 1] == ' ')
				 {
					 // convert to second-line item
					 string newText = null;
					 newText = theText.Substring(firstQuote);
					 theText = theText.Substring(0, firstQuote - 1);

					 // set the 2nd setence
					 if (newText != null)
						 setText(newText, 1);
				 }
			 }

			 // if clearing the string, do it simply
			 if (theText.Length == 0)
			 {
				 if (whichText == 1)
				 {
					 if (modelSecondary != null)
					 {
						 modelSecondary.dispose();
						 modelSecondary = null;
					 }
					 return;
				 }
				 else if (whichText == 2)
				 {
					 if (modelMessage != null)
					 {
						 modelMessage.dispose();
						 modelMessage = null;
					 }
					 return;
				 }
			 }

			 // select the render model
			 MdlText theModel;
			 if (whichText == 0)
			 {
				 theModel = modelPrimary;
				 // A primary text of exactly "-" turns the item into a non-selectable divider; any
				 // other primary text clears the divider and disabled flags again.
				 isADivider = theText.Equals("-");
				 isDisabled = isADivider;
			 }
			 else if (whichText == 1)
				 theModel = modelSecondary;
			 else if (whichText == 2)
				 theModel = modelMessage;
			 else return;

			 // if the item has changed, recalculate the menu open length
			 if (itemIndex != -1)
			 {
				 parent.recomputeOpenWidth();
				 parent.touch();
			 }

			 // if the model exists, just reset the string
			 if (theModel != null)
			 {
				 theModel.setText(theText);
				 return;
			 }

			 // create it
			 if (language != null)
			 {
				 theModel = new MdlText(null, textFont);
				 theModel.setLanguage(language, country);
				 theModel.setText(theText);
			 }
			 else theModel = new MdlText(theText, textFont);
			 // The line-wrap width is divided by the relative font size (0.7 secondary, 0.6
			 // message), so every line wraps at the same on-screen width. For example, with
			 // maxLineWidth 10, the secondary wraps at 10 / 0.7 ≈ 14.3 text units.
			 double primaryFont = whichText == 1 ? 0.7 : whichText == 0 ? 1.0 : (0.6);
			 theModel.setMaxLineWidth(parent.maxLineWidth / primaryFont);
			 theModel.displayType = textStyle;
			 theModel.displayStrokeSize = 0.04;
			 theModel.displayShadowOffsetX = 0.04;
			 theModel.displayShadowOffsetY = -0.06;
			 MdlMaterial theMat = theModel.getStyleMat(0, true);
			 if (whichText != 0)
			 {
				 if (whichText == 1)
				 {
					 theMat.materialDiffuse[0] = 0.6f;
					 theMat.materialDiffuse[1] = 0.76f;
					 theMat.materialDiffuse[2] = 0.84f;
				 }
				 else if (whichText == 2)
				 {
					 theMat.materialDiffuse[0] = 0.0f;
					 theMat.materialDiffuse[1] = 0.75f;
					 theMat.materialDiffuse[2] = 1.0f;
				 }
			 }

			 // ready
			 theModel.setReadyState();
			 // The new model is stored only after setReadyState, so the field never holds a model
			 // that is not yet ready.
			 if (whichText == 0) modelPrimary = theModel;
			 else if (whichText == 1)
				 modelSecondary = theModel;
			 else if (whichText == 2) modelMessage = theModel;
		 }

		 public bool pointInside(double pointX, double pointY, bool forOpenMenu)
		 {
			 // get the render size
			 double renderX = getRenderRadiusX(forOpenMenu) + (forOpenMenu ?
			 parent.touchMarginOpenX : parent.touchMargin);
			 double renderY = getRenderRadiusY(forOpenMenu);

			 // get the items location
			 double centerX = parent.getCenterX(forOpenMenu);
			 double centerY = parent.getCenterY(forOpenMenu);

			 // if the menu is open, adjust for the items offset
			 if (forOpenMenu)
			 {
				 centerX += this.centerX;
				 centerY += this.centerY;
			 }
			 // or size degenerate items by the drag margin
			 else renderY += forOpenMenu ? parent.touchMarginOpenY : parent.touchMargin;

			 // for the items on the open menu
			 if (forOpenMenu)
			 {
				 // check to see if its off the top
				 if (centerY - renderY > parent.getBoundsPosY())
					 return false;
				 // or off the bottom
				 if (centerY + renderY < parent.getBoundsNegY())
					 return false;
			 }

			 // if the item is a button-style menu item, expand the touch
			 // width by 40 %
			 double buttonMarginX = renderX;
			 double buttonMarginY = renderX;
			 if (parent.menuStyle == UI_Menu.UI_MenuStyle.button && !forOpenMenu)
			 {
				 // compute the extra
				 double renderMargin = (renderY - parent.touchMargin) * 0.4;

				 // add it to the open direction
				 if (parent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft)
					 buttonMarginX += renderMargin * 2;
				 else buttonMarginY += renderMargin * 2;
			 }

			 // if the item if a subtle header, max the touch width
			 if (parent.menuStyle == UI_Menu.UI_MenuStyle.subtle && !forOpenMenu)
			 {
				 // Matches the 65% size at which subtle headers are drawn in renderFrame.
				 buttonMarginX *= 0.65;
				 buttonMarginY *= 0.65;
				 renderY *= 0.65;
			 }

			 // check if the point is inside
			 if (pointX >= centerX - buttonMarginX && pointX < centerX + buttonMarginY &&
				 pointY >= centerY - renderY && pointY < centerY + renderY)
				 return true;

			 // else no match
			 return false;
		 }

		 /// <summary>
		 /// Status bits from the owner: bit 1 means highlighted (on) and bit 2 means disabled. A
		 /// float-valued control takes its value from the command and only the disabled bit from
		 /// the status.
		 /// </summary>
		 public void setState(AppCore owner)
		 {
			 // for any control attached
			 if (theControl != null)
			 {
				 // if there's no storage, get it from the command
				 int status;
				 if (theControl.commandFloat != AppCmds.ValuesFloat.none)
				 {
					 // get the state of the onControl
					 status = owner.getValuefStatus(theControl.commandFloat);

					 // update as the value of the command
					 theControl.setValue(owner.getValuef(theControl.commandFloat));
				 }
				 else
				 {
					 // get the state of the onControl
					 status = owner.getCommandStatus(theControl.command);

					 // update as the value of the command
					 theControl.isHighlighted = (status & 1) != 0;
				 }

				 // update the control from the state
				 theControl.isDisabled = ((status & 2) != 0);

				 // keep our own copy of the state
				 isHighlighted = theControl.isHighlighted;
				 isDisabled = theControl.isDisabled;
			 }

			 // a divider is also disabled
			 else if (isADivider)
			 {
				 isHighlighted = false;
				 isDisabled = true;
			 }

			 // else this is only a command
			 else
			 {
				 // get the state
				 int status = owner.getValueiStatus(parent.commandInt, userValueInt);
				 isHighlighted = ((status & 1) != 0);
				 isDisabled = ((status & 2) != 0);
			 }
		 }

		 public void processFrame(CoreRender renderEngine, CmnTouches touches)
		 {
			 // make sure we keep updating if needed
			 if (parent.menuIsOpen && parent.getGamepadFocus() &&
				 itemIndex == parent.getGamepadItemIndex())
				 needsRefresh = true;

			 // for a control, do the control frame as well
			 if (theControl != null)
			 {
				 theControl.processFrame(renderEngine, touches);
				 if (theControl.refreshNeeded())
					 needsRefresh = true;
			 }
		 }

		 public bool processTouchPress(CmnTouch theTouch)
		 {
			 // if a control is attached, process the touch
			 if (theControl != null && theControl.processTouchPress(theTouch))
			 {
				 // refresh will be needed
				 needsRefresh = true;
				 return true;
			 }

			 // else no touch processed by the control
			 return false;
		 }

		 public bool processTouchRelease(CmnTouch theTouch)
		 {
			 // if a control is attached, process the touch
			 if (theControl != null && theControl.trackingTouch)
			 {
				 // process the touch
				 theControl.processTouchRelease(theTouch);

				 // if the tracking has stopped
				 if (!theControl.trackingTouch)
				 {
					// refresh will be needed
					 needsRefresh = true;
					 return true;
				 }
			 }

			 // else no touch processed by the control
			 return false;
		 }

		 /// <summary>
		 /// Reading the flag clears it, so each refresh request is reported only once.
		 /// </summary>
		 public bool refreshNeeded()
		 {
			 // return any refresh needed
			 bool status = needsRefresh;
			 needsRefresh = false;
			 return status;
		 }

		 public int renderFrame(CoreRender renderEngine, float alpha, bool forOpenMenu, bool isTracking, bool hasFocus)
		 {
			 // get this items menu
			 UI_Menu theParent = forOpenMenu ? parent : getTopParent();

			 // get the menu size
			 double renderX = getRenderRadiusX(forOpenMenu);
			 double renderY = getRenderRadiusY(forOpenMenu);

			 // get the items location
			 double centerX = theParent.getCenterX(forOpenMenu);
			 double centerY = theParent.getCenterY(forOpenMenu);

			 // if the menu is open, adjust for the items offset
			 if (forOpenMenu)
			 {
				 centerX += this.centerX;
				 centerY += this.centerY;
			 }

			 // get the visible height and center within the bounds
			 double clipRadiusY = renderY;
			 double menuCenterY = centerY;

			 // get the boundaries
			 double lineMarginPos = theParent.getBoundsPosY();
			 double lineMarginNeg = theParent.getBoundsNegY();

			 // for the items on the open menu
			 if (forOpenMenu)
			 {
				 // check to see if its off the top
				 if (centerY - renderY > lineMarginPos)
					 return 1;

				 // or off the bottom
				 if (centerY + renderY < lineMarginNeg)
					 return -1;

				 // determine any over or undershoot
				 double offsetY = (centerY + renderY) - lineMarginPos;
				 if (offsetY > 0)
				 {
					 // center just item in the available room
					 offsetY /= 2.0;
					 clipRadiusY -= offsetY;
					 menuCenterY -= offsetY;
				 }
				 else
				 {
					 // determine undershoot
					 offsetY = (centerY - renderY) - lineMarginNeg;
					 if (offsetY < 0)
					 {
						 // center just item in the available room
						 offsetY /= 2.0;
						 clipRadiusY += offsetY;
						 menuCenterY -= offsetY;
					 }
				 }
			 }

			 // see if there's any graphic
			 bool hasGraphic = (textureIndex >= 0 || graphicIsColor);

			 // if the height is less than the radius
			 // NOTE: ignore width, might let graphic is smaller
			 // than the text height
			 bool iconForRadius = renderX <= renderY && (textureIndex >= 0 || graphicIsColor);

			 // compute widths
			 double textureRadius = hasGraphic ? (this.textureRadius * fontSize) : 0;
			 double textureMargin = hasGraphic ? (this.textureMargin * fontSize) : 0;

			 // compute any text radius
			 // NOTE: if graphic-only, assume it's an icon
			 double textRadius = iconForRadius ? 0 : textureRadius - textureMargin;

			 // use a different disabled color (for 2/3rds dimmer)
			 bool itemDisabled = isDisabled || theParent.disabled ||
			 (theParent.menuStyle == UI_Menu.UI_MenuStyle.button && theParent.buttonDisabled && !forOpenMenu);
			 float renderAlpha = alpha;
			 // Disabled items are drawn at a third of the alpha. Button bars keep their frame at
			 // full alpha unless the whole menu is disabled.
			 alpha = renderAlpha * (itemDisabled ? (0.333333F) : 1.0F);
			 float renderMenuAlpha = theParent.menuStyle == UI_Menu.UI_MenuStyle.button ? renderAlpha * (theParent.disabled ? 0.333333F : 1.0F) : alpha;

			 // if this is the current item, highlight it
			 bool isCurrentItem = (forOpenMenu && (itemIndex == theParent.getActiveItemIndex()
					// the submenu title parent will only highlight if the menu is closed
					|| (subMenu != null && subMenu.commandInt == 0 && subMenu.getActiveItemIndex() >= 0)));
			 isCurrentItem |= (isHighlighted && theControl == null);

			 // highlight the submenu arrow if its open
			 bool subMenuIsOpen = subMenu != null && subMenu.menuIsOpen;

			 // get the camera
			 CoreCamera theCam = renderEngine.activeCamera;

			 // if we are positioned relative to the right of the screen, flip the horz coordinates
			 double renderSide = theParent.rightToLeft ? -1.0 : 1.0;
			 // Icons are never mirrored for right-to-left menus; other graphics and text are.
			 double renderFlip = graphicIsIcon ? 1.0 : renderSide;

			 // remember selection state for the common case of a button
			 bool arrowTracking = isTracking;
			 bool arrowHighlight = isTracking;

			 // for the items on the open menu
			 if (forOpenMenu)
			 {
				 // modifier for the back color if any a submenu is open
				 bool renderHighlight = false;

				 // highlight dividers in a special color
				 float[] backColor;
				 if (isADivider)
					 backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back2, 0);

				 // use the control style
				 else if (theControl != null)
					 backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, 0);

				 // keyboard/gamepad selection gets a subtle cycle on the back
				 else if (theParent.getGamepadFocus() &&
					 itemIndex == theParent.getGamepadItemIndex())
				 {
					 // get the focus color with the appropriate highlight
					 backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, 1);

					 // slightly cycle the green and blue components for a "selected" effect
					 float backAlpha = backColor[3];
					 backColor = new float[4];
					 // The three channels cycle at different periods (0.9, 0.6 and 1.2), so the
					 // pulse does not repeat in lockstep. Each channel stays within +0.2 of its
					 // base.
					 backColor[0] = (float) (0.1 + renderEngine.timingCycle(0.9, CoreRender.CoreCycle.pingPong) * 0.2);
					 backColor[1] = (float) (0.7 + renderEngine.timingCycle(0.6, CoreRender.CoreCycle.pingPong) * 0.2);
					 backColor[2] = (float) (0.1 + renderEngine.timingCycle(1.2, CoreRender.CoreCycle.pingPong) * 0.2);
					 backColor[3] = backAlpha;

					 // don't focus on what it's tracking
					 renderHighlight = !isTracking;
				 }

				 // track if tracking
				 else if (isTracking)
					 backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, 1);

				 // highlight if any submenu is open
				 else backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, subMenuIsOpen ? 2 : 0);

				 // highlight this background
				 UI_Control.renderRect(centerX, menuCenterY, renderX, clipRadiusY, backColor, renderAlpha);

				 // show that this is the current item
				 if (isCurrentItem)
				 {
					 // cut it off for disabled items
					 float currentAlpha = itemDisabled ? (0.333333F) : 1.0F;

					 // a little margin for nicer appearance
					 double foreMarginModifier = clipRadiusY * 0.1;
					 // The current-item tab is a slim bar at the leading edge, a third shorter
					 // than the item's visible height.
					 double foreMarginTab = clipRadiusY / 3.0;
					 double foreMarginArrow = clipRadiusY * 0.11;
					 double foreMarginWidth = clipRadiusY - foreMarginTab;

					 float[] fore2 = UI_Control.getColorUI(UI_Control.UI_Colors.back, 2);
					 UI_Control.renderRoundRect(centerX - renderX + foreMarginArrow + foreMarginModifier,
					 menuCenterY, foreMarginArrow, foreMarginWidth, 1.0, 1.0, fore2, currentAlpha);
				 }

				 // for the gamepad selection, render the normal background inside the cycled edge
				 if (renderHighlight)
				 {
					 // compute the new smaller size
					 double smallY = theParent.getRadiusY(false) * 0.2;

					 // highlight the smaller background
					 float[] backColorDark = UI_Control.getColorUI(UI_Control.UI_Colors.back, subMenuIsOpen ? 2 : 0);
					 UI_Control.renderRect(centerX, menuCenterY, renderX - smallY, clipRadiusY - smallY, backColorDark, renderAlpha);
				 }
			 }

			 // else for the parent title
			 else
			 {
				 // if this is the keyboard/gamepad focus, cycle a box/button around the entire thing
				 if (hasFocus && theParent.menuStyle != UI_Menu.UI_MenuStyle.button)
				 {
					 // use a non-translucent cycle to hide the menu behind it
					 // but it's should still be semi-translucent
					 float[] focusColor = new float[4];
					 focusColor[0] = (float) (0.1 + renderEngine.timingCycle(0.9, CoreRender.CoreCycle.pingPong) * 0.2);
					 focusColor[1] = (float) (0.7 + renderEngine.timingCycle(0.6, CoreRender.CoreCycle.pingPong) * 0.2);
					 focusColor[2] = (float) (0.1 + renderEngine.timingCycle(1.2, CoreRender.CoreCycle.pingPong) * 0.2);
					 focusColor[3] = 0.85F;

					 // give it a subtle edge, in case the menu is rendered on a matching color
					 double edgeSize = renderY * 0.2;
					 UI_Control.renderRoundRect(centerX, centerY, renderX + edgeSize, renderY + edgeSize, 0.5, 0.5, focusColor, (float) (alpha));
				 }

				 // for button-style menus, render a button,
				 if (theParent.menuStyle == UI_Menu.UI_MenuStyle.button)
				 {
					 // either the left or right item is selected, depending on mouse/touch
					 arrowTracking = isTracking && !hasFocus;
					 arrowHighlight = isTracking && hasFocus;

					 // get the roundness of the bar and the
					 // individual buttons within, these depend on the open direction
					 double roundBar = theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft ? (1 / 16.0) : (1 / 2.0);
					 double roundTabs = theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft ? (1 / 2.0) : (1 / 16.0);

					 // get the colors for the bar and selected item
					 float[] barColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, arrowTracking ? 1 : isHighlighted ? 2 : 0);
					 UI_Control.renderRoundRect(centerX, centerY, renderX, renderY, roundBar, roundTabs, barColor, alpha);
					 float[] itemColor = UI_Control.getColorUI(UI_Control.UI_Colors.back2, arrowHighlight ? 1 : 0);

					 // get the tab widths
					 double itemRadius = renderX < renderY ? renderX : renderY;
					 double tabRadius = itemRadius * 0.4;

					 // get the tab's X center
					 double tabCenterX = (renderX + tabRadius * 1) / renderY;
					 if (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft)
						 tabCenterX = -tabCenterX;
					 tabCenterX = centerX + itemRadius * tabCenterX;

					 // because we are relevative to the left, divide by 2 the rounded sides
					 // --- because the left side was halved with a normal TEXT display
					 // use half a character
					 roundBar = (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft) ? (1 / 2.0) : (5 / 32.0);
					 roundTabs = (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft) ? (5 / 32.0) : (1 / 2.0);

					 // render just the tab
					 UI_Control.renderRoundRect(tabCenterX, centerY, tabRadius, renderY, roundBar, roundTabs, itemColor, renderMenuAlpha);

					 // get the tab's radii and offsets
					 double outerRadiusX = renderX + tabRadius;
					 double outerCenterX = centerX + (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft ? (-tabRadius) : (tabRadius));

					 // offset the rounding so the half tab is still rounded on the bar
					 // because we know we are rendering *relative* to the left, we don't check
					 // the orientation here (it could flip on the right)
					 if (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft)
					 {
						 roundBar = (0.2);
						 roundTabs = (0.5);
					 }
					 else
					 {
						 roundBar = (0.5);
						 roundTabs = (0.2);
					 }

					 // add a frame around the combined control
					 float[] frameColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, arrowTracking ? 1 : 0);
					 UI_Control.renderRoundFrame(outerCenterX, centerY, outerRadiusX, renderY, roundBar, roundTabs, frameColor, renderMenuAlpha);
					 UI_Control.renderRoundFrame(tabCenterX + (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft ? (tabRadius) : (-tabRadius)), centerY, 0, renderY, (0.0), (0.0), frameColor, renderMenuAlpha);
				 }

				 // for a subtle header-style item, highlight the item border horizontally
				 else if (theParent.menuStyle == UI_Menu.UI_MenuStyle.subtle)
				 {
					 // very subtle 65 % of each dimension
					 float[] backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, arrowTracking ? 1 : 0);
					 UI_Control.renderRoundRect(centerX, centerY, renderX * 0.65, renderY * 0.65, 1.0, 1.0, backColor, alpha);
				 }

				 // for a regular menu title, frame the background (optimized to exclude
				 // areas which will be covered with a focus rendering)
				 else if (!hasFocus || !isTracking)
				 {
					 // not tracking a title is the normal case or a no-op
					 float[] backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, arrowTracking ? 1 : 0);
					 UI_Control.renderRoundRect(centerX, centerY, renderX, renderY, 0.5, 0.5, backColor, alpha);

					 // if not tracking or in focus, highlight the border specially
					 if (!hasFocus && !arrowTracking)
					 {
						 float[] arrowColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, arrowTracking ? 1 : 0);
						 UI_Control.renderRoundFrame(centerX, centerY, renderX, renderY, (0.5), (0.5), arrowColor, alpha);
					 }
				 }

				 // unless this item is overly-tall (which its height typically twice the text size)...
				 // and is not a button (which has a filled arrow) ...
				 if (!iconForRadius || this.textureMargin >= 0.25 || theParent.menuStyle == UI_Menu.UI_MenuStyle.button)
				 {
					 // width is full item height
					 double arrowRadius;
					 double arrowOffsetX;
					 double arrowOffsetY;

					 // offset the arrow down and right if text and icon are in two rows
					 if (theParent.menuStyle == UI_Menu.UI_MenuStyle.button)
					 {
						 arrowRadius = renderY * (0.15);
						 // The negative factors push the arrow outward past the edge: 4 arrow
						 // radii when the menu is open and 2.5 when it is closed.
						 arrowOffsetX = renderX - arrowRadius * (theParent.menuIsOpen ? (-4) : (-2.5));
						 arrowOffsetY = 0;
					 }
					 else if (iconForRadius)
					 {
						 arrowRadius = renderY * (0.15);
						 arrowOffsetX = renderX - arrowRadius * (theParent.menuIsOpen ? (-1) : (0.85));
						 arrowOffsetY = renderY - arrowRadius * (theParent.menuIsOpen ? (-1) : (0.85));
					 }
					 else
					 {
						 // resize the 'arrow', if it's bigger than an 'icon'
						 arrowRadius = renderY * (0.25);
						 arrowOffsetX = renderX > renderY ? (renderX - arrowRadius * (theParent.menuIsOpen ? 0 : 1.5)) : (0);
						 arrowOffsetY = renderX > renderY ? (renderY - arrowRadius * (theParent.menuIsOpen ? 0.25f : 1)) : (0);
					 }

					 // for a more subtle scheme, make it subtle
					 if (theParent.menuStyle == UI_Menu.UI_MenuStyle.subtle)
					 {
						 // In subtle menus the arrow is shrunk to 0.65 × 0.75 of its size and
						 // pulled in to 65% of its offset, to fit the reduced header.
						 arrowRadius *= 0.65 * 0.75;
						 arrowOffsetX *= 0.65;
						 arrowOffsetY *= 0.65;
					 }

					 theCam.push();

					 // if we are rendering to the left
					 double renderAngle;

					 // arrow is drawn from pivot in middle, so divide by 2.0
					 if (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheLeft)
					 {
						 theCam.setLoc(centerX - arrowOffsetX, centerY, 0.0);
						 renderAngle = 180.0;
					 }
					 else if (theParent.menuDir == UI_Menu.UI_MenuDir.openToTheRight ||
					 theParent.menuStyle == UI_Menu.UI_MenuStyle.button)
					 {
						 theCam.setLoc(centerX + arrowOffsetX, centerY, 0.0);
						 renderAngle = 0.0;
					 }
					 else if (theParent.menuDir == UI_Menu.UI_MenuDir.openAbove)
					 {
						 theCam.setLoc(centerX, centerY + arrowOffsetY, 0.0);
						 renderAngle = 90.0;
					 }
					 else // theParent.menuDir == UI_Menu.UI_MenuDir.openBelow
					 {
						 theCam.setLoc(centerX, centerY - arrowOffsetY, 0.0);
						 renderAngle = -90.0;
					 }

					 // make sure we are cool
					 theCam.setScale(arrowRadius);
					 renderArrow(renderEngine, renderAngle, renderMenuAlpha, theParent.menuStyle == UI_Menu.UI_MenuStyle.button,
					 arrowHighlight, subMenuIsOpen);
					 theCam.pop();
				 }
			 }

			 // if there's a texture, render it
			 if (hasGraphic)
			 {
				 // if the model isn't created, make it
				 if (modelGraphic == null)
				 {
					 // Built lazily on the first draw of a graphic; dispose releases it.
					 modelGraphic = new MdlModel();

					 // default shape is a rect which fits 0,0 to 1,1
					 int sh = modelGraphic.addShape(new ShapeRect(1, 1, 1, false), 0, -1);
					 int mat = modelGraphic.addNewMaterial();
					 modelGraphic.groupArray[sh].materialIndex = mat;
					 MdlMaterial modelMat = modelGraphic.materialArray[mat];
					 modelMat.suppressDepth = true;
					 modelMat.textureRepeat = false;
					 modelMat.culling = MdlMaterial.MdlCullType.noCull;

					 // ready
					 modelGraphic.setReadyState();
				 }

				 // set the cached texture index if not previously cached
				 if (textureIndex >= 0)
					 modelGraphic.materialArray[0].setTexture(MdlMaterial.MdlMapType.diffuse, textureIndex);

				 // color it if needed
				 if (graphicIsIcon)
				 {
					 bool fakeHighlight = isHighlighted && !forOpenMenu;
					 float[] renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, arrowTracking ? 1 : (subMenuIsOpen || fakeHighlight ? 2 : 0));
					 modelGraphic.materialArray[0].materialDiffuse[0] = renderColor[0];
					 modelGraphic.materialArray[0].materialDiffuse[1] = renderColor[1];
					 modelGraphic.materialArray[0].materialDiffuse[2] = renderColor[2];
					 modelGraphic.materialArray[0].materialAlpha = renderColor[3] * alpha;
				 }
				 else
				 {
					 modelGraphic.materialArray[0].materialDiffuse[0] = graphicColor[0];
					 modelGraphic.materialArray[0].materialDiffuse[1] = graphicColor[1];
					 modelGraphic.materialArray[0].materialDiffuse[2] = graphicColor[2];
					 modelGraphic.materialArray[0].materialAlpha = alpha;
				 }

				 // adjust for texture
				 theCam.push();
				 // The graphic is pinned to the item's leading edge: centerX - (renderX -
				 // textureRadius - textRadius/2) * renderFlip. With renderX 4, textureRadius 1.75
				 // and textRadius 1.625, the offset is 4 - 1.75 - 0.8125 = 1.4375 left of center;
				 // renderFlip mirrors this for right-to-left menus unless the graphic is an icon.
				 theCam.setLoc(centerX - (renderX - textureRadius - textRadius / 2.0) * renderFlip, centerY, 0.0);
				 theCam.setScale(textureRadius - textureMargin);
				 modelGraphic.render(renderEngine);

				 // if this is a color texture, also render the swatch
				 // for the color-blind, mark main and alt color
				 if (graphicIsColor && graphicColorFore[3] != 0.0f)
				 {
					 CmnRender2D.renderRoundRect(renderEngine, 0.0, 0.0, (0.05), (0.05), 1.0, 1.0, 0.125, graphicColorFore);
					 CmnRender2D.renderRoundRect(renderEngine, 0.0, (0.15), (0.05), (0.05), 1.0, 1.0, 0.125, graphicColorFore);
					 CmnRender2D.renderRoundRect(renderEngine, 0.0, -(0.15), (0.05), (0.05), 1.0, 1.0, 0.125, graphicColorFore);
				 }

				 theCam.pop();
			 }

			 // adjust for text dimensions
			 double renderMainY = fontSize;
			 double renderSecondaryY = fontSizeSecondary;
			 double renderMessageY = fontSizeMessage;
			 double renderBackgroundY = 0.0;

			 // offset the text down a touch for sub-rendering
			 // because we need a perfect menu frame
			 if (theParent.menuStyle == UI_Menu.UI_MenuStyle.subtle && !forOpenMenu)
			 {
				 renderMainY *= 0.75;
				 renderSecondaryY *= 0.75;
				 renderMessageY *= 0.75;
				 // In subtle headers, text is drawn at 75% size and nudged down by 1/16 of that
				 // height.
				 renderBackgroundY = renderMainY * -(1 / 16.0);
			 }

			 // adjust for a second item of text in a smaller font
			 double jumpY = modelPrimary != null && modelSecondary != null ?
				 renderSecondaryY * (1.0 / 20.0) + ((modelPrimary.getRadiusY() * renderMainY + modelSecondary.getRadiusY() * renderSecondaryY) * (9.0 / 20.0))
				 : (0);

			 // set text location
			 if (theControl != null)
			 {
				 // set the positioning style
				 double smallX = renderMainY * 0.5;

				 // label on the left
				 if (theControl.labelOnLeft && (theControl.controlType == UI_Control.ControlTypes.checkbox
				 || theControl.controlType == UI_Control.ControlTypes.editBox))
					 theControl.locX = centerX + renderX - smallX - renderMainY;

				 // simple button style
				 else if (theControl.controlType == UI_Control.ControlTypes.button)
					 theControl.locX = centerX;

				 // sliders cover the centerline
				 else if (theControl.controlType == UI_Control.ControlTypes.slider)
				 {
					 // label on the right
					 theControl.locX = centerX;
					 if (theControl.sliderShowValue && !theControl.sliderValueAbove)
						 theControl.locX += theControl.labelOnLeft ? -theControl.renderRadius : theControl.renderRadius;
				 }

				 // by default, controls show their label on the right
				 else theControl.locX = centerX - renderX + smallX + renderMainY;

				 // center the control vertically
				 theControl.locY = centerY;
				 theControl.renderFrame(renderEngine, renderAlpha, false);
			 }
			 else if (modelPrimary != null && !isADivider)
			 {
				 // get the location of the main text
				 // adjust the text slightly for 2-line messages
				 double textCenterY = modelSecondary == null ? centerY : centerY + jumpY * (0.8);

				 // for all 3 cases (menu closed, item open menu)
				 // adjust it down a touch more if the main string is tall as well
				 if (modelSecondary != null && modelPrimary.getRadiusY() > 0.75)
					 renderBackgroundY -= renderSecondaryY * 0.25;

				 // see if text is in range
				 if (!forOpenMenu || (textCenterY - renderMainY < lineMarginPos &&
					 textCenterY + renderMainY > lineMarginNeg))
				 {
					 // get the color
					 MdlMaterial theMat = modelPrimary.getStyleMat(0, true);
					 float[] renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, isTracking ? 1 : subMenuIsOpen ? 2 : 0);
					 theMat.materialDiffuse[0] = renderColor[0];
					 theMat.materialDiffuse[1] = renderColor[1];
					 theMat.materialDiffuse[2] = renderColor[2];
					 theMat.materialAlpha = renderColor[3];

					 // for stroked/outline or shadowed
					 if (textStyle == MdlText.MdlTextDisplay.fillStroke ||
						 textStyle == MdlText.MdlTextDisplay.fillStrokeShadow)
					 {
						 // Style material 8 is the stroke and 9 is the shadow; each is recolored
						 // only when textStyle draws it.
						 MdlMaterial theMatStroke = modelPrimary.getStyleMat(8, true);
						 renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.stroke, isTracking ? 1 : subMenuIsOpen ? 2 : 0);
						 theMatStroke.materialDiffuse[0] = renderColor[0];
						 theMatStroke.materialDiffuse[1] = renderColor[1];
						 theMatStroke.materialDiffuse[2] = renderColor[2];
						 theMatStroke.materialAlpha = renderColor[3];
					 }

					 // for shadowed (drop shadow only)
					 if (textStyle == MdlText.MdlTextDisplay.fillShadow ||
						 textStyle == MdlText.MdlTextDisplay.fillStrokeShadow)
					 {
						 MdlMaterial theMatShadow = modelPrimary.getStyleMat(9, true);
						 renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.shadow, isTracking ? 1 : subMenuIsOpen ? 2 : 0);
						 theMatShadow.materialDiffuse[0] = renderColor[0];
						 theMatShadow.materialDiffuse[1] = renderColor[1];
						 theMatShadow.materialDiffuse[2] = renderColor[2];
						 theMatShadow.materialAlpha = renderColor[3];
					 }

					 // for the item (the control already has the right color)
					 theCam.push();
					 theCam.setLoc(centerX + textRadius * renderFlip, textCenterY + renderBackgroundY, 0.0);
					 theCam.setScale(renderMainY);
					 modelPrimary.render(renderEngine, (double) alpha);
					 theCam.pop();
				 }
			 }

			 // for the 2nd line
			 if (modelSecondary != null)
			 {
				 // get the location of the main text
				 double textCenterY = modelPrimary == null ? centerY : centerY - jumpY * 1.2;
				 if (modelSecondary.getRadiusY() > 1.0)
					 textCenterY += renderSecondaryY * 0.25;

				 // see if text is in range
				 if (!forOpenMenu || (textCenterY - renderMainY < lineMarginPos &&
					 textCenterY + renderMainY > lineMarginNeg))
				 {
					 // get the color (secondary)
					 MdlMaterial theMat = modelSecondary.getStyleMat(0, true);
					 float[] renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.secondary, isTracking ? 1 : subMenuIsOpen ? 2 : 0);
					 theMat.materialDiffuse[0] = renderColor[0];
					 theMat.materialDiffuse[1] = renderColor[1];
					 theMat.materialDiffuse[2] = renderColor[2];
					 theMat.materialAlpha = renderColor[3];

					 // for stroked/outline or shadowed
					 if (textStyle == MdlText.MdlTextDisplay.fillStroke ||
						 textStyle == MdlText.MdlTextDisplay.fillStrokeShadow)
					 {
						 MdlMaterial theMatStroke = modelSecondary.getStyleMat(8, true);
						 renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.stroke, isTracking ? 1 : subMenuIsOpen ? 2 : 0);
						 theMatStroke.materialDiffuse[0] = renderColor[0];
						 theMatStroke.materialDiffuse[1] = renderColor[1];
						 theMatStroke.materialDiffuse[2] = renderColor[2];
						 theMatStroke.materialAlpha = renderColor[3];
					 }

					 // for shadowed (drop shadow only)
					 if (textStyle == MdlText.MdlTextDisplay.fillShadow ||
						 textStyle == MdlText.MdlTextDisplay.fillStrokeShadow)
					 {
						 MdlMaterial theMatShadow = modelSecondary.getStyleMat(9, true);
						 renderColor = UI_Control.getColorUI(UI_Control.UI_Colors.shadow, isTracking ? 1 : subMenuIsOpen ? 2 : 0);
						 theMatShadow.materialDiffuse[0] = renderColor[0];
						 theMatShadow.materialDiffuse[1] = renderColor[1];
						 theMatShadow.materialDiffuse[2] = renderColor[2];
						 theMatShadow.materialAlpha = renderColor[3];
					 }

					 theCam.push();
					 theCam.setLoc(centerX + textRadius * renderFlip, textCenterY + renderBackgroundY, 0.0);
					 theCam.setScale(renderSecondaryY);
					 modelSecondary.render(renderEngine, (double) alpha);
					 theCam.pop();
				 }
			 }

			 // if there's a status line at the bottom
			 if (modelMessage != null)
			 {
				 // compute the vertical position
				 double messageDisplayY = centerY;
				 // The message is placed using the primary text size for both offsets, not the
				 // message size.
				 messageDisplayY += (modelPrimary == null ? 0 : modelPrimary.getRadiusY()) * renderMainY;
				 messageDisplayY += modelMessage.getRadiusY() * renderMainY;

				 // see if text is on screen
				 if (!forOpenMenu || (messageDisplayY - renderMainY < lineMarginPos &&
					 messageDisplayY + renderMainY > lineMarginNeg))
				 {
					 // get the color
					 MdlMaterial theMat = modelMessage.getStyleMat(0, true);
					 theMat.materialDiffuse[0] = isTracking ? (0.30f) : 0f;
					 theMat.materialDiffuse[1] = isTracking ? (0.38f) : 0.75f;
					 theMat.materialDiffuse[2] = isTracking ? (0.42f) : 1f;

					 // for stroked/outline or shadowed
					 if (textStyle == MdlText.MdlTextDisplay.fillStroke ||
						 textStyle == MdlText.MdlTextDisplay.fillStrokeShadow)
					 {
						 MdlMaterial theMatStroke = modelMessage.getStyleMat(8, true);
						 theMatStroke.materialDiffuse[0] = 0.0f;
						 theMatStroke.materialDiffuse[1] = 0.0f;
						 theMatStroke.materialDiffuse[2] = 0.0f;
					 }

					 // for shadowed (drop shadow only)
					 if (textStyle == MdlText.MdlTextDisplay.fillShadow ||
						 textStyle == MdlText.MdlTextDisplay.fillStrokeShadow)
					 {
						 MdlMaterial theMatShadow = modelMessage.getStyleMat(9, true);
						 theMatShadow.materialDiffuse[0] = 0.0f;
						 theMatShadow.materialDiffuse[1] = 0.0f;
						 theMatShadow.materialDiffuse[2] = 0.0f;
						 theMatShadow.materialAlpha = 0.5f;
					 }

					 // for the item (the control already has the right color)
					 theCam.push();
					 // The message is aligned to the trailing edge, one message-size unit inside
					 // it.
					 theCam.setLoc(centerX + renderFlip
					 * (renderX - (modelMessage.getRadiusX() + 1.0) * renderMessageY),
					 messageDisplayY + renderBackgroundY, 0.0);
					 theCam.setScale(renderMessageY);
					 modelMessage.render(renderEngine, (double) alpha);
					 theCam.pop();
				 }
			 }

			 // if we have a sub menu and this is the open menu
			 if (forOpenMenu && subMenu != null)
			 {
				 // see if it's in range
				 double arrowScale = renderMainY * (0.25);
				 if (centerY - arrowScale < lineMarginPos && centerY + arrowScale > lineMarginNeg)
				 {
					 // arrows are drawn from pivot in middle, so divide by a quarter
					 double arrowRadius = getRenderRadiusX(true) + arrowScale * (subMenu.menuIsOpen ? -1.0 : -2.5);
					 bool renderRight = subMenu.menuDir == UI_Menu.UI_MenuDir.openToTheRight;
					 theCam.push();
					 theCam.setLoc(centerX + (renderRight ? arrowRadius : -arrowRadius), centerY, 0.0);
					 theCam.setScale(arrowScale);
					 renderArrow(renderEngine, renderRight ? 0.0 : 180.0, alpha, false, arrowHighlight, subMenuIsOpen);
					 theCam.pop();
				 }
			 }

			 // return success
			 return 0;
		 }

		 /// <summary>
		 /// Same visibility test as renderFrame for the open menu, without drawing: 1 means above
		 /// the top bound, -1 means below the bottom bound, 0 means at least partly visible.
		 /// </summary>
		 public int getVisibility()
		 {
			 // maybe expand to the width of any arrow
			 double renderY = getRenderRadiusY(true);

			 // get the items location
			 double centerY = parent.getCenterY(true) + this.centerY;

			 // get the boundaries
			 double lineMarginPos = parent.getBoundsPosY();

			 // see if this is past the top or bottom
			 if (centerY - renderY > lineMarginPos)
				 return 1;
			 double lineMarginNeg = parent.getBoundsNegY();
			 if (centerY + renderY < lineMarginNeg)
				 return -1;
			 return 0;
		 }
	}
}
