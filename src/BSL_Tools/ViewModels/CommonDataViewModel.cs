using System;

namespace BSL_Tools.ViewModels
{
    /// <summary>
    /// The data that the views share; on the command line its messages go to the console.
    /// </summary>
    public class CommonDataViewModel
    {
        #region public properties

        public bool ExpertMode { get; set; }

        /// <summary>
        /// The file that Download and Verify work on.
        /// </summary>
        public HexFile HexFile { get; set; }

        #endregion

        #region public methods

        public void AddApplicationMessage(string tag, string text)
        {
            Console.WriteLine(tag + ": " + text);
        }

        #endregion
    }
}
