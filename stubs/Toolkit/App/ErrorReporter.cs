// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;

namespace Toolkit.App
{
	/// <summary>
	/// 捕まえられなかった例外を利用者へ知らせます (標準エラー出力)。
	/// </summary>
	public class ErrorReporter
	{
		public static readonly ErrorReporter Instance = new ErrorReporter();

		public void OnException(Exception ex)
		{
			Console.Error.WriteLine("エラーが発生しました: " + ex);
		}
	}
}
