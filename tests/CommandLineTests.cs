/*
 * Checks that Program.Main, called with a switch, reaches the instance already running. /suspend
 * empties the observers, /resume restores one, and /close disposes the form and leaves the stored
 * window handle at 0. The second test runs Resume on a separate thread while the rescan menu item
 * is clicked on the UI thread. It then expects the rescan to return within 10 seconds, leaving a
 * single observer.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using prirolor;
using Xunit;

namespace bk.Tests
{
	public class CommandLineTests
	{
		[Fact]
		public void SuspendResumeAndCloseReachTheRunningInstance()
		{
			using (var p = new RunningProgram().Start())
			{
				Program.Main(new[] { "/suspend" });
				RunningProgram.WaitFor(() => p.Form.Observers.Length == 0, "一時停止");

				Program.Main(new[] { "/resume" });
				RunningProgram.WaitFor(() => p.Form.Observers.Length == 1, "再開");

				Program.Main(new[] { "/close" });
				RunningProgram.WaitFor(() => p.Form.IsDisposed, "終了");
				Assert.Equal(0, Data.Deserialize().WindowHandle);
			}
		}

		[Fact]
		public void RescanWhileTheDelayedStartResumesDoesNotHang()
		{
			using (var p = new RunningProgram().Start())
			{
				p.Click("一時停止SToolStripMenuItem");
				var rescanned = new ManualResetEventSlim();
				p.Form.BeginInvoke((MethodInvoker)(() =>
				{
					// 開始遅延が明けてプールスレッドが Resume する間に、利用者が再スキャンを押す
					var resume = typeof(DummyForm).GetMethod("Resume", BindingFlags.NonPublic | BindingFlags.Instance);
					new Thread(() => resume.Invoke(p.Form, null)) { IsBackground = true }.Start();
					// The one-second pause lets the Resume thread get under way before the rescan
					// click, which also runs on the UI thread.
					Thread.Sleep(1000);
					p.Click("再スキャンUToolStripMenuItem");
					rescanned.Set();
				}));
				Assert.True(rescanned.Wait(10000), "再スキャンが終わらない");
				Assert.Single(p.Form.Observers);
			}
		}
	}
}
