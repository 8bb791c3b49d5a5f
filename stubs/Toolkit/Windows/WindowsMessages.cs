// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
namespace Toolkit.Windows
{
	/// <summary>
	/// ウィンドウメッセージの番号。
	/// </summary>
	public enum WindowsMessages
	{
		CLOSE = 0x0010,
	}
}
