// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System.IO;

namespace Toolkit.IO
{
	/// <summary>
	/// ファイルとディレクトリを区別せずに扱います。
	/// </summary>
	public static class FileSystemEntries
	{
		/// <summary>
		/// ファイルまたはディレクトリが存在するかどうかを取得します。
		/// </summary>
		public static bool Exists(string path)
		{
			return File.Exists(path) || Directory.Exists(path);
		}
	}
}
