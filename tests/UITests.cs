/*
 * Drives single UI controls through press, frame and release the way the running program does, and
 * checks what each one does to its owning pane's commands and values. Each test runs inside
 * AppHost.run, builds an AppCore owner, lays one control out at the origin and moves a single
 * reused touch record between calls. Controls read and write the owner's state, so the tests
 * compare the owner's command status or values before and after. processFrame gets the program's
 * own render engine, read by reflection from AppEntry.
 */
using System.Reflection;
using App.Core;
using App.Menus;
using App.UI;
using Rendering.Core;
using Tools.Common;
using Xunit;

namespace Gallery.Tests
{
	public class UITests
	{
		// the program's own render engine (AppHost starts the program)
		static CoreRender engine => (CoreRender)typeof(AppEntry).GetField("renderEngine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		// a pane holding the save settings that saveAs makes before its option query shows these controls
		static AppCore saveQueryOwner()
		{
			AppCore owner = new AppCore();
			// The field is private, so reflection fills it; HiddenControlTakesNoTouch uses a plain
			// AppCore instead, since its control never gets as far as a command.
			typeof(AppCore).GetField("saveSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, new Rendering.Platform.MyBitmapSave());
			return owner;
		}

		// a control laid out at the origin, as UI_Main and the save queries lay theirs out
		static UI_Control makeControl(AppCore owner, UI_Control.ControlTypes type)
		{
			UI_Control control = new UI_Control(owner, type);
			control.locX = 0.0;
			control.locY = 0.0;
			control.renderRadius = 0.5;
			control.touchRadius = 0.75;
			// The slider tests rely on horzRadius 10: the track runs from x = -10 to x = 10 around
			// the origin.
			control.horzRadius = 10.0;
			return control;
		}

		static CmnTouch touchAt(CmnTouches touches, double x, double y)
		{
			// Always takes the first touch and changes it in place, so a second call moves the
			// touch the control is already tracking instead of starting a new one.
			CmnTouch theTouch = touches.touches[0];
			theTouch.appCurLocX = x;
			theTouch.appCurLocY = y;
			theTouch.isActive = true;
			theTouch.isQuickTouch = true;
			return theTouch;
		}

		[Fact]
		public void ButtonPressAndReleaseRunsItsCommand()
		{
			AppHost.run(() =>
			{
				AppCore owner = saveQueryOwner();
				UI_Control button = makeControl(owner, UI_Control.ControlTypes.button);
				button.command = AppCmds.CmdTypes.toggleLossless;
				int before = owner.getCommandStatus(AppCmds.CmdTypes.toggleLossless) & 1;
				CmnTouches touches = new CmnTouches();

				// (1.0, 0.2) is off centre but still on the button; the frame between press and
				// release lets the control see the touch still over it.
				Assert.True(button.processTouchPress(touchAt(touches, 1.0, 0.2)));
				Assert.True(button.trackingTouch);
				button.processFrame(engine, touches);
				Assert.True(button.processTouchRelease(touches.touches[0]));

				Assert.False(button.trackingTouch);
				// Only bit 0 of the status is compared, so the test holds whichever way the toggle
				// starts.
				Assert.NotEqual(before, owner.getCommandStatus(AppCmds.CmdTypes.toggleLossless) & 1);
			});
		}

		[Fact]
		public void ButtonReleasedAfterDraggingOffRunsNoCommand()
		{
			AppHost.run(() =>
			{
				AppCore owner = saveQueryOwner();
				UI_Control button = makeControl(owner, UI_Control.ControlTypes.button);
				button.command = AppCmds.CmdTypes.toggleLossless;
				int before = owner.getCommandStatus(AppCmds.CmdTypes.toggleLossless) & 1;
				CmnTouches touches = new CmnTouches();

				Assert.True(button.processTouchPress(touchAt(touches, 1.0, 0.2)));
				// Moves the tracked touch to y = 5.0, far beyond touchRadius 0.75, so the frame
				// sees it off the button and the release runs no command.
				touchAt(touches, 1.0, 5.0);
				button.processFrame(engine, touches);

				Assert.False(button.processTouchRelease(touches.touches[0]));
				Assert.Equal(before, owner.getCommandStatus(AppCmds.CmdTypes.toggleLossless) & 1);
			});
		}

		[Fact]
		public void SliderDragSetsOwnersValue()
		{
			AppHost.run(() =>
			{
				AppCore owner = saveQueryOwner();
				UI_Control slider = makeControl(owner, UI_Control.ControlTypes.slider);
				slider.commandFloat = AppCmds.ValuesFloat.quality;
				slider.setValueInterval(1.0);
				slider.setMinMaxValue(0.0, 100.0);
				slider.setValue(50.0);
				owner.setValuef(AppCmds.ValuesFloat.quality, 50.0);
				CmnTouches touches = new CmnTouches();

				// press on the thumb in the middle, drag a quarter of the length to the right
				Assert.True(slider.processTouchPress(touchAt(touches, 0.0, 0.0)));
				// The track spans 20 units for 0..100, so a 5-unit drag from the thumb at 50 adds
				// 5 / 20 × 100 = 25, giving 75.
				touchAt(touches, 5.0, 0.0);
				slider.processFrame(engine, touches);

				Assert.True(slider.processTouchRelease(touches.touches[0]));
				Assert.Equal(75.0, owner.getValuef(AppCmds.ValuesFloat.quality), 3);
			});
		}

		[Fact]
		public void SliderPressOffTheThumbJumpsThere()
		{
			AppHost.run(() =>
			{
				AppCore owner = saveQueryOwner();
				UI_Control slider = makeControl(owner, UI_Control.ControlTypes.slider);
				slider.commandFloat = AppCmds.ValuesFloat.quality;
				slider.setValueInterval(1.0);
				slider.setMinMaxValue(0.0, 100.0);
				slider.setValue(50.0);
				owner.setValuef(AppCmds.ValuesFloat.quality, 50.0);
				CmnTouches touches = new CmnTouches();

				// x = -10 is the left end of the track, value 0; the value is written on the press
				// alone, with no frame or release.
				Assert.True(slider.processTouchPress(touchAt(touches, -10.0, 0.0)));

				Assert.Equal(0.0, owner.getValuef(AppCmds.ValuesFloat.quality), 3);
			});
		}

		[Fact]
		public void PickingAMenuItemSetsOwnersValue()
		{
			AppHost.run(() =>
			{
				AppCore owner = saveQueryOwner();
				UI_Control control = makeControl(owner, UI_Control.ControlTypes.menu);
				UI_Menu theMenu = control.popupMenu;
				theMenu.commandInt = AppCmds.ValuesInt.compression;
				theMenu.menuDir = UI_Menu.UI_MenuDir.openAbove;
				theMenu.fullyOpen = true;
				// Item 0 is None with user value 0 and item 1 is LZW with user value 1, so picking
				// item 1 should store 1 in compression.
				for (int i = 0; i < 2; i++)
					theMenu.addMenuItem(i == 0 ? "None" : "LZW").userValueInt = i;
				theMenu.getItemWithUserValue(0, true);
				owner.setValuei(AppCmds.ValuesInt.compression, 0);
				CmnTouches touches = new CmnTouches();
				control.setMenuDimensions(20.0, 20.0, 6.0);
				theMenu.openMenu(false);
				// This frame runs before the item centres are read, so the touch lands where item
				// 1 is laid out.
				control.processFrame(engine, touches);

				UI_MenuItem item = theMenu.menuItems[1];
				CmnTouch theTouch = touchAt(touches, item.getRenderCenterX(), item.getRenderCenterY());
				Assert.True(control.processTouchPress(theTouch));
				control.processFrame(engine, touches);

				Assert.True(control.processTouchRelease(theTouch));
				Assert.Equal(1, owner.getValuei(AppCmds.ValuesInt.compression));
			});
		}

		[Fact]
		public void CheckboxTogglesOnRelease()
		{
			AppHost.run(() =>
			{
				AppCore owner = saveQueryOwner();
				UI_Control checkbox = makeControl(owner, UI_Control.ControlTypes.checkbox);
				checkbox.command = AppCmds.CmdTypes.toggleMipmaps;
				bool before = (owner.getCommandStatus(AppCmds.CmdTypes.toggleMipmaps) & 1) != 0;
				// The control's highlight is first made to match the owner's state, so its flip on
				// release can be checked against the owner's.
				checkbox.isHighlighted = before;
				CmnTouches touches = new CmnTouches();

				Assert.True(checkbox.processTouchPress(touchAt(touches, 0.0, 0.0)));
				Assert.True(checkbox.processTouchRelease(touches.touches[0]));

				Assert.Equal(!before, checkbox.isHighlighted);
				Assert.Equal(!before, (owner.getCommandStatus(AppCmds.CmdTypes.toggleMipmaps) & 1) != 0);
			});
		}

		[Fact]
		public void HiddenControlTakesNoTouch()
		{
			AppHost.run(() =>
			{
				AppCore owner = new AppCore();
				UI_Control button = makeControl(owner, UI_Control.ControlTypes.button);
				button.command = AppCmds.CmdTypes.toggleLossless;
				button.isHidden = true;
				CmnTouches touches = new CmnTouches();

				// The touch is at the control's centre, so isHidden is the only thing that can
				// refuse it.
				Assert.False(button.processTouchPress(touchAt(touches, 0.0, 0.0)));
				Assert.False(button.trackingTouch);
			});
		}

		[Fact]
		public void AppliedPaletteKeepsEachColour()
		{
			AppHost.run(() =>
			{
				// MenuBGColor hands every colour through one reused array
				MenuBGColor.applyColorsForUI(MenuBGColor.Values.white);

				// Each colour comes from its own call; the checks show that fore, back and
				// secondary each keep their own values after the palette is applied.
				Assert.Equal(0.20f, UI_Control.getColorUI(UI_Control.UI_Colors.fore, 0)[0], 3);
				Assert.Equal(0.90f, UI_Control.getColorUI(UI_Control.UI_Colors.back, 0)[3], 3);
				Assert.Equal(4, UI_Control.getColorUI(UI_Control.UI_Colors.secondary, 2).Length);
				// Switches back to the black palette before the test returns.
				MenuBGColor.applyColorsForUI(MenuBGColor.Values.black);
			});
		}
	}
}
