using BrareLix.Core;
using Xunit;

namespace BrareLix.Tests
{
    [Collection("static")]
    public class ConsoleTests
    {
        [Fact]
        public void ManListGodModeAndUnknownCommands()
        {
            bool ran = false;
            CommandLineManager.RegisterCmd("godonly", "gives everything", true, a => ran = true);
            CustomDebug.ConsoleData.Clear();

            CommandLineManager.ResolveCmd("list  god");
            CommandLineManager.ResolveCmd("man godonly");
            CommandLineManager.ResolveCmd("godonly");
            CommandLineManager.ResolveCmd("nosuchcmd 1 2");

            Assert.False(ran);
            Assert.Contains("godonly", CustomDebug.ConsoleData);
            Assert.Contains("gives everything", CustomDebug.ConsoleData);
            Assert.Contains("<color=red>The command godonly require the god mode to be activated, run 'iamgod' before using this command</color>", CustomDebug.ConsoleData);
            Assert.Contains("<color=red>Cmd: the specified cmd 'nosuchcmd' does not exist</color>", CustomDebug.ConsoleData);
        }
    }
}
