// Replacement for OpenTK's GLControl (package OpenTK.GLControl, not served; OpenTK 2.0.0 itself has none).
// A UserControl that owns an OpenTK GraphicsContext, with only the members this program calls.
// Under Mono on X11, OpenTK 2's own mode choice gives no stencil, so the visual is chosen with
// glXChooseVisual, the control's X window is made on it and the GLX context made on it is handed to
// OpenTK (which then only loads the GL entry points); make-current and swap go to GLX directly.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
	public class GLControl : UserControl
	{
		private readonly GraphicsMode format;
		private IWindowInfo windowInfo;
		private GraphicsContext context;
		private IntPtr visualInfo, display, glxContext;

		public GLControl(GraphicsMode mode)
		{
			format = mode;
			SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			DoubleBuffered = false;
			if (Configuration.RunningOnWindows) return;
			display = xGet("DisplayHandle");
			ColorFormat c = mode.ColorFormat;
			// GLX_RGBA, GLX_DOUBLEBUFFER, GLX_RED/GREEN/BLUE_SIZE, GLX_DEPTH_SIZE, GLX_STENCIL_SIZE.
			visualInfo = glXChooseVisual(display, (int)xField("ScreenNo").GetValue(null),
				new int[] { 4, 5, 8, c.Red, 9, c.Green, 10, c.Blue, 12, mode.Depth, 13, mode.Stencil, 0 });
			if (visualInfo == IntPtr.Zero) throw new GraphicsModeException("No GLX visual for " + mode);
		}

		public IGraphicsContext Context { get { return context; } }

		public bool VSync
		{
			get { return context != null && context.SwapInterval != 0; }
			set { if (context != null) context.SwapInterval = value ? 1 : 0; }
		}

		/// <summary>
		/// True while no window message waits. Under Mono the timers are not X events, so "nothing
		/// pending" would hold the form's idle loop forever; there the form's timer drives the frames.
		/// </summary>
		public bool IsIdle
		{
			get { return Configuration.RunningOnWindows && !PeekMessage(new byte[64], IntPtr.Zero, 0, 0, 0); }
		}

		public void MakeCurrent()
		{
			if (glxContext == IntPtr.Zero) context.MakeCurrent(windowInfo);
			else glXMakeCurrent(display, Handle, glxContext);
		}

		public void SwapBuffers()
		{
			if (glxContext == IntPtr.Zero) context.SwapBuffers();
			else glXSwapBuffers(display, Handle);
		}

		/// <summary>
		/// Mono's XplatUIX11 makes new windows on its CustomVisual/CustomColormap when they are set.
		/// </summary>
		protected override void CreateHandle()
		{
			if (Configuration.RunningOnWindows) { base.CreateHandle(); return; }
			IntPtr visual = Marshal.ReadIntPtr(visualInfo);
			xField("CustomVisual").SetValue(null, visual);
			xField("CustomColormap").SetValue(null, XCreateColormap(display, xGet("RootWindow"), visual, 0));
			try { base.CreateHandle(); }
			finally { xField("CustomVisual").SetValue(null, IntPtr.Zero); xField("CustomColormap").SetValue(null, IntPtr.Zero); }
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			if (Configuration.RunningOnWindows)
			{
				windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
				context = new GraphicsContext(format, windowInfo);
				context.MakeCurrent(windowInfo);
				context.LoadAll();
			}
			else
			{
				windowInfo = Utilities.CreateX11WindowInfo(display, (int)xField("ScreenNo").GetValue(null), Handle, xGet("RootWindow"), visualInfo);
				glxContext = glXCreateContext(display, visualInfo, IntPtr.Zero, true);
				glXMakeCurrent(display, Handle, glxContext);
				context = new GraphicsContext(new ContextHandle(glxContext), glXGetProcAddress,     // Loads the entry points.
					() => new ContextHandle(glXGetCurrentContext()));
			}
			base.OnHandleCreated(e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (context != null) { context.Dispose(); context = null; }
			if (glxContext != IntPtr.Zero) { glXMakeCurrent(display, IntPtr.Zero, IntPtr.Zero); glXDestroyContext(display, glxContext); glxContext = IntPtr.Zero; }
			base.OnHandleDestroyed(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e) { }

		protected override void OnResize(EventArgs e)
		{
			if (context != null) context.Update(windowInfo);
			base.OnResize(e);
		}

		// Mono's X11 driver keeps the display, root window, screen and custom visual in private statics.
		private static FieldInfo xField(string name)
		{
			return typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
		}

		private static IntPtr xGet(string name) { return (IntPtr)xField(name).GetValue(null); }

		[DllImport("libGL.so.1")]
		private static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);
		[DllImport("libGL.so.1")]
		private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
		[DllImport("libGL.so.1")]
		private static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
		[DllImport("libGL.so.1")]
		private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
		[DllImport("libGL.so.1")]
		private static extern IntPtr glXGetProcAddress(string name);
		[DllImport("libGL.so.1")]
		private static extern IntPtr glXGetCurrentContext();
		[DllImport("libGL.so.1")]
		private static extern void glXDestroyContext(IntPtr display, IntPtr context);
		[DllImport("libX11")]
		private static extern IntPtr XCreateColormap(IntPtr display, IntPtr window, IntPtr visual, int alloc);
		[DllImport("user32.dll")]
		private static extern bool PeekMessage(byte[] msg, IntPtr hWnd, uint filterMin, uint filterMax, uint remove);
	}
}
