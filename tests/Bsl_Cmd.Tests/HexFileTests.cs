/*
 * Tests HexFile on its own: loading Intel HEX text from a temporary file, the address span and gap
 * filling that GetData reports, rejection of bad lines or a missing file, and a save-then-load
 * round trip. Every test writes its own temporary file and deletes it afterwards.
 */
using System.IO;
using BSL_Tools;

namespace Bsl_Cmd.Tests
{
    public class HexFileTests
    {
        /// <summary>
        /// Writes the lines to a fresh temporary file, asserts that the load succeeds, and deletes
        /// the file before returning the loaded object.
        /// </summary>
        private static HexFile Parse(params string[] lines)
        {
            string name = Path.GetTempFileName();
            File.WriteAllLines(name, lines);
            var hexFile = new HexFile { Name = name };
            Assert.True(hexFile.Load());
            File.Delete(name);
            return hexFile;
        }

        [Fact]
        public void LoadsRecordsAfterAnExtendedAddress()
        {
            // The extended-address record puts the two data records at 0x11000000 and 0x11000010.
            // The start-address and end-of-file records add no data.
            HexFile hexFile = Parse(":020000041100E9", ":0400000001020304F2", ":02001000AABB89", ":0400000511000000E6", ":00000001FF");
            Assert.Equal(0x11000000u, hexFile.LowestAddress);
            Assert.Equal(0x11000011u, hexFile.HighestAddress);
            // The fifth byte, at 0x11000004, lies in the gap before 0x11000010 and reads back as
            // 0xff.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xff }, hexFile.GetData(0x11000000, 5));
            // A request that starts inside the span is filled with 0xff past HighestAddress. A
            // request starting beyond HighestAddress or below LowestAddress gives null instead.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xff, 0xff }, hexFile.GetData(0x11000010, 4));
            Assert.Null(hexFile.GetData(0x11000012, 1));
            Assert.Null(hexFile.GetData(0x10FFFFFF, 1));
        }

        [Fact]
        public void BadChecksumOrMalformedLineFailsToLoad()
        {
            string name = Path.GetTempFileName();
            var hexFile = new HexFile { Name = name };
            // The lines have, in order, a wrong checksum, no leading colon, a byte count of 4 with
            // only 3 data bytes, and a checksum cut to one digit.
            foreach (string line in new[] { ":0400000001020304F3", "0400000001020304F2", ":04000000010203F2", ":0400000001020304F" })
            {
                File.WriteAllLines(name, new[] { line, ":00000001FF" });
                Assert.False(hexFile.Load());
            }
            File.Delete(name);
            // Once the file is gone, Load returns false rather than throwing.
            Assert.False(hexFile.Load());
        }

        [Fact]
        public void SaveThenLoadGivesTheSameBytesAcrossA64KBoundary()
        {
            byte[] data = new byte[0x40];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7);
            var saved = new HexFile { Name = Path.GetTempFileName() };
            // 0x1100FFE8 plus 0x40 bytes ends at 0x11010027, so the last 0x28 bytes lie above the
            // 0x11010000 boundary and need a new upper address in the saved file.
            Assert.True(saved.Save(0x1100FFE8, data));

            var loaded = new HexFile { Name = saved.Name };
            Assert.True(loaded.Load());
            File.Delete(saved.Name);
            Assert.Equal(0x1100FFE8u, loaded.LowestAddress);
            Assert.Equal(0x11010027u, loaded.HighestAddress);
            Assert.Equal(data, loaded.GetData(0x1100FFE8, 0x40));
        }

        [Fact]
        public void SaveToAnUnwritablePathFails()
        {
            var hexFile = new HexFile { Name = Path.Combine(Path.GetTempPath(), "no-such-folder", "x.hex") };
            // A missing folder makes Save return false instead of throwing.
            Assert.False(hexFile.Save(0, new byte[] { 1 }));
        }
    }
}
