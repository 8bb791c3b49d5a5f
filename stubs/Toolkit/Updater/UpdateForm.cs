// 作者のライブラリ Toolkit (ネットワーク更新) の代役 (stubs/)。本物とその配布サーバは入手できないため、呼び出し側から書き起こしたもの。
// 更新情報を取得して表示するだけで、何もインストールしません (Finished は常に false)。
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Toolkit.Updater.Data;

namespace Toolkit.Updater
{
	/// <summary>
	/// 更新情報の URL を (プロキシが設定されていればそれを通して) 取得し、内容かエラーを表示するダイアログ。
	/// </summary>
	public class UpdateForm : Form
	{
		private readonly WebClient client = new WebClient { Encoding = Encoding.UTF8 };
		private readonly TextBox resultTextBox = new TextBox { Name = "resultTextBox", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
		private UpdateRecord updateRecord;

		public UpdateForm(string configUrl, UpdateConfig config, UpdateRecord record)
		{
			updateRecord = record;
			client.Proxy = string.IsNullOrEmpty(config.Proxy) ? null : new WebProxy(config.Proxy);
			client.DownloadStringCompleted += (sender, e) =>
			{
				if (e.Cancelled)
					return;
				string result = e.Error != null ? "エラー: " + e.Error.Message : e.Result;
				updateRecord = new UpdateRecord { CheckTime = DateTime.Now, Result = result };
				resultTextBox.Text = result;
			};

			var closeButton = new Button { Text = "閉じる", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Text = "ネットワーク更新";
			ClientSize = new System.Drawing.Size(400, 240);
			CancelButton = closeButton;
			resultTextBox.Text = "確認中: " + configUrl;
			Controls.Add(resultTextBox);
			Controls.Add(closeButton);
			Shown += delegate { client.DownloadStringAsync(new Uri(configUrl)); };
			FormClosed += delegate { client.CancelAsync(); client.Dispose(); };
		}

		/// <summary>
		/// 更新確認の記録。
		/// </summary>
		public UpdateRecord UpdateRecord
		{
			get { return updateRecord; }
		}

		/// <summary>
		/// 更新をインストールしてプログラムを終えるべきなら true。この代役は何もインストールしないので常に false。
		/// </summary>
		public bool Finished
		{
			get { return false; }
		}
	}
}
