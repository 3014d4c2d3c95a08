/*
 * Check loads each requested hex file and merges two or more into one image. It rejects any file
 * that is missing, fails to load, or lies outside both the configured RAM and NVM ranges. Execute
 * then downloads each prepared image through the BSL interface and stops at the first failure.
 * Check must run before Execute, because only Check fills the internal list that Execute and
 * GetHexFile read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Bsl_Cmd;
using BSL_Tools;

namespace BSL_Cmd.Actions
{
    public class ActionDownload : Action
    {
        /// <summary>
        /// Paths added by the caller; only Check turns them into loaded HexFile objects.
        /// </summary>
        public List<string> HexFiles = new List<string>(); 
        #region private properties

        /// <summary>
        /// Prepared images; after Check this holds either the single loaded file or one combined
        /// file.
        /// </summary>
        private readonly List<HexFile> _hexFiles = new List<HexFile>();

        #endregion

        #region public methods
        
        public override bool Execute()
        {
            // A disabled action counts as success so the caller's sequence continues.
            if (Enabled == false)
                return true;

            foreach (HexFile hf in _hexFiles)
            {
                if (IsQuite == false)
                    AppComponents.CommonDataViewModel.AddApplicationMessage("DOWNLOAD", hf.Name);
                // The interface takes the image to download from this shared view-model property,
                // so it must be set before Download.
                AppComponents.CommonDataViewModel.HexFile = hf;
                if (IsQuite == false)
                    Commander.IsProgressEnabled = true;
                AppComponents.BslInterface.Download();
                // Cleared even in quiet mode so the progress callback stays silent afterwards.
                Commander.IsProgressEnabled = false;
                if (IsQuite == false)
                    Console.WriteLine();
                if (AppComponents.BslInterface.Success == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null for an out-of-range index, including any index before Check has filled the
        /// list.
        /// </summary>
        public HexFile GetHexFile(int index)
        {
            if (index < 0 || index >= _hexFiles.Count)
            {
                return null;
            }
            return _hexFiles[index];
        }

        public override bool Check()
        {
            if (Enabled == false)
                return true;
            foreach (string hexFile in HexFiles)
            {
                if (hexFile==null  ||  File.Exists(hexFile) == false)
                {
                    AppComponents.CommonDataViewModel.AddApplicationMessage("DOWNLOAD","cannot load file " + hexFile);
                    return false;
                }
                HexFile hf = new HexFile();
                hf.Type = HexFile.ContentType.Data;
                hf.Name = hexFile;
                // Same fill value that CombineHexFiles uses for the combined image and tests
                // against when merging.
                hf.PlaceHolder = 0xff;
                if (hf.Load() == false)
                {
                    AppComponents.CommonDataViewModel.AddApplicationMessage("DOWNLOAD", "cannot load file " + hexFile);
                    return false;
                }
                // A file is accepted only when its whole address span fits in RAM or in NVM; this
                // failure returns false without a message.
                if (AppComponents.BslConfiguration.IsInRam(hf.LowestAddress, hf.HighestAddress) == false &&
                    AppComponents.BslConfiguration.IsInNvm(hf.LowestAddress, hf.HighestAddress) == false)
                {
                    return false;
                }

                _hexFiles.Add(hf);
            }

            CombineHexFiles();

            return true;
        }

        /// <summary>
        /// Returns true in every path; with zero or one file the list is left unchanged.
        /// </summary>
        private bool CombineHexFiles()
        {
            if (_hexFiles.Count < 2)
                return true;

            // find lowest and highest address
            uint lowerst = UInt32.MaxValue;
            uint highest = 0;
            Trace.WriteLine("CombineHexFiles");
            foreach (var hex in _hexFiles)
            {
                Trace.WriteLine(string.Format("  {2,-15} 0x{0:X8} - 0x{1:X8}", hex.LowestAddress, hex.HighestAddress, hex.Name));
                if (hex.LowestAddress < lowerst)
                    lowerst = hex.LowestAddress;
                if (hex.HighestAddress > highest)
                    highest = hex.HighestAddress;
            }

            // create combined hex file with lowest addess at 128Byte boundarry
            lowerst &= ~(uint)0x7f;
            highest |= 0x7f;
            uint length = highest - lowerst + 1;
            Trace.WriteLine(string.Format("  {2,-15} 0x{0:X8} - 0x{1:X8}", lowerst, highest, "COMBINED FILE"));

            HexFile combinedFile = new HexFile(lowerst, length, 0xff);
           
            // add all data to the files in blocks up to the next 128Byte boundary
            foreach (var hex in _hexFiles)
            {
                uint addr = hex.LowestAddress;
                while (addr <= hex.HighestAddress)
                {
                    // Length up to the next 128-byte boundary: addr 0x1234 gives 128 - 0x34 =
                    // 0x4C, so the next addr is 0x1280 and later chunks are a full 128 bytes.
                    uint l = 128 - (addr & 0x7f);
                    byte[] data = hex.GetData(addr, l);
                    if (data != null)
                    {
                        // A chunk that is all 0xff is skipped so it cannot overwrite data placed
                        // by an earlier file.
                        if (data.Any(b => b != 0xff))
                        {
                            // 0xff bytes of this chunk keep what an earlier file put there
                            byte[] combined = combinedFile.GetData(addr, l);
                            for (int i = 0; i < l; i++)
                                if (data[i] == 0xff)
                                    data[i] = combined[i];
                            // Where two files both put a byte other than 0xff at the same address,
                            // the file later in the list wins.
                            combinedFile.Load(data, addr);
                        }
                    }
                    addr += l;
                }
            }

            // The per-file images are replaced, so Execute downloads only the combined image.
            _hexFiles.Clear();
            _hexFiles.Add(combinedFile);
            return true;
        }

        #endregion
    }
}
