/*
 * Shows every directory observer and the shared log in one window split into two lists. On load it
 * restores its bounds and splitter from owner.Data, copies the existing log entries and subscribes
 * to new ones. A one-second timer then rebuilds the observer list. Log events arrive on worker
 * threads and are passed to the UI thread with BeginInvoke. Closing saves the bounds and splitter
 * back, and Dispose removes the subscription.
 */
using System;
using System.Windows.Forms;

namespace prirolor
{
	/// <summary>
	/// 各ディレクトリ監視の状態とログを表示するステータスモニタ。
	/// </summary>
	public class StatusMonitorForm : Form
	{
		private DummyForm owner;

		public StatusMonitorForm(DummyForm owner)
		{
			this.owner = owner;
			InitializeComponent();
		}

		private void StatusMonitorForm_Load(object sender, EventArgs e)
		{
			this.ShowInTaskbar = owner.Config.StatusMonitorShowInTaskbar;
			// A value of 2 keeps the window above others. The value 0 is handled in Activated, and
			// any other value leaves the normal order.
			this.TopMost = owner.Config.StatusMonitorShowZOrder == 2;
			this.Location = owner.Data.LogViewerLocation;
			this.Size = owner.Data.LogViewerSize;
			this.splitContainer1.SplitterDistance = owner.Data.StatusMonitorSplitter;

			// The copy and the subscription happen inside the same lock, so a writer that locks
			// the same object cannot add an entry between the two steps and have it missed.
			lock (owner.Logger.Data)
			{
				this.logListView.BeginUpdate();
				foreach (LogDataItem item in owner.Logger.Data.Items)
				{
					AddLogItem(item);
				}
				this.logListView.EndUpdate();
				if (this.logListView.Items.Count > 0)
				{
					// Scrolls to the newest entry. The check avoids indexing -1 when the log is
					// empty.
					this.logListView.Items[this.logListView.Items.Count - 1].EnsureVisible();
				}
				owner.Logger.LogAdded += logger_LogAdded;
			}

			UpdateObservers();
			this.timer1.Start();
		}

		private void StatusMonitorForm_Activated(object sender, EventArgs e)
		{
			if (owner.Config.StatusMonitorShowZOrder == 0)
			{
				this.SendToBack(); // 最背面
			}
		}

		private void StatusMonitorForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// When the window is minimized or maximized, RestoreBounds is saved so that the next
			// Load reopens at the normal size.
			var bounds = this.WindowState == FormWindowState.Normal ? this.Bounds : this.RestoreBounds;
			owner.Data.LogViewerLocation = bounds.Location;
			owner.Data.LogViewerSize = bounds.Size;
			owner.Data.StatusMonitorSplitter = this.splitContainer1.SplitterDistance;
			owner.Data.Serialize();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			UpdateObservers();
		}

		/// <summary>
		/// ログ追加の通知 (作業スレッドから呼ばれる)。
		/// </summary>
		private void logger_LogAdded(object sender, LogEventArgs e)
		{
			try
			{
				// BeginInvoke throws InvalidOperationException once the window handle is gone,
				// which is what the catch absorbs.
				this.BeginInvoke((MethodInvoker)(() => AddLogItem(e.Item)));
			}
			catch (InvalidOperationException)
			{
				// 閉じられた後
			}
		}

		private void UpdateObservers()
		{
			this.observerListView.BeginUpdate();
			this.observerListView.Items.Clear();
			foreach (DirectoryObserver observer in owner.Observers)
			{
				// Suspended takes precedence, so a suspended observer shows as paused even while
				// it is scanning.
				string state = observer.Suspended ? "一時停止中" : observer.Scanning ? "スキャン中" : "監視中";
				var work = observer.WorkerThread.ExecutingWork;
				this.observerListView.Items.Add(new ListViewItem(new[]
				{
					observer.Item.SaveDirectoryName,
					observer.Item.TargetDir,
					state,
					observer.WorkerThread.Count.ToString(),
					work == null ? "" : work.ToString(),
				}));
			}
			this.observerListView.EndUpdate();
		}

		private void AddLogItem(LogDataItem item)
		{
			var row = this.logListView.Items.Add(new ListViewItem(new[]
			{
				item.DateTime.ToString("yyyy/MM/dd HH:mm:ss"),
				item.Type.ToString(),
				item.Message,
			}));
			// Trims the oldest rows until the count is within the limit. For example, with
			// MaxLines 100 and a 101st row added, row 0 is removed once.
			while (owner.Logger.MaxLines < this.logListView.Items.Count)
			{
				this.logListView.Items.RemoveAt(0);
			}
			row.EnsureVisible();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ListView observerListView;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader targetDirColumnHeader;
		private System.Windows.Forms.ColumnHeader stateColumnHeader;
		private System.Windows.Forms.ColumnHeader countColumnHeader;
		private System.Windows.Forms.ColumnHeader workColumnHeader;
		private System.Windows.Forms.ListView logListView;
		private System.Windows.Forms.ColumnHeader timeColumnHeader;
		private System.Windows.Forms.ColumnHeader typeColumnHeader;
		private System.Windows.Forms.ColumnHeader messageColumnHeader;
		private System.Windows.Forms.Timer timer1;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。ログの表示もここで止めます。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Runs even when disposing is false, so the logger stops calling into a form that is
			// going away.
			owner.Logger.LogAdded -= logger_LogAdded;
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
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.observerListView = new System.Windows.Forms.ListView();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.targetDirColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.stateColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.countColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.workColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.logListView = new System.Windows.Forms.ListView();
			this.timeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.typeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.messageColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.observerListView);
			this.splitContainer1.Panel2.Controls.Add(this.logListView);
			this.splitContainer1.Size = new System.Drawing.Size(460, 341);
			this.splitContainer1.SplitterDistance = 144;
			this.splitContainer1.TabIndex = 0;
			// 
			// observerListView
			// 
			this.observerListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.targetDirColumnHeader,
            this.stateColumnHeader,
            this.countColumnHeader,
            this.workColumnHeader});
			this.observerListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.observerListView.FullRowSelect = true;
			this.observerListView.Name = "observerListView";
			this.observerListView.TabIndex = 0;
			this.observerListView.View = System.Windows.Forms.View.Details;
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "名前";
			this.nameColumnHeader.Width = 70;
			// 
			// targetDirColumnHeader
			// 
			this.targetDirColumnHeader.Text = "対象フォルダ";
			this.targetDirColumnHeader.Width = 140;
			// 
			// stateColumnHeader
			// 
			this.stateColumnHeader.Text = "状態";
			this.stateColumnHeader.Width = 70;
			// 
			// countColumnHeader
			// 
			this.countColumnHeader.Text = "待ち";
			this.countColumnHeader.Width = 40;
			// 
			// workColumnHeader
			// 
			this.workColumnHeader.Text = "実行中の作業";
			this.workColumnHeader.Width = 130;
			// 
			// logListView
			// 
			this.logListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.timeColumnHeader,
            this.typeColumnHeader,
            this.messageColumnHeader});
			this.logListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.logListView.FullRowSelect = true;
			this.logListView.Name = "logListView";
			this.logListView.TabIndex = 0;
			this.logListView.View = System.Windows.Forms.View.Details;
			// 
			// timeColumnHeader
			// 
			this.timeColumnHeader.Text = "日時";
			this.timeColumnHeader.Width = 120;
			// 
			// typeColumnHeader
			// 
			this.typeColumnHeader.Text = "種類";
			this.typeColumnHeader.Width = 80;
			// 
			// messageColumnHeader
			// 
			this.messageColumnHeader.Text = "メッセージ";
			this.messageColumnHeader.Width = 240;
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// StatusMonitorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(460, 341);
			this.Controls.Add(this.splitContainer1);
			this.Name = "StatusMonitorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "ステータスモニタ - ばくあぷ";
			this.Activated += new System.EventHandler(this.StatusMonitorForm_Activated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StatusMonitorForm_FormClosing);
			this.Load += new System.EventHandler(this.StatusMonitorForm_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
