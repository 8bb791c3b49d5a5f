// 作者のライブラリ Toolkit (ネットワーク更新) の代役 (stubs/)。本物とその配布サーバは入手できないため、呼び出し側から書き起こしたもの。
using System;

namespace Toolkit.Updater.Data
{
	/// <summary>
	/// 最後に行った更新確認の記録。
	/// </summary>
	public class UpdateRecord
	{
		/// <summary>
		/// 確認した日時。
		/// </summary>
		public DateTime CheckTime;

		/// <summary>
		/// 受け取った内容、またはエラー。
		/// </summary>
		public string Result;
	}
}
