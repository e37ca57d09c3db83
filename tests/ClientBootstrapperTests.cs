/*
 * Runs the bootstrapper's Main in-process against a temporary install folder. The package holds a
 * new data file and a new ClientBootstrapper.exe. The install folder holds old copies and a shell
 * script named WinUI.exe. The test expects the data file replaced, that exe kept, and the script
 * started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

namespace WinUI.Tests
{
    public class ClientBootstrapperTests
    {
        [Fact]
        public void Install_ReplacesFilesButItsOwnExeAndStartsMainExe()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string install = Path.Combine(root, "install");
            string zipSource = Path.Combine(root, "package");
            Directory.CreateDirectory(Path.Combine(zipSource, "data"));
            Directory.CreateDirectory(Path.Combine(install, "data"));
            File.WriteAllText(Path.Combine(install, "data", "prices.txt"), "old");
            File.WriteAllText(Path.Combine(install, "ClientBootstrapper.exe"), "running");
            File.WriteAllText(Path.Combine(install, "WinUI.exe"), "#!/bin/sh\ntouch started\n");
            // chmod, "true" and the shell script make this test depend on a Unix-like system.
            Process.Start("chmod", "+x " + Path.Combine(install, "WinUI.exe")).WaitForExit();
            File.WriteAllText(Path.Combine(zipSource, "ClientBootstrapper.exe"), "new");
            File.WriteAllText(Path.Combine(zipSource, "data", "prices.txt"), "new");
            string zip = Path.Combine(root, "update.zip");
            ZipFile.CreateFromDirectory(zipSource, zip);
            // An already exited process gives an id the wait loop passes at once.
            Process ended = Process.Start("true");
            ended.WaitForExit();

            ClientBootstrapper.Program.Main(new[] { zip, install, "WinUI.exe", ended.Id.ToString() });

            Assert.Equal("new", File.ReadAllText(Path.Combine(install, "data", "prices.txt")));
            Assert.Equal("running", File.ReadAllText(Path.Combine(install, "ClientBootstrapper.exe")));
            // Process.Start does not wait, so the test polls up to 100 times 100 ms for the marker
            // file. The marker lands in the install folder because that is the working directory.
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(install, "started")); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(install, "started")));
        }
    }
}
