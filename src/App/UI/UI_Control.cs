/*
 * Draws and drives one on-screen control whose ControlTypes value picks its layout, hit area,
 * drawing and input rules. Menu and textBox types hand nearly everything to the UI_Menu or
 * UI_TextBox they own and return early. Each frame the owner calls processFrame, which advances
 * the pulse and re-tests a held touch, and then renderFrame. A touch is followed from
 * processTouchPress to processTouchRelease by its index. The colour table is static, shared by
 * every control and built on first use. The static draw helpers use the engine last passed to
 * processFrame or renderFrame, and draw nothing before one of them runs. Any visible change sets
 * needsRefresh, which refreshNeeded reads and clears.
 */
using System;

using App.Core;

using Tools;
using Tools.Common;

using Rendering;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Shapes;

namespace App.UI
{
	/// <summary>
	/// The one control of the GL-drawn UI: static text, icon, buttons, checkbox, slider, popup menu
	/// and text box. Picks, presses and drags reach the owner's processCommand, setValuei and
	/// setValuef.
	/// </summary>
	class UI_Control
	{
		/// <summary>
		/// editBox draws the same square as checkbox; only the textBox type gets a UI_TextBox from
		/// the constructor.
		/// </summary>
		public enum ControlTypes { staticText, icon, button, subtleButton, checkbox, slider, menu, textBox, editBox }

		// order fixed: MenuBGColor.applyColorsForUI casts 0..9
		public enum UI_Colors { fore, back, fore2, back2, stroke, shadow, thumb, page, link, secondary }

		// [color][mode] with mode 0 normal, 1 tracking/pressed, 2 highlighted
		static float[][][] colorsUI = null;

		// the static renders draw through the engine last handed to a control
		static CoreRender lastEngine = null;
		/// <summary>
		/// One scratch buffer returned by colorWithAlpha for every control; each call overwrites
		/// it, so the result has to be used before the next call.
		/// </summary>
		static float[] renderColor = new float[4];

		// the owner and the type
		AppCore owner = null;
		public ControlTypes controlType;

		// commands
		public AppCmds.CmdTypes command = AppCmds.CmdTypes.none;
		/// <summary>
		/// commandFloat is sent whenever a slider drag changes the value; displayFloat, when set,
		/// is read back from the owner and shown in place of the slider's own value.
		/// </summary>
		public AppCmds.ValuesFloat commandFloat = AppCmds.ValuesFloat.none;
		public AppCmds.ValuesFloat displayFloat = AppCmds.ValuesFloat.none;
		/// <summary>
		/// Used for menu picks only when the picked item's parent menu has no commandInt of its
		/// own.
		/// </summary>
		public AppCmds.ValuesInt commandInt = AppCmds.ValuesInt.none;

		// menu item that holds this control, and its font
		public UI_MenuItem menuItem = null;
		/// <summary>
		/// Read only when a text model is first made, so changing it later does not restyle an
		/// existing label.
		/// </summary>
		public MdlFonts textFont = MdlFonts.normal;

		// geometry
		public double locX = 0.0;
		public double locY = 0.0;
		/// <summary>
		/// renderRadius is the half height and text scale of the body. Any excess of touchRadius
		/// over it is added as a margin in hit tests. A touchRadius of 0 makes the control ignore
		/// presses and drop out of directional navigation.
		/// </summary>
		public double renderRadius = 1.0;
		public double touchRadius = 1.0;
		/// <summary>
		/// Half length of a slider track and minimum half width of a button body.
		/// </summary>
		public double horzRadius = 0.0;
		public double cornerRadius = 0.5;

		// state
		public bool isHidden = false;
		public bool isDisabled = false;
		/// <summary>
		/// Doubles as a checkbox's checked state, toggled on each good release, and selects colour
		/// mode 2 when no touch is held.
		/// </summary>
		public bool isHighlighted = false;
		public bool trackingTouch = false;
		public bool hasBackground = false;
		public bool labelOnLeft = false;
		public bool labelCentered = false;
		public bool textBackground = false;
		public bool sliderVertical = false;
		public bool sliderShowValue = false;
		public bool sliderValueAbove = false;
		/// <summary>
		/// While set, the next key press or gamepad change is consumed and only clears this flag.
		/// </summary>
		public bool isAwaitingInput = false;
		public bool focusAction = false;

		// label, popup menu and text box
		public MdlText modelLabel = null;
		public UI_Menu popupMenu = null;
		public UI_TextBox textBox = null;

		// icon and thumbnail pictures, shown value
		MdlModel modelIcon = null;
		MdlModel modelThumb = null;
		MdlText modelValue = null;

		// value range
		double value = 0.0;
		double minValue = 0.0;
		double maxValue = 1.0;
		double defValue = 0.0;
		/// <summary>
		/// 0 means a slider moves freely; otherwise slider values snap to minValue plus whole
		/// multiples of it.
		/// </summary>
		double valueInterval = 0.0;

		// touch tracking
		int touchIndex = -1;
		bool trackingIsGood = false;
		bool valueChanged = false;
		double startThumb = 0.0;
		/// <summary>
		/// Thumb position and touch position at the press, so a drag moves the thumb by the
		/// distance dragged rather than jumping to the finger.
		/// </summary>
		double startLoc = 0.0;

		/// <summary>
		/// Counts down from kPulseTime in the units of renderEngine.elapsedTime; above 0 the body
		/// swells.
		/// </summary>
		double pulseTime = 0.0;
		const double kPulseTime = 0.5;
		bool needsRefresh = false;

		/// <summary>
		/// Only menu and textBox get a child object; the other types run with popupMenu and textBox
		/// null, which every method checks before using them.
		/// </summary>
		public UI_Control(AppCore owner, ControlTypes type)
		{
			this.owner = owner;
			controlType = type;
			if (type == ControlTypes.menu)
				popupMenu = new UI_Menu();
			else if (type == ControlTypes.textBox)
				textBox = new UI_TextBox();
		}

		public UI_Control(AppCore owner, string pathName, string fileName) : this(owner, ControlTypes.icon)
		{
			setIcon(pathName, fileName);
		}

		/// <summary>
		/// Builds the colour table once; later calls return at once. After classDispose, the next
		/// colour read rebuilds it from the defaults, losing any colours set since.
		/// </summary>
		static void classInit()
		{
			if (colorsUI != null)
				return;

			// defaults are the dark palette of MenuBGColor, until applyColorsForUI runs
			float[] defaults = {
				1.00f, 1.00f, 1.00f, 1.00f,  1.00f, 1.00f, 1.00f, 1.00f,
				0.15f, 0.15f, 0.15f, 0.90f,  0.00f, 0.50f, 0.70f, 0.90f,
				1.00f, 1.00f, 1.00f, 1.00f,  1.00f, 1.00f, 1.00f, 1.00f,
				0.00f, 0.25f, 0.50f, 0.90f,  0.00f, 0.50f, 0.70f, 0.90f,
				0.10f, 0.10f, 0.10f, 0.90f,  0.10f, 0.10f, 0.10f, 0.90f,
				0.00f, 0.00f, 0.00f, 0.50f,  0.00f, 0.00f, 0.00f, 0.50f,
				0.50f, 0.50f, 0.50f, 0.90f,  0.00f, 0.50f, 0.70f, 0.90f,
				0.10f, 0.10f, 0.10f, 0.90f,  0.00f, 0.50f, 0.70f, 0.90f,
				0.40f, 0.80f, 1.00f, 1.00f,  0.70f, 0.90f, 0.10f, 1.00f,
				0.60f, 0.76f, 0.84f, 1.00f,  0.60f, 0.76f, 0.84f, 1.00f,
			};
			// Each row of defaults holds eight floats for one colour: normal RGBA, then pressed
			// RGBA. For colour 2 in mode 1, src = 2 * 8 + 4 = 20.
			colorsUI = new float[10][][];
			for (int c = 0; c < 10; c++)
			{
				colorsUI[c] = new float[3][];
				for (int m = 0; m < 3; m++)
				{
					// highlighted starts as the pressed color
					int src = c * 8 + (m == 0 ? 0 : 4);
					// Every mode gets its own array, so a later change to mode 2 leaves mode 1
					// untouched even though both start equal.
					colorsUI[c][m] = new float[] { defaults[src], defaults[src + 1], defaults[src + 2], defaults[src + 3] };
				}
			}
		}

		/// <summary>
		/// Static draw helpers do nothing until a control's processFrame or renderFrame supplies an
		/// engine again.
		/// </summary>
		public static void classDispose()
		{
			colorsUI = null;
			lastEngine = null;
		}

		/// <summary>
		/// Returns the stored array itself; callers may change [3] and put it back.
		/// </summary>
		public static float[] getColorUI(UI_Colors whichColor, int mode)
		{
			classInit();
			// mode has to be 0 to 2; any other value throws IndexOutOfRangeException.
			return colorsUI[(int) whichColor][mode];
		}

		public static void setColorUI(UI_Colors whichColor, int mode, float[] rgba)
		{
			classInit();
			// rgba has to hold at least four floats; they are copied into the stored array, so the
			// caller's array can be reused afterwards.
			Array.Copy(rgba, colorsUI[(int) whichColor][mode], 4);
		}

		public static double roundDouble(double value, int places)
		{
			return MathUtils.roundDouble(value, places);
		}

		// the color with its alpha multiplied in
		static float[] colorWithAlpha(float[] rgba, float alpha)
		{
			renderColor[0] = rgba[0];
			renderColor[1] = rgba[1];
			renderColor[2] = rgba[2];
			renderColor[3] = rgba[3] * alpha;
			return renderColor;
		}

		public static void renderRect(double x, double y, double rx, double ry, float[] rgba, float alpha)
		{
			if (lastEngine == null)
				return;
			// The alpha product goes to the call as its own argument, leaving rgba and the shared
			// scratch colour untouched.
			CmnRender2D.renderRect(lastEngine, x, y, rx, ry, rgba, rgba[3] * alpha);
		}

		public static void renderRoundRect(double x, double y, double rx, double ry, double cornerL, double cornerR, float[] rgba, float alpha = 1f)
		{
			if (lastEngine == null)
				return;
			CmnRender2D.renderRoundRect(lastEngine, x, y, rx, ry, cornerL, cornerR, 0.05, colorWithAlpha(rgba, alpha));
		}

		/// <summary>
		/// Corner 0 draws a plain rect frame (rx 0 draws a line), since the round frame draws
		/// nothing without a corner.
		/// </summary>
		public static void renderRoundFrame(double x, double y, double rx, double ry, double cornerL, double cornerR, float[] rgba, float alpha = 1f)
		{
			if (lastEngine == null)
				return;
			// Frame thickness is 3% of the smaller nonzero radius. rx 2 and ry 0.5 give 0.015; rx
			// 2 and ry 0 give 0.06.
			double small = (rx == 0.0 || (ry != 0.0 && ry < rx)) ? ry : rx;
			if (cornerL == 0.0 && cornerR == 0.0)
				CmnRender2D.renderRectFrame(lastEngine, x, y, rx, ry, small * 0.03, colorWithAlpha(rgba, alpha));
			else CmnRender2D.renderRoundRectFrame(lastEngine, x, y, rx, ry, cornerL, cornerR, 0.05, 0.06, colorWithAlpha(rgba, alpha));
		}

		/// <summary>
		/// The popup menu is repointed too, so picks made in it reach the same owner as the
		/// control's own commands.
		/// </summary>
		public void setOwner(AppCore owner)
		{
			this.owner = owner;
			if (popupMenu != null)
				popupMenu.setOwner(owner);
		}

		/// <summary>
		/// Each owned object is disposed and nulled, so a second call does nothing.
		/// </summary>
		public void dispose()
		{
			if (popupMenu != null)
			{
				popupMenu.dispose();
				popupMenu = null;
			}
			if (textBox != null)
			{
				textBox.dispose();
				textBox = null;
			}
			if (modelLabel != null)
			{
				modelLabel.dispose();
				modelLabel = null;
			}
			if (modelValue != null)
			{
				modelValue.dispose();
				modelValue = null;
			}
			if (modelIcon != null)
			{
				modelIcon.dispose();
				modelIcon = null;
			}
			if (modelThumb != null)
			{
				modelThumb.dispose();
				modelThumb = null;
			}
		}

		// text in the menu item style
		MdlText makeText(MdlText theModel, string theText)
		{
			// Reusing the model changes only its text; the font and style set at creation stay.
			if (theModel != null)
			{
				theModel.setText(theText);
				return theModel;
			}
			theModel = new MdlText(theText, textFont);
			theModel.displayType = UI_MenuItem.textStyle;
			theModel.displayStrokeSize = 0.04;
			theModel.displayShadowOffsetX = 0.04;
			theModel.displayShadowOffsetY = -0.06;
			theModel.setReadyState();
			return theModel;
		}

		public void setLabel(string theText)
		{
			// A null label becomes empty text, which labelRadiusX counts as no label at all.
			modelLabel = makeText(modelLabel, theText == null ? "" : theText);
			needsRefresh = true;
		}

		/// <summary>
		/// A negative width wraps the text at that width; a positive one is the widest the label
		/// gets before it is shrunk to fit.
		/// </summary>
		public void setLabel(string theText, double width)
		{
			setLabel(theText);
			if (width < 0.0)
				modelLabel.setMaxLineWidth(-width);
			else modelLabel.setMaxRadiusX(width);
		}

		// a rect model that shows one texture
		static MdlModel makeRect()
		{
			MdlModel model = new MdlModel();
			int sh = model.addShape(new ShapeRect(1, 1, 1, false), 0, -1);
			int mat = model.addNewMaterial();
			model.groupArray[sh].materialIndex = mat;
			MdlMaterial theMat = model.materialArray[mat];
			theMat.suppressDepth = true;
			theMat.textureRepeat = false;
			theMat.culling = MdlMaterial.MdlCullType.noCull;
			model.setReadyState();
			return model;
		}

		public void setIcon(string pathName, string fileName)
		{
			setIcon(pathName, fileName, false, true);
		}

		/// <summary>
		/// asThumbnail sets the picture shown untinted beside the icon (null file = none) instead
		/// of the icon itself.
		/// </summary>
		public void setIcon(string pathName, string fileName, bool asThumbnail, bool beginLoading)
		{
			// Only the model being set is created; the thumbnail is drawn only once its texture
			// index is 0 or more.
			if (asThumbnail && modelThumb == null)
				modelThumb = makeRect();
			else if (!asThumbnail && modelIcon == null)
				modelIcon = makeRect();
			MdlModel model = asThumbnail ? modelThumb : modelIcon;
			model.materialArray[0].setTexture(MdlMaterial.MdlMapType.diffuse, pathName, fileName, beginLoading);
			needsRefresh = true;
		}

		public void setValue(double value)
		{
			// a menu selects the item with that user value
			if (popupMenu != null)
			{
				// A menu's value picks the item whose user value equals the truncated int;
				// this.value is not changed for menus.
				popupMenu.getItemWithUserValue((int) value, true);
				needsRefresh = true;
				return;
			}
			// Setting the same value again raises no refresh.
			if (this.value == value)
				return;
			this.value = value;
			needsRefresh = true;
		}

		public void setValueInterval(double interval)
		{
			valueInterval = interval;
		}

		public double getValueInterval()
		{
			return valueInterval;
		}

		public void setMinMaxValue(double min, double max)
		{
			setMinMaxValue(min, max, min);
		}

		public void setMinMaxValue(double min, double max, double def)
		{
			minValue = min;
			maxValue = max;
			defValue = def;
			needsRefresh = true;
		}

		public double getMinValue()
		{
			return minValue;
		}

		public double getMaxValue()
		{
			return maxValue;
		}

		double labelRadiusX()
		{
			// Zero when there is no label or its text is empty; otherwise the text's own radius
			// scaled by renderRadius.
			return modelLabel == null || modelLabel.textIsEmpty() ? 0.0 : modelLabel.getRadiusX() * renderRadius;
		}

		// the half width of the body alone
		double bodyRadiusX()
		{
			switch (controlType)
			{
				case ControlTypes.staticText:
					return 0.0;
				case ControlTypes.button:
				case ControlTypes.subtleButton:
					// A button is at least wide enough for its label plus half a radius. With
					// labelRadiusX 3, renderRadius 1 and horzRadius 2, textX is 3.5 and wins.
					double textX = labelRadiusX() + renderRadius * 0.5;
					return horzRadius > textX ? horzRadius : textX;
				case ControlTypes.slider:
					return horzRadius;
				default:
					// Icons, checkboxes, edit boxes, menus and text boxes use a square body of
					// renderRadius.
					return renderRadius;
			}
		}

		// the label sits beside the body, except on text and buttons
		bool labelBeside()
		{
			return controlType != ControlTypes.staticText && controlType != ControlTypes.button &&
				controlType != ControlTypes.subtleButton && labelRadiusX() != 0.0;
		}

		/// <summary>
		/// Half-width of the body plus its label; for a menu the closed (or open) menu width.
		/// </summary>
		public double getFullRadiusX(bool forOpenMenu)
		{
			if (popupMenu != null)
				return popupMenu.getRadiusX(forOpenMenu);
			if (textBox != null)
				return textBox.boxRadiusX;
			if (controlType == ControlTypes.staticText)
				return labelRadiusX() + (textBackground || labelCentered ? renderRadius * 0.5 : 0.0);
			double radiusX = bodyRadiusX();
			// The label's full width, plus a half radius gap, is added on one side. Checkbox r 1
			// with label radius 2 gives 1 + 0.5 + 4 = 5.5, measured from locX to the far edge of
			// the label.
			if (labelBeside())
				radiusX += renderRadius * 0.5 + labelRadiusX() * 2.0;
			return radiusX;
		}

		public void setMenuDimensions(double screenRadiusX, double screenRadiusY, double widthInRadii)
		{
			// Only valid on a menu control; other types have no popupMenu and throw. The touch
			// margin passed is touchRadius minus renderRadius.
			popupMenu.setBounds(locX, locY, renderRadius * widthInRadii, renderRadius, touchRadius - renderRadius);
			popupMenu.setClampBounds(-screenRadiusX, screenRadiusX, -screenRadiusY, screenRadiusY);
		}

		public void setTextBoxDimensions(double radiusX, double radiusY)
		{
			// Only valid on a textBox control; the box copies the control's position and radii and
			// uses renderRadius as its font size and margins.
			textBox.locX = locX;
			textBox.locY = locY;
			textBox.renderRadius = renderRadius;
			textBox.touchRadius = touchRadius;
			textBox.fontSize = renderRadius;
			textBox.boxRadiusX = radiusX;
			textBox.boxRadiusY = radiusY;
			textBox.boxMarginX = renderRadius * 0.5;
			textBox.boxMarginY = renderRadius * 0.5;
			textBox.updateDimensions();
		}

		public void closePopup()
		{
			if (popupMenu == null)
				return;
			popupMenu.closeMenu();
			needsRefresh = true;
		}

		public void initPulse()
		{
			pulseTime = kPulseTime;
			needsRefresh = true;
		}

		public bool isTrackingGamepad()
		{
			return popupMenu != null && popupMenu.menuIsOpen && popupMenu.getGamepadFocus();
		}

		public bool refreshNeeded()
		{
			// Reading clears the flag, so only the first caller after a change sees true.
			bool status = needsRefresh;
			needsRefresh = false;
			return status;
		}

		// slider thumb position along its axis, from -horzRadius to horzRadius
		double valueToThumb(double v)
		{
			// Maps the value into 0..1 of the range, clamps, then spreads that over the track. Min
			// 0, max 10, horzRadius 4 and value 7.5 give t 0.75 and thumb 2. An empty range puts
			// the thumb at the start.
			double t = maxValue == minValue ? 0.0 : (v - minValue) / (maxValue - minValue);
			t = t < 0.0 ? 0.0 : t > 1.0 ? 1.0 : t;
			return (t * 2.0 - 1.0) * horzRadius;
		}

		double thumbToValue(double thumb)
		{
			// Inverse of valueToThumb, then snapped. Min 0, interval 0.5 and v 2.3 give 2.5.
			// Math.Round rounds halves to even, so v 2.25 snaps to 2.0.
			double t = horzRadius == 0.0 ? 0.0 : (thumb / horzRadius + 1.0) / 2.0;
			double v = minValue + (maxValue - minValue) * t;
			if (valueInterval != 0.0)
				v = minValue + Math.Round((v - minValue) / valueInterval) * valueInterval;
			return v;
		}

		double touchAlong(CmnTouch theTouch)
		{
			// Offset of the touch from the control's centre along the slider's axis.
			return sliderVertical ? theTouch.appCurLocY - locY : theTouch.appCurLocX - locX;
		}

		bool pointInside(double pointX, double pointY)
		{
			// Hit area is a rectangle; the touch margin is added only where touchRadius exceeds
			// renderRadius.
			double margin = touchRadius - renderRadius;
			double radiusX, centerX = locX;
			double radiusY = touchRadius;
			if (controlType == ControlTypes.slider)
			{
				// A slider takes presses along its whole track plus touchRadius past each end; a
				// vertical slider swaps the axes.
				radiusX = horzRadius + touchRadius;
				if (sliderVertical)
				{
					radiusY = radiusX;
					radiusX = touchRadius;
				}
			}
			else if (controlType == ControlTypes.icon && !labelBeside())
				radiusX = touchRadius;
			else
			{
				// the body and label, from the control's anchor
				double fullX = getFullRadiusX(false);
				if (controlType == ControlTypes.staticText)
				{
					if (!labelCentered)
						centerX += labelOnLeft ? -labelRadiusX() : labelRadiusX();
				}
				else if (labelBeside())
				{
					double bodyX = bodyRadiusX();
					// getFullRadiusX runs from locX to the far label edge, so the box is
					// recentred. Full 5.5 and body 1 shift the centre by 2.25 and give radius
					// 3.25, covering locX - 1 to locX + 5.5.
					centerX += (labelOnLeft ? -1.0 : 1.0) * (fullX - bodyX) / 2.0;
					fullX = (fullX + bodyX) / 2.0;
				}
				radiusX = fullX + (margin > 0.0 ? margin : 0.0);
			}
			return pointX >= centerX - radiusX && pointX <= centerX + radiusX &&
				pointY >= locY - radiusY && pointY <= locY + radiusY;
		}

		void setSliderValue(double v)
		{
			// Unchanged values are dropped, so the owner hears only real changes; valueChanged
			// lets the release report that a change happened.
			if (v == value)
				return;
			value = v;
			valueChanged = true;
			needsRefresh = true;
			if (owner != null && commandFloat != AppCmds.ValuesFloat.none)
				owner.setValuef(commandFloat, v);
		}

		// a picked item sets the owner's value, unless it holds a control
		void invokeItem(UI_MenuItem theItem)
		{
			// Items whose userValueInt is -1 are skipped; otherwise the parent menu's commandInt
			// takes precedence over this control's.
			if (theItem == null || theItem.userValueInt == -1 || owner == null)
				return;
			AppCmds.ValuesInt which = theItem.parent.commandInt != AppCmds.ValuesInt.none ? theItem.parent.commandInt : commandInt;
			owner.setValuei(which, theItem.userValueInt);
		}

		// a good release of a button, icon, checkbox or tappable text
		void invokeCommand()
		{
			// The checkbox state flips before processCommand runs, so the new state is already set
			// when the owner is called.
			if (controlType == ControlTypes.checkbox)
				isHighlighted = !isHighlighted;
			if (owner != null && command != AppCmds.CmdTypes.none)
				owner.processCommand(command);
		}

		public void processFrame(CoreRender renderEngine, CmnTouches touches)
		{
			// Stored before the hidden and type checks, so static helpers have an engine even when
			// this control draws nothing.
			lastEngine = renderEngine;
			if (pulseTime > 0.0)
			{
				// The pulse is clamped at 0 and keeps asking for refreshes every frame until it
				// ends.
				pulseTime -= renderEngine.elapsedTime;
				if (pulseTime < 0.0)
					pulseTime = 0.0;
				needsRefresh = true;
			}
			if (popupMenu != null)
			{
				// Menus and text boxes take the disabled state every frame and return here, so the
				// tracking code below never runs for them.
				popupMenu.disabled = isDisabled;
				invokeItem(popupMenu.processFrame(renderEngine, null, touches));
				if (popupMenu.refreshNeeded())
					needsRefresh = true;
				return;
			}
			if (textBox != null)
			{
				textBox.disabled = isDisabled;
				textBox.processFrame(renderEngine, touches);
				if (textBox.refreshNeeded())
					needsRefresh = true;
				return;
			}
			if (!trackingTouch)
				return;
			CmnTouch theTouch = touches.touches[touchIndex];
			if (controlType == ControlTypes.slider)
			{
				// the thumb follows the drag, clamped to the slider
				double thumb = startThumb + touchAlong(theTouch) - startLoc;
				thumb = thumb < -horzRadius ? -horzRadius : thumb > horzRadius ? horzRadius : thumb;
				setSliderValue(thumbToValue(thumb));
				return;
			}
			bool wasGood = trackingIsGood;
			// Buttons re-test the touch every frame; dragging off turns the pressed colour off and
			// makes the release do nothing.
			trackingIsGood = pointInside(theTouch.appCurLocX, theTouch.appCurLocY);
			if (wasGood != trackingIsGood)
				needsRefresh = true;
		}

		public bool processTouchPress(CmnTouch theTouch)
		{
			if (isHidden || isDisabled)
				return false;
			if (popupMenu != null || textBox != null)
			{
				bool taken = popupMenu != null ? popupMenu.processTouchPress(theTouch) : textBox.processTouchPress(theTouch);
				if (taken)
				{
					trackingTouch = true;
					touchIndex = theTouch.index;
					needsRefresh = true;
				}
				return taken;
			}
			// Controls with no touch area, or with no command unless they are sliders, let the
			// press pass to others.
			if (touchRadius == 0.0 || (command == AppCmds.CmdTypes.none && controlType != ControlTypes.slider))
				return false;
			if (!pointInside(theTouch.appCurLocX, theTouch.appCurLocY))
				return false;
			trackingTouch = true;
			trackingIsGood = true;
			valueChanged = false;
			touchIndex = theTouch.index;
			needsRefresh = true;
			if (controlType == ControlTypes.slider)
			{
				// a press off the thumb moves the thumb there first
				startLoc = touchAlong(theTouch);
				startThumb = valueToThumb(value);
				// A press more than renderRadius from the thumb jumps it there. With horzRadius 4,
				// r 1, thumb at -4 and a press at 2, the thumb jumps to 2 and later drags are
				// measured from 2.
				if (Math.Abs(startLoc - startThumb) > renderRadius)
				{
					startThumb = startLoc < -horzRadius ? -horzRadius : startLoc > horzRadius ? horzRadius : startLoc;
					setSliderValue(thumbToValue(startThumb));
				}
			}
			return true;
		}

		public bool processTouchRelease(CmnTouch theTouch)
		{
			if (popupMenu != null || textBox != null)
			{
				// Taken before the release so a release that only opens or closes the menu still
				// reports true. The child sees every release, even one this control was not
				// tracking.
				bool wasOpen = popupMenu != null && popupMenu.menuIsOpen;
				UI_MenuItem theItem = null;
				if (popupMenu != null)
					theItem = popupMenu.processTouchRelease(theTouch);
				else textBox.processTouchRelease(theTouch);
				if (!trackingTouch || theTouch.index != touchIndex)
					return false;
				trackingTouch = false;
				needsRefresh = true;
				invokeItem(theItem);
				return theItem != null || (popupMenu != null && wasOpen != popupMenu.menuIsOpen);
			}
			if (!trackingTouch || theTouch.index != touchIndex)
				return false;
			trackingTouch = false;
			needsRefresh = true;
			// A slider release reports true only if the value changed during this press.
			if (controlType == ControlTypes.slider)
				return valueChanged;
			if (!trackingIsGood)
				return false;
			invokeCommand();
			return true;
		}

		public bool processMouseWheel(double wheelDeltaY, double touchX, double touchY, bool modifier)
		{
			if (isHidden || isDisabled)
				return false;
			// The wheel reaches a menu only while it is open.
			if (popupMenu != null)
				return popupMenu.menuIsOpen && popupMenu.processMouseWheel(wheelDeltaY, touchX, touchY, modifier);
			if (textBox != null)
				return textBox.processMouseWheel(wheelDeltaY, touchX, touchY);
			return false;
		}

		public bool processKeyPress(char theKey, bool modifier, bool allowNavigation)
		{
			if (isHidden || isDisabled)
				return false;
			if (popupMenu != null)
			{
				if (!popupMenu.processKeyPress(theKey, modifier, allowNavigation))
					return false;
				// Cleared after use so a picked item fires only once.
				invokeItem(popupMenu.itemToInvoke);
				popupMenu.itemToInvoke = null;
				needsRefresh = true;
				return true;
			}
			// a control waiting for input takes the next key
			if (isAwaitingInput)
			{
				// The key only ends the wait; it is not stored here.
				isAwaitingInput = false;
				needsRefresh = true;
				return true;
			}
			// the focused control acts on enter or space
			if (focusAction && (theKey == '\r' || theKey == ' ') && command != AppCmds.CmdTypes.none)
			{
				invokeCommand();
				needsRefresh = true;
				return true;
			}
			return false;
		}

		public bool processGamepadConfig(CmnGamepad gamepad)
		{
			if (!isAwaitingInput || !gamepad.stateChanged())
				return false;
			isAwaitingInput = false;
			needsRefresh = true;
			return true;
		}

		/// <summary>
		/// Offers candidate against the best so far: the nearest visible, enabled, touchable
		/// control in the direction (UI_Menu.UI_MenuNav up, down, left or right) from this one.
		/// </summary>
		public UI_Control closestControl(UI_Control sofar, UI_Control candidate, int direction)
		{
			// Called once per candidate, feeding each result back as sofar; hidden, disabled and
			// untouchable controls never win.
			if (candidate == null || candidate == this || candidate.isHidden || candidate.isDisabled || candidate.touchRadius == 0.0)
				return sofar;
			double dx = candidate.locX - locX;
			double dy = candidate.locY - locY;
			UI_Menu.UI_MenuNav nav = (UI_Menu.UI_MenuNav) direction;
			// A candidate must lie strictly inside the 45 degree cone of the direction, with up as
			// positive y. dx 1 and dy 3 count as up; dx 2 and dy 2 count as no direction.
			bool inDirection = nav == UI_Menu.UI_MenuNav.up ? dy > Math.Abs(dx) :
				nav == UI_Menu.UI_MenuNav.down ? -dy > Math.Abs(dx) :
				nav == UI_Menu.UI_MenuNav.left ? -dx > Math.Abs(dy) :
				nav == UI_Menu.UI_MenuNav.right && dx > Math.Abs(dy);
			if (!inDirection)
				return sofar;
			if (sofar == null)
				return candidate;
			double sx = sofar.locX - locX;
			double sy = sofar.locY - locY;
			// Squared distances are compared; on a tie the earlier control is kept.
			return dx * dx + dy * dy < sx * sx + sy * sy ? candidate : sofar;
		}

		// colors the label like the menu items do
		static void colorText(MdlText theText, UI_Colors whichColor, int mode)
		{
			// Style 0 gets the fill colour; styles 8 and 9 get stroke and shadow only when the
			// display type draws them.
			colorStyle(theText, 0, whichColor, mode);
			if (theText.displayType == MdlText.MdlTextDisplay.fillStroke || theText.displayType == MdlText.MdlTextDisplay.fillStrokeShadow)
				colorStyle(theText, 8, UI_Colors.stroke, mode);
			if (theText.displayType == MdlText.MdlTextDisplay.fillShadow || theText.displayType == MdlText.MdlTextDisplay.fillStrokeShadow)
				colorStyle(theText, 9, UI_Colors.shadow, mode);
		}

		static void colorStyle(MdlText theText, int styleIndex, UI_Colors whichColor, int mode)
		{
			float[] theColor = getColorUI(whichColor, mode);
			MdlMaterial theMat = theText.getStyleMat(styleIndex, true);
			theMat.materialDiffuse[0] = theColor[0];
			theMat.materialDiffuse[1] = theColor[1];
			theMat.materialDiffuse[2] = theColor[2];
			theMat.materialAlpha = theColor[3];
		}

		static void renderText(CoreRender renderEngine, MdlText theText, double x, double y, double scale, float alpha)
		{
			// Push and pop keep the position and scale from leaking into later draws.
			CoreCamera theCam = renderEngine.activeCamera;
			theCam.push();
			theCam.setLoc(x, y, 0.0);
			theCam.setScale(scale);
			theText.render(renderEngine, (double) alpha);
			theCam.pop();
		}

		static void renderPicture(CoreRender renderEngine, MdlModel model, double x, double y, double scale, float[] tint, float alpha)
		{
			MdlMaterial theMat = model.materialArray[0];
			// A null tint draws the picture in its own colours, with only alpha applied.
			theMat.materialDiffuse[0] = tint == null ? 1.0f : tint[0];
			theMat.materialDiffuse[1] = tint == null ? 1.0f : tint[1];
			theMat.materialDiffuse[2] = tint == null ? 1.0f : tint[2];
			theMat.materialAlpha = (tint == null ? 1.0f : tint[3]) * alpha;
			CoreCamera theCam = renderEngine.activeCamera;
			theCam.push();
			theCam.setLoc(x, y, 0.0);
			theCam.setScale(scale);
			model.render(renderEngine);
			theCam.pop();
		}

		/// <summary>
		/// Hidden draws nothing; disabled and grayed-out controls draw at a third of alpha.
		/// </summary>
		public void renderFrame(CoreRender renderEngine, float alpha = 1f, bool grayOut = false)
		{
			lastEngine = renderEngine;
			if (isHidden)
				return;
			if (isDisabled || grayOut)
				alpha *= 0.333333F;
			if (popupMenu != null)
			{
				popupMenu.renderFrame(renderEngine, alpha, false, false);
				return;
			}
			if (textBox != null)
			{
				textBox.renderFrame(renderEngine, alpha);
				return;
			}

			bool isTracking = trackingTouch && trackingIsGood;
			// A held touch still inside wins over the highlight; a touch dragged off falls back to
			// highlighted or normal.
			int mode = isTracking ? 1 : isHighlighted ? 2 : 0;
			double bodyX = bodyRadiusX();
			double r = renderRadius;
			// a pulse swells the body briefly
			double pulse = 1.0 + Math.Sin(pulseTime / kPulseTime * Math.PI) * 0.25;

			switch (controlType)
			{
				case ControlTypes.icon:
					if (hasBackground)
						renderRoundRect(locX, locY, r * pulse, r * pulse, cornerRadius, cornerRadius, getColorUI(UI_Colors.back, mode), alpha);
					if (modelThumb != null && modelThumb.materialArray[0].getTexture(MdlMaterial.MdlMapType.diffuse) >= 0)
						renderPicture(renderEngine, modelThumb, locX + (locX > 0.0 ? -r * 2.25 : r * 2.25), locY, r, null, alpha);
					if (modelIcon != null)
						renderPicture(renderEngine, modelIcon, locX, locY, r * pulse, getColorUI(UI_Colors.fore, mode), alpha);
					break;

				case ControlTypes.button:
				case ControlTypes.subtleButton:
					renderRoundRect(locX, locY, bodyX * pulse, r * pulse, cornerRadius, cornerRadius, getColorUI(UI_Colors.back, mode), alpha);
					if (controlType == ControlTypes.button)
						renderRoundFrame(locX, locY, bodyX * pulse, r * pulse, cornerRadius, cornerRadius, getColorUI(UI_Colors.fore, isTracking ? 1 : 0), alpha);
					if (modelIcon != null)
						renderPicture(renderEngine, modelIcon, locX - bodyX + r, locY, r * 0.75, getColorUI(UI_Colors.fore, mode), alpha);
					break;

				case ControlTypes.checkbox:
				case ControlTypes.editBox:
					renderRoundRect(locX, locY, r * 0.75, r * 0.75, 0.25, 0.25, getColorUI(UI_Colors.back, isTracking ? 1 : 0), alpha);
					renderRoundFrame(locX, locY, r * 0.75, r * 0.75, 0.25, 0.25, getColorUI(UI_Colors.fore, isTracking ? 1 : 0), alpha);
					// A checked box adds a smaller filled square inside in the highlighted colour.
					if (isHighlighted)
						renderRoundRect(locX, locY, r * 0.45, r * 0.45, 0.25, 0.25, getColorUI(UI_Colors.fore, 2), alpha);
					break;

				case ControlTypes.slider:
					{
						// the track, then the thumb at the value
						double thumb = valueToThumb(value);
						double thumbX = sliderVertical ? locX : locX + thumb;
						double thumbY = sliderVertical ? locY + thumb : locY;
						if (sliderVertical)
							renderRoundRect(locX, locY, r * 0.15, horzRadius, 1.0, 1.0, getColorUI(UI_Colors.page, 0), alpha);
						else renderRoundRect(locX, locY, horzRadius, r * 0.15, 1.0, 1.0, getColorUI(UI_Colors.page, 0), alpha);
						renderRoundRect(thumbX, thumbY, r * 0.5, r * 0.5, 1.0, 1.0, getColorUI(UI_Colors.thumb, mode), alpha);
						renderRoundFrame(thumbX, thumbY, r * 0.5, r * 0.5, 1.0, 1.0, getColorUI(UI_Colors.fore, mode), alpha);
						if (sliderShowValue)
						{
							double shown = (displayFloat != AppCmds.ValuesFloat.none && owner != null) ? owner.getValuef(displayFloat) : value;
							// Decimal places follow the interval. 0.25 gives 1 and 0.01 gives 2; 0
							// or anything 1 or above gives 0.
							int places = valueInterval == 0.0 || valueInterval >= 1.0 ? 0 : (int) Math.Round(-Math.Log10(valueInterval));
							// The value text is rebuilt every frame it is shown, so it follows
							// displayFloat as the owner changes it.
							modelValue = makeText(modelValue, AppCore.localizer.stringFromDouble(roundDouble(shown, places), 0, places, true));
							modelValue.flagNumericSpacing = true;
							colorText(modelValue, UI_Colors.fore, 0);
							double valueX = modelValue.getRadiusX() * r;
							if (textBackground)
								renderRect(thumbX + (sliderVertical ? (labelOnLeft ? -1 : 1) * (r + valueX) : 0.0), thumbY + (sliderVertical ? 0.0 : r * 1.5), valueX + r * 0.25, r * 0.6, getColorUI(UI_Colors.back, 0), alpha);
							if (sliderVertical)
								renderText(renderEngine, modelValue, thumbX + (labelOnLeft ? -1 : 1) * (r + valueX), thumbY, r, alpha);
							else if (sliderValueAbove)
								renderText(renderEngine, modelValue, thumbX, thumbY + r * 1.5, r, alpha);
							else renderText(renderEngine, modelValue, locX + (labelOnLeft ? 1 : -1) * (horzRadius + r * 0.5 + valueX), locY, r, alpha);
						}
					}
					break;
			}

			// the label
			if (modelLabel == null || modelLabel.textIsEmpty())
				return;
			double labelX = labelRadiusX();
			double textX = locX;
			if (controlType == ControlTypes.staticText)
			{
				if (!labelCentered)
					textX += labelOnLeft ? -labelX : labelX;
				if (textBackground)
					renderRect(textX, locY, labelX + r * 0.5, r, getColorUI(UI_Colors.back, 0), alpha);
			}
			else if (labelBeside())
				textX += (labelOnLeft ? -1.0 : 1.0) * (bodyX + r * 0.5 + labelX);
			// Static text that has a command draws in the link colour, to mark it as tappable.
			colorText(modelLabel, command != AppCmds.CmdTypes.none && controlType == ControlTypes.staticText ? UI_Colors.link : UI_Colors.fore, isTracking ? 1 : 0);
			renderText(renderEngine, modelLabel, textX, locY, r, alpha);
		}
	}
}
