/*
 * Checks the process helpers against the running test process. The current user must read as
 * machine name, a backslash, then user name, and the reported executable path must exist on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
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

        [Fact]
        public void ReadsTheUserOfAProcess()
        {
            Process process = Process.GetCurrentProcess();
            // The domain and name come back through out parameters, and the combined helper must
            // join them with a backslash in the same order.
            ProcessInfo.ExGetUserByPID(process, out string domain, out string name);
            Assert.Equal(Environment.UserName, name);
            Assert.Equal(domain + "\\" + name, ProcessInfo.ExGetUserNameByPID(process));
            // DumpUserInfo hands back an unmanaged SID pointer, which the test frees with
            // FreeHGlobal once it has checked that the pointer is non-zero.
            Assert.True(ProcessInfo.DumpUserInfo(process.Handle, out IntPtr sid));
            Assert.NotEqual(IntPtr.Zero, sid);
            Marshal.FreeHGlobal(sid);
        }
    }
}
