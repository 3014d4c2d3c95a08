/*
 * Verifies device memory against the hex files held by an ActionDownload, one after another, and
 * stops at the first failure. Each file is placed in the shared CommonDataViewModel.HexFile slot
 * before BslInterface.Verify runs. Progress display is switched on only outside quiet mode and is
 * always switched off after each verify.
 */
using System;
using BSL_Tools;
using static BSL_Tools.AppComponents;
using Bsl_Cmd;

namespace BSL_Cmd.Actions
{
    public class ActionVerify : Action
    {
        /// <summary>
        /// Must be assigned before Execute runs, since Execute reads its hex file slots without a
        /// null check.
        /// </summary>
        public ActionDownload ActionDownload { get; set; }

        public override bool Execute()
        {
            if (!Enabled)
            {
                return true;
            }

            // check if we have any file name specified
            if (ActionDownload.GetHexFile(0) == null)
            {
                CommonDataViewModel.AddApplicationMessage("ERROR", "no hex file loaded for verify");
                return false;
            }

            // Slots are scanned in order up to the first empty one, so a file placed after a gap
            // is never verified.
            for (int i = 0; i < 16; ++i)
            {
                HexFile hexFile = ActionDownload.GetHexFile(i);
                if (hexFile != null)
                {
                    if (!Action.IsQuite)
                    { 
                        CommonDataViewModel.AddApplicationMessage("VERIFY", hexFile.Name);
                    }

                    CommonDataViewModel.HexFile = hexFile;

                    if (!Action.IsQuite)
                    {
                        // enable the progress display
                        Commander.IsProgressEnabled = true;
                    }

                    // verify content of memory with hex file
                    BslInterface.Verify();

                    // disable the progress display
                    Commander.IsProgressEnabled = false;

                    if (!Action.IsQuite)
                    {
                        Console.WriteLine("");
                    }

                    if (BslInterface.Success)
                    {
                        if (!Action.IsQuite)
                        { 
                            CommonDataViewModel.AddApplicationMessage("VERIFY", "SUCCESS");
                        }
                    }
                    else
                    {
                        // FAIL is reported even in quiet mode, and any remaining files are
                        // skipped.
                        CommonDataViewModel.AddApplicationMessage("VERIFY", "FAIL");
                        return false;
                    }
                }
                else
                {
                    break;
                }
            }

            return true;
        }

        public override bool Check()
        {
            return true;
        }
    }    
}
