/*
 * Holds a target directory, an optional backup root and include and exclude pattern lists, with
 * defaults from CreateDefault. GetBackupDir resolves the backup location, falling back to the
 * config's root. IsMatchPatterns decides whether a path falls under the target and passes the
 * patterns.
 */
using System;
using System.Collections.Generic;
using Toolkit;
using Toolkit.IO;
using System.IO;
using System.Windows.Forms;

namespace prirolor
{
	[Serializable]
	public class Item : Serializable, ICloneable
	{
		public string SaveDirectoryName = "data";

		public string TargetDir;

		public string BackupDir;

		public List<Pattern> IncludePatterns = new List<Pattern>();

		public List<Pattern> ExcludePatterns = new List<Pattern>();

		public int? PurgeDays = null;

		public static Item CreateDefault()
		{
			return new Item() {
				IncludePatterns = 
				{ 
					new Pattern("*", PatternType.WildCard), 
				},
				ExcludePatterns =
				{ 
					new Pattern(@"*.tmp", PatternType.WildCard), 
					new Pattern(@"*-journal", PatternType.WildCard), 
					new Pattern(@"*.*.part", PatternType.WildCard),
					new Pattern(@"\System Volume Information", PatternType.Simple), 
					new Pattern(@"\RECYCLER", PatternType.Simple), 
				},
			};
		}

		public Item Clone()
		{
			// MemberwiseClone alone would leave both items sharing the same pattern lists, so they
			// are replaced via Toolkit.Utility.Clone.
			Item c = (Item)MemberwiseClone();
			c.IncludePatterns = Toolkit.Utility.Clone(IncludePatterns);
			c.ExcludePatterns = Toolkit.Utility.Clone(ExcludePatterns);
			return c;
		}

		#region ICloneable メンバ
		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion

		public override string ToString()
		{
			return string.Format("{0}: {1}", SaveDirectoryName, TargetDir);
		}

		public bool DirectoryEquals(Item other)
		{
			// Compares only the three directory strings and ignores the patterns and PurgeDays.
			return SaveDirectoryName == other.SaveDirectoryName &&
				TargetDir == other.TargetDir &&
				BackupDir == other.BackupDir;
		}

		public string GetBackupDir(Config config)
		{
			string backupDir;
			// A null BackupDir falls back to the config root. Either root gets SaveDirectoryName
			// appended, e.g. D:\bk plus "data" gives D:\bk\data.
			if (BackupDir == null)
				backupDir = config.GetBackupDir();
			else
				backupDir = Toolkit.IO.Utility.PathNormalizeWithFullPath(BackupDir);

			return Toolkit.IO.Utility.PathNormalize(Path.Combine(backupDir, SaveDirectoryName));
		}

		public string GetTargetDir()
		{
			return Toolkit.IO.Utility.PathNormalizeWithFullPath(TargetDir);
		}

		public bool IsMatchPatterns(string target)
		{
			// Lowercases both sides, so the prefix test against the full target path ignores case.
			if (!target.ToLower().StartsWith(GetTargetDir().ToLower()))
				return false;

			// A path must match at least one include pattern and no exclude pattern. Matchers are
			// built anew on every call.
			if (!IncludePatterns.Exists(p => p.CreateMatcher().IsMatch(target)))
				return false;

			if (ExcludePatterns.Exists(p => p.CreateMatcher().IsMatch(target)))
				return false;

			return true;
		}
	}
}
