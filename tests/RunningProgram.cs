/*
 * Gives each test its own setup: a unique temporary Root with target and backup folders, and a
 * Config holding a single default item under a random Name with zero delays. Start writes the
 * config, builds DummyForm on a background STA thread running its message loop, and blocks until
 * the first scan is logged as complete. The helpers run code on the UI thread, click private menu
 * fields through reflection, write target files and poll for conditions. Parallel test runs are
 * turned off for the assembly, since Start saves the config with no path argument and the
 * command-line tests reach whichever instance is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using prirolor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bk.Tests
{
	/// <summary>
	/// テスト用のバックアップ対象・バックアップ先フォルダと、それを監視する DummyForm (STA スレッドで Application.Run)。
	/// </summary>
	sealed class RunningProgram : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "bk-test-" + Guid.NewGuid().ToString("N"));
		public readonly string Name = "Data" + Guid.NewGuid().ToString("N").Substring(0, 8);
		public readonly Config Config;
		public DummyForm Form;
		private Thread thread;

		public RunningProgram()
		{
			Directory.CreateDirectory(Target);
			Directory.CreateDirectory(BackupRoot);

			var item = Item.CreateDefault();
			item.SaveDirectoryName = Name;
			item.TargetDir = Target;
			Config = new Config { BackupDir = BackupRoot, BackupDelay = 0, StartupDelay = 0, ProcessPriority = 3 };
			Config.Items.Add(item);
		}

		public string Target { get { return Path.Combine(Root, "target"); } }
		public string BackupRoot { get { return Path.Combine(Root, "backup"); } }
		public string Backup { get { return Path.Combine(BackupRoot, Name); } }
		/// <summary>
		/// The deleted folder sits beside the item's backup folder, named with DeletedSuffix added.
		/// </summary>
		public string Deleted { get { return Backup + Config.DeletedSuffix; } }

		/// <summary>
		/// bk.cfg を書き、DummyForm を起動して最初のスキャンの完了を待ちます。
		/// </summary>
		public RunningProgram Start()
		{
			Config.Serialize();
			var created = new ManualResetEventSlim();
			Exception error = null;
			thread = new Thread(() =>
			{
				try
				{
					Form = new DummyForm();
				}
				catch (Exception ex)
				{
					error = ex;
					return;
				}
				finally
				{
					// Set in finally so that Start never blocks, even if the constructor throws.
					// The error is then thrown again on the calling thread.
					created.Set();
				}
				Application.Run(Form);
			});
			thread.SetApartmentState(ApartmentState.STA);
			// A background thread does not keep the test process alive if the form never closes.
			thread.IsBackground = true;
			thread.Start();
			created.Wait();
			if (error != null)
				throw error;
			// The first scan logs "Name: スキャン完了". Waiting for it means every test begins after the
			// initial backup has finished.
			WaitFor(() => HasLog(Name + ": スキャン完了"), "最初のスキャン");
			return this;
		}

		public bool HasLog(string message)
		{
			// Logger.Data is locked while its items are read.
			lock (Form.Logger.Data)
				return Form.Logger.Data.Items.Any(i => i.Message == message);
		}

		public DirectoryObserver Observer
		{
			get { return Form.Observers.Single(); }
		}

		public T OnUiThread<T>(Func<T> func)
		{
			return (T)Form.Invoke(func);
		}

		/// <summary>
		/// トレイメニューの項目をクリックします。
		/// </summary>
		public void Click(string menuItemName)
		{
			// Finds the private menu field by name. A name that does not exist makes GetField
			// return null, and GetValue then throws.
			var item = (ToolStripMenuItem)typeof(DummyForm).GetField(menuItemName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
			Form.Invoke((MethodInvoker)item.PerformClick);
		}

		public string Write(string relativePath, string text)
		{
			string path = Path.Combine(Target, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		public static void WaitFor(Func<bool> condition, string what)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				// Gives up after 20 seconds and checks the condition every 50 ms.
				if (20 < watch.Elapsed.TotalSeconds)
					Assert.Fail("待ち時間切れ: " + what);
				Thread.Sleep(50);
			}
		}

		public void Dispose()
		{
			// BeginInvoke queues Close without waiting on the UI thread. The Join below limits the
			// wait for shutdown to 10 seconds.
			if (Form != null && !Form.IsDisposed)
				Form.BeginInvoke((MethodInvoker)Form.Close);
			if (thread != null)
				thread.Join(10000);
			try
			{
				// An IOException here is ignored, so files still in use do not fail the test.
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
