/*
 * Registers a god-only command directly with CommandLineManager and checks that list, man and an
 * unknown command write the expected lines to CustomDebug.ConsoleData. The "static" collection
 * keeps this test from running in parallel with other tests in that collection.
 */
using BrareLix.Core;
using Xunit;

namespace BrareLix.Tests
{
    [Collection("static")]
    public class ConsoleTests
    {
        [Fact]
        public void ManListAndUnknownCommands()
        {
            CommandLineManager.RegisterCmd("godonly", "gives everything", true, a => { });
            CustomDebug.ConsoleData.Clear();

            CommandLineManager.ResolveCmd("list  god");
            CommandLineManager.ResolveCmd("man godonly");
            CommandLineManager.ResolveCmd("nosuchcmd 1 2");

            Assert.Contains("godonly", CustomDebug.ConsoleData);
            Assert.Contains("gives everything", CustomDebug.ConsoleData);
            Assert.Contains("<color=red>Cmd: the specified cmd 'nosuchcmd' does not exist</color>", CustomDebug.ConsoleData);
        }
    }
}
