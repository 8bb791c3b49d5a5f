/*
 * Drives the forms through their controls. ConfigForm edits run on a separate STA thread, and the
 * result must be a changed copy that leaves the given Config as it was. The status monitor must
 * list the observer, appear topmost and show new log lines. Opening the backup folder must pass
 * BackupRoot to xdg-open, which is replaced here by a script placed first on PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using prirolor;
using Xunit;

namespace bk.Tests
{
	public class FormTests
	{
		[Fact]
		public void ConfigFormReturnsTheEditedCopy()
		{
			var given = new Config();
			Config result = null;
			DialogResult dialogResult = DialogResult.None;

			RunOnSta(() =>
			{
				using (var form = new ConfigForm(given))
				{
					form.Show();
					Find<Button>(form, "addButton").PerformClick();
					Find<TextBox>(form, "targetDirTextBox").Text = "/srv/target";
					Find<TextBox>(form, "itemBackupDirTextBox").Text = "/srv/backup";
					Find<NumericUpDown>(form, "backupDelayNumericUpDown").Value = 12;
					Find<Button>(form, "okButton").PerformClick();
					dialogResult = form.DialogResult;
					result = form.Config;
				}
			});

			Assert.Equal(DialogResult.OK, dialogResult);
			Item item = Assert.Single(result.Items);
			Assert.Equal("/srv/target", item.TargetDir);
			Assert.Equal("/srv/backup", item.BackupDir);
			Assert.Equal(12, result.BackupDelay);
			// The given Config keeps no items and its default BackupDelay of 7, which shows that
			// the form worked on a copy.
			Assert.Empty(given.Items);
			Assert.Equal(7, given.BackupDelay);
		}

		[Fact]
		public void StatusMonitorListsObserversAndNewLogLines()
		{
			using (var p = new RunningProgram())
			{
				p.Start();
				p.Form.Config.StatusMonitorShowZOrder = 2; // 最前面: 起動後の設定変更も表示時に効く
				p.Click("ステータスモニタの表示LToolStripMenuItem");
				// Reads OwnedForms on the UI thread through Invoke. Single fails unless exactly
				// one status monitor is open.
				var monitor = p.OnUiThread(() => p.Form.OwnedForms.OfType<StatusMonitorForm>().Single());
				var observers = Find<ListView>(monitor, "observerListView");
				var log = Find<ListView>(monitor, "logListView");

				// The third column holds the observer's state text.
				RunningProgram.WaitFor(() => p.OnUiThread(() => observers.Items.Count == 1 && observers.Items[0].SubItems[2].Text == "監視中"), "監視の一覧");
				Assert.Equal(p.Name, p.OnUiThread(() => observers.Items[0].Text));
				Assert.True(p.OnUiThread(() => monitor.TopMost));

				p.Form.Logger.Information("ステータスモニタのテスト");
				RunningProgram.WaitFor(() => p.OnUiThread(() => log.Items.Cast<ListViewItem>().Any(i => i.SubItems[2].Text == "ステータスモニタのテスト")), "新しいログ");
			}
		}

		[Fact]
		public void OpenBackupFolderHandsTheFolderToXdgOpen()
		{
			using (var p = new RunningProgram().Start())
			{
				string bin = Path.Combine(p.Root, "bin");
				string record = Path.Combine(p.Root, "xdg-open.txt");
				Directory.CreateDirectory(bin);
				// The script appends its arguments and a newline to the record file. The wait
				// below therefore expects exactly BackupRoot followed by "\n".
				File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> '" + record + "'\n");
				Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
				string path = Environment.GetEnvironmentVariable("PATH");
				Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
				try
				{
					p.Click("バックアップ先を開くBToolStripMenuItem");
					RunningProgram.WaitFor(() => File.Exists(record) && File.ReadAllText(record) == p.BackupRoot + "\n", "xdg-open に渡したバックアップ先");
				}
				finally
				{
					// Restores PATH even if the wait fails, because the variable belongs to the
					// whole process.
					Environment.SetEnvironmentVariable("PATH", path);
				}
			}
		}

		/// <summary>
		/// Searches the control tree recursively. Single throws unless exactly one control has the
		/// name.
		/// </summary>
		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Runs the action on a new STA thread and waits for it. Any exception is caught there and
		/// thrown again on the caller's thread, so the test fails.
		/// </summary>
		private static void RunOnSta(Action action)
		{
			Exception error = null;
			var thread = new Thread(() =>
			{
				try { action(); }
				catch (Exception ex) { error = ex; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				throw error;
		}
	}
}
