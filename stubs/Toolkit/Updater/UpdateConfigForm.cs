// 作者のライブラリ Toolkit (ネットワーク更新) の代役 (stubs/)。本物とその配布サーバは入手できないため、呼び出し側から書き起こしたもの。
using System.Windows.Forms;
using Toolkit.Updater.Data;

namespace Toolkit.Updater
{
	/// <summary>
	/// ネットワーク更新の設定 (プロキシ) を写しの上で編集するダイアログ。
	/// </summary>
	public class UpdateConfigForm : Form
	{
		private readonly UpdateConfig config;
		private readonly TextBox proxyTextBox = new TextBox { Name = "proxyTextBox", Left = 12, Top = 32, Width = 300 };

		public UpdateConfigForm(UpdateConfig config)
		{
			this.config = new UpdateConfig { Proxy = config.Proxy };
			proxyTextBox.Text = config.Proxy;

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 156, Top = 64 };
			var cancelButton = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Left = 237, Top = 64 };
			okButton.Click += delegate { this.config.Proxy = proxyTextBox.Text.Trim(); };

			Text = "ネットワーク更新設定";
			ClientSize = new System.Drawing.Size(324, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.Add(new Label { Text = "HTTP プロキシ (ホスト:ポート、空欄なら直接接続):", Left = 12, Top = 10, AutoSize = true });
			Controls.Add(proxyTextBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
		}

		/// <summary>
		/// 編集後の設定。
		/// </summary>
		public UpdateConfig Config
		{
			get { return config; }
		}
	}
}
