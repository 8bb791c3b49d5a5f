// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;

namespace Toolkit.Threading
{
	/// <summary>
	/// 作業から漏れた例外を伝えます。
	/// </summary>
	public class UnhandledExceptionEventArgs : EventArgs
	{
		public UnhandledExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
