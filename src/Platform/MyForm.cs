using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

using Tools.Platform;
using Tools.Common;
using Rendering.Platform;
using App.Core;

namespace Platform
{
	/// <summary>
	/// Main window that owns the GL surface, forwards input to AppEntry and drives frames from a 15
	/// ms timer plus the idle loop. The static appInstance points at the most recently constructed
	/// form.
	/// </summary>
	class MyForm : Form
	{
		//================================================================================
		// Private Constants.
		//================================================================================

		private const string kPrefNameWinX = "window_x";
		private const string kPrefNameWinY = "window_y";
		private const string kPrefNameWinW = "window_width";
		private const string kPrefNameWinH = "window_height";

		// Signature of mouse messages that were synthesized from touch input.
		private const uint MOUSEEVENTF_MASK = 0xFFFFFF00;
		private const uint MOUSEEVENTF_FROMTOUCH = 0xFF515700;

		// Windows device change notification.
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVNODES_CHANGED = 0x0007;

		// Modifier key bits.
		private const int kModShift = 1;
		private const int kModControl = 2;
		private const int kModAlt = 4;
		private const int kModCaps = 16;

		// Touch identifiers start after the mouse button identifiers.
		private const int kFirstTouchID = 6;

		// Special key codes.
		private const char em_FUNC = '\u0010';
		private const char em_ESC = '\u001B';
		private const char em_LEFT = '\u2190';
		private const char em_RIGHT = '\u2192';
		private const char em_UP = '\u2191';
		private const char em_DOWN = '\u2193';
		private const char em_HOME = '\u0001';
		private const char em_END = '\u0004';
		private const char em_PGUP = '\u000B';
		private const char em_PGDN = '\u000C';
		private const char em_INS = '\u0005';
		private const char em_DEL = '\u007F';
		private const char em_BS = '\u0008';
		private const char em_RS = '\r';
		private const char em_TAB = '\t';

		// Window states.
		public const int Form_Normal = 0;
		public const int Form_Maximized = 1;
		public const int Form_Minimized = 2;

		//================================================================================
		// Public Variables.
		//================================================================================

		public static MyForm appInstance;
		public bool isInBackground;
		public bool fsFullScreenOn;

		//================================================================================
		// Private Variables.
		//================================================================================

		private string[] filesToOpen;

		private MyTouchGLControl glControl1;
		private bool appInitted;
		private bool appIsSuspended;
		private bool appCanRender;
		private Timer theTimer;
		private Stopwatch theClock;
		private double theStartTime;
		private double theCurrentTime;

		private int modifiers;
		private int lastTouchNum;
		private int lastTouchID;
		private int lastTouchTime;
		private int lastTouchX;
		private int lastTouchY;

		private FormWindowState fsMemState;
		private FormBorderStyle fsMemStyle;
		private System.Drawing.Rectangle fsMemBounds;

		private bool screenSizeChanged;
		private int windowExtraPosX;
		private int windowExtraPosY;
		private int windowExtraSizeX;
		private int windowExtraSizeY;

		private bool useVSync = true;

		//================================================================================
		// Imported functions.
		//================================================================================

		[DllImport("user32.dll")]
		static extern uint GetMessageExtraInfo();

		//================================================================================
		// MyForm - Create our application window.
		//================================================================================

		public MyForm(string [] args)
		{
			appInstance = this;
			this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);

			if (args == null || args.Length == 0)
			{
				this.filesToOpen = null;
			}
			else
			{
				this.filesToOpen = new string[args.Length];
				for (int n = 0; n < args.Length; n++)
				{
					this.filesToOpen[n] = args[n];
				}
			}

			string appPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
			string appFile = Path.GetFileName(appPath);
			// Relative paths resolve against the executable's folder from here on.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(appPath));

			fsFullScreenOn = false;

			this.Activated += new System.EventHandler(this.MyForm_Activated);
			this.Deactivate += new System.EventHandler(this.MyForm_Deactivate);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MyForm_FormClosing);

			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.MyForm_MouseWheel);
			this.Resize += new System.EventHandler(this.MyForm_Resize);

            // Preferences and the window title depend on MyFile being initialized first.
            MyFile.classInit("Renvevik's Gallery", false, false, true);
			MyPrefs.classInit();
			this.setWindowTitle(MyFile.appName);

			int val = 0;
			int dep = 24;
			int sten = 8;
			// 32-bit color, 24-bit depth, 8-bit stencil and 0 samples.
			this.glControl1 = new MyTouchGLControl(new OpenTK.Graphics.GraphicsMode(new OpenTK.Graphics.ColorFormat(32), dep, sten, val));
			this.glControl1.Load += new System.EventHandler(this.glControl1_Load);
			this.glControl1.Resize += new System.EventHandler(this.glControl1_Resize);
			this.glControl1.Paint += new System.Windows.Forms.PaintEventHandler(this.glControl1_Paint);
			this.glControl1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.glControl1_MouseDown);
			this.glControl1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.glControl1_MouseUp);
			this.glControl1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glControl1_MouseMove);
			this.glControl1.MouseEnter += new System.EventHandler(this.glControl1_MouseEnter);
			this.glControl1.MouseLeave += new System.EventHandler(this.glControl1_MouseLeave);
			this.glControl1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.glControl1_KeyPress);
			this.glControl1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.glControl1_KeyDown);
			this.glControl1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.glControl1_KeyUp);
			this.glControl1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.glControl1_PreviewKeyDown);

			this.glControl1.Touchdown += new EventHandler<WMTouchEventArgs>(this.glControl1_Touchdown);
			this.glControl1.Touchup += new EventHandler<WMTouchEventArgs>(this.glControl1_Touchup);
			this.glControl1.TouchMove += new EventHandler<WMTouchEventArgs>(this.glControl1_TouchMove);

			this.glControl1.DragEnter += new System.Windows.Forms.DragEventHandler(this.glControl1_DragEnter);
			this.glControl1.DragDrop += new System.Windows.Forms.DragEventHandler(this.glControl1_DragDrop);
			this.glControl1.AllowDrop = true;

			this.Controls.Add(glControl1);

			// We don't need to consider FormWindowState because we're not yet initialized;
			// we need to get the results on Initiailzed so we can do it right.

			var screenRect = Screen.GetWorkingArea(this.Bounds);
			var tempRect = this.RectangleToScreen(this.ClientRectangle);
			// The chrome offsets are measured from the new, still unshown form so that stored
			// client bounds can be turned into outer bounds and back. They are not measured again
			// later.
			this.windowExtraPosX = tempRect.X - this.Bounds.X;
			this.windowExtraPosY = tempRect.Y - this.Bounds.Y;
			this.windowExtraSizeX = this.Bounds.Width - tempRect.Width;
			this.windowExtraSizeY = this.Bounds.Height - tempRect.Height;

			// Center our window initially so we can see whether it's aligned properly.
			// I've seen some OpenTK window alignment problems that may have been
			// address in OpenTK version 2.0, in particular:
			// https://bugs.launchpad.net/. . ./opentk/+bug/1358009
			// https://bugs.launchpad.net/. . ./opentk/+bug/1201210

			int width = screenRect.Width - this.windowExtraSizeX;
			int height = screenRect.Height - this.windowExtraSizeY;
			width -= width % 64;
			height -= height % 36;
			if ((width*9/16) < height)
			{
				height = width*9/16;
			}
			else
			{
				width = height*16/9;
			}

			int outerWdt = width + this.windowExtraSizeX;
			int outerHgt = height + this.windowExtraSizeY;
			int outerX0 = (screenRect.Width - outerWdt)/2 + screenRect.X;
			int outerY0 = (screenRect.Height - outerHgt)/2 + screenRect.Y;
			int posX0 = outerX0 + this.windowExtraPosX;
			int posY0 = outerY0 + this.windowExtraPosY;

			// Recall the the last used window bounds.
			// The stored locations were for the outer bounds of the marquee window
			// (as retrieved by this->GetBounds).  Retrieve the bounds from preferences,
			// and clip it to appear inside the display area, then apply it.

			posX0 = MyPrefs.readInt(kPrefNameWinX, posX0);
			posY0 = MyPrefs.readInt(kPrefNameWinY, posY0);
			width = MyPrefs.readInt(kPrefNameWinW, width);
			height = MyPrefs.readInt(kPrefNameWinH, height);
			// Preferences hold the client origin and client size; subtracting or adding the chrome
			// offsets gives outer bounds for SetBounds.
			int prefX0 = posX0 - this.windowExtraPosX;
			int prefY0 = posY0 - this.windowExtraPosY;
			int prefWdt = width + this.windowExtraSizeX;
			int prefHgt = height + this.windowExtraSizeY;

			// Clip title bar into screen area.

			int delta;
			// Right and bottom are pulled in first and left and top after, so a window wider or
			// taller than the work area ends up pinned to the top-left corner rather than off
			// screen.
			delta = prefX0 + prefWdt - (screenRect.X + screenRect.Width);
			if (delta > 0) prefX0 -= delta;
			delta = screenRect.X - prefX0;
			if (delta > 0) prefX0 += delta;
			delta = prefY0 + prefHgt - (screenRect.Y + screenRect.Height);
			if (delta > 0) prefY0 -= delta;
			delta = screenRect.Y - prefY0;
			if (delta > 0) prefY0 += delta;

			// Clip outer bounds into screen area.

			if (prefWdt > screenRect.Width) prefWdt = screenRect.Width;
			if (prefHgt > screenRect.Height) prefHgt = screenRect.Height;

			// Fall back to the centered default bounds if the stored size is too small.

			if (prefWdt >= 128 && prefHgt >= 128)
				this.SetBounds(prefX0, prefY0, prefWdt, prefHgt);
			else
				this.SetBounds(outerX0, outerY0, outerWdt, outerHgt);

			// Rendering is allowed from now on, but renderApp still returns early until
			// glControl1_Load has created the clock.
			this.appCanRender = true;
		}

		//================================================================================
		// Private Methods.
		//================================================================================

		private double getScreenX(int locX)
		{
			return locX;
		}

		private double getScreenY(int locY)
		{
			// Flips the vertical axis so the core gets a bottom-up origin. With a 600 pixel high
			// control, row 0 becomes 599 and row 599 becomes 0.
			return (this.glControl1.Height - 1 - locY);
		}

		private void setMouseLoc(int cursorX, int cursorY)
		{
			var locX = getScreenX(cursorX);
			var locY = getScreenY(cursorY);

			AppEntry.touches.mouseLocX = locX;
			AppEntry.touches.mouseLocY = locY;
			AppEntry.touches.setLocViaID(0, locX, locY);
			AppEntry.touches.setLocViaID(1, locX, locY);
			AppEntry.touches.setLocViaID(2, locX, locY);
			AppEntry.touches.setLocViaID(3, locX, locY);
			AppEntry.touches.setLocViaID(4, locX, locY);
			AppEntry.touches.setLocViaID(5, locX, locY);
			// While the first touch slot holds no identifier, it follows the cursor as well.
			if (AppEntry.touches.touches[0].identifier < 0)
			{
				AppEntry.touches.setLocViaIndex(0, locX, locY);
			}
		}

		private bool renderApp(bool forceCap)
		{
			double oldTime;

			if (!this.appCanRender || this.theClock == null)
			{
				return false;
			}

			oldTime = this.theCurrentTime;
			// Seconds elapsed since glControl1_Load started the clock.
			this.theCurrentTime = (double) this.theClock.ElapsedTicks/(double) Stopwatch.Frequency - this.theStartTime;

			// In place of using WM_ACT_ACTIVATEAPP, we monitor the WindowState.

			if (this.WindowState == FormWindowState.Minimized)
			{
				if (!this.appIsSuspended)
				{
					this.appIsSuspended = true;
					AppEntry.appSuspend(this.theCurrentTime);
				}

				// Wait a while to avoid wasting CPU cycles.

				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.05));
				return false;
			}

			if (this.appIsSuspended)
			{
				this.appIsSuspended = false;
				AppEntry.appResume(this.theCurrentTime);
			}

			// Apply the screen bounds before we do anything, in case a fullscreen
			// takeover resulted in a resize event.

			applyScreenSize();

			// Wake up the display task and render a frame.

			if (!this.glControl1.IsDisposed)
			{
				AppEntry.touches.processTime(this.theCurrentTime - oldTime);
				AppEntry.processFrame(this.theCurrentTime);

				// Buffers are swapped when the core actually drew or when the call came from
				// Paint. Otherwise a capped call sleeps 4 ms instead of spinning.
				if (AppEntry.renderFrame() || !forceCap)
				{
					this.glControl1.SwapBuffers();
				}
				else
				{
					// If we're running faster than the max framerate, wait a while
					// to avoid wasting CPU cycles even when vsync is disabled.

					System.Threading.Thread.Sleep(4);
				}
			}

			// True means a frame was attempted; false means rendering was skipped or the window is
			// minimized.
			return true;
		}

		/// <summary>
		/// Returns true when KeyDown should forward theKey itself, meaning special and function
		/// keys. Returns false for printable characters, which reach the core through KeyPress.
		/// Modifier and lock keys return true with theKey left as '\0'.
		/// </summary>
		private bool convertKey(Keys whatKey, out char theKey)
		{
			theKey = '\0';

			// Skip ASCII control codes (this mess doesn't generate them).
			// Skip unknown codes.

			if (whatKey == Keys.Shift || whatKey == Keys.ShiftKey || whatKey == Keys.LShiftKey || whatKey == Keys.RShiftKey)
			{
				return true;
			}

			if (whatKey == Keys.Alt || whatKey == Keys.Menu || whatKey == Keys.LMenu || whatKey == Keys.RMenu)
			{
				return true;
			}

			if (whatKey == Keys.Control || whatKey == Keys.ControlKey || whatKey == Keys.LControlKey || whatKey == Keys.RControlKey)
			{
				return true;
			}

			if (whatKey == Keys.LWin || whatKey == Keys.RWin)
			{
				return true;
			}

			switch (whatKey)
			{
				case Keys.Capital:
				case Keys.NumLock:
				case Keys.Clear:
					return true;
			}

			if (whatKey == Keys.Clear || whatKey == Keys.Sleep)
			{
				return true;
			}

			// Look for ASCII characters.

			if (whatKey >= Keys.A && whatKey <= Keys.Z)
			{
				// Letters always map to upper case; Shift is reported separately through the
				// modifier bits.
				theKey = (char) ('A' + (whatKey - Keys.A));
				return false;
			}

			if (whatKey >= Keys.D0 && whatKey <= Keys.D9)
			{
				theKey = (char) ('0' + (whatKey - Keys.D0));
				return false;
			}

			if (whatKey >= Keys.NumPad0 && whatKey <= Keys.NumPad9)
			{
				theKey = (char) ('0' + (whatKey - Keys.NumPad0));
				return false;
			}

			switch (whatKey)
			{
				case Keys.OemBackslash: theKey = '\\'; break;
				case Keys.OemOpenBrackets: theKey = '['; break;
				case Keys.OemCloseBrackets: theKey = ']'; break;
				case Keys.Oemcomma: theKey = ','; break;
				case Keys.OemMinus:
				case Keys.Subtract: theKey = '-'; break;
				case Keys.OemPeriod:
				case Keys.Decimal: theKey = '.'; break;
				case Keys.Add: theKey = '+'; break;
				case Keys.Oemplus: theKey = '='; break;
				case Keys.OemQuotes: theKey = '\''; break;
				case Keys.OemSemicolon: theKey = ';'; break;
				case Keys.OemQuestion:
				case Keys.Divide: theKey = '/'; break;
				case Keys.Space: theKey = ' '; break;
				case Keys.Oemtilde: theKey = '~'; break;
			}

			if (theKey != '\0')
			{
				return false;
			}

			// Look for function keys.

			if (whatKey >= Keys.F1 && whatKey <= Keys.F24)
			{
				// Every function key maps to the same em_FUNC code, so which F key was pressed is
				// not passed on.
				theKey = em_FUNC;
				return true;
			}

			// Look for special keys.

			switch (whatKey)
			{
				case Keys.Escape: theKey = em_ESC; break;
				case Keys.NumPad4:
				case Keys.Left: theKey = em_LEFT; break;
				case Keys.NumPad6:
				case Keys.Right: theKey = em_RIGHT; break;
				case Keys.NumPad8:
				case Keys.Up: theKey = em_UP; break;
				case Keys.NumPad2:
				case Keys.Down: theKey = em_DOWN; break;
				case Keys.Home: theKey = em_HOME; break;
				case Keys.End: theKey = em_END; break;
				case Keys.Prior: theKey = em_PGUP; break;
				case Keys.Next: theKey = em_PGDN; break;
				case Keys.Help:
				case Keys.Insert: theKey = em_INS; break;
				case Keys.Delete: theKey = em_DEL; break;
				case Keys.Back: theKey = em_BS; break;
				case Keys.Return: theKey = em_RS; break;
				case Keys.Tab: theKey = em_TAB; break;
			}

			// Unlisted keys return true with theKey still '\0'.
			return true;
		}

		//================================================================================
		// Private Events - Trap window messages.
		//================================================================================

		private void procTimer(object sender, EventArgs e)
		{
			this.renderApp(true);
		}

		private void procIdle(object sender, EventArgs e)
		{
			// IsIdle stays true until a window message arrives, so this renders back to back until
			// input needs handling.
			while (this.glControl1.IsIdle)
			{
				this.renderApp(true);
			}
		}

		//================================================================================

		protected override void WndProc(ref Message message)
		{
			int msg = message.Msg;
			// Only DBT_DEVNODES_CHANGED is forwarded to the core. Every message still goes through
			// base.WndProc.
			int wmDeviceType = (int) message.WParam;

			if (msg == WM_DEVICECHANGE && wmDeviceType == DBT_DEVNODES_CHANGED)
			{
				AppEntry.notifyDeviceChange();
			}
			base.WndProc(ref message);
		}

		//================================================================================

		private void MyForm_Activated(object sender, EventArgs e)
		{
			isInBackground = false;
		}

		private void MyForm_Deactivate(object sender, EventArgs e)
		{
			isInBackground = true;
		}

		private void MyForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// When the core is not ready, closing is cancelled and the core is asked to quit in
			// its own way.
			if (!AppEntry.readyToQuit(true))
			{
				e.Cancel = true;
				AppEntry.quitSafely();
				return;
			}

			// If in full screen mode, turn it off. It saves the current options.

			if (this.fsFullScreenOn)
			{
				// Passing true leaves the stored full_screen flag unchanged, so full screen comes
				// back on the next start.
				toggleFullScreen(true);
			}

			// Save the maximized state.

			MyPrefs.writeBoolean("maximized", getWindowState() == Form_Maximized);

			// If we're maximized, restore first, so we don't get messed up positioning.

			if (WindowState != FormWindowState.Normal)
			{
				// Restoring first makes Bounds report the normal window bounds, so a maximized
				// window does not store screen-sized bounds.
				WindowState = FormWindowState.Normal;
			}

			// Stored as client origin and client size, the same form the constructor reads back.
			MyPrefs.writeInt(kPrefNameWinX, this.Bounds.X + this.windowExtraPosX);
			MyPrefs.writeInt(kPrefNameWinY, this.Bounds.Y + this.windowExtraPosY);
			MyPrefs.writeInt(kPrefNameWinW, this.Bounds.Width - this.windowExtraSizeX);
			MyPrefs.writeInt(kPrefNameWinH, this.Bounds.Height - this.windowExtraSizeY);

			// Wind down the application. Then perform persistence at the top level.

			AppEntry.appSuspend(this.theCurrentTime);
			AppEntry.quitApp();
			MyPrefs.flush();
		}

		//================================================================================

		private void MyForm_MouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta > 0)
			{
				// Wheel up is sent as -1 and wheel down as +1. The wheel event arrives in form
				// coordinates, so the control's offset is subtracted first.
				AppEntry.processMouseWheel(-1, getScreenX(e.X - this.glControl1.Bounds.X), getScreenY(e.Y - this.glControl1.Bounds.Y), modifiers);
			}

			else if (e.Delta < 0)
			{
				AppEntry.processMouseWheel(+1, getScreenX(e.X - this.glControl1.Bounds.X), getScreenY(e.Y - this.glControl1.Bounds.Y), modifiers);
			}
		}

		//================================================================================

		private void MyForm_Resize(object sender, EventArgs e)
		{
			// Keep the glControl1 bounds updated to match the window ClientBounds.
			// HEIGHT is fudged a little so we can see a resize event.
			// WIDTH must match the client area for the mouse offset to work properly.

			this.glControl1.SetBounds
			(
				this.ClientRectangle.Left,
				this.ClientRectangle.Top-1,
				this.ClientRectangle.Width,
				this.ClientRectangle.Height+1
			);
		}

		//================================================================================
		// Private Methods.
		//================================================================================

		private void applyScreenSize ()
		{
			// Runs only after Load has finished and only when a resize has been flagged; the flag
			// is cleared before the core is updated.
			if (!this.screenSizeChanged || !this.appInitted)
			{
				return;
			}

			this.screenSizeChanged = false;

			// The core's bounds use Height-1 as the top, matching the flip in getScreenY.
			var bounds = new double[4] { 0, 0, this.glControl1.Width, this.glControl1.Height-1 };

			AppEntry.touches.setScreenSize(this.glControl1.Width, this.glControl1.Height);
			AppEntry.setScreenBounds(bounds, bounds);
		}

		private void glControl1_Load(object sender, EventArgs e)
		{
			this.theClock = new Stopwatch();
			this.theClock.Start();
			this.theStartTime = (double)this.theClock.ElapsedTicks/(double)Stopwatch.Frequency;
			this.theCurrentTime = 0;

			this.glControl1.VSync = this.useVSync;

			MySystem.systemInit(this);

			// Maximizing happens before AppEntry.classInit, so the core starts at the maximized
			// size.
			if (MyPrefs.readBoolean("maximized", false))
			{
				setWindowState(Form_Maximized);
			}

			AppEntry.classInit();

			if (this.filesToOpen != null)
			{
				AppEntry.openFiles(this.filesToOpen);
				// Cleared so that command-line files are opened only once.
				this.filesToOpen = null;
			}

			if (MyPrefs.readBoolean("full_screen", false))
			{
				this.toggleFullScreen(true);
			}

			var bounds = new double[4] { 0, 0, this.glControl1.Width, this.glControl1.Height - 1 };
			AppEntry.setScreenBounds(bounds, bounds);

			// Get the modifier key bits.
			// Get the caps lock toggle bit.

			this.modifiers = 0;
			if ((Control.ModifierKeys & Keys.Shift) != 0) this.modifiers |= kModShift;
			if ((Control.ModifierKeys & Keys.Control) != 0) this.modifiers |= kModControl;
			if ((Control.ModifierKeys & Keys.Alt) != 0) this.modifiers |= kModAlt;
			// Caps Lock is read as a toggle state, not as a held key.
			if (Control.IsKeyLocked(Keys.Capital)) this.modifiers |= kModCaps;
			AppEntry.touches.modifiers = this.modifiers;

			// Setup the display refresh Idle loop.
			// We get into trouble if we call Application.DoEvents from within something
			// that is already a call invoked by Application.DoEvents (gets into infinite loop).

			this.theTimer = new System.Windows.Forms.Timer();
			this.theTimer.Interval = 15;
			this.theTimer.Tick += procTimer;
			this.theTimer.Start();

			Application.Idle += procIdle;

			this.appInitted = true;
		}

		private void glControl1_Resize(object sender, EventArgs e)
		{
			// A stupid OpenTK event handler; it triggers just after we're set up, before we've initialized.
			// We'll catch up with this by calling applyScreenSize when we process the next render.

			if (!this.appInitted) return;
			this.screenSizeChanged = true;
		}

		private void glControl1_Paint(object sender, PaintEventArgs e)
		{
			// Paint renders without the frame cap, so a repaint always swaps buffers.
			renderApp(false);
		}

		//================================================================================
		// Private Methods - Mouse input events.
		//================================================================================

		private void glControl1_MouseEnter(object sender, EventArgs e)
		{
			var point = glControl1.PointToClient(Cursor.Position);
			setMouseLoc(point.X, point.Y);
		}

		private void glControl1_MouseLeave(object sender, EventArgs e)
		{
			var point = glControl1.PointToClient(Cursor.Position);
			setMouseLoc(point.X, point.Y);
		}

		private void glControl1_MouseDown(object sender, MouseEventArgs e)
		{
			// Ignore original touch mouse messages.

			if (OpenTK.Configuration.RunningOnWindows && (GetMessageExtraInfo() & MOUSEEVENTF_MASK) == MOUSEEVENTF_FROMTOUCH)
			{
				return;
			}

			// Pass mouse down to core.

			var button = CmnTouch.CmnTouchType.other;

			switch (e.Button)
			{
				case System.Windows.Forms.MouseButtons.Left: button = CmnTouch.CmnTouchType.left; break;
				case System.Windows.Forms.MouseButtons.Right: button = CmnTouch.CmnTouchType.right; break;
				case System.Windows.Forms.MouseButtons.Middle: button = CmnTouch.CmnTouchType.middle; break;
				case System.Windows.Forms.MouseButtons.XButton1: button = CmnTouch.CmnTouchType.extra1; break;
				case System.Windows.Forms.MouseButtons.XButton2: button = CmnTouch.CmnTouchType.extra2; break;
			}

			// The button value doubles as the touch ID, so mouse IDs are 0 to 5 and touches start
			// at kFirstTouchID.
			var touchIndex = AppEntry.touches.processTouchPress((int) button, getScreenX(e.X), getScreenY(e.Y), button, e.Clicks, modifiers);
			// A negative index means the core did not accept the press, so nothing is forwarded.
			if (touchIndex < 0) return;

			AppEntry.processTouchPress(AppEntry.touches.touches[touchIndex]);
		}

		private void glControl1_MouseUp(object sender, MouseEventArgs e)
		{
			// Ignore original touch mouse messages.

			if (OpenTK.Configuration.RunningOnWindows && (GetMessageExtraInfo() & MOUSEEVENTF_MASK) == MOUSEEVENTF_FROMTOUCH)
			{
				return;
			}

			// Pass mouse up to core.

			var button = CmnTouch.CmnTouchType.other;

			switch (e.Button)
			{
				case System.Windows.Forms.MouseButtons.Left: button = CmnTouch.CmnTouchType.left; break;
				case System.Windows.Forms.MouseButtons.Right: button = CmnTouch.CmnTouchType.right; break;
				case System.Windows.Forms.MouseButtons.Middle: button = CmnTouch.CmnTouchType.middle; break;
				case System.Windows.Forms.MouseButtons.XButton1: button = CmnTouch.CmnTouchType.extra1; break;
				case System.Windows.Forms.MouseButtons.XButton2: button = CmnTouch.CmnTouchType.extra2; break;
			}

			// A release is matched to its press by button ID alone.
			var touchIndex = AppEntry.touches.processTouchRelease((int) button);
			if (touchIndex < 0) return;

			AppEntry.processTouchRelease(AppEntry.touches.touches[touchIndex]);
		}

		private void glControl1_MouseMove(object sender, MouseEventArgs e)
		{
			// Ignore original touch mouse messages.

			if (OpenTK.Configuration.RunningOnWindows && (GetMessageExtraInfo() & MOUSEEVENTF_MASK) == MOUSEEVENTF_FROMTOUCH)
			{
				return;
			}

			setMouseLoc(e.X, e.Y);
		}
        
		//================================================================================
		// Private Methods - Key input events.
		//================================================================================
        
		private void glControl1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			var keyDown = e.KeyCode;

			// Tab and the arrow keys are normally used for focus navigation. Marking them as input
			// keys makes them reach KeyDown.
			if (keyDown == Keys.Tab || (keyDown >= Keys.Left && keyDown <= Keys.Down))
			{
				e.IsInputKey = true;
			}
		}

		//================================================================================

		private void glControl1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter, Backspace, Tab and Escape are dropped here, because KeyDown already forwards
			// them through convertKey. Other control codes (Ctrl+letter) equal the special key
			// codes (Ctrl+A is Home, Ctrl+C Enter, Ctrl+K Page Up) and are dropped too, except
			// Ctrl+P, Ctrl+Q and Ctrl+S, which AppCore reads as its shortcuts.
			if (e.KeyChar == '\r' || e.KeyChar == '\b' || e.KeyChar == '\t' || e.KeyChar == '\u001B' ||
				(e.KeyChar < ' ' && e.KeyChar != '\u0010' && e.KeyChar != '\u0011' && e.KeyChar != '\u0013'))
			{
				// Forget these keypresses (if we want to accept keyboard events in the
				// future we'll have to figure out how to distinguish alt + ASCII
				// control codes and other modifier combos,
			}
			else
			{
				AppEntry.processKeyPress(e.KeyChar, modifiers);
			}
		}

		//================================================================================

		private void glControl1_KeyDown(object sender, KeyEventArgs e)
		{
			// Check for modifier keys being pressed.

			if (e.KeyCode == Keys.Control || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey)
			{
				this.modifiers |= kModControl;
			}

			if (e.KeyCode == Keys.Alt || e.KeyCode == Keys.Menu || e.KeyCode == Keys.Menu || e.KeyCode == Keys.RMenu)
			{
				this.modifiers |= kModAlt;
			}

			if (e.KeyCode == Keys.Shift || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey)
			{
				this.modifiers |= kModShift;
			}

			// For some reason this isn't working to update the caps lock state.
			// Caps lock bit is toggled on press and off again on release (never GLUT_DOWN).

			if (e.KeyCode == Keys.Capital || e.KeyCode == Keys.Capital)
			{
				if (Control.IsKeyLocked(Keys.Capital))
				{
					this.modifiers |= kModCaps;
				}

				else
				{
					this.modifiers &= ~(kModCaps);
				}
			}

			// Check for copy and paste key combinations.

			bool ctrlOnly = (this.modifiers & kModControl) != 0;
			// These test only whether the bit is set; other modifiers may be held as well.
			bool altOnly = (this.modifiers & kModAlt) != 0;

			if (ctrlOnly && e.KeyCode == Keys.C)
			{
				var text = AppEntry.clipboardCopy();
				if (text != null && text.Length > 0)
				{
					Clipboard.SetText(text);
				}
				// Copy and paste return early, so Ctrl+C and Ctrl+V never reach the core as key
				// presses.
				return;
			}

			if (ctrlOnly && e.KeyCode == Keys.V)
			{
				var text = Clipboard.GetText();
				if (text != null && text.Length > 0)
				{
					AppEntry.clipboardPaste(text);
				}
				return;
			}

			if (ctrlOnly && e.KeyCode == Keys.Q)
			{
				AppEntry.processCommand(AppCmds.CmdTypes.quitApp);
			}

			// This is mostly a test for the fullscreen takeover feature.

			if (altOnly && e.KeyCode == Keys.Return)
			{
				AppEntry.processCommand(AppCmds.CmdTypes.toggleFullscreen);
				return;
			}

			if (e.KeyCode == Keys.F11)
			{
				AppEntry.processCommand(AppCmds.CmdTypes.toggleFullscreen);
				return;
			}

			// Other control and alt key bindings.

			if (ctrlOnly && e.KeyCode == Keys.F)
			{
				AppEntry.processCommand(AppCmds.CmdTypes.toggleFullscreen);
			}

			if (ctrlOnly && e.KeyCode == Keys.I)
			{
				AppCore.displayFPS = !AppCore.displayFPS;
				return;
			}

			// Convert the keys to COSMOS codes.

			char theKey;

			// Only keys that convertKey flags are forwarded here, which keeps printable characters
			// from being sent twice.
			if (convertKey(e.KeyCode, out theKey))
			{
				AppEntry.processKeyPress(theKey, this.modifiers);
			}
		}

		//================================================================================

		private void glControl1_KeyUp(object sender, KeyEventArgs e)
		{
			// Check for modifier keys being released.

			if (e.KeyCode == Keys.Control || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey)
			{
				this.modifiers &= ~(kModControl);
			}

			if (e.KeyCode == Keys.Alt || e.KeyCode == Keys.Menu || e.KeyCode == Keys.Menu || e.KeyCode == Keys.RMenu)
			{
				this.modifiers &= ~(kModAlt);
			}

			if (e.KeyCode == Keys.Shift || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey)
			{
				this.modifiers &= ~(kModShift);
			}

			// For some reason this isn't working to update the caps lock state.
			// Caps lock bit is toggled on press and off again on release (never GLUT_DOWN).

			if (e.KeyCode == Keys.Capital || e.KeyCode == Keys.Capital)
			{
				if (Control.IsKeyLocked(Keys.Capital))
				{
					this.modifiers |= kModCaps;
				}

				else
				{
					this.modifiers &= ~(kModCaps);
				}
			}

			// Convert the keys to COSMOS codes.

			char theKey;

			// Every release is forwarded, including printable and modifier keys; for those theKey
			// may be '\0'.
			convertKey(e.KeyCode, out theKey);
			AppEntry.processKeyRelease(theKey, this.modifiers);
		}

		//================================================================================
		// Private Methods - Touch input events.
		//
		// We register this window for WM_TOUCH messages which we prefer over WM_POINTER
		// messages because WM_POINTER does not support the touch frames we need.
		//================================================================================

		private void glControl1_Touchdown(object sender, WMTouchEventArgs e)
		{
			var screenX = getScreenX(e.LocationX - this.glControl1.Bounds.X);
			var screenY = getScreenY(e.LocationY - this.glControl1.Bounds.Y);

			var ticks = System.Environment.TickCount;

			// A tap counts as a repeat when it has the same ID, comes within 350 ms and lands
			// within 60 pixels on both axes. For example, a second tap 200 ms later and 30 pixels
			// away gives a count of 2, and a tap 400 ms later resets the count to 1.
			if (e.Id == this.lastTouchID && ticks - this.lastTouchTime < 350)
			{
				// Distances use raw event coordinates, not the flipped screen values.
				var distanceX = e.LocationX - this.lastTouchX;
				var distanceY = e.LocationY - this.lastTouchY;
				var MaxDist = 60;

				if (distanceX < MaxDist && distanceX > -MaxDist && distanceY < MaxDist && distanceY > -MaxDist)
				{
					this.lastTouchNum++;
				}
				else
				{
					this.lastTouchNum = 1;
				}
			}
			else
			{
				this.lastTouchNum = 1;
			}

			this.lastTouchID = e.Id;
			this.lastTouchTime = ticks;
			this.lastTouchX = e.LocationX;
			this.lastTouchY = e.LocationY;

			// The offset keeps touch IDs clear of mouse button IDs, so touch 0 becomes ID 6.
			var touchIndex = AppEntry.touches.processTouchPress(kFirstTouchID + e.Id, screenX, screenY, CmnTouch.CmnTouchType.touch, this.lastTouchNum, modifiers);

			if (touchIndex < 0) return;

			AppEntry.processTouchPress(AppEntry.touches.touches[touchIndex]);
		}

		private void glControl1_Touchup(object sender, WMTouchEventArgs e)
		{
			var touchIndex = AppEntry.touches.processTouchRelease(kFirstTouchID + e.Id);
			if (touchIndex < 0) return;

			AppEntry.processTouchRelease(AppEntry.touches.touches[touchIndex]);
		}

		private void glControl1_TouchMove(object sender, WMTouchEventArgs e)
		{
			var screenX = this.getScreenX(e.LocationX - this.glControl1.Bounds.X);
			var screenY = this.getScreenY(e.LocationY - this.glControl1.Bounds.Y);

            // Touch moves only update the location; the core picks it up during its next frame.
            AppEntry.touches.setLocViaID(kFirstTouchID + e.Id, screenX, screenY);
		}

		//================================================================================
		// Private Methods - Drag and drop events.
		//================================================================================

		private void glControl1_DragEnter(object sender, DragEventArgs e)
		{
			// Every drag is accepted with no format check; the drop handler reads FileDrop data
			// only.
			e.Effect = DragDropEffects.Move;
		}

		private void glControl1_DragDrop(object sender, DragEventArgs e)
		{
			// Drop coordinates arrive in screen space and are converted to control client space.
			var dropPoint = this.glControl1.PointToClient(new System.Drawing.Point(e.X, e.Y));
			var mouseX = getScreenX(dropPoint.X);
			var mouseY = getScreenY(dropPoint.Y);
			AppEntry.openFiles((string[])e.Data.GetData(DataFormats.FileDrop), mouseX, mouseY);
		}

		//================================================================================
		// Public Immitation Application Class.
		//================================================================================

		public static void classSetLanguage (string languageCode, string regionCode)
		{
		}

		//================================================================================

		public void setLanguage(string languageCode, string regionCode)
		{
		}

		//================================================================================

		public void setWindowTitle(string title)
		{
			this.Text = title;
		}

		//================================================================================

		public void setWindowSize(int sizeX, int sizeY, bool anchorCenter, bool keepInScreen)
		{
			bool fullSize = false;

			// When both sizes are negative, the absolute values are used and the control is later
			// enlarged four times past the client size.
			if (sizeX < 0 && sizeY < 0)
			{
				sizeX = -sizeX;
				sizeY = -sizeY;
				fullSize = true;
			}

			// Factor in the window "extra" space for a valid outer size.

			sizeX += this.Width - this.ClientSize.Width;
			sizeY += this.Height - this.ClientSize.Height;

			// Resize only (expand from top left - doesn't work for splitter, register,
			// or title toggles because those all store the size before the change).
			// Therefore we need a way for AppGallery to store the resize anchor.

			int resX0 = this.Bounds.X;
			int resY0 = this.Bounds.Y;

			if (anchorCenter)
			{
				// Moves the origin so the window grows around its center. Going from 800 to 1000
				// wide shifts X left by 100.
				resX0 -= (sizeX-this.Bounds.Width)/2;
				resY0 -= (sizeY-this.Bounds.Height)/2;
			}

			// Shift window back onto screen. If window can extend off screen, we start
			// working with weird glitchy bounds.

			if (keepInScreen)
			{
				var screenRect = System.Windows.Forms.Screen.GetWorkingArea(this.Bounds);

				int delta;
				delta = resX0 + sizeX - (screenRect.X + screenRect.Width);
				if (delta > 0) resX0 -= delta;
				delta = screenRect.X - resX0;
				if (delta > 0) resX0 += delta;
				delta = resY0 + sizeY - (screenRect.Y + screenRect.Height);
				if (delta > 0) resY0 -= delta;
				delta = screenRect.Y - resY0;
				if (delta > 0) resY0 += delta;

				// Clip outer bounds into screen area.
				// Maybe not necessary, but just to make sure.

				if (sizeX > screenRect.Width) sizeX = screenRect.Width;
				if (sizeY > screenRect.Height) sizeY = screenRect.Height;
			}

			this.SetBounds(resX0, resY0, sizeX, sizeY);

			// Resize the glControl1 to match the new client area, so it doesn't
			// draw over other page controls.

			var sizeMul = fullSize ? 4 : 1;
			// Removes the chrome again to get back to the client size for the control.
			sizeX -= this.Width - this.ClientSize.Width;
			sizeY -= this.Height - this.ClientSize.Height;

			this.glControl1.SetBounds(this.glControl1.Location.X, this.glControl1.Location.Y, sizeX*sizeMul, sizeY*sizeMul);
		}

		//================================================================================

		public int getWindowState()
		{
			switch (this.WindowState)
			{
				case FormWindowState.Normal: return Form_Normal;
				case FormWindowState.Maximized: return Form_Maximized;
				case FormWindowState.Minimized: return Form_Minimized;
				// Any other state maps to -1.
				default: return -1;
			}
		}

		public void setWindowState(int whichState)
		{
			FormWindowState newState;

			switch (whichState)
			{
				// Unknown values leave the window state unchanged.
				default: return;
				case Form_Normal: newState = FormWindowState.Normal; break;
				case Form_Maximized: newState = FormWindowState.Maximized; break;
				case Form_Minimized: newState = FormWindowState.Minimized; break;
			}

			if (newState != this.WindowState)
			{
				this.WindowState = newState;
			}
		}

		//================================================================================

		public void toggleFullScreen(bool suppressWritePrefs)
		{
			if (this.fsFullScreenOn)
			{
				this.fsFullScreenOn = false;

				// Windows Form needs to be set back to normal before it will cooperate.

				WindowState = FormWindowState.Normal;
				FormBorderStyle = fsMemStyle;
				WindowState = fsMemState;
				if (Environment.OSVersion.Platform == PlatformID.Unix) Bounds = fsMemBounds;
			}

			else
			{
				this.fsFullScreenOn = true;
				fsMemStyle = FormBorderStyle;
				fsMemState = WindowState;
				fsMemBounds = Bounds;

				// We can't apply Maximized from Normal because it gets taxed for the window chrome (12 pixels).
				// So we drop down to Normal and clear the chrome, before applying Maximized.

				WindowState = FormWindowState.Normal;
				FormBorderStyle = FormBorderStyle.None;
				// Under X11 Maximized is only a request to a window manager, which may be absent, so
				// there the form covers the screen itself (and takes back fsMemBounds on leaving).
				if (Environment.OSVersion.Platform == PlatformID.Unix) Bounds = Screen.FromControl(this).Bounds;
				else WindowState = FormWindowState.Maximized;
			}

			// Only user toggles are written to preferences; startup and shutdown pass true.
			if (!suppressWritePrefs)
			{
				MyPrefs.writeBoolean("full_screen", this.fsFullScreenOn);
			}
		}

		public void toggleFullScreen()
		{
			toggleFullScreen(false);
		}

		//================================================================================

		public MySystem.frameRates getFPS()
		{
			// Always reports 60 fps.
			return MySystem.frameRates.fps60;
		}

		public void setFPS(MySystem.frameRates frameRate)
		{
		}
	}
}
