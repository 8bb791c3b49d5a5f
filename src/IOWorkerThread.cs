/*
 * Declares four request methods for copy, move, delete and directory creation, each taking path
 * arguments together with a priority and a delay value.
 */
using Toolkit.IO;
using Toolkit;

namespace prirolor
{
	internal class IOWorkerThread
	{
		public void AddCopy(string sourceFileName, string destFileName, int priority, int delay)
		{
		}

		public void AddMove(string sourceFileName, string destFileName, int priority, int delay)
		{
		}

		public void AddDelete(string sourceFileName, string destFileName, int priority, int delay)
		{
		}

		public void AddCreateDirectory(string directoryName, int priority, int delay)
		{
		}
	}
}
