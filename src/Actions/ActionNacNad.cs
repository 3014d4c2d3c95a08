/*
 * Writes a NAC, a NAD and a LIN or fast-LIN mode to the target. Set stores the values and marks
 * them present, and Check fails when the action is enabled but Set was never called.
 */
using System;
using BSL_Tools;
using BSL_Tools.ViewModels;

namespace BSL_Cmd.Actions
{
    public class ActionNacNad : Action
    {

        #region private properties

        private byte _nac;
        private byte _nad;
        private bool _isSet;
        /// <summary>
        /// Fast LIN is the default until Set overrides it.
        /// </summary>
        private bool _bslFast = true;

        #endregion

        #region public methods

        public override bool Execute()
        {
            // An unset action is skipped here as success; Check is what reports it as an error.
            if (Enabled == false || _isSet == false)
                return true;
            if (IsQuite == false)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("NAC", "set NAC " + _nac);
                AppComponents.CommonDataViewModel.AddApplicationMessage("NAD", "set NAD " + _nad);
                AppComponents.CommonDataViewModel.AddApplicationMessage("Mode", "set Mode " + (_bslFast ?"fast LIN":"LIN"));
            }
            AppComponents.BslInterface.ProgramNacNad(_nac, _nad, _bslFast);
            return (AppComponents.BslInterface.Success);
        }

        public override bool Check()
        {
            return (!Enabled || (Enabled && _isSet));
        }

        public bool Set(byte nac, byte nad, bool fastLin)
        {
            _nac = nac;
            _nad = nad;
            _bslFast = fastLin;
            _isSet = true;
            return true;
        }

        #endregion
    }
}
