// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.IO;
using System.Windows.Forms;

namespace Toolkit.App
{
	/// <summary>
	/// 同じフォルダの同じプログラムが二重に起動していないかを調べます。
	/// プロセスをまたいで効くよう、実行ファイルの横のロックファイルを FileStream.Lock で押さえます。
	/// </summary>
	public class AntiMultiplex : IDisposable
	{
		private readonly FileStream lockFile;

		public AntiMultiplex()
		{
			string name = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
			lockFile = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				lockFile.Lock(0, 1);
				FirstRun = true;
			}
			catch (IOException)
			{
				FirstRun = false;
			}
		}

		/// <summary>
		/// 他に起動しているものが無ければ true。
		/// </summary>
		public bool FirstRun { get; private set; }

		/// <summary>
		/// 既に起動していることを利用者へ知らせます。
		/// </summary>
		public void SetActive()
		{
			Console.Error.WriteLine(Path.GetFileName(Application.ExecutablePath) + " は既に起動しています。");
		}

		public void Dispose()
		{
			if (FirstRun)
				lockFile.Unlock(0, 1);
			lockFile.Dispose();
		}
	}
}
