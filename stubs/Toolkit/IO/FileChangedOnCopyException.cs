// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System.IO;

namespace Toolkit.IO
{
	/// <summary>
	/// コピー中にコピー元ファイルが変更されたことを表します。
	/// </summary>
	public class FileChangedOnCopyException : IOException
	{
		public FileChangedOnCopyException(string path)
			: base("コピー中にファイルが変更されました: " + path)
		{
		}
	}
}
