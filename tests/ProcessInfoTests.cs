using System;
using System.IO;
using Quaretix.Utils;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class ProcessInfoTests
    {
        [Fact]
        public void NamesTheUserAndFileOfTheRunningProcess()
        {
            Assert.Equal(Environment.MachineName + "\\" + Environment.UserName, ProcessInfo.ExGetUserNameByCurrentProcess());
            Assert.True(File.Exists(ProcessInfo.ExGetCurrentProcessFileName()));
        }
    }
}
