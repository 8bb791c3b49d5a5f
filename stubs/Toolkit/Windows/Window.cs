// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.Runtime.InteropServices;

namespace Toolkit.Windows
{
	/// <summary>
	/// 他のプロセスのウィンドウを扱います。
	/// Mono の Windows Forms ではハンドルが X11 のウィンドウなので、メッセージは
	/// _SWF_PostMessageAtom の ClientMessage として XSendEvent で届けます (Mono がそれを WndProc へ渡す)。
	/// </summary>
	public class Window
	{
		private readonly IntPtr handle;

		public Window(IntPtr handle)
		{
			this.handle = handle;
		}

		/// <summary>
		/// ウィンドウへメッセージを送ります (応答は待ちません)。
		/// </summary>
		public void PostMessage(int msg, IntPtr wParam, IntPtr lParam)
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero)
				throw new InvalidOperationException("X ディスプレイに接続できません。");

			try
			{
				var ev = new XClientMessageEvent
				{
					type = ClientMessage,
					display = display,
					window = handle,
					message_type = XInternAtom(display, "_SWF_PostMessageAtom", false),
					format = 32,
					l0 = handle,
					l1 = (IntPtr)msg,
					l2 = wParam,
					l3 = lParam,
				};
				XSendEvent(display, handle, false, IntPtr.Zero, ref ev);
				XFlush(display);
			}
			finally
			{
				XCloseDisplay(display);
			}
		}

		private const int ClientMessage = 33;

		// XEvent 共用体 (long 24 個分) の大きさに合わせた XClientMessageEvent
		[StructLayout(LayoutKind.Sequential)]
		private struct XClientMessageEvent
		{
			public int type;
			public IntPtr serial;
			public bool send_event;
			public IntPtr display;
			public IntPtr window;
			public IntPtr message_type;
			public int format;
			public IntPtr l0, l1, l2, l3, l4;
			public IntPtr pad0, pad1, pad2, pad3, pad4, pad5, pad6, pad7, pad8, pad9, pad10, pad11;
		}

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

		[DllImport("libX11.so.6")]
		private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, ref XClientMessageEvent ev);

		[DllImport("libX11.so.6")]
		private static extern int XFlush(IntPtr display);
	}
}
