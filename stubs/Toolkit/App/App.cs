// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Toolkit.App
{
	/// <summary>
	/// アプリケーションの起動と再起動を扱います。
	/// </summary>
	public static class App
	{
		private static bool restart;

		/// <summary>
		/// Initializer の破棄時にプログラムを起動し直すよう設定します。
		/// </summary>
		public static void SetRestart()
		{
			restart = true;
		}

		/// <summary>
		/// プログラムの本体をこの範囲で実行します。UI スレッドとその他のスレッドの未処理例外を
		/// ErrorReporter へ渡し、破棄時に SetRestart されていればプログラムを起動し直します。
		/// </summary>
		public sealed class Initializer : IDisposable
		{
			public Initializer()
			{
				Application.ThreadException += OnThreadException;
				AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			}

			public void Dispose()
			{
				Application.ThreadException -= OnThreadException;
				AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;

				if (restart)
				{
					restart = false;
					// Mono で動いていれば、同じランタイムで実行ファイルを起動する
					string exe = Assembly.GetEntryAssembly().Location;
					string host = Process.GetCurrentProcess().MainModule.FileName;
					if (string.Equals(host, exe, StringComparison.OrdinalIgnoreCase))
						Process.Start(exe);
					else
						Process.Start(host, "\"" + exe + "\"");
				}
			}

			private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
			{
				ErrorReporter.Instance.OnException(e.Exception);
			}

			private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
			{
				ErrorReporter.Instance.OnException(e.ExceptionObject as Exception);
			}
		}
	}
}
