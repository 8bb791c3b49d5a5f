// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
namespace Toolkit.Threading
{
	/// <summary>
	/// WorkerThread で実行される作業。
	/// </summary>
	public interface IWorkerThreadWork
	{
		void DoWork(WorkerThread sender);
	}
}
