// 作者のライブラリ Toolkit (ネットワーク更新) の代役 (stubs/)。本物とその配布サーバは入手できないため、呼び出し側から書き起こしたもの。
namespace Toolkit.Updater.Data
{
	/// <summary>
	/// ネットワーク更新の設定。
	/// </summary>
	public class UpdateConfig
	{
		/// <summary>
		/// HTTP プロキシ (ホスト:ポート)。空なら直接接続します。
		/// </summary>
		public string Proxy = "";
	}
}
