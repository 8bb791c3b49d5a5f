/*
 * Keeps a backup directory in step with a watched source directory. File system events and
 * periodic full scans each turn a change into a queued work item, which later copies, creates,
 * renames or moves entries in the backup after a delay. Periodic works on the owner's shared
 * management thread check the directories, switch the observer between suspended and resumed, tune
 * the worker thread priority and purge old entries recorded in the deleted-entries database.
 * Resuming creates a FileSystemWatcher and starts a full scan on a separate scan thread;
 * suspending disposes the watcher and clears both queues. Each work checks the file system again
 * when it runs, since entries may change during the delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Toolkit;
using Toolkit.IO;
using Toolkit.Threading;
using Utility = Toolkit.IO.Utility;

namespace prirolor
{
    /// <summary>
    /// ディレクトリを監視し変更があった場合自動的にバックアップします。
    /// </summary>
    public class DirectoryObserver : IDisposable
    {
        #region privates

        /// <summary>
        /// Coordinating object that supplies the configuration, logger, database client and shared
        /// management thread; it is assigned once in the constructor.
        /// </summary>
        private DummyForm owner;
        /// <summary>
        /// Private clone of the backup settings; ResetItem swaps in another clone, and TargetDir,
        /// BackupDir and the pattern checks read it again on every access.
        /// </summary>
        private Item item;
        /// <summary>
        /// Runs the delayed update, rename and delete works; it is cleared at each scan start and
        /// on suspend.
        /// </summary>
        private WorkerThread workerThread = new WorkerThread();
        /// <summary>
        /// Runs only the full scan, so a long walk of the tree does not hold up the file works
        /// queued on workerThread.
        /// </summary>
        private WorkerThread scanThread = new WorkerThread();
        /// <summary>
        /// Exists only while resumed: Suspend disposes it and sets it to null, and Resume creates a
        /// new one.
        /// </summary>
        private FileSystemWatcher watcher;
        private bool scanning;
        /// <summary>
        /// Set first in Dispose; scan loops, directory listing, the garbage pass and every work
        /// item check it and stop by throwing ObjectDisposedException or returning.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Error code from the previous ManageDirectory run (0 none, 1 backup directory, 2 deleted
        /// directory, 3 missing source). A warning is logged only when the new code differs, so a
        /// lasting failure is reported once rather than every five seconds.
        /// </summary>
        private int manageDirectoryLastError;
        /// <summary>
        /// Static, so GetNumberedName lookups are serialized across every observer in the process.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Shared source of the random jitter added to delayed and periodic schedule times.
        /// </summary>
        private static Random rand = new Random();

        #endregion

        /// <summary>
        /// ディレクトリバックアップを行うインスタンスを作成します。
        /// </summary>
        /// <param name="item">バックアップ情報</param>
        /// <param name="owner">取り纏めオブジェクト</param>
        public DirectoryObserver(Item item, DummyForm owner)
        {
            this.owner = owner;
            // Cloned so that later changes the caller makes to the passed item do not reach this
            // observer.
            this.item = item.Clone();

            // イベント購読
            workerThread.UnhandledException += workerThread_UnhandledException;
            // Exceptions that escape a work on either thread go to the same logging handler.
            scanThread.UnhandledException += workerThread_UnhandledException;

            // ディレクトリ管理とすべてのディレクトリ監視を開始
            owner.ManageThread.Add(new ManageDirectoryWork(this));

            // 定期作業を登録
            owner.ManageThread.Add(new ManageThreadPriorityWork(this), DateTime.Now.AddSeconds(10));
            // Priority tuning first runs after 10 seconds and the garbage pass after 30 minutes,
            // and each then reschedules itself at its own interval. The directory check added just
            // above has no start time. Because the observer starts suspended, the first check that
            // finds no error calls Resume, which creates the watcher and the first scan.
            owner.ManageThread.Add(new ManageGarbageDBWork(this), DateTime.Now.AddMinutes(30));
        }

        /// <summary>
        /// 指定されたパスがバックアップ対象のパターンに一致するかどうかを判定します。
        /// </summary>
        private bool IsMatchPatterns(string target)
        {
            // Event handlers, both scans and UpdateFile all check paths here, so patterns changed
            // through ResetItem affect every later check.
            return item.IsMatchPatterns(target);
        }

        /// <summary>
        /// 監視を停止しアンマネージドオブジェクトを破棄します。
        /// </summary>
        public void Dispose()
        {
            // Set before anything else so that work already running on the threads sees it and
            // stops at its next check.
            disposed = true;
            // Periodic works compare by reference only, so they are removed with a predicate that
            // selects those whose Owner is this observer. Works of other observers on the shared
            // management thread stay.
            owner.ManageThread.RemoveAll(delegate(IWorkerThreadWork work)
            {
                PeriodicalWorkBase periodicalWork = work as PeriodicalWorkBase;
                return periodicalWork != null && object.ReferenceEquals(periodicalWork.Owner, this);
            });
            // Stops the watcher and clears both queues only if the observer is currently resumed;
            // a suspended observer has no watcher to dispose.
            Suspend();
            scanThread.Dispose();
            workerThread.Dispose();
        }

        private void workerThread_UnhandledException(object sender, Toolkit.Threading.UnhandledExceptionEventArgs e)
        {
            // Exceptions escaping a work item are only logged here.
            owner.Logger.Warning(e.Exception);
        }

        /// <summary>
        /// バックアップ対象ディレクトリが同じ場合、バックアップ情報を置き換えます。
        /// </summary>
        /// <param name="newItem">新しいバックアップ情報</param>
        public void ResetItem(Item newItem)
        {
            // When the directories differ, the new item is ignored with no error and no effect.
            if (item.DirectoryEquals(newItem))
            {
                // Cloned again so the caller keeps no reference into the observer's settings.
                item = newItem.Clone();
            }
        }

        /// <summary>
        /// バックアップ情報を取得します。
        /// </summary>
        public Item Item
        {
            get { return item; }
        }

        /// <summary>
        /// 作業スレッドを取得します。
        /// </summary>
        public WorkerThread WorkerThread
        {
            get { return workerThread; }
        }

        //--------------------------

        /// <summary>
        /// 差異のあるエントリをすべて抽出しバックアップを行います。
        /// </summary>
        public void ScanAllEntries()
        {
            // Pending file works are dropped because the scan derives them again from the current
            // file system state. The scan queue is cleared so that only one ScanEntriesWork stays
            // scheduled.
            workerThread.Clear();
            scanThread.Clear();
            // ScanEntriesWork is periodic: after this run it keeps rescheduling itself on
            // scanThread every FullScanInterval minutes.
            scanThread.Add(new ScanEntriesWork(this));
        }

        /// <summary>
        /// Runs on scanThread. It clears the queued file works, scans for deleted entries and then
        /// for new or changed ones; both scans queue delayed works rather than copying directly.
        /// </summary>
        private void ScanEntries()
        {
            bool success = false;

            try
            {
                // Cleared again on every periodic run, not only in ScanAllEntries, so works that
                // events queued before the scan are replaced by what the scan finds.
                workerThread.Clear();

                SetScanning(true);
                owner.Logger.Information(item.SaveDirectoryName + ": スキャン開始");

                ScanDeletedEntries();
                ScanUpdateEntries();

                // Reached only when both scans finish. Disposal during a scan throws
                // ObjectDisposedException, which skips this line, so that case also logs the
                // abnormal-end warning.
                success = true;
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                owner.Logger.Warning(ex);
            }
            finally
            {
                // Reset in finally so ScanningChanged always reports the end, whether the scan
                // completed, failed or was stopped by disposal.
                SetScanning(false);
                if (success)
                {
                    owner.Logger.Information(item.SaveDirectoryName + ": スキャン完了");
                }
                else
                {
                    owner.Logger.Warning(item.SaveDirectoryName + ": スキャン異常終了");
                }
            }
        }

        /// <summary>
        /// ディレクトリ監視がスキャン中かどうかを取得します。
        /// </summary>
        public bool Scanning
        {
            get { return scanning; }
        }

        /// <summary>
        /// Scanning プロパティの値が変化した時に発生するイベント
        /// </summary>
        public event EventHandler ScanningChanged;

        /// <summary>
        /// Raises ScanningChanged only on an actual change, and on the calling thread, which is
        /// scanThread during a scan.
        /// </summary>
        private void SetScanning(bool b)
        {
            if (scanning != b)
            {
                scanning = b;
                // Copied to a local so a handler removed between the null check and the call
                // cannot cause a null invocation.
                var ev = ScanningChanged;
                if (ev != null)
                {
                    ev(this, EventArgs.Empty);
                }
            }
        }

        //--------------------------

        /// <summary>
        /// バックアップ先ディレクトリにあるのすべてのファイルとディレクトリについて、
        /// バックアップ対象ディレクトリに存在するかを確認し、存在しないものは
        /// 既削除ディレクトリへ移動し終了します。
        /// </summary>
        private void ScanDeletedEntries()
        {
            // This walk covers the backup side; srcPath is the source directory each backup entry
            // is mapped back to.
            var targetDir = BackupDir;
            var srcPath = TargetDir;
            var entries = GetFileSystemEntriesForScans(targetDir);

            // The listing puts each directory before its contents, and reversing it puts children
            // first. The delete works for a directory's entries are therefore queued before the
            // directory's own work. Example: [a, a\x.txt] becomes [a\x.txt, a].
            Array.Reverse(entries);

            foreach (var targetEntry in entries)
            {
                try
                {
                    // Checked for every entry so disposal stops a large scan quickly; the catch
                    // below rethrows it to end the whole scan.
                    if (disposed) throw new ObjectDisposedException(GetType().ToString());

                    string relativePath = Utility.GetRelativeSubPath(targetEntry, targetDir);
                    string srcEntry = System.IO.Path.Combine(srcPath, relativePath);

                    // The entry may have been removed since the listing, either by earlier works
                    // or from outside.
                    if (FileSystemEntries.Exists(targetEntry))
                    {
                        if (IsMatchPatterns(srcEntry))
                        {
                            // The source root must exist, so a missing or unavailable source
                            // directory does not queue deletion of the whole backup.
                            if (!FileSystemEntries.Exists(srcEntry) && Directory.Exists(srcPath))
                            {
                                // CreateDeleteWork picks a file or directory work from the backup
                                // entry. It returns null if that entry has vanished, and
                                // AddWorkDelayed ignores null.
                                AddWorkDelayed(CreateDeleteWork(relativePath));
                            }
                        }
                        else
                        {
                            // Backup entries that no longer match the patterns are removed if they
                            // are files or empty directories. Non-empty directories are kept,
                            // since they may still hold children that match.
                            if (File.Exists(targetEntry) || Utility.IsDirectoryEmpty(targetEntry))
                            {
                                AddWorkDelayed(CreateDeleteWork(relativePath));
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    throw; // 終了
                }
                catch (Exception ex)
                {
                    // A failing entry is logged and skipped, and the loop continues with the rest.
                    owner.Logger.Warning("スキャン時エラー: " + targetEntry, ex);
                }
            }
        }

        /// <summary>
        /// ディレクトリのファイルシステムを走査し条件を満たすものについて、
        /// バックアップが最新かどうかを確認し差異があるものは更新を行い終了します。
        /// </summary>
        private void ScanUpdateEntries()
        {
            // Walks the source side and maps each entry onto the backup directory.
            var srcPath = TargetDir;
            var targetDir = BackupDir;
            var entries = GetFileSystemEntriesForScans(srcPath);

            foreach (var srcEntry in entries)
            {
                try
                {
                    if (disposed) throw new ObjectDisposedException(GetType().ToString());

                    if (!IsMatchPatterns(srcEntry)) continue;
                    // An entry that was listed but can no longer be reached is skipped here, not
                    // treated as deleted; deletions are left to ScanDeletedEntries.
                    if (!FileSystemEntries.Exists(srcEntry)) continue; // アクセスできないエントリ

                    string relativePath = Utility.GetRelativeSubPath(srcEntry, srcPath);
                    string targetEntry = System.IO.Path.Combine(targetDir, relativePath);

                    // Nothing is done when the backup entry is already a directory, since a
                    // directory has no content to compare.
                    if (!Directory.Exists(targetEntry))
                    {
                        if (File.Exists(targetEntry))
                        {
                            FileInfo fi = new FileInfo(srcEntry);
                            // Scan comparisons allow write times to differ by up to IgnoreSeconds,
                            // while event handling needs an exact match.
                            if (!IsNeedUpdate(fi, targetEntry, true))
                            {
                                continue;
                            }
                        }
                        else if (!Directory.Exists(targetDir))
                        {
                            // Nothing is queued when the entry has no backup and the backup root
                            // is missing as well; ManageDirectory creates the root on its next
                            // run.
                            continue;
                        }

                        // Reached for an entry with no backup, or for a file that differs from its
                        // backup. CreateUpdateWork picks the kind of work from what the source
                        // entry is now.
                        AddWorkDelayed(CreateUpdateWork(relativePath));
                    }
                }
                catch (ObjectDisposedException)
                {
                    throw; // 終了
                }
                catch (Exception ex)
                {
                    owner.Logger.Warning("スキャン時エラー: " + srcEntry, ex);
                }
            }
        }

        /// <summary>
        /// Returns every file and directory under path, recursively, without path itself. The
        /// result is empty when path does not exist.
        /// </summary>
        private string[] GetFileSystemEntriesForScans(string path)
        {
            List<string> entries = new List<string>();

            InnerGetFileSystemEntries(path, entries);

            return entries.ToArray();
        }

        /// <summary>
        /// Builds a pre-order listing: the files of a directory first, then each subdirectory
        /// followed at once by its own contents.
        /// </summary>
        private void InnerGetFileSystemEntries(string path, List<string> result)
        {
            // Checked once per directory so disposal stops the recursion; the exception goes out
            // through the scan.
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            // Pauses 30 ms for each directory visited to limit load, so a tree with 1,000
            // directories adds about 30 seconds to each listing.
            Thread.Sleep(30);

            if (Directory.Exists(path))
            {
                try
                {
                    // Files and subdirectories are listed separately, and a failure in one is
                    // logged while the other still runs. An unreadable folder therefore gives a
                    // partial result instead of stopping the scan.
                    result.AddRange(Directory.GetFiles(path));
                }
                catch (Exception ex)
                {
                    owner.Logger.Warning("スキャン時エラー: " + path, ex);
                }

                // Stays empty if GetDirectories throws, and the loop below then does nothing.
                string[] directories = new string[0];

                try
                {
                    directories = Directory.GetDirectories(path);
                }
                catch (Exception ex)
                {
                    owner.Logger.Warning("スキャン時エラー: " + path, ex);
                }

                foreach (var subPath in directories)
                {
                    result.Add(subPath);
                    InnerGetFileSystemEntries(subPath, result);
                }
            }
        }

        //--------------------------
        #region FileSystemWatcher event handlers

        /// <summary>
        /// 監視しているディレクトリでファイルまたはディレクトリが作成された
        /// 時に発生する処理を定義します。
        /// </summary>
        /// <param name="sender">イベント発生源</param>
        /// <param name="e">イベント引数</param>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            // Runs on the watcher's event thread and only queues a delayed work; the copy itself
            // happens later on workerThread.
            try
            {
                var path = Utility.GetCorrectPath(e.FullPath);

                if (!IsMatchPatterns(path)) return;

                var rpath = Utility.GetRelativeSubPath(path, TargetDir);

                // CreateUpdateWork returns null if the entry has gone again by now, and then
                // nothing is queued.
                AddWorkDelayed(CreateUpdateWork(rpath));
            }
            catch (ObjectDisposedException)
            {
                // Rethrown so that disposal is not logged as a failure. Any other error is logged
                // and the event dropped, and the next full scan reconciles the backup.
                throw; // dispose includes work thread disposing
            }
            catch (Exception ex)
            {
                owner.Logger.Warning("更新失敗: " + e.FullPath, ex);
            }
        }

        /// <summary>
        /// 監視しているディレクトリでファイルまたはディレクトリが削除された
        /// 時に発生する処理を定義します。
        /// </summary>
        /// <param name="sender">イベント発生源</param>
        /// <param name="e">イベント引数</param>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                var path = Utility.GetCorrectPath(e.FullPath);

                if (!IsMatchPatterns(path)) return;

                var rpath = Utility.GetRelativeSubPath(path, TargetDir);
                // Decided by the backup side, since the source entry no longer exists; nothing is
                // queued if no backup was ever made.
                AddWorkDelayed(CreateDeleteWork(rpath));
            }
            catch (ObjectDisposedException)
            {
                throw; // dispose includes work thread disposing
            }
            catch (Exception ex)
            {
                owner.Logger.Warning("削除失敗: " + e.FullPath, ex);
            }
        }

        /// <summary>
        /// 監視しているディレクトリでファイルまたはディレクトリが移動された
        /// 時に発生する処理を定義します。
        /// </summary>
        /// <param name="sender">イベント発生源</param>
        /// <param name="e">イベント引数</param>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                var newPath = Utility.GetCorrectPath(e.FullPath);
                var oldPath = Utility.GetCorrectPath(e.OldFullPath);

                var newRelativePath = Utility.GetRelativeSubPath(newPath, TargetDir);
                var oldRelativePath = Utility.GetRelativeSubPath(oldPath, TargetDir);

                var newMatched = IsMatchPatterns(newPath);
                var oldMatched = IsMatchPatterns(oldPath);

                // Four cases. If both names match, the backup is renamed in place. If only the new
                // name matches, the entry is backed up as new and any old backup is deleted. If
                // only the old name matches, its backup is deleted. If neither matches, nothing
                // happens.
                if (newMatched)
                {
                    if (oldMatched)
                    {
                        // CreateRenameWork picks file or directory from the new source entry and
                        // returns null if that entry has gone again.
                        AddWorkDelayed(CreateRenameWork(newRelativePath, oldRelativePath));
                    }
                    else
                    {
                        AddWorkDelayed(CreateUpdateWork(newRelativePath));

                        // The old backup is checked here, then again in CreateDeleteWork, and once
                        // more by the work's CanWork when it runs.
                        string oldEntry = System.IO.Path.Combine(BackupDir, oldRelativePath);
                        if (FileSystemEntries.Exists(oldEntry))
                        {
                            AddWorkDelayed(CreateDeleteWork(oldRelativePath));
                        }
                    }
                }
                else
                {
                    if (oldMatched)
                    {
                        AddWorkDelayed(CreateDeleteWork(oldRelativePath));
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                throw; // dispose includes work thread disposing
            }
            catch (Exception ex)
            {
                owner.Logger.Warning("移動失敗: " + e.FullPath, ex);
            }
        }

        /// <summary>
        /// 監視しているディレクトリでファイルまたはディレクトリが更新された
        /// 時に発生する処理を定義します。
        /// </summary>
        /// <param name="sender">イベント発生源</param>
        /// <param name="e">イベント引数</param>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                var path = Utility.GetCorrectPath(e.FullPath);

                if (!IsMatchPatterns(path)) return;

                var rpath = Utility.GetRelativeSubPath(path, TargetDir);

                // A change on a directory matters only when its backup directory is missing; a
                // changed file is handled through its own event.
                if (Directory.Exists(path))
                {
                    string backup = System.IO.Path.Combine(BackupDir, rpath);
                    if (!Directory.Exists(backup))
                    {
                        AddWorkDelayed(CreateUpdateWork(rpath));
                    }
                }
                else // file
                {
                    FileInfo fi = new FileInfo(path);

                    string backup = System.IO.Path.Combine(BackupDir, rpath);
                    // Events use the exact timestamp comparison, so a changed write time triggers
                    // an update even when the size is equal.
                    if (IsNeedUpdate(fi, backup, false))
                    {
                        AddWorkDelayed(CreateUpdateWork(rpath));
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                throw; // dispose includes work thread disposing
            }
            catch (Exception ex)
            {
                owner.Logger.Warning("更新失敗: " + e.FullPath, ex);
            }
        }

        #endregion

        //--------------------------

        /// <summary>
        /// 作業をすぐに実行されるよう登録します。
        /// </summary>
        private void AddWorkImmediately(IWorkerThreadWork work)
        {
            // Used by the rename methods to queue follow-up updates without the backup delay.
            if (work != null)
            {
                workerThread.Add(work);
            }
        }

        /// <summary>
        /// 作業をバックアップ遅延時間の経過後に実行されるよう登録します。
        /// </summary>
        private void AddWorkDelayed(IWorkerThreadWork work)
        {
            if (work != null)
            {
                // The delay is BackupDelay seconds plus 0 to 999 ms of jitter; with BackupDelay 5,
                // the work is due 5.000 to 5.999 seconds from now.
                workerThread.Add(work, DateTime.Now.AddMilliseconds(owner.Config.BackupDelay * 1000 + rand.Next(1000)));
            }
        }

        /// <summary>
        /// バックアップ対象のエントリの種類に応じた更新作業を作成します。
        /// </summary>
        private IWorkerThreadWork CreateUpdateWork(string relativePath)
        {
            // The kind of work follows what the source entry is when the work is queued; the work
            // checks again with CanWork when it runs.
            string srcEntry = System.IO.Path.Combine(TargetDir, relativePath);

            if (Directory.Exists(srcEntry))
            {
                return new UpdateDirectoryWork(this, relativePath);
            }
            if (File.Exists(srcEntry))
            {
                return new UpdateFileWork(this, relativePath);
            }
            // Null when the source entry is neither a directory nor a file, for example when it
            // was removed again right after the event.
            return null;
        }

        /// <summary>
        /// バックアップ対象のエントリの種類に応じたリネーム作業を作成します。
        /// </summary>
        private IWorkerThreadWork CreateRenameWork(string relativePath, string relativePathOld)
        {
            // Also decided by the new source path, so a file that is renamed and then removed
            // gives null and no work.
            string srcEntry = System.IO.Path.Combine(TargetDir, relativePath);

            if (Directory.Exists(srcEntry))
            {
                return new RenameDirectoryWork(this, relativePath, relativePathOld);
            }
            if (File.Exists(srcEntry))
            {
                return new RenameFileWork(this, relativePath, relativePathOld);
            }
            return null;
        }

        /// <summary>
        /// バックアップ先のエントリの種類に応じた削除作業を作成します。
        /// </summary>
        private IWorkerThreadWork CreateDeleteWork(string relativePath)
        {
            // Decided by the backup side, so a deletion is queued only for something that has been
            // backed up.
            string targetEntry = System.IO.Path.Combine(BackupDir, relativePath);

            if (Directory.Exists(targetEntry))
            {
                return new DeleteDirectoryWork(this, relativePath);
            }
            if (File.Exists(targetEntry))
            {
                return new DeleteFileWork(this, relativePath);
            }
            return null;
        }

        //--------------------------

        /// <summary>
        /// ファイルのバックアップを更新します。
        /// </summary>
        private void UpdateFile(string relativePath)
        {
            string srcEntry = System.IO.Path.Combine(TargetDir, relativePath);
            string targetEntry = System.IO.Path.Combine(BackupDir, relativePath);

            // Checked again when the work runs, because ResetItem may have changed the patterns
            // while the work waited.
            if (!IsMatchPatterns(srcEntry)) return;

            FileInfo fi = new FileInfo(srcEntry);
            // Compared again when the work runs, with exact timestamps, so repeated events for an
            // unchanged file copy nothing.
            if (IsNeedUpdate(fi, targetEntry, false))
            {
                // Parent directories are created first, so a file can be copied before the work
                // for its directory has run.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetEntry));
                // UpdateFileWork catches FileChangedOnCopyException from this call and, while an
                // equal work is still queued, leaves the copy to that work.
                Utility.CopyFileSafeWithAttributes(srcEntry, targetEntry);
            }
        }

        /// <summary>
        /// ディレクトリのバックアップを作成します。
        /// </summary>
        private void UpdateDirectory(string relativePath)
        {
            // Only creates the directory; the files inside are handled by their own works or by
            // scans.
            string targetEntry = System.IO.Path.Combine(BackupDir, relativePath);

            if (!Directory.Exists(targetEntry))
            {
                Directory.CreateDirectory(targetEntry);
            }
        }

        /// <summary>
        /// バックアップ先のファイルをリネームします。
        /// リネームできない場合は更新作業を登録します。
        /// </summary>
        private void RenameFile(string relativePath, string relativePathOld)
        {
            var targetDir = BackupDir;
            var srcPath = TargetDir;
            string newTargetEntry = System.IO.Path.Combine(targetDir, relativePath);
            string oldTargetEntry = System.IO.Path.Combine(targetDir, relativePathOld);
            string newSrcEntry = System.IO.Path.Combine(srcPath, relativePath);
            string oldSrcEntry = System.IO.Path.Combine(srcPath, relativePathOld);

            // If the old backup exists and the new name is free, the backup is moved. If both
            // backups exist, each is refreshed from its own source. If there is no old backup, the
            // new source is backed up from scratch. When neither the old backup nor the new source
            // exists, nothing happens.
            if (File.Exists(oldTargetEntry))
            {
                if (!File.Exists(newTargetEntry))
                {
                    // The new parent is created because the rename may have moved the file into a
                    // folder that has no backup yet.
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newTargetEntry));
                    Utility.MoveFileForce(oldTargetEntry, newTargetEntry);
                }
                else
                {
                    // 新旧どちらもバックアップ済みの場合は存在する方を更新
                    if (File.Exists(newSrcEntry))
                    {
                        // Queued without delay, because the rename work has already waited out the
                        // backup delay.
                        AddWorkImmediately(new UpdateFileWork(this, relativePath));
                    }
                    if (File.Exists(oldSrcEntry))
                    {
                        AddWorkImmediately(new UpdateFileWork(this, relativePathOld));
                    }
                }
            }
            else if (File.Exists(newSrcEntry))
            {
                AddWorkImmediately(new UpdateFileWork(this, relativePath));
            }
        }

        /// <summary>
        /// バックアップ先のディレクトリをリネームします。
        /// リネームできない場合は更新作業を登録します。
        /// </summary>
        private void RenameDirectory(string relativePath, string relativePathOld)
        {
            var targetDir = BackupDir;
            string newTargetEntry = System.IO.Path.Combine(targetDir, relativePath);
            string oldTargetEntry = System.IO.Path.Combine(targetDir, relativePathOld);
            string newSrcEntry = System.IO.Path.Combine(TargetDir, relativePath);
            string oldSrcEntry = System.IO.Path.Combine(TargetDir, relativePathOld);

            // Moved only when the new name is free, since Directory.Move does not merge into an
            // existing directory.
            if (Directory.Exists(oldTargetEntry))
            {
                if (!Directory.Exists(newTargetEntry))
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newTargetEntry));
                    Directory.Move(oldTargetEntry, newTargetEntry);
                }
                else
                {
                    // 新旧どちらもバックアップ済みの場合は存在する方を更新
                    if (Directory.Exists(newSrcEntry))
                    {
                        // Updating a directory only makes sure the directory exists; its contents
                        // are reconciled by events or the next scan.
                        AddWorkImmediately(new UpdateDirectoryWork(this, relativePath));
                    }
                    if (Directory.Exists(oldSrcEntry))
                    {
                        AddWorkImmediately(new UpdateDirectoryWork(this, relativePathOld));
                    }
                }
            }
            else if (Directory.Exists(newSrcEntry))
            {
                AddWorkImmediately(new UpdateDirectoryWork(this, relativePath));
            }
        }

        /// <summary>
        /// バックアップ先のファイルを既削除ディレクトリへ移動します。
        /// </summary>
        private void DeleteFile(string relativePath)
        {
            // Files and directories both go through MoveToDeleted, which checks the kind of entry
            // itself.
            MoveToDeleted(relativePath);
        }

        /// <summary>
        /// バックアップ先のディレクトリを既削除ディレクトリへ移動します。
        /// </summary>
        private void DeleteDirectory(string relativePath)
        {
            MoveToDeleted(relativePath);
        }

        //--------------------------

        /// <summary>
        /// 作成や削除系の作業を行えないように設定します。
        /// </summary>
        private void Suspend()
        {
            // Guarded so that the repeated calls from ManageDirectory every five seconds do
            // nothing while already suspended.
            if (!suspend)
            {
                suspend = true;

                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                watcher = null;

                // Pending scans and works are dropped because they would act on directories that
                // ManageDirectory just found unusable.
                scanThread.Clear();
                workerThread.Clear();

                // Raised on the calling thread: the management thread when called from
                // ManageDirectory, or the thread that calls Dispose.
                var ev = SuspendedChanged;
                if (ev != null)
                {
                    ev(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 作成や削除系の作業を行えるように設定します。
        /// </summary>
        private void Resume()
        {
            // Runs only when the observer is suspended, so the watcher and the full scan start
            // once per recovery, not every five seconds.
            if (suspend)
            {
                suspend = false;

                // FileSystemWatcher の初期化
                watcher = new FileSystemWatcher(TargetDir);
                watcher.IncludeSubdirectories = true;
                // Attribute, size, time and security changes all raise Changed; watcher_Changed
                // then compares with the backup to decide whether to copy.
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Security;
                watcher.Created += watcher_Created;
                watcher.Deleted += watcher_Deleted;
                watcher.Renamed += watcher_Renamed;
                watcher.Changed += watcher_Changed;
                // Events are turned on only after all four handlers are attached.
                watcher.EnableRaisingEvents = true;

                // すべてのエントリを監視
                ScanAllEntries();

                // The full scan queued just above catches changes made while no watcher was
                // running.
                var ev = SuspendedChanged;
                if (ev != null)
                {
                    ev(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// この監視が作成や削除系の作業を行わない状態かどうかを取得します。
        /// この値は、ディレクトリの状態により自動的に変化します。
        /// </summary>
        public bool Suspended
        {
            // Starts true, so an observer stays suspended until the first ManageDirectory run that
            // finds no error.
            get { return suspend; }
        }
        private bool suspend = true;

        /// <summary>
        /// Suspended プロパティの値が変化した時に発生するイベント
        /// </summary>
        public event EventHandler SuspendedChanged;

        //--------------------------

        /// <summary>
        /// 実際にバックアップされているディレクトリを取得します。
        /// </summary>
        private string TargetDir
        {
            // Read from the current item on every access, so after ResetItem every path is built
            // from the new settings.
            get { return item.GetTargetDir(); }
        }

        /// <summary>
        /// 実際にバックアップを作成するディレクトリを取得します。
        /// </summary>
        private string BackupDir
        {
            // Depends on the owner's configuration as well as the item.
            get { return item.GetBackupDir(owner.Config); }
        }

        /// <summary>
        /// 削除対象ファイルの置き場となるディレクトリを取得します。
        /// </summary>
        private string DeletedDir
        {
            // The suffix is appended to the path string, not combined as a child path, so the
            // deleted directory sits beside the backup directory unless the suffix begins with a
            // separator.
            get { return BackupDir + owner.Config.DeletedSuffix; }
        }

        //--------------------------

        /// <summary>
        /// ファイルの作業を実装します。
        /// </summary>
        private abstract class FileWorkBase : IWorkerThreadWork, IEquatable<IWorkerThreadWork>
        {
            protected DirectoryObserver owner;
            protected string relativePath;

            /// <summary>
            /// Counts the retries of this instance; a retry adds the same object back, so the count
            /// carries across attempts.
            /// </summary>
            private int retryCount;

            protected FileWorkBase(DirectoryObserver owner, string relativePath)
            {
                this.owner = owner;
                this.relativePath = relativePath;
            }

            /// <summary>
            /// Skips the work after disposal and runs it only when CanWork agrees. Disposal ends it
            /// quietly, security errors are logged without a retry, and any other exception leads
            /// to a retry.
            /// </summary>
            public void DoWork(WorkerThread sender)
            {
                try
                {
                    if (owner.disposed) return;

                    // Checked when the work runs because the entry may have changed during the
                    // delay; a work whose subject is gone ends without error.
                    if (CanWork())
                    {
                        InnerDoWork(sender);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // 正常終了
                }
                catch (System.Security.SecurityException ex)
                {
                    owner.owner.Logger.Warning(ex);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Registering the retry can itself throw ObjectDisposedException if the
                        // thread was disposed in the meantime, and that is treated as a normal
                        // end.
                        RegisterRetry(sender, ex);
                    }
                    catch (ObjectDisposedException)
                    {
                        // 正常終了
                    }
                }
            }

            /// <summary>
            /// 作業の再チャレンジを行う場合は呼び出します。
            /// </summary>
            private void RegisterRetry(WorkerThread sender, Exception ex)
            {
                // Checked again so that a failure caused by the entry disappearing is not retried.
                if (CanWork())
                {
                    // Allows four retries, 5 seconds apart: the count goes 0 to 1, 1 to 2, 2 to 3
                    // and 3 to 4, and a fifth failure with count 4 logs the retry-over message, so
                    // there are at most five attempts.
                    if (retryCount < 4)
                    {
                        retryCount++;
                        // Removing equal works first keeps this path from being queued twice; a
                        // newer event work of the same kind for the same path is replaced by this
                        // retry.
                        sender.RemoveAll(w => Equals(w)); // 登録済みのものは除去
                        sender.Add(this, DateTime.Now.AddSeconds(5));
                    }
                    else
                    {
                        owner.owner.Logger.Warning(GetRetryOverMessage(), ex);
                    }
                }
            }

            /// <summary>
            /// 作業が実行できるかどうかを判定します。
            /// </summary>
            protected abstract bool CanWork();

            /// <summary>
            /// 作業を行います。
            /// </summary>
            protected abstract void InnerDoWork(WorkerThread sender);

            /// <summary>
            /// 再試行上限にて失敗した時のメッセージを取得します。
            /// </summary>
            protected abstract string GetRetryOverMessage();

            public virtual bool Equals(IWorkerThreadWork other)
            {
                // Works are equal when they have the same concrete type and relative path, so an
                // update and a delete for one path never match. The cast is valid because of the
                // type check before it.
                return GetType().Equals(other.GetType()) && relativePath == ((FileWorkBase)other).relativePath;
            }
        }

        /// <summary>
        /// ファイルの更新を実装します。
        /// </summary>
        private class UpdateFileWork : FileWorkBase
        {
            public UpdateFileWork(DirectoryObserver owner, string relativePath) : base(owner, relativePath) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                try
                {
                    owner.UpdateFile(relativePath);
                }
                catch (FileChangedOnCopyException) // ファイル編集中の場合
                {
                    if (sender.Contains(this))
                    {
                        // 連続書き込み中の場合同じ作業が発生するため、
                        // その作業がキューに残っている場合は終了する。
                        // こうすることで編集作業が終わるまでファイル更新を遅延させる。
                        return;
                    }
                    else
                    {
                        // When no equal work is queued, the exception reaches DoWork and the
                        // normal retry applies.
                        throw;
                    }
                }
            }

            protected override bool CanWork()
            {
                // A missing source file ends the work quietly; removing the backup is left to
                // delete works and scans.
                string srcEntry = System.IO.Path.Combine(owner.TargetDir, relativePath);

                // 指定されたファイルが存在する場合は作業可能として稼働
                return File.Exists(srcEntry);
            }

            protected override string GetRetryOverMessage()
            {
                return "更新失敗: " + relativePath;
            }

            public override string ToString()
            {
                return "更新: " + relativePath;
            }
        }

        /// <summary>
        /// ディレクトリの変更を実装します。
        /// </summary>
        private class UpdateDirectoryWork : FileWorkBase
        {
            public UpdateDirectoryWork(DirectoryObserver owner, string relativePath) : base(owner, relativePath) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.UpdateDirectory(relativePath);
            }

            protected override bool CanWork()
            {
                string srcEntry = System.IO.Path.Combine(owner.TargetDir, relativePath);

                // 指定されたディレクトリ名が存在する場合は作業可能として稼働
                return Directory.Exists(srcEntry);
            }

            protected override string GetRetryOverMessage()
            {
                return "更新失敗: " + relativePath;
            }

            public override string ToString()
            {
                return "更新: " + relativePath;
            }
        }

        /// <summary>
        /// ファイルのリネームを実装します。
        /// </summary>
        private class RenameFileWork : FileWorkBase
        {
            private string relativePathOld;

            public RenameFileWork(DirectoryObserver owner, string relativePath, string relativePathOld)
                : base(owner, relativePath)
            {
                this.relativePathOld = relativePathOld;
            }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.RenameFile(relativePath, relativePathOld);
            }

            protected override bool CanWork()
            {
                // The work runs if the old backup can be moved or the new source can be copied;
                // RenameFile chooses which.
                string oldTargetEntry = System.IO.Path.Combine(owner.BackupDir, relativePathOld);
                string newSrcEntry = System.IO.Path.Combine(owner.TargetDir, relativePath);

                // どちらかのファイルが存在していれば稼働
                return File.Exists(oldTargetEntry) || File.Exists(newSrcEntry);
            }

            protected override string GetRetryOverMessage()
            {
                return "リネーム失敗: " + relativePath;
            }

            public override string ToString()
            {
                return "リネーム: " + relativePathOld + " -> " + relativePath;
            }

            public override bool Equals(IWorkerThreadWork other)
            {
                // Also compares the old path, so renames from different old names to the same new
                // name stay separate works. The cast runs only after base.Equals has confirmed the
                // type.
                return base.Equals(other) && relativePathOld == ((RenameFileWork)other).relativePathOld;
            }
        }

        /// <summary>
        /// ディレクトリのリネームを実装します。
        /// </summary>
        private class RenameDirectoryWork : FileWorkBase
        {
            private string relativePathOld;

            public RenameDirectoryWork(DirectoryObserver owner, string relativePath, string relativePathOld)
                : base(owner, relativePath)
            {
                this.relativePathOld = relativePathOld;
            }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.RenameDirectory(relativePath, relativePathOld);
            }

            protected override bool CanWork()
            {
                string oldTargetEntry = System.IO.Path.Combine(owner.BackupDir, relativePathOld);
                string newSrcEntry = System.IO.Path.Combine(owner.TargetDir, relativePath);

                // どちらかのディレクトリが存在していれば稼働
                return Directory.Exists(oldTargetEntry) || Directory.Exists(newSrcEntry);
            }

            protected override string GetRetryOverMessage()
            {
                return "リネーム失敗: " + relativePath;
            }

            public override string ToString()
            {
                return "リネーム: " + relativePathOld + " -> " + relativePath;
            }

            public override bool Equals(IWorkerThreadWork other)
            {
                return base.Equals(other) && relativePathOld == ((RenameDirectoryWork)other).relativePathOld;
            }
        }

        /// <summary>
        /// ファイルの削除を実装します。
        /// </summary>
        private class DeleteFileWork : FileWorkBase
        {
            public DeleteFileWork(DirectoryObserver owner, string relativePath) : base(owner, relativePath) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.DeleteFile(relativePath);
            }

            protected override bool CanWork()
            {
                // Decided by the backup side, so a delete work whose backup is already gone does
                // nothing.
                string targetEntry = System.IO.Path.Combine(owner.BackupDir, relativePath);

                // 指定されたファイルが存在する場合は作業可能として稼働
                return File.Exists(targetEntry);
            }

            protected override string GetRetryOverMessage()
            {
                return "削除失敗: " + relativePath;
            }

            public override string ToString()
            {
                return "削除: " + relativePath;
            }
        }

        /// <summary>
        /// ディレクトリの削除を実装します。
        /// </summary>
        private class DeleteDirectoryWork : FileWorkBase
        {
            public DeleteDirectoryWork(DirectoryObserver owner, string relativePath) : base(owner, relativePath) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.DeleteDirectory(relativePath);
            }

            protected override bool CanWork()
            {
                string targetEntry = System.IO.Path.Combine(owner.BackupDir, relativePath);

                // 指定されたディレクトリが存在する場合は作業可能として稼働
                return Directory.Exists(targetEntry);
            }

            protected override string GetRetryOverMessage()
            {
                return "削除失敗: " + relativePath;
            }

            public override string ToString()
            {
                return "削除: " + relativePath;
            }
        }

        /// <summary>
        /// 定期作業の基となる作業を実装します。
        /// </summary>
        private abstract class PeriodicalWorkBase : IWorkerThreadWork, IEquatable<IWorkerThreadWork>
        {
            protected DirectoryObserver owner;
            protected PeriodicalWorkBase(DirectoryObserver owner)
            {
                this.owner = owner;
            }

            public DirectoryObserver Owner
            {
                get { return owner; }
            }

            /// <summary>
            /// Reschedules itself on the same thread after every run, even after a failure, so a
            /// periodic work ends only when it is removed or its thread is disposed.
            /// </summary>
            public void DoWork(WorkerThread sender)
            {
                try
                {
                    if (owner.disposed) return;
                    InnerDoWork(sender);
                }
                catch (ObjectDisposedException)
                {
                    // 正常終了
                }
                catch (Exception ex)
                {
                    // Errors in a periodic work are logged, and the work is still scheduled again
                    // below.
                    owner.owner.Logger.Warning(ex);
                }

                // 次回の作業を登録
                try
                {
                    // The next run is due after the interval plus 0 to 1999 ms; for
                    // ManageDirectoryWork, with 5 seconds, that is 5.000 to 6.999 seconds. Time is
                    // counted from the end of this run, so a long run delays the ones after it.
                    sender.Add(this, DateTime.Now + WorkInterval + new TimeSpan(rand.Next(2000) * TimeSpan.TicksPerMillisecond));
                }
                catch (ObjectDisposedException)
                {
                    // 正常終了
                }
            }

            /// <summary>
            /// 定期作業の処理を実装します。
            /// </summary>
            protected abstract void InnerDoWork(WorkerThread sender);

            /// <summary>
            /// 次回の作業予定時間に上乗せされるインターバルを取得します。
            /// </summary>
            protected abstract TimeSpan WorkInterval { get; }

            public bool Equals(IWorkerThreadWork other)
            {
                // Reference equality means two instances of the same kind are never equal, which
                // is why Dispose removes them by owner instead.
                return object.ReferenceEquals(this, other); // well-known thread
            }
        }

        /// <summary>
        /// ディレクトリの存在確認を定期的に行う作業を実装します。
        /// </summary>
        private class ManageDirectoryWork : PeriodicalWorkBase
        {
            public ManageDirectoryWork(DirectoryObserver owner) : base(owner) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.ManageDirectory();
            }

            protected override TimeSpan WorkInterval
            {
                get { return new TimeSpan(5 * TimeSpan.TicksPerSecond); }
            }

            public override string ToString()
            {
                return owner.item.SaveDirectoryName + ": ディレクトリ存在確認";
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first error: creating the backup root if it is
        /// missing, creating the deleted directory when purging is on, then checking that the
        /// source exists.
        /// </summary>
        private void ManageDirectory()
        {
            int error = 0;

            if (!Directory.Exists(BackupDir))
            {
                ManageDirectoryCreateDirectory(ref error);
            }
            if (error == 0)
            {
                ManageDirectoryCreateDeleteDirectory(ref error);
            }
            if (error == 0)
            {
                CheckTargetDirectory(ref error);
            }

            // エラー確認
            manageDirectoryLastError = error;
            // Any error suspends the observer, so the watcher stops and queued works are dropped.
            // A later run that finds no error resumes it with a new full scan.
            if (error == 0)
            {
                Resume();
            }
            else
            {
                Suspend();
            }
        }

        private void ManageDirectoryCreateDirectory(ref int error)
        {
            string targetDir = BackupDir;

            try
            {
                Directory.CreateDirectory(targetDir);
            }
            catch (Exception ex)
            {
                error = 1; // ディレクトリ作成に失敗
                // Example: when the source disappears, a run sets code 3 and logs it; later runs
                // also get 3 and stay silent. Once the source returns, code 0 is stored, so a
                // second disappearance is logged again.
                if (error != manageDirectoryLastError)
                {
                    owner.Logger.Warning("フォルダ作成失敗: " + targetDir, ex);
                }
            }
        }

        private void ManageDirectoryCreateDeleteDirectory(ref int error)
        {
            string deleteDir = DeletedDir;

            // The item's own PurgeDays, when set, overrides the configured value.
            int purgeDays = item.PurgeDays ?? owner.Config.PurgeDays;
            // With zero or negative purge days, MoveToDeleted removes entries outright, so no
            // deleted directory is created.
            if (0 < purgeDays)
            {
                if (!Directory.Exists(deleteDir))
                {
                    try
                    {
                        Directory.CreateDirectory(deleteDir);
                    }
                    catch (Exception ex)
                    {
                        error = 2; // ディレクトリ作成に失敗
                        if (error != manageDirectoryLastError)
                        {
                            owner.Logger.Warning("フォルダ作成に失敗: " + deleteDir, ex);
                        }
                    }
                }
            }
        }

        private void CheckTargetDirectory(ref int error)
        {
            string targetDir = TargetDir;

            if (!Directory.Exists(targetDir))
            {
                error = 3; // 監視対象ディレクトリが存在しない
                if (error != manageDirectoryLastError)
                {
                    owner.Logger.Warning("バックアップ対象ディレクトリが存在しません: " + targetDir);
                }
            }
        }

        /// <summary>
        /// スレッド優先度を管理する作業を実装します。
        /// </summary>
        private class ManageThreadPriorityWork : PeriodicalWorkBase
        {
            public ManageThreadPriorityWork(DirectoryObserver owner) : base(owner) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.ManageThreadPriority();
            }

            protected override TimeSpan WorkInterval
            {
                get { return new TimeSpan(10 * TimeSpan.TicksPerSecond); }
            }

            public override string ToString()
            {
                return owner.item.SaveDirectoryName + ": スレッド優先度調整";
            }
        }

        private void ManageThreadPriority()
        {
            ThreadPriority p;

            int workCount = workerThread.Count;

            // While the work executing on workerThread is a full scan, the priority is Normal
            // whatever the queue length.
            if (workerThread.ExecutingWork is ScanEntriesWork)
            {
                p = ThreadPriority.Normal;
            }
            else if (workCount < 50)
            {
                // Larger backlogs get more CPU: 10 queued works give Lowest, 75 give BelowNormal
                // and 120 give Normal.
                p = ThreadPriority.Lowest;
            }
            else if (workCount < 100)
            {
                p = ThreadPriority.BelowNormal;
            }
            else
            {
                p = ThreadPriority.Normal;
            }

            // Assigned only when it differs from the current priority.
            if (workerThread.Thread.Priority != p)
            {
                workerThread.Thread.Priority = p;
            }
        }

        /// <summary>
        /// ディレクトリのスキャンを定期的に行う作業を実装します。
        /// </summary>
        private class ScanEntriesWork : PeriodicalWorkBase
        {
            public ScanEntriesWork(DirectoryObserver owner) : base(owner) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.ScanEntries();
            }

            protected override TimeSpan WorkInterval
            {
                // FullScanInterval is in minutes: a value of 60 gives 3,600 seconds plus jitter
                // between the end of one scan and the next. The work reschedules on scanThread,
                // the thread that ran it.
                get { return new TimeSpan(owner.owner.Config.FullScanInterval * 60 * TimeSpan.TicksPerSecond); }
            }

            public override string ToString()
            {
                return "ディレクトリフルスキャン: " + owner.TargetDir;
            }
        }

        /// <summary>
        /// ファイルデータベースの肥大化を防止する作業を実装します。
        /// ※時々削除漏れがチェックされ削除・削除漏れ修正されます。
        /// </summary>
        private class ManageGarbageDBWork : PeriodicalWorkBase
        {
            public ManageGarbageDBWork(DirectoryObserver owner) : base(owner) { }

            protected override void InnerDoWork(WorkerThread sender)
            {
                owner.ManageGarbageDB();
            }

            protected override TimeSpan WorkInterval
            {
                get { return new TimeSpan(30 * 60 * TimeSpan.TicksPerSecond); }
            }

            public override string ToString()
            {
                return owner.item.SaveDirectoryName + ": ファイルデータベースのスキャン";
            }
        }

        private void ManageGarbageDB()
        {
            var deletedDir = DeletedDir;

            var deletableDirs = new List<string>();
            var deletable = new List<string>();

            int purgeDays = item.PurgeDays ?? owner.Config.PurgeDays;
            // Records deleted before this time are purged; with 30 days, an entry deleted 31 days
            // ago goes and one from 29 days ago stays. With zero days the limit is now, so every
            // record qualifies.
            var deleteTimeLimit = DateTime.Now.AddDays(-purgeDays);

            // The callback runs once per deleted record of this backup. It removes only files and
            // collects paths; directories and database records are removed after the scan.
            owner.DbClient.ScanDeleted(item.SaveDirectoryName, delegate(string relativePathLc, string originalPath, DateTime deleteTime)
            {
                if (disposed) throw new ObjectDisposedException(GetType().ToString());

                var ddEntry = Utility.GetCorrectPath(System.IO.Path.Combine(deletedDir, relativePathLc));

                if (deleteTime < deleteTimeLimit)
                {
                    try
                    {
                        if (Directory.Exists(ddEntry))
                        {
                            // Directories are held back because files inside them may be purged
                            // later in this same pass.
                            deletableDirs.Add(relativePathLc);
                        }
                        else if (File.Exists(ddEntry))
                        {
                            Utility.DeleteFileForce(ddEntry);
                        }
                        // Added whether or not anything existed, so a record whose entry is
                        // already gone is also removed. A failure skips this line and keeps the
                        // record.
                        deletable.Add(relativePathLc);
                    }
                    catch (ObjectDisposedException)
                    {
                        throw; // dispose includes work thread disposing
                    }
                    catch (Exception ex)
                    {
                        owner.Logger.Warning("削除失敗: " + ddEntry, ex);
                    }
                }
                else
                {
                    // A record still within its purge time whose entry has gone from the deleted
                    // directory is dropped, but only while the deleted directory itself exists.
                    if (!FileSystemEntries.Exists(ddEntry) && Directory.Exists(deletedDir))
                    {
                        deletable.Add(relativePathLc);
                    }
                }
            });

            // ディレクトリを最初に消す
            deletableDirs.Sort();
            // Sorting and then reversing puts deeper paths before their parents: "a" and "a\b"
            // sort as a, a\b and reverse to a\b, a. A parent emptied by removing its children can
            // then go in the same pass.
            deletableDirs.Reverse();
            foreach (var relativePath in deletableDirs)
            {
                if (disposed) throw new ObjectDisposedException(GetType().ToString());
                try
                {
                    string entry = Utility.GetCorrectPath(System.IO.Path.Combine(deletedDir, relativePath));
                    // Only directories found empty are removed; a directory that still holds
                    // entries keeps its record for a later pass.
                    if (Utility.IsDirectoryEmpty(entry))
                    {
                        Utility.DeleteDirectoryForce(entry, false);
                    }
                    else
                    {
                        deletable.Remove(relativePath); // 既削除ディレクトリに残っているのでDBから消さない
                    }
                }
                catch (Exception ex)
                {
                    owner.Logger.Warning("削除失敗: " + relativePath, ex);
                    deletable.Remove(relativePath); // 既削除ディレクトリに削除できないものがあるのでDBから消さない
                }
            }

            // All records are removed in one call after the file system work; paths that could not
            // be cleared were already taken out of the list above.
            owner.DbClient.RemoveDeleted(item.SaveDirectoryName, deletable.ToArray());
        }

        /// <summary>
        /// ファイル・ディレクトリを既削除ディレクトリへ移動し、削除された状態をデータベースで管理します。
        /// </summary>
        private void MoveToDeleted(string relativePath)
        {
            var targetDir = BackupDir;
            var deleteDir = DeletedDir;
            var entry = System.IO.Path.Combine(targetDir, relativePath);

            int purgeDays = item.PurgeDays ?? owner.Config.PurgeDays;
            // With purge days zero or below, the backup entry is removed through DeleteForce and
            // nothing is recorded in the database.
            if (purgeDays <= 0)
            {
                Utility.DeleteForce(entry, true);
                return;
            }

            if (Directory.Exists(entry))
            {
                // Directories are recreated in the deleted area rather than moved, so each child
                // file can get its own numbered name next to earlier deleted copies.
                var newEntry = System.IO.Path.Combine(deleteDir, relativePath);
                if (!Directory.Exists(newEntry))
                {
                    Directory.CreateDirectory(newEntry);
                }
                // Directories are recorded under their own path without numbering, so deleting a
                // folder of the same name again reuses the existing deleted folder.
                owner.DbClient.AddDeleted(item.SaveDirectoryName, relativePath, DateTime.Now, relativePath);

                foreach (var childEntry in Directory.GetFileSystemEntries(entry))
                {
                    var childRelativePath = Utility.GetRelativeSubPath(childEntry, targetDir);
                    try
                    {
                        // Each child is handled on its own, so a failing child is logged while the
                        // others still move.
                        MoveToDeleted(childRelativePath);
                    }
                    catch (ObjectDisposedException)
                    {
                        throw; // dispose includes work thread disposing
                    }
                    catch (Exception ex)
                    {
                        owner.Logger.Warning("削除失敗: " + childEntry, ex);
                    }
                }
                // A non-recursive delete throws when a child failed to move, so the directory
                // stays and the calling work's retry handles it.
                Directory.Delete(entry, false);
            }
            else if (File.Exists(entry))
            {
                // A file gets a numbered name when an earlier deleted copy already uses its path.
                // The database stores both the stored name and the original relative path.
                var numberedRelativePath = GetNumberedName(relativePath, deleteDir);
                var newEntry = System.IO.Path.Combine(deleteDir, numberedRelativePath);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newEntry));
                Utility.MoveFileForce(entry, newEntry);
                owner.DbClient.AddDeleted(item.SaveDirectoryName, numberedRelativePath, DateTime.Now, relativePath);
            }
        }

        /// <summary>
        /// Example: if "docs\a.txt" exists in dir, it tries "docs\a.txt.0", then "docs\a.txt.1",
        /// and returns the first free name. When "docs\a.txt" is free, it is returned unchanged.
        /// </summary>
        private static string GetNumberedName(string relativePath, string dir)
        {
            lock (lockObject)
            {
                string relativePathResult;
                if (FileSystemEntries.Exists(System.IO.Path.Combine(dir, relativePath)))
                {
                    int i = 0;
                    while (true)
                    {
                        string rp = string.Format("{0}.{1}", relativePath, i);
                        string path = System.IO.Path.Combine(dir, rp);
                        if (!FileSystemEntries.Exists(path))
                        {
                            relativePathResult = rp;
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                else
                {
                    relativePathResult = relativePath;
                }
                return relativePathResult;
            }
        }

        //--------------------------

        private bool IsNeedUpdate(FileInfo targetFile, string backup, bool onScan)
        {
            // Decides whether the backup must be copied again. A missing backup means yes, a
            // source directory means no, and different sizes mean yes; otherwise the last write
            // times decide.
            FileInfo backupFile = new FileInfo(backup);

            // バックアップが存在しない場合
            if (!backupFile.Exists)
            {
                // Also true for a source directory with no backup, because this check comes before
                // the directory check.
                return true;
            }

            // ディレクトリの場合
            if ((targetFile.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                return false;
            }

            // サイズを比較
            if (targetFile.Length != backupFile.Length)
            {
                return true;
            }

            // 更新日時を比較
            var diff = targetFile.LastWriteTime - backupFile.LastWriteTime;
            // During scans, a difference of up to IgnoreSeconds in either direction counts as
            // equal. With IgnoreSeconds 2, a backup 1.5 seconds older is kept and one 3 seconds
            // older is copied. Events need identical ticks.
            if (onScan)
            {
                if (Math.Abs(diff.TotalSeconds) <= owner.Config.IgnoreSeconds)
                {
                    return false;
                }
            }
            else
            {
                if (diff.Ticks == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
