using System;
using BSL_Tools.Communication;
using BSL_Tools.Settings;
using BSL_Tools.ViewModels;

namespace BSL_Tools
{
    /// <summary>
    /// The components that the command line tool shares with the GUI, and the events that connect
    /// them. Nothing here reads a file before XmlSettings is set, so a missing file reaches the
    /// caller as it is.
    /// </summary>
    public static class AppComponents
    {
        #region public types

        /// <summary>
        /// Actions that the GUI's expert mode raises; the command line tool raises none.
        /// </summary>
        public enum ExpertAction
        {
        }

        #endregion

        #region public properties

        public static XmlSettings XmlSettings { get; set; }

        public static BslInterface BslInterface { get; } = new BslInterface();

        public static BslConfiguration BslConfiguration { get; } = new BslConfiguration();

        public static CommonDataViewModel CommonDataViewModel { get; } = new CommonDataViewModel();

        #endregion

        #region public events

        public static event Action ConnectionStateChanged;

        public static event Action HexFileLoaded;

        public static event Action ConfigurationChanged;

        public static event Action<ExpertAction> ExecExpertAction;

        /// <summary>
        /// The progress of a running transfer in percent.
        /// </summary>
        public static event Action<int> SetProgressValue;

        #endregion

        #region internal methods

        internal static void OnConnectionStateChanged()
        {
            ConnectionStateChanged?.Invoke();
        }

        internal static void OnSetProgressValue(int percent)
        {
            SetProgressValue?.Invoke(percent);
        }

        #endregion
    }
}
