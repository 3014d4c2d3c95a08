/*
 * Erases target memory according to the erase mode in the shared configuration. Check validates
 * only range mode: the start must be 128-byte aligned, the end must be the last byte of a 128-byte
 * block, and the span must lie inside NVM. Execute logs the mode unless quiet and returns the
 * interface's success flag.
 */
using System;
using BSL_Tools;
using BSL_Tools.Settings;

namespace BSL_Cmd.Actions
{
    public class ActionErase : Action
    {
        public override bool Execute()
        {
            if (Enabled == false)
                return true;

            if (IsQuite == false)
            {
                switch (AppComponents.BslConfiguration.EraseMode)
                {
                    case EraseMode.FullChip:
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERASE", "full chip");
                        break;
                    case EraseMode.Range:
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERASE", "range 0x" +
                                                                                   AppComponents.BslConfiguration.
                                                                                       EraseStart.ToString("X8") + " - 0x" +
                                                                                   AppComponents.BslConfiguration.
                                                                                       EraseEnd.ToString("X8"));
                        break;
                    case EraseMode.UsedArea:
                        AppComponents.CommonDataViewModel.AddApplicationMessage("ERASE", "used area");
                        break;
                }
            }
            // Erase takes its mode and range from the shared configuration, not from this object.
            AppComponents.BslInterface.Erase();
            return (AppComponents.BslInterface.Success);
        }

        /// <summary>
        /// Not gated by Enabled: a range configuration is validated even when erasing is disabled.
        /// </summary>
        public override bool Check()
        {
            if (AppComponents.BslConfiguration.EraseMode == EraseMode.Range)
            {
                // Example: start 0x11000 with end 0x11FFF passes; end 0x12000 fails because its
                // low seven bits are zero.
                if ((AppComponents.BslConfiguration.EraseStart & 0x7f) != 0 ||
                    (AppComponents.BslConfiguration.EraseEnd & 0x7f) != 0x7f)
                {
                    return false;
                }
                if (AppComponents.BslConfiguration.IsInNvm(AppComponents.BslConfiguration.EraseStart,
                            AppComponents.BslConfiguration.EraseEnd) == false)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
