using System.Collections.Generic;
using ExecuteCommand;
using Xunit;

namespace Mkv2mp4.Tests
{
    public class ExecuteCommandHelperTests
    {
        private readonly List<string> messages = new List<string>();

        private ExecuteCommandHelper Helper(bool interrupt)
        {
            return new ExecuteCommandHelper((line, flush) => messages.Add(line), () => interrupt);
        }

        [Fact]
        public void RunCommandHandsEachOutputLineOn()
        {
            Assert.Equal(1, Helper(false).RunCommand("/bin/sh", "-c \"echo one; echo two\""));
            Assert.Equal(new[] { "/bin/sh -c \"echo one; echo two\"", "one", "two" }, messages);
        }

        [Fact]
        public void RunCommandRunsInTheWorkingDirectory()
        {
            Assert.Equal(1, Helper(false).RunCommand("/bin/pwd", "/usr", ""));
            Assert.Equal(new[] { "Set current directory: /usr", "/bin/pwd ", "/usr" }, messages);
        }

        [Fact]
        public void AMissingCommandAsksToCheckThePath()
        {
            Assert.Equal(1, Helper(false).RunCommand("/nonexistent/tool", ""));
            Assert.Single(messages);
            Assert.EndsWith(". Check the path./nonexistent/tool", messages[0]);
        }

        [Fact]
        public void AnInterruptBeforeTheStartRunsNothing()
        {
            Assert.Equal(0, Helper(true).RunCommand("/bin/sh", "-c \"echo one\""));
            Assert.Empty(messages);
        }
    }
}
