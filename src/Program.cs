/*
 * Runs the command-line switches /close, /suspend and /resume by reading the stored window handle
 * from Data and posting the matching message, then exits without showing any UI. Without a switch,
 * a run that is not the first, as reported by AntiMultiplex, activates the existing instance and
 * returns. Only the first run starts a message loop on DummyForm.
 */
using System;
using System.Windows.Forms;
using Toolkit;
using Toolkit.App;
using Toolkit.Windows;

namespace prirolor
{
	public static class Program
	{
		/// <summary>
		/// 0x8000 is the start of the WM_APP range. The wParam value marks the message as this
		/// program's, and lParam chooses suspend or resume.
		/// </summary>
		public const int WM_APPMSG = 0x8000;
		public const int WM_APPMSG_WPARAM = 292846457;
		public const int WM_APPMSG_SUSPEND = 349784726;
		public const int WM_APPMSG_RESUME = 864855233;

		[STAThread]
		public static void Main(string[] args)
		{
			using (new App.Initializer())
			{
				using (var anti = new AntiMultiplex())
				{
					foreach (string arg in args)
					{
						if (arg == "/close")
						{
							// Any failure while loading the handle or posting is swallowed, and
							// the process exits either way.
							try
							{
								var data = Data.Deserialize();
								new Toolkit.Windows.Window((IntPtr)data.WindowHandle).PostMessage((int)WindowsMessages.CLOSE, IntPtr.Zero, IntPtr.Zero);
							}
							catch
							{
							}
							return;
						}
						else if (arg == "/suspend")
						{
							try
							{
								var data = Data.Deserialize();
								new Toolkit.Windows.Window((IntPtr)data.WindowHandle).PostMessage(WM_APPMSG, (IntPtr)WM_APPMSG_WPARAM, (IntPtr)WM_APPMSG_SUSPEND);
							}
							catch
							{
							}
							return;
						}
						else if (arg == "/resume")
						{
							try
							{
								var data = Data.Deserialize();
								new Toolkit.Windows.Window((IntPtr)data.WindowHandle).PostMessage(WM_APPMSG, (IntPtr)WM_APPMSG_WPARAM, (IntPtr)WM_APPMSG_RESUME);
							}
							catch
							{
							}
							return;
						}
					}

					if (anti.FirstRun == false)
					{
						anti.SetActive();
						return;
					}

					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new DummyForm());
				}
			}
		}
	}
}
