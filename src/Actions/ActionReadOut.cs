/*
 * Reads a memory range from the device into a hex file, announcing the range first unless quiet
 * mode is on. Check accepts the range only when BslConfiguration places it in NVM, and a disabled
 * action passes both Check and Execute.
 */
using System;
using BSL_Tools;
using static BSL_Tools.AppComponents;

namespace BSL_Cmd.Actions
{
    public class ActionReadOut : Action
    {
        public string HexFileName { get; set; }
        public uint StartAddress { get; set; }
        public uint EndAddress { get; set; }

        public ActionReadOut()
        {
            // Default output path, relative to the working directory, used unless HexFileName is
            // assigned.
            HexFileName = ".\\readout.hex";
        }

        public override bool Execute()
        {
            if (!Enabled)
            {
                return true;
            }

            if (!Action.IsQuite)
            {
                CommonDataViewModel.AddApplicationMessage("READ OUT", "0x" + StartAddress.ToString("X8") + " - 0x" + EndAddress.ToString("X8"));
            }

            BslInterface.ReadOut(HexFileName, StartAddress, EndAddress);
            Console.WriteLine("");

            // The result is the interface's Success flag as left by ReadOut.
            return BslInterface.Success;
        }

        public override bool Check()
        {
            if (!Enabled)
            {
                return true;
            }

            return BslConfiguration.IsInNvm(StartAddress, EndAddress);
        }
    }
}
