/*
 * Runs the backup program end to end against temporary folders and checks the results on disk and
 * in the database. Each test builds a RunningProgram, prepares files in the target or backup
 * folders, and calls Start, which waits for the first scan. It then changes the target and polls
 * with WaitFor until the backup side matches. The cases cover mirroring with time and attributes,
 * a rename handled as a move, deletion into the deleted folder under a numbered name, outright
 * removal when PurgeDays is 0, the startup full scan, and the purge of old deleted entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using prirolor;
using Xunit;

namespace bk.Tests
{
	public class BackupJobTests
	{
		[Fact]
		public void MirrorCopiesNewFilesAndFoldersWithTimeAndAttributes()
		{
			// Mono の監視は新しいフォルダを知らせた後で見始めるので、sub は起動前に作る
			using (var p = new RunningProgram())
			{
				Directory.CreateDirectory(Path.Combine(p.Target, "sub"));
				p.Start();
				var time = new DateTime(2020, 1, 2, 3, 4, 5);
				string source = p.Write(Path.Combine("sub", "a.txt"), "hello");
				File.SetLastWriteTime(source, time);
				File.SetAttributes(source, FileAttributes.ReadOnly);

				string backup = Path.Combine(p.Backup, "sub", "a.txt");
				// All three conditions are polled together, so the content check below runs only
				// after the copy carries both the time and the read-only attribute.
				RunningProgram.WaitFor(() => File.Exists(backup) && File.GetLastWriteTime(backup) == time && File.GetAttributes(backup) == FileAttributes.ReadOnly, "a.txt のバックアップ");
				Assert.Equal("hello", File.ReadAllText(backup));
			}
		}

		[Fact]
		public void RenameMovesTheBackupInsteadOfCopying()
		{
			using (var p = new RunningProgram())
			{
				p.Write(Path.Combine("dir", "in.txt"), "in dir");
				p.Start();
				RunningProgram.WaitFor(() => File.Exists(Path.Combine(p.Backup, "dir", "in.txt")), "最初のバックアップ");

				// Renames the folder in the target. The backup folder is expected to move to the
				// new name rather than be copied, with nothing sent to the deleted folder.
				Directory.Move(Path.Combine(p.Target, "dir"), Path.Combine(p.Target, "dir2"));

				RunningProgram.WaitFor(() => File.Exists(Path.Combine(p.Backup, "dir2", "in.txt")), "リネーム");
				Assert.False(Directory.Exists(Path.Combine(p.Backup, "dir")));
				Assert.Empty(Directory.GetFileSystemEntries(p.Deleted)); // 削除扱いではない
			}
		}

		[Fact]
		public void DeleteMovesToDeletedFolderWithNumberAndRecordsIt()
		{
			using (var p = new RunningProgram())
			{
				p.Write("gone.txt", "new");
				// A file named gone.txt already sits in the deleted folder, so the move has to
				// pick another name. The expected name is gone.txt.0, and the earlier file must
				// stay untouched.
				Directory.CreateDirectory(p.Deleted);
				File.WriteAllText(Path.Combine(p.Deleted, "gone.txt"), "deleted before");
				p.Start();
				RunningProgram.WaitFor(() => File.Exists(Path.Combine(p.Backup, "gone.txt")), "バックアップ");

				File.Delete(Path.Combine(p.Target, "gone.txt"));

				string moved = Path.Combine(p.Deleted, "gone.txt.0");
				RunningProgram.WaitFor(() => File.Exists(moved), "既削除フォルダへの移動");
				Assert.False(File.Exists(Path.Combine(p.Backup, "gone.txt")));
				Assert.Equal("new", File.ReadAllText(moved));
				Assert.Equal("deleted before", File.ReadAllText(Path.Combine(p.Deleted, "gone.txt")));
				// Each row is read as the lowercased key, then " <- ", then the original relative
				// path.
				Assert.Contains("gone.txt.0 <- gone.txt", DeletedRows(p));
			}
		}

		[Fact]
		public void DeleteWithPurgeDaysZeroRemovesOutright()
		{
			using (var p = new RunningProgram())
			{
				// With PurgeDays at 0, the deletion is expected to remove the backup directly,
				// with no deleted folder and no row.
				p.Config.PurgeDays = 0;
				p.Write("gone.txt", "x");
				p.Start();
				string backup = Path.Combine(p.Backup, "gone.txt");
				RunningProgram.WaitFor(() => File.Exists(backup), "バックアップ");

				File.Delete(Path.Combine(p.Target, "gone.txt"));

				RunningProgram.WaitFor(() => !File.Exists(backup), "削除");
				Assert.False(Directory.Exists(p.Deleted));
				Assert.Empty(DeletedRows(p));
			}
		}

		[Fact]
		public void FullScanMovesOrphansAndCopiesNewerSources()
		{
			using (var p = new RunningProgram())
			{
				// The backup is seeded before startup: orphan.txt has no source, and changed.txt
				// is backdated one day so that its source counts as newer. skip.tmp is expected to
				// be left out by the default item patterns.
				Directory.CreateDirectory(p.Backup);
				File.WriteAllText(Path.Combine(p.Backup, "orphan.txt"), "no source");
				File.WriteAllText(Path.Combine(p.Backup, "changed.txt"), "old");
				File.SetLastWriteTime(Path.Combine(p.Backup, "changed.txt"), DateTime.Now.AddDays(-1));
				p.Write("changed.txt", "newer content");
				p.Write("fresh.txt", "fresh");
				p.Write("skip.tmp", "excluded");

				p.Start();

				RunningProgram.WaitFor(() => File.Exists(Path.Combine(p.Deleted, "orphan.txt")), "元の無いバックアップの移動");
				RunningProgram.WaitFor(() => File.Exists(Path.Combine(p.Backup, "fresh.txt")), "新しいファイルのコピー");
				RunningProgram.WaitFor(() => File.ReadAllText(Path.Combine(p.Backup, "changed.txt")) == "newer content", "更新されたファイルのコピー");
				Assert.False(File.Exists(Path.Combine(p.Backup, "orphan.txt")));
				Assert.False(File.Exists(Path.Combine(p.Backup, "skip.tmp")));
			}
		}

		[Fact]
		public void PurgeRemovesOldDeletedEntriesWhateverTheirCase()
		{
			using (var p = new RunningProgram().Start())
			{
				// One day past the PurgeDays limit, so entries stamped with this time qualify for
				// purging.
				var old = DateTime.Now.AddDays(-p.Config.PurgeDays - 1);
				File.WriteAllText(Path.Combine(p.Deleted, "Report.TXT"), "old");
				Directory.CreateDirectory(Path.Combine(p.Deleted, "Old Folder"));
				File.WriteAllText(Path.Combine(p.Deleted, "Recent.txt"), "recent");
				// The rows are added with mixed-case names. The expected result below shows that
				// each key is stored lowercased, with "Recent.txt" stored as "recent.txt".
				p.Form.DbClient.AddDeleted(p.Name, "Report.TXT", old, "Report.TXT");
				p.Form.DbClient.AddDeleted(p.Name, "Old Folder", old, "Old Folder");
				p.Form.DbClient.AddDeleted(p.Name, "Recent.txt", DateTime.Now, "Recent.txt");

				// Calls the private ManageGarbageDB on the single observer through reflection, so
				// the purge runs at once.
				typeof(DirectoryObserver).GetMethod("ManageGarbageDB", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p.Observer, null);

				Assert.Equal(new[] { Path.Combine(p.Deleted, "Recent.txt") }, Directory.GetFileSystemEntries(p.Deleted));
				Assert.Equal(new[] { "recent.txt <- Recent.txt" }, DeletedRows(p));
			}
		}

		/// <summary>
		/// Collects every deleted row for this item as "key &lt;- original path", in the order
		/// ScanDeleted reports them.
		/// </summary>
		private static List<string> DeletedRows(RunningProgram p)
		{
			var rows = new List<string>();
			p.Form.DbClient.ScanDeleted(p.Name, (relativePathLc, originalPath, deleteTime) => rows.Add(relativePathLc + " <- " + originalPath));
			return rows;
		}
	}
}
