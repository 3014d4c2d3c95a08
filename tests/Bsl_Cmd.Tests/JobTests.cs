/*
 * Drives the built tool end to end through Device. Each test gets a fresh folder and a BslTarget
 * process, runs one or more tool invocations against it, and checks exit codes, printed lines and,
 * through -RO read-outs loaded back as HexFile, the target's memory. The target process lives
 * until Device is disposed, so a later run inside one test sees what an earlier download, erase,
 * protection change or NAD change left behind.
 */
using System.Linq;
using BSL_Tools;

namespace Bsl_Cmd.Tests
{
    /// <summary>
    /// Each job of the tool against the stand-in target, and the paths the jobs rest on.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The second connect field is the NAD. A fresh target answers to 0x7F, as the NacNad test
        /// shows by moving it to 34.
        /// </summary>
        private const string Connect = "-CN=115200,0x7F";
        /// <summary>
        /// Code is the 256 byte values 0 to 255 in order.
        /// </summary>
        private static readonly byte[] Code = Enumerable.Range(0, 0x100).Select(i => (byte)i).ToArray();

        [Fact]
        public void DownloadVerifyAndReadOutGiveTheFileBack()
        {
            using var device = new Device();
            string file = device.Hex("app.hex", 0x11000010, Code);

            var run = device.Run(Connect, "-T=DEV36K", "-EF", "-D=" + file, "-V=1");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("ERASE: full chip", run.Output);
            Assert.Contains("100% success", run.Output);
            Assert.Contains("VERIFY: SUCCESS", run.Output);

            // The read-out covers 0x180 bytes. The download filled 0x11000010 to 0x1100010F, so
            // the 0x70 bytes from 0x11000110 to 0x1100017F must still be erased to 0xff.
            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-RO=out.hex,0x11000000-0x1100017F").ExitCode);
            HexFile readOut = device.Load("out.hex");
            Assert.Equal(0x11000000u, readOut.LowestAddress);
            Assert.Equal(0x1100017Fu, readOut.HighestAddress);
            Assert.Equal(Code, readOut.GetData(0x11000010, 0x100));
            Assert.All(readOut.GetData(0x11000110, 0x70), b => Assert.Equal(0xff, b));
        }

        [Fact]
        public void SeveralFilesAreCombinedIntoOneDownload()
        {
            using var device = new Device();
            // the second file ends one byte into a new 128-byte block; the third shares the first
            // file's block and is given before it
            string first = device.Hex("first.hex", 0x11000000, Code.Take(0x20).ToArray());
            // 0x81 bytes from 0x11000400 end at 0x11000480, the first byte of the next 128-byte
            // block.
            string second = device.Hex("second.hex", 0x11000400, Code.Take(0x81).ToArray());
            // 0x11000040 falls in the block 0x11000000 to 0x1100007F that the first file also
            // writes.
            string third = device.Hex("third.hex", 0x11000040, Code.Take(4).ToArray());

            // The third file is given before the first. Both must survive, so combining the files
            // must not let one block write undo the other.
            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-D=" + third, "-D=" + first, "-D=" + second, "-V=1").ExitCode);

            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-RO=out.hex,0x11000000-0x110004FF").ExitCode);
            HexFile readOut = device.Load("out.hex");
            Assert.Equal(Code.Take(0x20), readOut.GetData(0x11000000, 0x20));
            Assert.Equal(Code.Take(0x81), readOut.GetData(0x11000400, 0x81));
            Assert.Equal(Code.Take(4), readOut.GetData(0x11000040, 4));
        }

        [Fact]
        public void FileOutsideTheTargetFailsBeforeConnect()
        {
            using var device = new Device();
            // 0x11008F80 plus 0x100 bytes ends at 0x1100907F, past the last DEV36K NVM byte
            // 0x11008FFF.
            string file = device.Hex("app.hex", 0x11008F80, Code);

            // The NAD 1 given here is not the one the target answers to, so a connect attempt
            // would print "try again". Its absence shows the range check fails before any connect.
            var run = device.Run("-CN=115200,1", "-T=DEV36K", "-D=" + file);
            Assert.Equal(10, run.ExitCode);
            Assert.DoesNotContain("try again", run.Output);
        }

        [Fact]
        public void EraseRangeLeavesTheRestAndFullEraseClearsAll()
        {
            using var device = new Device();
            string file = device.Hex("app.hex", 0x11000000, Code);
            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-D=" + file).ExitCode);

            // Only the first 0x80 of the 0x100 downloaded bytes are erased. The read-out then
            // checks that both halves look as expected.
            var run = device.Run(Connect, "-T=DEV36K", "-ER=0x11000000-0x1100007F");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("ERASE: range 0x11000000 - 0x1100007F", run.Output);

            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-RO=out.hex,0x11000000-0x110000FF").ExitCode);
            HexFile readOut = device.Load("out.hex");
            Assert.All(readOut.GetData(0x11000000, 0x80), b => Assert.Equal(0xff, b));
            Assert.Equal(Code.Skip(0x80), readOut.GetData(0x11000080, 0x80));

            // A full erase needs no target name and works at 57600 baud as well.
            Assert.Equal(0, device.Run("-CN=57600,0x7F", "-EF").ExitCode);
            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-RO=out.hex,0x11000000-0x110000FF").ExitCode);
            Assert.All(device.Load("out.hex").GetData(0x11000000, 0x100), b => Assert.Equal(0xff, b));
        }

        [Fact]
        public void Tp100PageReadsBackWhatWasWritten()
        {
            using var device = new Device();
            // The page gets 127 bytes valued 1 to 127, one short of the 128 bytes read back.
            byte[] page = Enumerable.Range(0, 127).Select(i => (byte)(i + 1)).ToArray();
            string file = device.Hex("page.hex", 0, page);

            var run = device.Run(Connect, "-T=DEV128K", "-W100TP=3," + file);
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("WRITE 100TP[3]: page.hex SUCCESS", run.Output);

            // Reading a 100TP page needs no target name. The read-back file starts at address 0
            // with HighestAddress 127.
            Assert.Equal(0, device.Run(Connect, "-R100TP=3,p3.hex").ExitCode);
            HexFile readBack = device.Load("p3.hex");
            Assert.Equal(127u, readBack.HighestAddress);
            Assert.Equal(page, readBack.GetData(0, 127));
            // The unwritten last byte of the page reads back as 0xff.
            Assert.Equal(0xff, readBack.GetData(127, 1)[0]);
        }

        [Fact]
        public void ProtectionRefusesReadAndWrongPasswordAndRightOneErases()
        {
            using var device = new Device();
            string file = device.Hex("app.hex", 0x11000000, Code);
            // Protection is set with 0x5A, the value that must be given later with -PR to remove
            // it.
            var run = device.Run(Connect, "-T=DEV36K", "-D=" + file, "-PS=0x5A");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("PROTECTION: set", run.Output);

            run = device.Run(Connect, "-T=DEV36K", "-RO=out.hex,0x11000000-0x110000FF");
            Assert.Equal(10, run.ExitCode);
            Assert.Contains("ActionReadOut has finished erroneous", run.Output);

            // A wrong value for -PR fails with exit code 10.
            Assert.Equal(10, device.Run(Connect, "-PR=0x11").ExitCode);

            run = device.Run(Connect, "-PR=0x5A");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("PROTECTION: removed, reconnection is necessary", run.Output);

            Assert.Equal(0, device.Run(Connect, "-T=DEV36K", "-RO=out.hex,0x11000000-0x110000FF").ExitCode);
            // Removing protection with the right value also erased the downloaded code, so the
            // whole range reads 0xff.
            Assert.All(device.Load("out.hex").GetData(0x11000000, 0x100), b => Assert.Equal(0xff, b));
        }

        [Fact]
        public void ProtectionResetStopsFurtherActions()
        {
            using var device = new Device();
            Assert.Equal(0, device.Run(Connect, "-PS=0x5A").ExitCode);

            // After protection is removed in the same run, the tool refuses the following -EF,
            // prints no ERASE line and exits with 10.
            var run = device.Run(Connect, "-PR=0x5A", "-EF");
            Assert.Equal(10, run.ExitCode);
            Assert.Contains("PROTECTION: cannot execute further commands.", run.Output);
            Assert.DoesNotContain("ERASE", run.Output);
        }

        [Fact]
        public void NacNadChangesTheNadThatConnects()
        {
            using var device = new Device();
            // The NAD is given in decimal: 34 here becomes 0x22 for the connect in the last run.
            var run = device.Run(Connect, "-NACNAD=1,34,F");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("NAD: set NAD 34", run.Output);

            run = device.Run(Connect, "-EF");
            Assert.Equal(10, run.ExitCode);
            // With the old NAD 0x7F, the output holds exactly two try-again lines before the
            // connect error.
            Assert.Equal(2, run.Output.Split("-->: try again").Length - 1);
            Assert.Contains("ERROR: cannot connect to target!", run.Output);

            Assert.Equal(0, device.Run("-CN=115200,0x22", "-EF").ExitCode);
        }

        [Fact]
        public void RunStartsTheCodeInNvmAndInRam()
        {
            using var device = new Device();
            // Starting code in NVM needs neither a target name nor a download.
            var run = device.Run(Connect, "-R=NVM");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("RUN: in NVM", run.Output);

            string file = device.Hex("ram.hex", 0x18000000, Code);
            // 0x18000000 is the DEV36K RAM start, and the 0x100 bytes fit within its 0xC00 bytes,
            // so the download lands in RAM before it is run.
            run = device.Run(Connect, "-T=DEV36K", "-D=" + file, "-R=RAM");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("RUN: in RAM", run.Output);
        }

        [Fact]
        public void QuietModePrintsNoProgressNorInformation()
        {
            using var device = new Device();
            string file = device.Hex("app.hex", 0x11000000, Code);

            var run = device.Run(Connect, "-T=DEV36K", "-Q", "-EF", "-D=" + file, "-V=1", "-R=NVM");
            Assert.Equal(0, run.ExitCode);
            // No '%' in the output means no progress percentages. Only the final success line is
            // printed.
            Assert.DoesNotContain("%", run.Output);
            Assert.DoesNotContain("ERASE", run.Output);
            Assert.DoesNotContain("DOWNLOAD", run.Output);
            Assert.DoesNotContain("VERIFY", run.Output);
            Assert.DoesNotContain("RUN", run.Output);
            Assert.Contains("SUCCESS: all actions executed successful", run.Output);
        }
    }
}
