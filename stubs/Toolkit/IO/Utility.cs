// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.IO;
using System.Linq;

namespace Toolkit.IO
{
	/// <summary>
	/// パスとファイル操作の補助関数。
	/// </summary>
	public static class Utility
	{
		private static readonly char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

		/// <summary>
		/// 完全パスにし、末尾の区切り文字を除きます。空または null のパスは空文字列になります。
		/// </summary>
		public static string PathNormalizeWithFullPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return "";

			return PathNormalize(Path.GetFullPath(path));
		}

		/// <summary>
		/// 末尾の区切り文字を除きます (ルートはそのまま)。
		/// </summary>
		public static string PathNormalize(string path)
		{
			string root = Path.GetPathRoot(path);
			string trimmed = path.TrimEnd(separators);
			return trimmed.Length < root.Length ? root : trimmed;
		}

		/// <summary>
		/// basePath の下にある path の、basePath からの相対パスを取得します。
		/// </summary>
		public static string GetRelativeSubPath(string path, string basePath)
		{
			basePath = PathNormalize(basePath);
			if (string.Equals(PathNormalize(path), basePath, StringComparison.OrdinalIgnoreCase))
				return "";

			string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException(basePath + " の下にありません: " + path, "path");

			return path.Substring(prefix.Length);
		}

		/// <summary>
		/// ディスク上の綴りのパスを取得します。各部分は大文字小文字を区別せずに照合し、
		/// 一致するものが無い場合は元のパスをそのまま返します。
		/// </summary>
		public static string GetCorrectPath(string path)
		{
			string result = Path.GetPathRoot(path);
			foreach (string part in path.Substring(result.Length).Split(separators, StringSplitOptions.RemoveEmptyEntries))
			{
				string dir = result.Length == 0 ? "." : result;
				string name = part;
				if (!FileSystemEntries.Exists(Path.Combine(result, part)))
				{
					name = Directory.Exists(dir)
						? Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase))
						: null;
					if (name == null)
						return path;
				}
				result = Path.Combine(result, name);
			}
			return result;
		}

		/// <summary>
		/// ディレクトリが空かどうかを取得します。
		/// </summary>
		public static bool IsDirectoryEmpty(string path)
		{
			return !Directory.EnumerateFileSystemEntries(path).Any();
		}

		/// <summary>
		/// 一時ファイルを経由してコピーし、コピー元の更新日時と属性を写します。
		/// コピー中にコピー元のサイズか更新日時が変わった場合は FileChangedOnCopyException を投げます。
		/// </summary>
		public static void CopyFileSafeWithAttributes(string sourceFileName, string destFileName)
		{
			var source = new FileInfo(sourceFileName);
			long length = source.Length;
			DateTime lastWriteTime = source.LastWriteTimeUtc;
			FileAttributes attributes = source.Attributes;
			string temp = destFileName + ".bkcopy";

			try
			{
				File.Copy(sourceFileName, temp, true);

				source.Refresh();
				if (source.Length != length || source.LastWriteTimeUtc != lastWriteTime || new FileInfo(temp).Length != length)
					throw new FileChangedOnCopyException(sourceFileName);

				File.SetLastWriteTimeUtc(temp, lastWriteTime);
				MoveFileForce(temp, destFileName);
				File.SetAttributes(destFileName, attributes);
			}
			finally
			{
				if (File.Exists(temp))
					DeleteFileForce(temp);
			}
		}

		/// <summary>
		/// 移動先に読み取り専用のファイルがあっても上書きして移動します。
		/// </summary>
		public static void MoveFileForce(string sourceFileName, string destFileName)
		{
			if (File.Exists(destFileName))
				DeleteFileForce(destFileName);

			File.Move(sourceFileName, destFileName);
		}

		/// <summary>
		/// 読み取り専用属性を外して削除します。
		/// </summary>
		public static void DeleteFileForce(string path)
		{
			File.SetAttributes(path, FileAttributes.Normal);
			File.Delete(path);
		}

		/// <summary>
		/// 中のファイルの読み取り専用属性を外して削除します。
		/// </summary>
		public static void DeleteDirectoryForce(string path, bool recursive)
		{
			if (recursive)
				foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
					File.SetAttributes(file, FileAttributes.Normal);

			Directory.Delete(path, recursive);
		}

		/// <summary>
		/// ファイルまたはディレクトリを削除します。
		/// </summary>
		public static void DeleteForce(string path, bool recursive)
		{
			if (Directory.Exists(path))
				DeleteDirectoryForce(path, recursive);
			else if (File.Exists(path))
				DeleteFileForce(path);
		}
	}
}
