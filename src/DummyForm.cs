/*
 * Hidden resident form that owns the tray icon and its menu, the loaded Config and Data, and one
 * DirectoryObserver per configured item. The constructor loads the config and data, saves this
 * window's handle into the data, and then resumes watching on a thread-pool thread after a
 * configurable delay. Suspend disposes and clears every observer, and Resume builds one observer
 * per config item. Both run under one lock and refresh the icon and menu through UpdateControls,
 * which marshals to the UI thread. Menu items, config changes and a custom window message all
 * drive these two methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using bk.Properties;
using Toolkit.Updater;
using Toolkit.Threading;
using Toolkit.App;

namespace prirolor
{
	/// <summary>
	/// 常駐プログラムの隠しフォーム。
	/// </summary>
	/// <remarks>
	/// このフォームの Width や Height は 0 では完全にはダメ。
	/// </remarks>
	public class DummyForm : Form
	{
		Config config = new Config();
		Data data = new Data();
		#region field

		private StatusMonitorForm statusMonitorForm;

		WorkerThread manageThread = new WorkerThread();
		List<DirectoryObserver> observers = new List<DirectoryObserver>();
		DbClient dbClient = new DbClient();
		Logger logger = new Logger();
		/// <summary>
		/// Set by every Suspend or Resume call, so the delayed startup Resume does not override a
		/// choice the user made during the delay.
		/// </summary>
		bool suspendChanged;

		#endregion


		#region initialize / terminate

		public DummyForm()
		{
			InitializeComponent();

			Visible = false;

			Rectangle b = new Rectangle();
			foreach (Screen screen in Screen.AllScreens)
			{
				b = Rectangle.Union(b, screen.Bounds);
			}
			// Places the form just above and left of the union of all screen bounds so it sits off
			// every screen. Because b starts as an empty rectangle at the origin, the union always
			// includes (0,0). For example, with screens (0,0,1920,1080) and (1920,0,1280,1024) and
			// a 24x24 form, the location is (-24,-24).
			this.Location = new Point(b.Left - this.Size.Width, b.Top - this.Size.Height);

			config = Config.Deserialize();
			data = Data.Deserialize();
			// The handle is persisted here and reset to 0 and saved again in FormClosing.
			data.WindowHandle = this.Handle.ToInt64();
			data.Serialize();

			manageThread.UnhandledException += new EventHandler<Toolkit.Threading.UnhandledExceptionEventArgs>(manageThread_UnhandledException);

			statusMonitorForm = new StatusMonitorForm(this);

			ApplyConfigValues();

			{// set ToolTip
				int build = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileBuildPart;
				notifyIcon1.Text = "ばくあぷ build-" + build;
				notifyIcon1.Visible = true;
			}

			//開始遅延
			System.Threading.ThreadPool.QueueUserWorkItem((arg) =>
			{
				try
				{
					// StartupDelay is in seconds, so a value of 30 sleeps 30000 ms.
					Thread.Sleep(this.config.StartupDelay * 1000);
					if (!suspendChanged) Resume();
				}
				catch (Exception ex)
				{
					ErrorReporter.Instance.OnException(ex);
				}
			});

			if (config.StatusMonitorOnStartup)
			{
				statusMonitorForm.Show(this);
			}
		}

		/// <summary>
		/// Exceptions escaping the manage thread are only logged as warnings, not rethrown.
		/// </summary>
		void manageThread_UnhandledException(object sender, Toolkit.Threading.UnhandledExceptionEventArgs e)
		{
			logger.Warning(e.Exception);
		}

		#endregion

		#region random

		/// <summary>
		/// Lets the form be shown without taking focus from the active window.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		private void DummyForm1_Load(object sender, System.EventArgs e)
		{
			this.Visible = false;
		}

		private void DummyForm1_Shown(object sender, EventArgs e)
		{
			this.Visible = false;
		}

		/// <summary>
		/// DummyForm が破棄される ＝ 常駐プログラム終了
		/// </summary>
		private void DummyForm1_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Order on exit: close the monitor, clear and save the handle, stop all observers
			// through Suspend, then release the worker thread and tray icon.
			statusMonitorForm.Dispose();
			data.WindowHandle = 0;
			data.Serialize();
			Suspend();

			manageThread.Dispose();
			notifyIcon1.Dispose();
		}


		public DbClient DbClient
		{
			get { return dbClient; }
		}

		public WorkerThread ManageThread
		{
			get { return manageThread; }
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the internal list.
		/// </summary>
		public DirectoryObserver[] Observers
		{
			get { return observers.ToArray(); }
		}

		public Config Config
		{
			get { return config; }
		}

		public Data Data
		{
			get { return data; }
		}

		public Logger Logger
		{
			get { return logger; }
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem 設定CToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem 実行ファイルのあるフォルダを開くMToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 配布サイトを開くWToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 作者へメールを送るEToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem ネットワーク更新設定OToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ネットワーク更新NToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem 終了XToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 再起動RToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem 一時停止SToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 再開TToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem バックアップ先を開くBToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 再スキャンUToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem ステータスモニタの表示LToolStripMenuItem;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// 必要なデザイナ サポート メソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DummyForm));
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.設定CToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ステータスモニタの表示LToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.バックアップ先を開くBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.一時停止SToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.再開TToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.再スキャンUToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.配布サイトを開くWToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.作者へメールを送るEToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.ネットワーク更新設定OToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ネットワーク更新NToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.再起動RToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.終了XToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "";
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.設定CToolStripMenuItem,
            this.ステータスモニタの表示LToolStripMenuItem,
            this.バックアップ先を開くBToolStripMenuItem,
            this.toolStripSeparator4,
            this.一時停止SToolStripMenuItem,
            this.再開TToolStripMenuItem,
            this.toolStripSeparator5,
            this.再スキャンUToolStripMenuItem,
            this.toolStripSeparator1,
            this.実行ファイルのあるフォルダを開くMToolStripMenuItem,
            this.配布サイトを開くWToolStripMenuItem,
            this.作者へメールを送るEToolStripMenuItem,
            this.toolStripSeparator3,
            this.ネットワーク更新設定OToolStripMenuItem,
            this.ネットワーク更新NToolStripMenuItem,
            this.toolStripSeparator2,
            this.再起動RToolStripMenuItem,
            this.終了XToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(237, 342);
			// 
			// 設定CToolStripMenuItem
			// 
			this.設定CToolStripMenuItem.Name = "設定CToolStripMenuItem";
			this.設定CToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.設定CToolStripMenuItem.Text = "設定(&C)";
			this.設定CToolStripMenuItem.Click += new System.EventHandler(this.設定CToolStripMenuItem_Click);
			// 
			// ステータスモニタの表示LToolStripMenuItem
			// 
			this.ステータスモニタの表示LToolStripMenuItem.Name = "ステータスモニタの表示LToolStripMenuItem";
			this.ステータスモニタの表示LToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.ステータスモニタの表示LToolStripMenuItem.Text = "ステータスモニタの表示(&L)";
			this.ステータスモニタの表示LToolStripMenuItem.Click += new System.EventHandler(this.ステータスモニタの表示LToolStripMenuItem_Click);
			// 
			// バックアップ先を開くBToolStripMenuItem
			// 
			this.バックアップ先を開くBToolStripMenuItem.Name = "バックアップ先を開くBToolStripMenuItem";
			this.バックアップ先を開くBToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.バックアップ先を開くBToolStripMenuItem.Text = "バックアップ先を開く(&B)";
			this.バックアップ先を開くBToolStripMenuItem.Click += new System.EventHandler(this.バックアップ先を開くBToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(233, 6);
			// 
			// 一時停止SToolStripMenuItem
			// 
			this.一時停止SToolStripMenuItem.Name = "一時停止SToolStripMenuItem";
			this.一時停止SToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.一時停止SToolStripMenuItem.Text = "一時停止(&S)";
			this.一時停止SToolStripMenuItem.Click += new System.EventHandler(this.一時停止SToolStripMenuItem_Click);
			// 
			// 再開TToolStripMenuItem
			// 
			this.再開TToolStripMenuItem.Name = "再開TToolStripMenuItem";
			this.再開TToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.再開TToolStripMenuItem.Text = "再開(&T)";
			this.再開TToolStripMenuItem.Click += new System.EventHandler(this.再開TToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(233, 6);
			// 
			// 再スキャンUToolStripMenuItem
			// 
			this.再スキャンUToolStripMenuItem.Name = "再スキャンUToolStripMenuItem";
			this.再スキャンUToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.再スキャンUToolStripMenuItem.Text = "再スキャン(&U)";
			this.再スキャンUToolStripMenuItem.Click += new System.EventHandler(this.再スキャンUToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(233, 6);
			// 
			// 実行ファイルのあるフォルダを開くMToolStripMenuItem
			// 
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Name = "実行ファイルのあるフォルダを開くMToolStripMenuItem";
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Text = "実行ファイルのあるフォルダを開く(&M)";
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Click += new System.EventHandler(this.実行ファイルのあるフォルダを開くMToolStripMenuItem_Click);
			// 
			// 配布サイトを開くWToolStripMenuItem
			// 
			this.配布サイトを開くWToolStripMenuItem.Name = "配布サイトを開くWToolStripMenuItem";
			this.配布サイトを開くWToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.配布サイトを開くWToolStripMenuItem.Text = "配布サイトを開く(&W)";
			this.配布サイトを開くWToolStripMenuItem.Click += new System.EventHandler(this.配布サイトを開くWToolStripMenuItem_Click);
			// 
			// 作者へメールを送るEToolStripMenuItem
			// 
			this.作者へメールを送るEToolStripMenuItem.Name = "作者へメールを送るEToolStripMenuItem";
			this.作者へメールを送るEToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.作者へメールを送るEToolStripMenuItem.Text = "作者へメールを送る(&E)";
			this.作者へメールを送るEToolStripMenuItem.Click += new System.EventHandler(this.作者へメールを送るEToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(233, 6);
			// 
			// ネットワーク更新設定OToolStripMenuItem
			// 
			this.ネットワーク更新設定OToolStripMenuItem.Name = "ネットワーク更新設定OToolStripMenuItem";
			this.ネットワーク更新設定OToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.ネットワーク更新設定OToolStripMenuItem.Text = "ネットワーク更新設定(&O)";
			this.ネットワーク更新設定OToolStripMenuItem.Click += new System.EventHandler(this.ネットワーク更新設定OToolStripMenuItem_Click);
			// 
			// ネットワーク更新NToolStripMenuItem
			// 
			this.ネットワーク更新NToolStripMenuItem.Name = "ネットワーク更新NToolStripMenuItem";
			this.ネットワーク更新NToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.ネットワーク更新NToolStripMenuItem.Text = "ネットワーク更新(&N)";
			this.ネットワーク更新NToolStripMenuItem.Click += new System.EventHandler(this.ネットワーク更新NToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(233, 6);
			// 
			// 再起動RToolStripMenuItem
			// 
			this.再起動RToolStripMenuItem.Name = "再起動RToolStripMenuItem";
			this.再起動RToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.再起動RToolStripMenuItem.Text = "再起動(&R)";
			this.再起動RToolStripMenuItem.Click += new System.EventHandler(this.再起動RToolStripMenuItem_Click);
			// 
			// 終了XToolStripMenuItem
			// 
			this.終了XToolStripMenuItem.Name = "終了XToolStripMenuItem";
			this.終了XToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
			this.終了XToolStripMenuItem.Text = "終了(&X)";
			this.終了XToolStripMenuItem.Click += new System.EventHandler(this.終了XToolStripMenuItem_Click);
			// 
			// DummyForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(24, 24);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DummyForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Shown += new System.EventHandler(this.DummyForm1_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DummyForm1_FormClosing);
			this.Load += new System.EventHandler(this.DummyForm1_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void 設定CToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Process p = Process.GetCurrentProcess();
			try
			{
				// Resets the priority to Normal before opening the dialog. Failures to change it
				// are ignored. ConfigChanged reapplies the configured priority when the dialog is
				// accepted.
				p.PriorityClass = ProcessPriorityClass.Normal;
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}

			using (ConfigForm form = new ConfigForm(config))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					this.ConfigChanged(form.Config);
				}
			}
		}
		private void ステータスモニタの表示LToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!statusMonitorForm.Visible)
			{
				// A closed monitor form is disposed, so a new one is created. Otherwise the
				// existing form is shown and brought forward.
				if (statusMonitorForm.IsDisposed)
				{
					this.statusMonitorForm = new StatusMonitorForm(this);
					statusMonitorForm.Show(this);
				}
				else
				{
					statusMonitorForm.Show(this);
					statusMonitorForm.Activate();
					statusMonitorForm.BringToFront();
				}
			}
		}
		private void バックアップ先を開くBToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string s = config.GetBackupDir();
			if (Directory.Exists(s))
			{
				StartShell(s);
			}
		}
		private void 一時停止SToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Suspend();
		}
		private void 再開TToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Resume();
		}
		private void 再スキャンUToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// A rescan is a full Suspend then Resume, which disposes and rebuilds every observer.
			Suspend();
			Resume();
		}
		private void 実行ファイルのあるフォルダを開くMToolStripMenuItem_Click(object sender, EventArgs e)
		{
			StartShell(Path.GetDirectoryName(Application.ExecutablePath));
		}

		private void 配布サイトを開くWToolStripMenuItem_Click(object sender, EventArgs e)
		{
			StartShell("http://downloads.example/backup-tool/");
		}

		private void 作者へメールを送るEToolStripMenuItem_Click(object sender, EventArgs e)
		{
			StartShell("http://contact.example/site/mail/");
		}

		/// <summary>
		/// フォルダやアドレスを既定のプログラムで開きます (Mono では xdg-open に渡す)。
		/// </summary>
		private static void StartShell(string path)
		{
			// On Unix the path is handed to xdg-open in quotes. Elsewhere Process.Start opens it
			// with the shell's default handler.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				Process.Start("xdg-open", "\"" + path + "\"");
			}
			else
			{
				Process.Start(path);
			}
		}

		private void ネットワーク更新設定OToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (UpdateConfigForm form = new UpdateConfigForm(config.UpdateConfig))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					config.UpdateConfig = form.Config;
					config.Serialize();
				}
			}
		}

		private void ネットワーク更新NToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string configUrl = "http://downloads.example/backup-tool/bk.cfg";
			using (UpdateForm form = new UpdateForm(configUrl, config.UpdateConfig, data.UpdateRecord))
			{
				form.ShowDialog(this);
				// The update record is saved whether or not the update completes. A finished
				// update closes the program.
				data.UpdateRecord = form.UpdateRecord;
				data.Serialize();
				if (form.Finished)
				{
					this.Close();
				}
			}
		}

		private void 再起動RToolStripMenuItem_Click(object sender, EventArgs e)
		{
			App.SetRestart();
			Close();
		}

		private void 終了XToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		private void ConfigChanged(Config newConfig)
		{
			// Observers are rebuilt only while running and only when the backup directory or any
			// item's directory differs. Otherwise the config is swapped and observers are reset in
			// place.
			if (!suspend && IsNeedRestartAll(newConfig))
			{
				Suspend();
				this.InnerConfigChanged(newConfig);
				Resume();
			}
			else
			{
				InnerConfigChanged(newConfig);
				this.ResetItems(newConfig);
			}
		}
		private bool IsNeedRestartAll(Config newConfig)
		{
			return IsItemChanged(newConfig) || IsDirChanged(newConfig);
		}
		private bool IsDirChanged(Config newConfig)
		{
			string currentDir = config.GetBackupDir();
			string newDir = newConfig.GetBackupDir();
			// Compares case-insensitively, so "D:\Backup" and "d:\backup" count as the same
			// directory.
			return currentDir.ToLower() != newDir.ToLower();
		}
		private bool IsItemChanged(Config newConfig)
		{
			// A different item count always means a restart. With equal counts, items are compared
			// pairwise by index.
			if (config.Items.Count != newConfig.Items.Count) return true;
			for (int i = 0; i < config.Items.Count; i++)
			{
				if (!config.Items[i].DirectoryEquals(newConfig.Items[i])) return true;
			}
			return false;
		}
		private void InnerConfigChanged(Config newConfig)
		{
			config = newConfig;
			config.Serialize();

			// 変更を適用する
			ApplyConfigValues();
		}
		/// <summary>
		/// Observers were created in config.Items order, so observer i corresponds to item i. This
		/// path runs only when the item count is unchanged or when observers are suspended.
		/// </summary>
		private void ResetItems(Config newConfig)
		{
			if (!suspend)
			{
				for (int i = 0; i < config.Items.Count; i++)
				{
					if (config.Items[i].DirectoryEquals(newConfig.Items[i]))
					{
						this.observers[i].ResetItem(newConfig.Items[i]);
					}
				}
			}
		}

		private object lockObject = new object();
		/// <summary>
		/// Starts true, and observers exist only while this is false.
		/// </summary>
		bool suspend = true; //一時停止中

		private void Suspend()
		{
			lock (lockObject)
			{
				suspendChanged = true;
				if (!suspend)
				{
					suspend = true;

					foreach (DirectoryObserver observer in observers)
					{
						observer.Dispose();
					}
					observers.Clear();
				}
				// Runs even when the state did not change, so the icon and menu always reflect the
				// current observers.
				UpdateControls();
			}
		}
		private void Resume()
		{
			lock (lockObject)
			{
				suspendChanged = true;
				if (suspend)
				{
					foreach (Item item in config.Items)
					{
						DirectoryObserver observer = new DirectoryObserver(item, this);
						// Both events share one handler, which only refreshes the tray icon.
						observer.SuspendedChanged += new EventHandler(this.observer_StateChanged);
						observer.ScanningChanged += new EventHandler(this.observer_StateChanged);
						observers.Add(observer);
					}
					suspend = false;
				}
				UpdateControls();
			}
		}

		private void observer_StateChanged(object sender, EventArgs e)
		{
			if (!suspend)
			{
				// Events are ignored while suspended. Otherwise the refresh is queued to the
				// thread pool, and UpdateControls then posts to the UI thread.
				ThreadPool.QueueUserWorkItem((arg) =>
				{
					try
					{
						UpdateControls();
					}
					catch (Exception ex)
					{
						ErrorReporter.Instance.OnException(ex);
					}
				});
			}
		}

		private void UpdateControls()
		{
			this.BeginInvoke((MethodInvoker)(() =>
				{
					try
					{
						// Icon precedence: any suspended observer shows the pause icon, then any
						// scanning observer shows the scanning icon, and only then does the global
						// suspend flag choose between sleeping and watching.
						if (this.observers.Exists(delegate(DirectoryObserver observer) { return observer.Suspended; }))
						{
							notifyIcon1.Icon = IconResource.icon2; // pause
						}
						else if (this.observers.Exists(delegate(DirectoryObserver observer) { return observer.Scanning; }))
						{
							notifyIcon1.Icon = IconResource.icon4; // scanning
						}
						else
						{
							if (suspend)
							{
								notifyIcon1.Icon = IconResource.icon3; // sleeping
							}
							else
							{
								notifyIcon1.Icon = IconResource.icon1; // watching
							}
						}
						// The Suspend and Resume menu items are always enabled opposite to each
						// other.
						this.一時停止SToolStripMenuItem.Enabled = !suspend;
						this.再開TToolStripMenuItem.Enabled = suspend;

					}
					catch (Exception ex)
					{
						ErrorReporter.Instance.OnException(ex);
					}
				}));
		}
		private void ApplyConfigValues()
		{
			logger.MaxLines = config.LogMaxLines;
			ProcessPriorityClass pr;
			// The setting is an index from 0 (RealTime) to 5 (Idle), and any other value falls
			// back to Idle. For example, 3 maps to Normal.
			switch (config.ProcessPriority)
			{
				case 0: pr = ProcessPriorityClass.RealTime; break;
				case 1: pr = ProcessPriorityClass.High; break;
				case 2: pr = ProcessPriorityClass.AboveNormal; break;
				case 3: pr = ProcessPriorityClass.Normal; break;
				case 4: pr = ProcessPriorityClass.BelowNormal; break;
				case 5: pr = ProcessPriorityClass.Idle; break;
				default: pr = ProcessPriorityClass.Idle; break;
			}
			// Setting the priority can fail on unsupported platforms or when permission is denied.
			// Either failure is ignored and the current priority is kept.
			try
			{
				Process p = Process.GetCurrentProcess();
				p.PriorityClass = pr;
			}
			catch (System.PlatformNotSupportedException)
			{
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == Program.WM_APPMSG)
			{
				// Only messages whose WParam matches are handled, and LParam selects the action. A
				// suspend request returns without calling base.WndProc, while a resume request and
				// any other LParam value fall through to it.
				if (m.WParam.ToInt32() == Program.WM_APPMSG_WPARAM)
				{
					switch (m.LParam.ToInt32())
					{
						case Program.WM_APPMSG_SUSPEND:
							Suspend();
							return;
						case Program.WM_APPMSG_RESUME:
							Resume();
							break;
					}
				}
			}
			base.WndProc(ref m);
		}
	}
}
