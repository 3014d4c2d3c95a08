/*
 * Sets or removes target protection using a one-byte password. IsReset takes priority, so IsSet is
 * ignored when both are true. An enabled action with neither flag set does nothing and succeeds.
 */
using BSL_Tools;

namespace BSL_Cmd.Actions
{
    public class ActionProtection : Action
    {
        public bool IsSet { get; set; }

        public bool IsReset { get; set; }

        public byte PasswordReset { get; set; }

        public byte PasswordSet { get; set; }

        public override bool Execute()
        {
            if (Enabled == false)
                return true;

            if (IsReset)
                return ResetProtection();

            return (!IsSet || SetProtection());
        }

        /// <summary>
        /// Both paths call the same interface method; only the password property and the message
        /// differ.
        /// </summary>
        private bool ResetProtection()
        {
            if (IsQuite == false)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("PROTECTION", "reset (erase NVM)");
            }
            AppComponents.BslInterface.Protection(PasswordReset);
            return (AppComponents.BslInterface.Success);
        }

        private bool SetProtection()
        {
            if (IsQuite == false)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("PROTECTION", "set");
            }
            AppComponents.BslInterface.Protection(PasswordSet);
            return (AppComponents.BslInterface.Success);
        }

        public override bool Check()
        {
            return true;
        }
    }
}
