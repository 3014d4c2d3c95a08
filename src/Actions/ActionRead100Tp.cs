/*
 * Reads up to eight 100TP pages from the target and saves each one to its own hex file. Set maps a
 * page number from "1" to "8" to a slot that holds the output file name. Execute reads the
 * requested pages in ascending order, skips empty slots, and stops at the first read or save
 * error.
 */
using BSL_Cmd;
using BSL_Cmd.Actions;
using BSL_Tools;

namespace BSL_Cmd.Actions
{
    public class ActionRead100Tp : Action
    {
        #region private properties

        /// <summary>
        /// Index 0 holds page 1; a null entry means that page is not requested.
        /// </summary>
        private readonly string[] _hexFile100Tp = new string[8];

        #endregion

        #region public methods

        public override bool Execute()
        {
            if (Enabled == false)
                return true;

            // One HexFile object is reused for every page; only its Name changes.
            HexFile hexFile = new HexFile {Type = HexFile.ContentType.Tp100};

            for (int i = 0; i < 8; i++ )
            {
                if (_hexFile100Tp[i] != null)
                {
                    byte[] data;
                    // Page numbers passed to the interface are 1-based, so slot i reads page i+1.
                    AppComponents.BslInterface.ReadTp100Page((byte) (1 + i), out data);
                    if (AppComponents.BslInterface.Success)
                    {
                        hexFile.Name = _hexFile100Tp[i];
                        if (hexFile.Save(0, data))
                        {
                            AppComponents.CommonDataViewModel.AddApplicationMessage("READ 100TP[" + (i + 1) + "]", "SUCCESS");
                        }
                        else
                        {
                            AppComponents.CommonDataViewModel.AddApplicationMessage("READ 100TP[" + (i + 1) + "]", "cannot write file " + hexFile.Name);
                            return false;
                        }
                    }
                    else
                    {
                        AppComponents.CommonDataViewModel.AddApplicationMessage("READ 100TP[" + (i + 1) + "]", "ERROR " + AppComponents.BslInterface.LastErrorCode);
                        return false;
                    }
                }

            }
            
            return true;
        }


        public bool Set(string page, string fileName)
        {
            int pageVal = 0;
            switch (page)
            {
                case "1":
                    // Masking the ASCII digit with 0xf gives its value: '3' is 0x33, so pageVal
                    // becomes 3, which maps to slot 2.
                    pageVal = page[0] & 0xf;
                    break;
                case "2":
                    pageVal = page[0] & 0xf;
                    break;
                case "3":
                    pageVal = page[0] & 0xf;
                    break;
                case "4":
                    pageVal = page[0] & 0xf;
                    break;
                case "5":
                    pageVal = page[0] & 0xf;
                    break;
                case "6":
                    pageVal = page[0] & 0xf;
                    break;
                case "7":
                    pageVal = page[0] & 0xf;
                    break;
                case "8":
                    pageVal = page[0] & 0xf;
                    break;
            }

            // Any string other than "1" to "8", including "0", "9" or "01", leaves pageVal at 0
            // and is rejected.
            if (pageVal == 0)
                return false;
           
            pageVal--;

            // A page can be requested only once; a second Set for the same page fails.
            if (_hexFile100Tp[pageVal] != null)
                return false;

            _hexFile100Tp[pageVal] = fileName;
            return true;
        }

        #endregion
        
        public override bool Check()
        {
            return true;
        }
    }
}
