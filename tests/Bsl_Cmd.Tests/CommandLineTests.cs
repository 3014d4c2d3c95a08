/*
 * Runs the built tool through the Device helper with argument sets that stop before any job is
 * done, and checks the exit code and message for each case. Missing arguments give exit code 1
 * with the usage text. Arguments the parser rejects give 100. Failures during setup or checking
 * give 10.
 */
using System.IO;

namespace Bsl_Cmd.Tests
{
    /// <summary>
    /// The paths of Program and Commander that end before the target is reached.
    /// </summary>
    public class CommandLineTests
    {
        [Fact]
        public void MissingArgumentsPrintTheUsage()
        {
            using var device = new Device();
            // Both no arguments at all and a lone command without a connect option count as
            // missing arguments.
            foreach (var run in new[] { device.Run(), device.Run("-EF") })
            {
                Assert.Equal(1, run.ExitCode);
                Assert.Contains("Bootstrap Loader Command Line Tool", run.Output);
                Assert.Contains("ERROR: missing arguments", run.Output);
                Assert.Contains("Valid commands are:", run.Output);
            }
        }

        [Fact]
        public void InvalidArgumentsAreRejected()
        {
            using var device = new Device();
            // A valid connect option comes first, so the failure comes from the unknown option and
            // not from a missing argument.
            var run = device.Run("-CN=115200,1", "-X");
            Assert.Equal(100, run.ExitCode);
            Assert.Contains("ERROR: invalid argument '-X'", run.Output);

            run = device.Run("-CN=115200,1", "-T=NOSUCH");
            Assert.Equal(100, run.ExitCode);
            Assert.Contains("ERROR: invalid target name NOSUCH", run.Output);

            run = device.Run("-CN=115200,1", "-EU");
            Assert.Equal(100, run.ExitCode);
            // The -EU option is answered with a hint to use -ER instead of the generic
            // invalid-argument line.
            Assert.Contains("Please use the Option -ER (erase range)!", run.Output);

            // Each option here is malformed: the 100TP options have no value, NACNAD has no value,
            // has a non-numeric field, or has an empty last field.
            foreach (string arg in new[] { "-R100TP", "-W100TP", "-NACNAD", "-NACNAD=1,x,F", "-NACNAD=1,34," })
            {
                run = device.Run("-CN=115200,1", arg);
                Assert.Equal(100, run.ExitCode);
                Assert.Contains("ERROR: invalid argument '" + arg + "'", run.Output);
            }
        }

        [Fact]
        public void EraseRangeOffTheBoundaryFailsBeforeConnect()
        {
            using var device = new Device();
            // The range starts 0x10 bytes past the NVM start of DEV36K. The absence of any "try
            // again" line shows the tool stops with exit code 10 without trying to connect.
            var run = device.Run("-T=DEV36K", "-ER=0x11000010-0x110000FF");
            Assert.Equal(10, run.ExitCode);
            Assert.Contains("ERROR: command execution error", run.Output);
            Assert.DoesNotContain("try again", run.Output);
        }

        [Fact]
        public void MissingSettingsTellTheGuiIsMissingUnlessItIsThere()
        {
            using var device = new Device();
            // With Settings.xml removed, the tool blames a folder that does not contain the GUI.
            File.Delete(Path.Combine(device.Folder, "Settings.xml"));
            var run = device.Run("-CN=115200,1", "-EF");
            Assert.Equal(10, run.ExitCode);
            Assert.Contains("does not contain the GUI", run.Output);

            // Even an empty file named Bsl_Tool.exe is enough for the tool to stop saying the GUI
            // is missing and to name Settings.xml instead.
            File.WriteAllText(Path.Combine(device.Folder, "Bsl_Tool.exe"), "");
            run = device.Run("-CN=115200,1", "-EF");
            Assert.Equal(10, run.ExitCode);
            Assert.DoesNotContain("does not contain the GUI", run.Output);
            Assert.Contains("Settings.xml", run.Output);
        }
    }
}
