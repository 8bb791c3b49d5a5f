/*
 * Keeps a SQLite file named file.db in the application base directory, with a Deleted table keyed
 * by save-directory name and relative path, both stored lowercased. The constructor creates the
 * table only when the file did not exist before. Each public operation locks the shared connection
 * wrapper, so calls from several threads run one at a time. ScanDeleted holds that lock while it
 * invokes the callback for each row.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace prirolor
{
	public class DbClient : IDisposable
	{
		private Toolkit.Data.DBConnect db;

		public DbClient()
		{
			string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file.db");
			// Existence is tested before connecting, so a file.db that already exists but lacks
			// the Deleted table gets no table created.
			InitDB(fileName, !File.Exists(fileName));
		}

		private void InitDB(string fileName, bool create)
		{
			var csb = new System.Data.SQLite.SQLiteConnectionStringBuilder();
			csb.DataSource = fileName;

			this.db = new Toolkit.Data.DBConnect(new System.Data.SQLite.SQLiteConnection(csb.ConnectionString));

			using (var cmd = this.db.Query("pragma auto_vacuum = 1"))
				cmd.Execute();

			if (create)
			{
				string[] queries = new[]
				{
					@"create table Deleted (
    SaveDirectoryNameLc     text not null
  , RelativePathLc          text not null
  , OriginalPath			text not null
  , DeleteTime              integer not null
  , primary key (SaveDirectoryNameLc, RelativePathLc)
)",
				};

				foreach (string q in queries)
					using (var cmd = this.db.Query(q))
						cmd.Execute();
			}
		}

		public void Dispose()
		{
			this.db.Dispose();
		}

		public void AddDeleted(string saveDirName, string relativePath, DateTime time, string originalPath)
		{
			// Insert or replace lets a repeated key overwrite the earlier row; because both key
			// columns are lowercased, "Docs\a.txt" and "docs\A.TXT" land on the same row.
			lock (this.db)
				using (var cmd = this.db.Query("insert or replace into Deleted (SaveDirectoryNameLc, RelativePathLc, OriginalPath, DeleteTime) values (?, ?, ?, ?)"))
				{
					cmd.AddParameter(null, saveDirName.ToLower());
					cmd.AddParameter(null, relativePath.ToLower());
					cmd.AddParameter(null, originalPath);
					// Stored as ticks. ScanDeleted rebuilds the value with new DateTime(ticks),
					// which yields DateTimeKind.Unspecified.
					cmd.AddParameter(null, time.Ticks);
					cmd.Execute();
				}
		}

		public delegate void ScanDeletedDelegate(string relativePathLc, string originalPath, DateTime deleteTime);

		public void ScanDeleted(string saveDirName, ScanDeletedDelegate scan)
		{
			lock (this.db)
				using (var cmd = this.db.Query("select * from Deleted where SaveDirectoryNameLc = ?"))
				{
					cmd.AddParameter(null, saveDirName.ToLower());

					// The callback runs inside the lock, so it must not call back into this client
					// from another thread and wait on it.
					using (var reader = cmd.ExecuteReader())
						while (reader.Read())
							scan(
								(string)reader["RelativePathLc"],
								(string)reader["OriginalPath"], 
								new DateTime((long)reader["DeleteTime"]));
				}
		}

		public void RemoveDeleted(string saveDirName, string[] relativePaths)
		{
			lock (this.db)
				using (var trans = this.db.Begin())
				{
					using (var cmd = this.db.Query("delete from Deleted where SaveDirectoryNameLc = ? and RelativePathLc = ?"))
					{
						saveDirName = saveDirName.ToLower();

						foreach (string relativePath in relativePaths)
						{
							// One prepared command is reused for every path, so its parameters are
							// cleared before each pair is bound.
							cmd.ClearParameters();
							cmd.AddParameter(null, saveDirName);
							cmd.AddParameter(null, relativePath.ToLower());
							cmd.Execute();
						}
					}

					trans.Commit = true;
				}
		}
	}
}
