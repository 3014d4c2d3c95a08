/*
 * Writes up to eight 100TP pages from hex files assigned through Set. Execute walks the page slots
 * in order and loads each assigned file. The file's data must start at address 0 and stay below
 * 128. A protocol-dependent number of bytes is then sent to BslInterface.WriteTp100Page with the
 * one-based page number. Any load, range or write failure stops the run and returns false.
 */
using System;
using BSL_Tools;
using static BSL_Tools.AppComponents;
using Bsl_Cmd;

namespace BSL_Cmd.Actions
{
    public class ActionWrite100Tp : Action
    {
        /// <summary>
        /// Holds one file name per page, indexed 0 to 7 for pages 1 to 8; null means that page is
        /// skipped.
        /// </summary>
        private readonly string[] _hexFile100Tp = new string[8];

        public override bool Execute()
        {
            if (!Enabled)
            {
                return true;
            }
            
            HexFile hexFile;

            // One HexFile object is reused for every page; only its Name changes before each Load.
            hexFile = new HexFile();
            hexFile.Type = HexFile.ContentType.Download;
            
            // write the test page
            for (int i = 0; i < 8; ++i)
            {
                if (_hexFile100Tp[i] != null)
                {
                    // get file name
                    hexFile.Name = _hexFile100Tp[i];
                
                    if (!Action.IsQuite)
                    {
                        CommonDataViewModel.AddApplicationMessage("WRITE 100TP[" + (i + 1) + "]", "loading hex file " + hexFile.Name + "...");
                    }
                    
                    // load the hex file data
                    if (hexFile.Load() == false)
                    {
                        CommonDataViewModel.AddApplicationMessage("WRITE 100TP[" + (i + 1) + "]", hexFile.Name + " cannot load");
                        return false;
                    }
                
                    // check address range

                    if (hexFile.LowestAddress != 0 ||
                        hexFile.HighestAddress >= 128)
                    {
                        CommonDataViewModel.AddApplicationMessage("WRITE 100TP[" + (i + 1) + "]", hexFile.Name + " INVALID");
                        return false;
                    }
                
                    if (!Action.IsQuite)
                    { 
                        Console.WriteLine("WRITE 100TP[" + (i + 1) + "]: ...");
                    }

                    // 127 byte for Protocol V4, 126 byte for V3 and before
                    uint buffer_size = (uint)((BslConfiguration.Protocol == BSL_Tools.Settings.BslProtocol.V4) ? 127 : 126);

                    // copy the complete page to the buffer
                    byte[] data = hexFile.GetData(0x00, buffer_size);
                
                    // The page number sent is one-based, so slot index 2 writes page 3.
                    BslInterface.WriteTp100Page((byte)(i + 1), data);
                
                    // check result
                    if (BslInterface.Success == true)
                    {
                        // Success is reported even in quiet mode.
                        CommonDataViewModel.AddApplicationMessage("WRITE 100TP[" + (i + 1) + "]", hexFile.Name + " SUCCESS");
                    }
                    else
                    {
                        // The error message includes the interface's LastErrorCode.
                        CommonDataViewModel.AddApplicationMessage("WRITE 100TP[" + (i + 1) + "]", hexFile.Name + " ERROR " + BslInterface.LastErrorCode);
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Assigns a file to a page given as the text "1" to "8". Any other text, or a page that is
        /// already assigned, returns false and leaves the table unchanged. The file name is stored
        /// without being checked or loaded here.
        /// </summary>
        public bool Set(string page, string fileName)
        {
            int index = 0;
            
            switch (page)
            {
                case "1":
                    index = 1;
                    break;
                case "2":
                    index = 2;
                    break;
                case "3":
                    index = 3;
                    break;
                case "4":
                    index = 4;
                    break;
                case "5":
                    index = 5;
                    break;
                case "6":
                    index = 6;
                    break;
                case "7":
                    index = 7;
                    break;
                case "8":
                    index = 8;
                    break;
            }

            if (index == 0)
            {
                return false;
            }
            
            // Converts the one-based page number to an array index, so "3" becomes 2.
            --index;
            
            // already defined
            if (_hexFile100Tp[index] != null)
            {
                return false;
            }
            
            _hexFile100Tp[index] = fileName;

            return true;
        }

        public override bool Check()
        {
            // Always passes; file and range errors only surface in Execute.
            return true;
        }
    }
}
