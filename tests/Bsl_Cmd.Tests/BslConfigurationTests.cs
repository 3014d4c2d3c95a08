/*
 * Checks how BslConfiguration judges address ranges: a range counts as inside NVM or RAM only when
 * both of its ends fall in the region of the selected target, and an unknown target name leaves
 * the previous target in place.
 */
using BSL_Tools.Settings;

namespace Bsl_Cmd.Tests
{
    public class BslConfigurationTests
    {
        [Fact]
        public void RangesAreInsideOnlyWhenBothEndsAre()
        {
            var config = new BslConfiguration();
            // With no target name set, there is no region to match, so even a one-byte range at
            // the NVM start is rejected.
            Assert.False(config.IsInNvm(0x11000000, 0x11000000));

            config.TargetName = "DEV36K";
            Assert.Equal(BslProtocol.V3, config.Protocol);
            Assert.True(config.IsInNvm(0x11000000, 0x11008FFF));
            Assert.False(config.IsInNvm(0x10FFFFFF, 0x11000010));
            // DEV36K NVM ends at 0x11008FFF, which is 0x9000 (36K) bytes from 0x11000000, so an
            // end one byte higher fails; its RAM likewise ends after 0xC00 bytes.
            Assert.False(config.IsInNvm(0x11000000, 0x11009000));
            Assert.True(config.IsInRam(0x18000000, 0x18000BFF));
            Assert.False(config.IsInRam(0x18000000, 0x18000C00));
            Assert.False(config.IsInRam(0x11000000, 0x11000010));

            config.TargetName = "NOSUCH";
            // The unknown name "NOSUCH" is ignored and DEV36K stays selected.
            Assert.Equal("DEV36K", config.TargetName);
            config.TargetName = "DEV128K";
            // DEV128K widens NVM to 0x20000 bytes and RAM to 0x1800 bytes.
            Assert.True(config.IsInNvm(0x11000000, 0x1101FFFF));
            Assert.True(config.IsInRam(0x18000000, 0x180017FF));
        }
    }
}
