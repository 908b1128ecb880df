using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;

namespace Platform
{
	/// <summary>
	/// One touch point of a WM_TOUCH message, located in the parent's client coordinates (as the
	/// form's mouse wheel and drop events are).
	/// </summary>
	public class WMTouchEventArgs : EventArgs
	{
		public int Id;
		public int LocationX;
		public int LocationY;
	}

	/// <summary>
	/// GL control that registers its window for Windows WM_TOUCH messages and raises one event per
	/// touch point. Elsewhere no touch messages arrive and it is a plain GL control.
	/// </summary>
	class MyTouchGLControl : GLControl
	{
		private const int WM_TOUCH = 0x0240;
		private const int TOUCHEVENTF_MOVE = 0x0001;
		private const int TOUCHEVENTF_DOWN = 0x0002;
		private const int TOUCHEVENTF_UP = 0x0004;

		public event EventHandler<WMTouchEventArgs> Touchdown;
		public event EventHandler<WMTouchEventArgs> Touchup;
		public event EventHandler<WMTouchEventArgs> TouchMove;

		[DllImport("user32")]
		private static extern bool RegisterTouchWindow(IntPtr hWnd, uint ulFlags);
		[DllImport("user32")]
		private static extern bool GetTouchInputInfo(IntPtr hTouchInput, int cInputs, [In, Out] TOUCHINPUT[] pInputs, int cbSize);
		[DllImport("user32")]
		private static extern void CloseTouchInputHandle(IntPtr lParam);

		public MyTouchGLControl(GraphicsMode mode) : base(mode)
		{
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (Configuration.RunningOnWindows)
			{
				RegisterTouchWindow(this.Handle, 0);
			}
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_TOUCH && decodeTouch(ref m))
			{
				return;
			}
			base.WndProc(ref m);
		}

		private bool decodeTouch(ref Message m)
		{
			// The low word of wParam holds the number of touch points in this message.
			int count = (int) ((long) m.WParam & 0xFFFF);
			var inputs = new TOUCHINPUT[count];
			if (!GetTouchInputInfo(m.LParam, count, inputs, Marshal.SizeOf(typeof(TOUCHINPUT))))
			{
				return false;
			}
			for (int i = 0; i < count; i++)
			{
				// Positions come in hundredths of a screen pixel.
				Point pt = this.Parent.PointToClient(new Point(inputs[i].x / 100, inputs[i].y / 100));
				var args = new WMTouchEventArgs { Id = inputs[i].dwID, LocationX = pt.X, LocationY = pt.Y };
				if ((inputs[i].dwFlags & TOUCHEVENTF_DOWN) != 0) Touchdown?.Invoke(this, args);
				else if ((inputs[i].dwFlags & TOUCHEVENTF_UP) != 0) Touchup?.Invoke(this, args);
				else if ((inputs[i].dwFlags & TOUCHEVENTF_MOVE) != 0) TouchMove?.Invoke(this, args);
			}
			CloseTouchInputHandle(m.LParam);
			return true;
		}
	}
}
