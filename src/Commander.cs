using System;
using System.Linq;
using BSL_Cmd.Actions;
using BSL_Tools;
using BSL_Tools.Settings;
using Action = BSL_Cmd.Actions.Action;

namespace Bsl_Cmd
{
    public class Commander
    {

        private static bool percentage100Reached;

        public static bool IsProgressEnabled { get; set; }

        #region private properties

        private readonly ActionErase _erase = new ActionErase();
        private readonly ActionDownload _download = new ActionDownload();
        private readonly ActionReadOut _readOut = new ActionReadOut();
        private readonly ActionVerify _verify = new ActionVerify();
        private readonly ActionRead100Tp _read100Tp = new ActionRead100Tp();
        private readonly ActionWrite100Tp _write100Tp = new ActionWrite100Tp();
        private readonly ActionProtection _protectionSet = new ActionProtection();
        private readonly ActionProtection _protectionReset = new ActionProtection();
        private readonly ActionRun _run = new ActionRun();
        private readonly ActionNacNad _nacNad = new ActionNacNad();
        private readonly Action[] _actions;
        private readonly int[] _baudRates = {9600, 19200, 38400, 57600, 115200};
        private bool _comModeSelected;
        private byte _nad;
        private byte _vsPowerOff = 1;
        private int linDelay = 1;
        private uint resetDuration = 300;
        // list of lin delay limits in [ms]
        private readonly int[] _linDelayLimits = {2, 6, 11, 17, 75, 90};

        #endregion

        #region public methods

        // constructor 
        public Commander()
        {
            // register callback functions
            AppComponents.ConnectionStateChanged += DummyCallback;
            AppComponents.HexFileLoaded += DummyCallback;
            AppComponents.ExecExpertAction += ExecExpertActionCallback;
            AppComponents.SetProgressValue += SetProgressCallback;
            AppComponents.ConfigurationChanged += DummyCallback;

            AppComponents.CommonDataViewModel.ExpertMode = true;

            _protectionReset.IsReset = false;
            _protectionReset.IsSet = false;
            _protectionSet.IsReset = false;
            _protectionSet.IsSet = false;

            IsProgressEnabled = false;

            _actions = new Action[] {_protectionReset, _readOut, _erase, _download, _verify, _read100Tp, _write100Tp,
                                     _nacNad, _protectionSet, _run };

            _verify.ActionDownload = _download;
        }

        /// <summary>
        /// analyzes all command line arguments and creates the actions accordingly to execute
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool Analyze(string[] args)
        {
            bool ok = true;
            AppComponents.BslInterface.Verbose = false;
            AppComponents.BslConfiguration.TargetName ="unknown";

            if (args.Length > 0)
            {
                // interpret command
                foreach (string s in args)
                {
                    ok = AnalyzeCommand(s);
                    if (!ok)
                    {
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "invalid argument '" + s + "'");
                        break;
                    }
                }
            }
           
            return ok;
        }

        public bool Execute()
        {
            bool connect = false;

            // check all actions
            foreach (Action act in _actions)
            {
                if (act.Check() == false)
                {
                    return false;
                }
            }

            // configure connection parameters
            AppComponents.BslConfiguration.LinDelay = linDelay;
            AppComponents.BslConfiguration.ReserDuration2 = resetDuration;

            System.Diagnostics.Trace.WriteLine("Reset duration is " + resetDuration + ", LIN delay is " + _linDelayLimits[linDelay] + " msec");

            // connect
            for (int i = 0; i < 3; i++)
            {
                if (i > 0)
                {
                    AppComponents.CommonDataViewModel.AddApplicationMessage("-->", "try again");
                }
                connect = AppComponents.BslInterface.Connect(_nad, _vsPowerOff);
                if (connect)
                    break;
            }
            if (connect == false)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "cannot connect to target!");
                return false;
            }

            AppComponents.CommonDataViewModel.ExpertMode = true;

            //execute all actions
            for (int i = 0; i < _actions.Length; i++)
            {
                Action act = _actions[i];
                if (act.IsEnabled)
                {
                    if (act.Execute() == false)
                    {
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", act + " has finished erroneous");
                        return false;
                    }
                    if (act is ActionProtection && (act as ActionProtection).IsReset)
                    {
                        AppComponents.CommonDataViewModel.AddApplicationMessage("PROTECTION", "removed, reconnection is necessary");
                        for (int j = i + 1; j < _actions.Length; j++)
                        {
                            if (_actions[j].IsEnabled)
                            {
                                AppComponents.CommonDataViewModel.AddApplicationMessage("PROTECTION", "cannot execute further commands.");
                                return false;
                            }
                        }
                    }
                }
            }

            AppComponents.CommonDataViewModel.AddApplicationMessage("SUCCESS", "all actions executed successful");
            return true;
        }

        private int ConvertLinDelay(string s)
        {
            int lin = 0;
            if (Int32.TryParse(s, out lin) == false)
                lin = 11;

            for (int i = 0; i < _linDelayLimits.Length; i++)
            {
                if (lin <= _linDelayLimits[i])
                    return i;
            }
            return _linDelayLimits.Length-1;
        }

        /// <summary>
        /// converts the communication parameter into baudrate and NAD
        /// sets the NAD and the connection mode
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool ConvertCommParam(string s)
        {
            if (_comModeSelected)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "communication mode already defined");
                return false;
            }

            int baud = 9600;
            uint id = 0x100;
            string[] a = s.Split(',');

            if (a.Length == 2)
            {
                // hex number
                if (!int.TryParse(a[0], out baud))
                {
                    baud = (int)Utils.ConvertHex(a[0]);
                }
                if (_baudRates.Any(i => (i == baud)) == false)
                {
                    baud = 0;
                }

                if (!uint.TryParse(a[1], out id))
                {
                    id = Utils.ConvertHex(a[1]);
                }
            }

            if (baud == 0 || id > 0xff)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "invalid communication parameters");
                return false;
            }
            AppComponents.BslConfiguration.Baudrate = baud;
            _nad = (byte)id;
            _comModeSelected = true;

            return true;
        }

        /// <summary>
        /// converts string "start-end" into addresses
        /// </summary>
        /// <param name="s"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private bool ConvertRange(string s, out uint start, out uint end)
        {
            start = 0;
            end = 0;

            string[] a = s.Split('-');
            if (a.Length != 2)
            {
                return false;
            }
            start = Utils.ConvertHex(a[0]);
            end = Utils.ConvertHex(a[1]);
            return true;
        }

        /// <summary>
        /// analyze one command line argument a creates the actions accordingly
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool AnalyzeCommand(string s)
        {
            string[] x = s.Split('=');
            switch (x[0].ToUpper())
            {
                case "-CN":
                    if (x.Length != 2)
                        return false;

                    if (!ConvertCommParam(x[1]))
                        return false;

                    AppComponents.BslConfiguration.ConnectionMode = ConnectionMode.Normal;
                    break;

                case "-CF":
                    if (x.Length != 2)
                        return false;

                    if (!ConvertCommParam(x[1]))
                        return false;

                    AppComponents.BslConfiguration.ConnectionMode = ConnectionMode.FastLin;
                    break;

                case "-CFO":
                    if (x.Length != 2)
                        return false;

                    if (!ConvertCommParam(x[1]))
                        return false;

                    if (AppComponents.BslConfiguration.Baudrate != 115200) // fast LIN always with 115.2kBaud
                    {
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "invalid baudrate (" + AppComponents.BslConfiguration.Baudrate + ")for fast LIN only");
                        return false;
                    }

                    AppComponents.BslConfiguration.ConnectionMode = ConnectionMode.FastLinOnly;
                    break;

                case "-CU":
                    if (x.Length != 2)
                        return false;

                    if (!ConvertCommParam(x[1]))
                        return false;

                    AppComponents.BslConfiguration.ConnectionMode = ConnectionMode.Uart;
                    break;

                case "-EF": // erase chip
                    {
                        _erase.IsEnabled = true;
                        AppComponents.BslConfiguration.EraseMode = EraseMode.FullChip;
                    }
                    break;

                case "-EU": // erase used area  (only for BN/F2/FO in NVM !!! Reset duration)
                    AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "erase used sectors (-EU) is no more supported!");
                    AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "Please use the Option -ER (erase range)!");
                    return false;

                case "-ER": // erase range
                    {
                        if (x.Length != 2)
                            return false;

                        uint start;
                        uint end;
                        if (!ConvertRange(x[1], out start, out end))
                            return false;

                        if (start >= end)
                            return false;

                        AppComponents.BslConfiguration.EraseStart = start;
                        AppComponents.BslConfiguration.EraseEnd = end;
                        _erase.IsEnabled = true;
                        AppComponents.BslConfiguration.EraseMode = EraseMode.Range;
                    }
                    break;

                case "-V": // verify after download
                    _verify.IsEnabled = true;
                    break;

                case "-D": // download hex file
                    if (x.Length != 2)
                        return false;

                    _download.HexFiles.Add(x[1]);
                    _download.IsEnabled = true;
                    break;

                case "-PS": // protection set
                    {
                        if (x.Length != 2)
                            return false;

                        uint p = Utils.ConvertHex(x[1]);
                        if (p > 0xff)
                            return false;
                        _protectionSet.PasswordSet = (byte)p;
                        _protectionSet.IsEnabled = true;
                        _protectionSet.IsSet = true;
                    }
                    break;

                case "-PR": // protection reset
                    {
                        if (x.Length != 2)
                            return false;

                        uint pr = Utils.ConvertHex(x[1]);
                        if (pr > 0xff)
                            return false;

                        _protectionReset.PasswordReset = (byte)pr;
                        _protectionReset.IsEnabled = true;
                        _protectionReset.IsReset = true;
                        break;
                    }
                case "-VS": // VS pin
                    {
                        if (x.Length != 2)
                            return false;
                        int vs;
                        if (int.TryParse(x[1], out vs) == false)
                            return false;

                        if (vs < 0 || vs > 2)
                            return false;
                        _vsPowerOff = (byte)vs;
                    }
                    break;

                case "-R": // run 
                    if (x.Length != 2)
                        return false;

                    switch (x[1].ToUpper())
                    {
                        case "RAM":
                            _run.StartInNvam = false;
                            break;
                        case "NVM":
                            _run.StartInNvam = true;
                            break;
                        default:
                            return false;
                    }
                    _run.IsEnabled = true;
                    break;

                case "-T": // target configuration
                    if (x.Length != 2)
                        return false;

                    AppComponents.BslConfiguration.TargetName = x[1];
                    if (AppComponents.BslConfiguration.TargetName != x[1])
                    {
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "invalid target name " + x[1]);
                        return false;
                    }
                    break;

                case "-R100TP": // read 100TP
                    {
                        if (x.Length != 2)
                            return false;

                        int commaIndex = x[1].IndexOf(',');
                        if (commaIndex < 1)
                            return false;
                        if (_read100Tp.Set(x[1].Substring(0, commaIndex), x[1].Substring(commaIndex + 1)) == false)
                            return false;
                        _read100Tp.IsEnabled = true;
                    }
                    break;

                case "-RO":
                    {
                        if (x.Length != 2)
                            return false;

                        int commaIndex = x[1].IndexOf(',');
                        if (commaIndex < 3) // minimum filename length
                            return false;

                        _readOut.HexFileName = x[1].Substring(0, commaIndex);

                        uint start;
                        uint end;
                        if (!ConvertRange(x[1].Substring(commaIndex + 1), out start, out end))
                            return false;

                        if (start >= end)
                            return false;

                        _readOut.StartAddress = start;
                        _readOut.EndAddress = end;
                        _readOut.IsEnabled = true;
                    }
                    break;

                case "-Q": // quite mode
                    AppComponents.BslInterface.Verbose = false;
                    Action.IsQuite = true;
                    break;

                case "-W100TP": // write 100TP
                    {
                        if (x.Length != 2)
                            return false;

                        int commaIndex = x[1].IndexOf(',');
                        if (commaIndex < 1)
                            return false;
                        if (_write100Tp.Set(x[1].Substring(0, commaIndex), x[1].Substring(commaIndex + 1)) == false)
                            return false;
                        _write100Tp.IsEnabled = true;
                    }
                    break;

                case "-NACNAD": // NAC, NAD and BSL mode
                    {
                        if (x.Length != 2)
                            return false;

                        int commaIndex = x[1].IndexOf(',');
                        if (commaIndex < 1)
                            return false;

                        int secondCommaIndex = x[1].Substring(commaIndex + 1).IndexOf(',');
                        if (secondCommaIndex < 0)
                            return false;

                        int nac;
                        int nad;
                        if (!int.TryParse(x[1].Substring(0, commaIndex), out nac) || !int.TryParse(x[1].Substring(commaIndex + 1, secondCommaIndex), out nad))
                            return false;
                        bool fastLin = false;

                        secondCommaIndex += commaIndex + 1;
                        if (secondCommaIndex + 1 >= x[1].Length)
                            return false;
                        if (x[1][secondCommaIndex + 1] == 'F' || x[1][secondCommaIndex + 1] == 'f')
                            fastLin = true;
                        else if (x[1][secondCommaIndex + 1] != 'L' && x[1][secondCommaIndex + 1] != 'l')
                        { // shouldn't happen!
                            return false;
                        }

                        if (nac < 0 || nac > 0xff || nad < 0 || nad > 0xff)
                            return false;

                        if (_nacNad.Set((byte)nac, (byte)nad, fastLin) == false)
                            return false;

                        _nacNad.IsEnabled = true;
                    }
                    break;

                // reset pulse duration
                case "-TOFF":
                    {
                        if (x.Length != 2)
                            return false;

                        if (UInt32.TryParse(x[1], out resetDuration) == false)
                            resetDuration = 300;

                        System.Diagnostics.Trace.WriteLine("RESET duration is " + resetDuration + "ms");

                    }
                    break;

                // delay between deassert of RESET pusle and start of LIN communication
                case "-TLIN":
                    {
                        if (x.Length != 2)
                            return false;

                        linDelay = ConvertLinDelay(x[1]);

                        System.Diagnostics.Trace.WriteLine("LIN delay is " + _linDelayLimits[linDelay] + "ms (" + linDelay + ")");
                    }
                    break;

                default:
                    return false;
            }
            return true;
        }

        public void PrintHeader()
        {
           string version = "v1.2 build 1835";

#if DEBUG
            // Debug only code.
            version += " DEBUG";
#endif
            Console.WriteLine("");
            Console.WriteLine("-----------------------------------------------------");
            Console.WriteLine("Bootstrap Loader Command Line Tool " + version);
            Console.WriteLine("-----------------------------------------------------");
        }

        public void PrintUsage()
        {
            Console.WriteLine("Valid commands are:");
            Console.WriteLine("");
            Console.WriteLine("-Cmode=baud,NAD          connection mode and baud rate");
            Console.WriteLine("-EF                      erase full chip");
            Console.WriteLine("-ER=start-end            erase range");
            Console.WriteLine("-D=\"hex_file\"            download hex file (repeatable)");
            Console.WriteLine("-VS=n                    function of VS pin. 0: off, 1:on, 2:off during reset");
            Console.WriteLine("-V=1                     verify after download");
            Console.WriteLine("-PS=password             set protection");
            Console.WriteLine("-PR=password             reset protection");
            Console.WriteLine("-R100TP=page,\"hex_file\"  read the selected 100TP page and save it");
            Console.WriteLine("-RO=\"hex_file\",start-end  read out range into hex");
            Console.WriteLine("-R=NVM                   run in NVM");
            Console.WriteLine("-R=RAM                   run in RAM");
            Console.WriteLine("-T=device                target device");
            Console.WriteLine("-NACNAD=nac,nad,bslMode  set NAC, NAD and BSL mode (F:fastLIN, L:LIN)");
            Console.WriteLine("-W100TP=page,\"hex_file\"  write hex file to selected 100TP page");
            Console.WriteLine("-Q                       quite mode");
            Console.WriteLine("-tOFF=n                  defines the duration of the RESET pulse [ms]");
            Console.WriteLine("-tLIN=n                  defines the delay between the release of the RESET pulse");
            Console.WriteLine("                         and the 1st LIN command. Rounded to next valid value (2,6,11,17,75,90ms)");
            Console.WriteLine("");
            Console.WriteLine("mode           : N/F/FO/U  N=Normal LIN, F=Fast-LIN, FO=Fast-LIN-only, U=UART");
            Console.WriteLine("baud           : baud rate 9600..115200");
            Console.WriteLine("hex_file       : defines the hex file for the download");
            Console.WriteLine("page           : selects 100TP page (1..8)");
            Console.WriteLine("start          : defines the start address for the operation");
            Console.WriteLine("end            : defines the end address for the operation");
            Console.WriteLine("device         : defines the target device (s. TargetConfiguration.xml)");
            Console.WriteLine("");
            Console.WriteLine("-------------------------------------------------------------------------------");
        }

        #endregion

        #region private methods

        private static void DummyCallback() { }

        private static void ExecExpertActionCallback(AppComponents.ExpertAction action)
        {
        }

        private static void SetProgressCallback(int pos)
        {
            if (IsProgressEnabled == false)
                return;
            if (pos < 100)
            {
                percentage100Reached = false;
            }
            if (percentage100Reached == false)
            {
                Console.Write("\r" + pos + "%");
            }
            if (pos == 100 && percentage100Reached == false)
            {
                percentage100Reached = true;
                Console.WriteLine(" success");
            }
        }

        #endregion
    }
}
