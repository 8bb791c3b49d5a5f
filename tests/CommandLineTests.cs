using prirolor;
using Xunit;

namespace bk.Tests
{
	public class CommandLineTests
	{
		[Fact]
		public void SuspendResumeAndCloseReachTheRunningInstance()
		{
			using (var p = new RunningProgram().Start())
			{
				Program.Main(new[] { "/suspend" });
				RunningProgram.WaitFor(() => p.Form.Observers.Length == 0, "一時停止");

				Program.Main(new[] { "/resume" });
				RunningProgram.WaitFor(() => p.Form.Observers.Length == 1, "再開");

				Program.Main(new[] { "/close" });
				RunningProgram.WaitFor(() => p.Form.IsDisposed, "終了");
				Assert.Equal(0, Data.Deserialize().WindowHandle);
			}
		}
	}
}
