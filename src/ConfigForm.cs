/*
 * Provides a modal settings dialog that edits a copy of the given Config and hands the copy back
 * through the Config property. LoadConfig fills the general-tab controls and the item list once.
 * After that, each change of list selection saves the outgoing item with SaveCurrentItem and shows
 * the new one with LoadCurrentItem. Add and remove change the copy's Items at once, while the
 * general-tab values are copied back only in the OK handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace prirolor
{
	/// <summary>
	/// 設定ダイアログ。渡された設定の写しを編集し、OK の後 Config で返します。
	/// </summary>
	public class ConfigForm : Form
	{
		/// <summary>
		/// The copy being edited; the caller reads it back through the Config property.
		/// </summary>
		private Config config;
		/// <summary>
		/// The item shown in the group box, or null when nothing is selected and editing is
		/// disabled.
		/// </summary>
		private Item currentItem;
		/// <summary>
		/// True while SaveCurrentItem rewrites a list entry, so that the selection handler ignores
		/// any event raised by that rewrite.
		/// </summary>
		private bool updating;

		public ConfigForm(Config config)
		{
			InitializeComponent();

			// Edits go to the object returned by Clone, not to the one passed in.
			this.config = config.Clone();
			LoadConfig();
		}

		/// <summary>
		/// 編集後の設定を取得します。
		/// </summary>
		public Config Config
		{
			get { return config; }
		}

		private void LoadConfig()
		{
			this.backupDirTextBox.Text = config.BackupDir;
			// Setting NumericUpDown.Value outside Minimum (0 by default) to Maximum (int.MaxValue
			// here) throws, so a negative stored value fails at this point.
			this.backupDelayNumericUpDown.Value = config.BackupDelay;
			this.ignoreSecondsNumericUpDown.Value = config.IgnoreSeconds;
			this.deletedSuffixTextBox.Text = config.DeletedSuffix;
			this.fullScanIntervalNumericUpDown.Value = config.FullScanInterval;
			this.purgeDaysNumericUpDown.Value = config.PurgeDays;
			this.logMaxLinesNumericUpDown.Value = config.LogMaxLines;
			// The index maps directly onto the six priority entries, so only 0 to 5 are accepted.
			this.processPriorityComboBox.SelectedIndex = config.ProcessPriority;
			this.startupDelayNumericUpDown.Value = config.StartupDelay;
			this.statusMonitorShowInTaskbarCheckBox.Checked = config.StatusMonitorShowInTaskbar;
			this.statusMonitorShowZOrderComboBox.SelectedIndex = config.StatusMonitorShowZOrder;
			this.statusMonitorOnStartupCheckBox.Checked = config.StatusMonitorOnStartup;

			foreach (Item item in config.Items)
			{
				this.itemsListBox.Items.Add(item);
			}
			// Selecting index 0 raises SelectedIndexChanged, which loads the first item;
			// SaveCurrentItem does nothing then because currentItem is still null. With an empty
			// list no event fires, so the blank state is loaded directly.
			if (0 < this.itemsListBox.Items.Count)
			{
				this.itemsListBox.SelectedIndex = 0;
			}
			else
			{
				LoadCurrentItem();
			}
		}

		private void LoadCurrentItem()
		{
			// When nothing is selected, the fields show the defaults of a fresh Item and cannot be
			// edited.
			this.itemGroupBox.Enabled = currentItem != null;
			Item item = currentItem ?? new Item();

			this.saveDirectoryNameTextBox.Text = item.SaveDirectoryName;
			this.targetDirTextBox.Text = item.TargetDir;
			this.itemBackupDirTextBox.Text = item.BackupDir;
			this.itemPurgeDaysTextBox.Text = item.PurgeDays.ToString();
			LoadPatterns(this.includePatternsDataGridView, item.IncludePatterns);
			LoadPatterns(this.excludePatternsDataGridView, item.ExcludePatterns);
		}

		private void SaveCurrentItem()
		{
			if (currentItem == null) return;

			currentItem.SaveDirectoryName = this.saveDirectoryNameTextBox.Text;
			currentItem.TargetDir = this.targetDirTextBox.Text;
			currentItem.BackupDir = this.itemBackupDirTextBox.Text.Length == 0 ? null : this.itemBackupDirTextBox.Text; // 空欄は既定のバックアップ先
			// Any text that TryParse rejects, such as "abc" or "", is stored as null; "30" is
			// stored as 30.
			int purgeDays;
			currentItem.PurgeDays = int.TryParse(this.itemPurgeDaysTextBox.Text, out purgeDays) ? purgeDays : (int?)null; // 空欄は既定の日数
			SavePatterns(this.includePatternsDataGridView, currentItem.IncludePatterns);
			SavePatterns(this.excludePatternsDataGridView, currentItem.ExcludePatterns);

			// 一覧の表示を更新
			updating = true;
			// Putting the item back at its own index makes the list redraw its text after a
			// rename.
			this.itemsListBox.Items[this.itemsListBox.Items.IndexOf(currentItem)] = currentItem;
			updating = false;
		}

		private static void LoadPatterns(DataGridView grid, List<Pattern> patterns)
		{
			// Rows are rebuilt from scratch on each load, so no rows remain from the previous
			// item.
			grid.Rows.Clear();
			foreach (Pattern pattern in patterns)
			{
				// The type is stored as its enum name so that it matches the combo column's items
				// from Enum.GetNames.
				grid.Rows.Add(pattern.PatternString, pattern.PatternType.ToString(), pattern.IgnoreCase);
			}
		}

		private static void SavePatterns(DataGridView grid, List<Pattern> patterns)
		{
			// Commits a cell that is still being edited; otherwise its typed value would not be
			// read.
			grid.EndEdit();
			// The list is cleared and refilled, so the grid's row order becomes the pattern order.
			patterns.Clear();
			foreach (DataGridViewRow row in grid.Rows)
			{
				string patternString = row.Cells[0].Value as string;
				// Skips the grid's blank new-row placeholder and any row with empty pattern text.
				if (row.IsNewRow || string.IsNullOrEmpty(patternString)) continue;

				// An empty type cell falls back to the name "WildCard"; Enum.Parse throws if the
				// name is not a PatternType member.
				patterns.Add(new Pattern(patternString, (PatternType)Enum.Parse(typeof(PatternType), (string)row.Cells[1].Value ?? "WildCard"))
				{
					// Only a boxed true counts as checked; a null or false cell gives false.
					IgnoreCase = true.Equals(row.Cells[2].Value),
				});
			}
		}

		private void itemsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updating) return;

			// The outgoing item must be saved before currentItem is replaced, or the edits shown
			// in the controls would be lost.
			SaveCurrentItem();
			currentItem = this.itemsListBox.SelectedItem as Item;
			LoadCurrentItem();
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			// The item goes into both the config and the list, and selecting it saves the previous
			// item and loads this one.
			Item item = Item.CreateDefault();
			config.Items.Add(item);
			this.itemsListBox.Items.Add(item);
			this.itemsListBox.SelectedItem = item;
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			Item item = currentItem;
			if (item == null) return;

			// currentItem is cleared before removal so that a selection change during Remove
			// cannot save into the removed item, whose index would then be -1.
			currentItem = null;
			config.Items.Remove(item);
			this.itemsListBox.Items.Remove(item);
			// If the removal leaves nothing selected, the blank, disabled state is loaded
			// explicitly.
			if (this.itemsListBox.SelectedItem == null)
			{
				LoadCurrentItem();
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Flushes the visible item first. The button's DialogResult closes the form after this
			// handler returns.
			SaveCurrentItem();

			config.BackupDir = this.backupDirTextBox.Text;
			// Each decimal value fits in an int because every NumericUpDown here has Maximum
			// int.MaxValue and the default minimum of 0.
			config.BackupDelay = (int)this.backupDelayNumericUpDown.Value;
			config.IgnoreSeconds = (int)this.ignoreSecondsNumericUpDown.Value;
			config.DeletedSuffix = this.deletedSuffixTextBox.Text;
			config.FullScanInterval = (int)this.fullScanIntervalNumericUpDown.Value;
			config.PurgeDays = (int)this.purgeDaysNumericUpDown.Value;
			config.LogMaxLines = (int)this.logMaxLinesNumericUpDown.Value;
			config.ProcessPriority = this.processPriorityComboBox.SelectedIndex;
			config.StartupDelay = (int)this.startupDelayNumericUpDown.Value;
			config.StatusMonitorShowInTaskbar = this.statusMonitorShowInTaskbarCheckBox.Checked;
			config.StatusMonitorShowZOrder = this.statusMonitorShowZOrderComboBox.SelectedIndex;
			config.StatusMonitorOnStartup = this.statusMonitorOnStartupCheckBox.Checked;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage itemsTabPage;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.ListBox itemsListBox;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.GroupBox itemGroupBox;
		private System.Windows.Forms.Label saveDirectoryNameLabel;
		private System.Windows.Forms.TextBox saveDirectoryNameTextBox;
		private System.Windows.Forms.Label targetDirLabel;
		private System.Windows.Forms.TextBox targetDirTextBox;
		private System.Windows.Forms.Label itemBackupDirLabel;
		private System.Windows.Forms.TextBox itemBackupDirTextBox;
		private System.Windows.Forms.Label itemPurgeDaysLabel;
		private System.Windows.Forms.TextBox itemPurgeDaysTextBox;
		private System.Windows.Forms.Label includePatternsLabel;
		private System.Windows.Forms.DataGridView includePatternsDataGridView;
		private System.Windows.Forms.Label excludePatternsLabel;
		private System.Windows.Forms.DataGridView excludePatternsDataGridView;
		private System.Windows.Forms.Label backupDirLabel;
		private System.Windows.Forms.TextBox backupDirTextBox;
		private System.Windows.Forms.Label backupDelayLabel;
		private System.Windows.Forms.NumericUpDown backupDelayNumericUpDown;
		private System.Windows.Forms.Label ignoreSecondsLabel;
		private System.Windows.Forms.NumericUpDown ignoreSecondsNumericUpDown;
		private System.Windows.Forms.Label deletedSuffixLabel;
		private System.Windows.Forms.TextBox deletedSuffixTextBox;
		private System.Windows.Forms.Label fullScanIntervalLabel;
		private System.Windows.Forms.NumericUpDown fullScanIntervalNumericUpDown;
		private System.Windows.Forms.Label purgeDaysLabel;
		private System.Windows.Forms.NumericUpDown purgeDaysNumericUpDown;
		private System.Windows.Forms.Label logMaxLinesLabel;
		private System.Windows.Forms.NumericUpDown logMaxLinesNumericUpDown;
		private System.Windows.Forms.Label processPriorityLabel;
		private System.Windows.Forms.ComboBox processPriorityComboBox;
		private System.Windows.Forms.Label startupDelayLabel;
		private System.Windows.Forms.NumericUpDown startupDelayNumericUpDown;
		private System.Windows.Forms.CheckBox statusMonitorShowInTaskbarCheckBox;
		private System.Windows.Forms.Label statusMonitorShowZOrderLabel;
		private System.Windows.Forms.ComboBox statusMonitorShowZOrderComboBox;
		private System.Windows.Forms.CheckBox statusMonitorOnStartupCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit Dispose, not from the
			// finalizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// パターン一覧の列 (パターン、種類、大文字小文字を無視) を作成します。
		/// </summary>
		private static void InitializePatternsDataGridView(System.Windows.Forms.DataGridView grid, string name, int top)
		{
			// The column order is pattern text, type, then ignore-case, which matches cell indexes
			// 0, 1 and 2 used by LoadPatterns and SavePatterns.
			var typeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
			typeColumn.HeaderText = "種類";
			typeColumn.Items.AddRange(Enum.GetNames(typeof(PatternType)));
			typeColumn.Width = 90;
			var ignoreCaseColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			ignoreCaseColumn.HeaderText = "大小無視";
			ignoreCaseColumn.Width = 60;
			grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            new System.Windows.Forms.DataGridViewTextBoxColumn { HeaderText = "パターン", Width = 160 },
            typeColumn,
            ignoreCaseColumn});
			// Only the vertical position differs between the two grids; the include grid is placed
			// at 136 and the exclude grid at 252.
			grid.Location = new System.Drawing.Point(8, top);
			grid.Name = name;
			grid.RowHeadersVisible = false;
			grid.Size = new System.Drawing.Size(340, 92);
		}

		/// <summary>
		/// 必要なデザイナ サポート メソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.itemsTabPage = new System.Windows.Forms.TabPage();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.itemsListBox = new System.Windows.Forms.ListBox();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.itemGroupBox = new System.Windows.Forms.GroupBox();
			this.saveDirectoryNameLabel = new System.Windows.Forms.Label();
			this.saveDirectoryNameTextBox = new System.Windows.Forms.TextBox();
			this.targetDirLabel = new System.Windows.Forms.Label();
			this.targetDirTextBox = new System.Windows.Forms.TextBox();
			this.itemBackupDirLabel = new System.Windows.Forms.Label();
			this.itemBackupDirTextBox = new System.Windows.Forms.TextBox();
			this.itemPurgeDaysLabel = new System.Windows.Forms.Label();
			this.itemPurgeDaysTextBox = new System.Windows.Forms.TextBox();
			this.includePatternsLabel = new System.Windows.Forms.Label();
			this.includePatternsDataGridView = new System.Windows.Forms.DataGridView();
			this.excludePatternsLabel = new System.Windows.Forms.Label();
			this.excludePatternsDataGridView = new System.Windows.Forms.DataGridView();
			this.backupDirLabel = new System.Windows.Forms.Label();
			this.backupDirTextBox = new System.Windows.Forms.TextBox();
			this.backupDelayLabel = new System.Windows.Forms.Label();
			this.backupDelayNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.ignoreSecondsLabel = new System.Windows.Forms.Label();
			this.ignoreSecondsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.deletedSuffixLabel = new System.Windows.Forms.Label();
			this.deletedSuffixTextBox = new System.Windows.Forms.TextBox();
			this.fullScanIntervalLabel = new System.Windows.Forms.Label();
			this.fullScanIntervalNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.purgeDaysLabel = new System.Windows.Forms.Label();
			this.purgeDaysNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.logMaxLinesLabel = new System.Windows.Forms.Label();
			this.logMaxLinesNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.processPriorityLabel = new System.Windows.Forms.Label();
			this.processPriorityComboBox = new System.Windows.Forms.ComboBox();
			this.startupDelayLabel = new System.Windows.Forms.Label();
			this.startupDelayNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.statusMonitorShowInTaskbarCheckBox = new System.Windows.Forms.CheckBox();
			this.statusMonitorShowZOrderLabel = new System.Windows.Forms.Label();
			this.statusMonitorShowZOrderComboBox = new System.Windows.Forms.ComboBox();
			this.statusMonitorOnStartupCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.itemsTabPage.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.itemGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.itemsTabPage);
			this.tabControl1.Controls.Add(this.generalTabPage);
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(584, 420);
			this.tabControl1.TabIndex = 0;
			// 
			// itemsTabPage
			// 
			this.itemsTabPage.Controls.Add(this.itemsListBox);
			this.itemsTabPage.Controls.Add(this.addButton);
			this.itemsTabPage.Controls.Add(this.removeButton);
			this.itemsTabPage.Controls.Add(this.itemGroupBox);
			this.itemsTabPage.Name = "itemsTabPage";
			this.itemsTabPage.Text = "バックアップ項目";
			// 
			// itemsListBox
			// 
			this.itemsListBox.IntegralHeight = false;
			this.itemsListBox.Location = new System.Drawing.Point(8, 8);
			this.itemsListBox.Name = "itemsListBox";
			this.itemsListBox.Size = new System.Drawing.Size(190, 340);
			this.itemsListBox.TabIndex = 0;
			this.itemsListBox.SelectedIndexChanged += new System.EventHandler(this.itemsListBox_SelectedIndexChanged);
			// 
			// addButton
			// 
			this.addButton.Location = new System.Drawing.Point(8, 356);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(90, 23);
			this.addButton.TabIndex = 1;
			this.addButton.Text = "追加(&A)";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// removeButton
			// 
			this.removeButton.Location = new System.Drawing.Point(108, 356);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(90, 23);
			this.removeButton.TabIndex = 2;
			this.removeButton.Text = "削除(&D)";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// itemGroupBox
			// 
			this.itemGroupBox.Controls.Add(this.saveDirectoryNameLabel);
			this.itemGroupBox.Controls.Add(this.saveDirectoryNameTextBox);
			this.itemGroupBox.Controls.Add(this.targetDirLabel);
			this.itemGroupBox.Controls.Add(this.targetDirTextBox);
			this.itemGroupBox.Controls.Add(this.itemBackupDirLabel);
			this.itemGroupBox.Controls.Add(this.itemBackupDirTextBox);
			this.itemGroupBox.Controls.Add(this.itemPurgeDaysLabel);
			this.itemGroupBox.Controls.Add(this.itemPurgeDaysTextBox);
			this.itemGroupBox.Controls.Add(this.includePatternsLabel);
			this.itemGroupBox.Controls.Add(this.includePatternsDataGridView);
			this.itemGroupBox.Controls.Add(this.excludePatternsLabel);
			this.itemGroupBox.Controls.Add(this.excludePatternsDataGridView);
			this.itemGroupBox.Location = new System.Drawing.Point(206, 2);
			this.itemGroupBox.Name = "itemGroupBox";
			this.itemGroupBox.Size = new System.Drawing.Size(358, 384);
			this.itemGroupBox.TabIndex = 3;
			this.itemGroupBox.Text = "選択した項目";
			// 
			// saveDirectoryNameLabel
			// 
			this.saveDirectoryNameLabel.AutoSize = true;
			this.saveDirectoryNameLabel.Location = new System.Drawing.Point(8, 22);
			this.saveDirectoryNameLabel.Name = "saveDirectoryNameLabel";
			this.saveDirectoryNameLabel.Text = "保存名:";
			// 
			// saveDirectoryNameTextBox
			// 
			this.saveDirectoryNameTextBox.Location = new System.Drawing.Point(180, 18);
			this.saveDirectoryNameTextBox.Name = "saveDirectoryNameTextBox";
			this.saveDirectoryNameTextBox.Size = new System.Drawing.Size(168, 19);
			this.saveDirectoryNameTextBox.TabIndex = 0;
			// 
			// targetDirLabel
			// 
			this.targetDirLabel.AutoSize = true;
			this.targetDirLabel.Location = new System.Drawing.Point(8, 47);
			this.targetDirLabel.Name = "targetDirLabel";
			this.targetDirLabel.Text = "バックアップ対象:";
			// 
			// targetDirTextBox
			// 
			this.targetDirTextBox.Location = new System.Drawing.Point(180, 43);
			this.targetDirTextBox.Name = "targetDirTextBox";
			this.targetDirTextBox.Size = new System.Drawing.Size(168, 19);
			this.targetDirTextBox.TabIndex = 1;
			// 
			// itemBackupDirLabel
			// 
			this.itemBackupDirLabel.AutoSize = true;
			this.itemBackupDirLabel.Location = new System.Drawing.Point(8, 72);
			this.itemBackupDirLabel.Name = "itemBackupDirLabel";
			this.itemBackupDirLabel.Text = "バックアップ先 (空欄で既定):";
			// 
			// itemBackupDirTextBox
			// 
			this.itemBackupDirTextBox.Location = new System.Drawing.Point(180, 68);
			this.itemBackupDirTextBox.Name = "itemBackupDirTextBox";
			this.itemBackupDirTextBox.Size = new System.Drawing.Size(168, 19);
			this.itemBackupDirTextBox.TabIndex = 2;
			// 
			// itemPurgeDaysLabel
			// 
			this.itemPurgeDaysLabel.AutoSize = true;
			this.itemPurgeDaysLabel.Location = new System.Drawing.Point(8, 97);
			this.itemPurgeDaysLabel.Name = "itemPurgeDaysLabel";
			this.itemPurgeDaysLabel.Text = "削除済みの保存日数 (空欄で既定):";
			// 
			// itemPurgeDaysTextBox
			// 
			this.itemPurgeDaysTextBox.Location = new System.Drawing.Point(288, 93);
			this.itemPurgeDaysTextBox.Name = "itemPurgeDaysTextBox";
			this.itemPurgeDaysTextBox.Size = new System.Drawing.Size(60, 19);
			this.itemPurgeDaysTextBox.TabIndex = 3;
			// 
			// includePatternsLabel
			// 
			this.includePatternsLabel.AutoSize = true;
			this.includePatternsLabel.Location = new System.Drawing.Point(8, 120);
			this.includePatternsLabel.Name = "includePatternsLabel";
			this.includePatternsLabel.Text = "含めるパターン:";
			// 
			// includePatternsDataGridView
			// 
			InitializePatternsDataGridView(this.includePatternsDataGridView, "includePatternsDataGridView", 136);
			this.includePatternsDataGridView.TabIndex = 4;
			// 
			// excludePatternsLabel
			// 
			this.excludePatternsLabel.AutoSize = true;
			this.excludePatternsLabel.Location = new System.Drawing.Point(8, 236);
			this.excludePatternsLabel.Name = "excludePatternsLabel";
			this.excludePatternsLabel.Text = "除外するパターン:";
			// 
			// excludePatternsDataGridView
			// 
			InitializePatternsDataGridView(this.excludePatternsDataGridView, "excludePatternsDataGridView", 252);
			this.excludePatternsDataGridView.TabIndex = 5;
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.backupDirLabel);
			this.generalTabPage.Controls.Add(this.backupDirTextBox);
			this.generalTabPage.Controls.Add(this.backupDelayLabel);
			this.generalTabPage.Controls.Add(this.backupDelayNumericUpDown);
			this.generalTabPage.Controls.Add(this.ignoreSecondsLabel);
			this.generalTabPage.Controls.Add(this.ignoreSecondsNumericUpDown);
			this.generalTabPage.Controls.Add(this.deletedSuffixLabel);
			this.generalTabPage.Controls.Add(this.deletedSuffixTextBox);
			this.generalTabPage.Controls.Add(this.fullScanIntervalLabel);
			this.generalTabPage.Controls.Add(this.fullScanIntervalNumericUpDown);
			this.generalTabPage.Controls.Add(this.purgeDaysLabel);
			this.generalTabPage.Controls.Add(this.purgeDaysNumericUpDown);
			this.generalTabPage.Controls.Add(this.logMaxLinesLabel);
			this.generalTabPage.Controls.Add(this.logMaxLinesNumericUpDown);
			this.generalTabPage.Controls.Add(this.processPriorityLabel);
			this.generalTabPage.Controls.Add(this.processPriorityComboBox);
			this.generalTabPage.Controls.Add(this.startupDelayLabel);
			this.generalTabPage.Controls.Add(this.startupDelayNumericUpDown);
			this.generalTabPage.Controls.Add(this.statusMonitorShowInTaskbarCheckBox);
			this.generalTabPage.Controls.Add(this.statusMonitorShowZOrderLabel);
			this.generalTabPage.Controls.Add(this.statusMonitorShowZOrderComboBox);
			this.generalTabPage.Controls.Add(this.statusMonitorOnStartupCheckBox);
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.Text = "全般";
			// 
			// backupDirLabel
			// 
			this.backupDirLabel.AutoSize = true;
			this.backupDirLabel.Location = new System.Drawing.Point(8, 14);
			this.backupDirLabel.Name = "backupDirLabel";
			this.backupDirLabel.Text = "既定のバックアップ先:";
			// 
			// backupDirTextBox
			// 
			this.backupDirTextBox.Location = new System.Drawing.Point(220, 10);
			this.backupDirTextBox.Name = "backupDirTextBox";
			this.backupDirTextBox.Size = new System.Drawing.Size(340, 19);
			this.backupDirTextBox.TabIndex = 0;
			// 
			// backupDelayLabel
			// 
			this.backupDelayLabel.AutoSize = true;
			this.backupDelayLabel.Location = new System.Drawing.Point(8, 42);
			this.backupDelayLabel.Name = "backupDelayLabel";
			this.backupDelayLabel.Text = "バックアップ遅延 (秒):";
			// 
			// backupDelayNumericUpDown
			// 
			this.backupDelayNumericUpDown.Location = new System.Drawing.Point(220, 38);
			this.backupDelayNumericUpDown.Maximum = int.MaxValue;
			this.backupDelayNumericUpDown.Name = "backupDelayNumericUpDown";
			this.backupDelayNumericUpDown.Size = new System.Drawing.Size(100, 19);
			this.backupDelayNumericUpDown.TabIndex = 1;
			// 
			// ignoreSecondsLabel
			// 
			this.ignoreSecondsLabel.AutoSize = true;
			this.ignoreSecondsLabel.Location = new System.Drawing.Point(8, 70);
			this.ignoreSecondsLabel.Name = "ignoreSecondsLabel";
			this.ignoreSecondsLabel.Text = "更新日時の許容誤差 (秒):";
			// 
			// ignoreSecondsNumericUpDown
			// 
			this.ignoreSecondsNumericUpDown.Location = new System.Drawing.Point(220, 66);
			this.ignoreSecondsNumericUpDown.Maximum = int.MaxValue;
			this.ignoreSecondsNumericUpDown.Name = "ignoreSecondsNumericUpDown";
			this.ignoreSecondsNumericUpDown.Size = new System.Drawing.Size(100, 19);
			this.ignoreSecondsNumericUpDown.TabIndex = 2;
			// 
			// deletedSuffixLabel
			// 
			this.deletedSuffixLabel.AutoSize = true;
			this.deletedSuffixLabel.Location = new System.Drawing.Point(8, 98);
			this.deletedSuffixLabel.Name = "deletedSuffixLabel";
			this.deletedSuffixLabel.Text = "削除済みフォルダの接尾辞:";
			// 
			// deletedSuffixTextBox
			// 
			this.deletedSuffixTextBox.Location = new System.Drawing.Point(220, 94);
			this.deletedSuffixTextBox.Name = "deletedSuffixTextBox";
			this.deletedSuffixTextBox.Size = new System.Drawing.Size(100, 19);
			this.deletedSuffixTextBox.TabIndex = 3;
			// 
			// fullScanIntervalLabel
			// 
			this.fullScanIntervalLabel.AutoSize = true;
			this.fullScanIntervalLabel.Location = new System.Drawing.Point(8, 126);
			this.fullScanIntervalLabel.Name = "fullScanIntervalLabel";
			this.fullScanIntervalLabel.Text = "フルスキャンの間隔 (分):";
			// 
			// fullScanIntervalNumericUpDown
			// 
			this.fullScanIntervalNumericUpDown.Location = new System.Drawing.Point(220, 122);
			this.fullScanIntervalNumericUpDown.Maximum = int.MaxValue;
			this.fullScanIntervalNumericUpDown.Name = "fullScanIntervalNumericUpDown";
			this.fullScanIntervalNumericUpDown.Size = new System.Drawing.Size(100, 19);
			this.fullScanIntervalNumericUpDown.TabIndex = 4;
			// 
			// purgeDaysLabel
			// 
			this.purgeDaysLabel.AutoSize = true;
			this.purgeDaysLabel.Location = new System.Drawing.Point(8, 154);
			this.purgeDaysLabel.Name = "purgeDaysLabel";
			this.purgeDaysLabel.Text = "削除済みの保存日数 (0 で即削除):";
			// 
			// purgeDaysNumericUpDown
			// 
			this.purgeDaysNumericUpDown.Location = new System.Drawing.Point(220, 150);
			this.purgeDaysNumericUpDown.Maximum = int.MaxValue;
			this.purgeDaysNumericUpDown.Name = "purgeDaysNumericUpDown";
			this.purgeDaysNumericUpDown.Size = new System.Drawing.Size(100, 19);
			this.purgeDaysNumericUpDown.TabIndex = 5;
			// 
			// logMaxLinesLabel
			// 
			this.logMaxLinesLabel.AutoSize = true;
			this.logMaxLinesLabel.Location = new System.Drawing.Point(8, 182);
			this.logMaxLinesLabel.Name = "logMaxLinesLabel";
			this.logMaxLinesLabel.Text = "ログの最大行数:";
			// 
			// logMaxLinesNumericUpDown
			// 
			this.logMaxLinesNumericUpDown.Location = new System.Drawing.Point(220, 178);
			this.logMaxLinesNumericUpDown.Maximum = int.MaxValue;
			this.logMaxLinesNumericUpDown.Name = "logMaxLinesNumericUpDown";
			this.logMaxLinesNumericUpDown.Size = new System.Drawing.Size(100, 19);
			this.logMaxLinesNumericUpDown.TabIndex = 6;
			// 
			// processPriorityLabel
			// 
			this.processPriorityLabel.AutoSize = true;
			this.processPriorityLabel.Location = new System.Drawing.Point(8, 210);
			this.processPriorityLabel.Name = "processPriorityLabel";
			this.processPriorityLabel.Text = "プロセスの優先度:";
			// 
			// processPriorityComboBox
			// 
			this.processPriorityComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.processPriorityComboBox.Items.AddRange(new object[] {
            "リアルタイム",
            "高",
            "通常以上",
            "通常",
            "通常以下",
            "低"});
			this.processPriorityComboBox.Location = new System.Drawing.Point(220, 206);
			this.processPriorityComboBox.Name = "processPriorityComboBox";
			this.processPriorityComboBox.Size = new System.Drawing.Size(100, 20);
			this.processPriorityComboBox.TabIndex = 7;
			// 
			// startupDelayLabel
			// 
			this.startupDelayLabel.AutoSize = true;
			this.startupDelayLabel.Location = new System.Drawing.Point(8, 238);
			this.startupDelayLabel.Name = "startupDelayLabel";
			this.startupDelayLabel.Text = "開始遅延 (秒):";
			// 
			// startupDelayNumericUpDown
			// 
			this.startupDelayNumericUpDown.Location = new System.Drawing.Point(220, 234);
			this.startupDelayNumericUpDown.Maximum = int.MaxValue;
			this.startupDelayNumericUpDown.Name = "startupDelayNumericUpDown";
			this.startupDelayNumericUpDown.Size = new System.Drawing.Size(100, 19);
			this.startupDelayNumericUpDown.TabIndex = 8;
			// 
			// statusMonitorShowInTaskbarCheckBox
			// 
			this.statusMonitorShowInTaskbarCheckBox.AutoSize = true;
			this.statusMonitorShowInTaskbarCheckBox.Location = new System.Drawing.Point(10, 264);
			this.statusMonitorShowInTaskbarCheckBox.Name = "statusMonitorShowInTaskbarCheckBox";
			this.statusMonitorShowInTaskbarCheckBox.TabIndex = 9;
			this.statusMonitorShowInTaskbarCheckBox.Text = "ステータスモニタをタスクバーに表示する";
			// 
			// statusMonitorShowZOrderLabel
			// 
			this.statusMonitorShowZOrderLabel.AutoSize = true;
			this.statusMonitorShowZOrderLabel.Location = new System.Drawing.Point(8, 294);
			this.statusMonitorShowZOrderLabel.Name = "statusMonitorShowZOrderLabel";
			this.statusMonitorShowZOrderLabel.Text = "ステータスモニタの重なり順:";
			// 
			// statusMonitorShowZOrderComboBox
			// 
			this.statusMonitorShowZOrderComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.statusMonitorShowZOrderComboBox.Items.AddRange(new object[] {
            "常に最背面",
            "通常",
            "常に最前面"});
			this.statusMonitorShowZOrderComboBox.Location = new System.Drawing.Point(220, 290);
			this.statusMonitorShowZOrderComboBox.Name = "statusMonitorShowZOrderComboBox";
			this.statusMonitorShowZOrderComboBox.Size = new System.Drawing.Size(100, 20);
			this.statusMonitorShowZOrderComboBox.TabIndex = 10;
			// 
			// statusMonitorOnStartupCheckBox
			// 
			this.statusMonitorOnStartupCheckBox.AutoSize = true;
			this.statusMonitorOnStartupCheckBox.Location = new System.Drawing.Point(10, 320);
			this.statusMonitorOnStartupCheckBox.Name = "statusMonitorOnStartupCheckBox";
			this.statusMonitorOnStartupCheckBox.TabIndex = 11;
			this.statusMonitorOnStartupCheckBox.Text = "起動時にステータスモニタを表示する";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(436, 436);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(517, 436);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "キャンセル";
			// 
			// ConfigForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(600, 468);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "設定 - ばくあぷ";
			this.tabControl1.ResumeLayout(false);
			this.itemsTabPage.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.itemGroupBox.ResumeLayout(false);
			this.itemGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
