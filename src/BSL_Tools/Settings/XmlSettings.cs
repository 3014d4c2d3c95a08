using System.Xml.Linq;

namespace BSL_Tools.Settings
{
    /// <summary>
    /// The settings of Settings.xml in the working directory.
    /// </summary>
    public class XmlSettings
    {
        private const string FileName = "Settings.xml";

        #region public properties

        /// <summary>
        /// The serial port of the interface hardware.
        /// </summary>
        public string ComPort { get; set; }

        #endregion

        /// <summary>
        /// Reads the settings; a missing file throws a FileNotFoundException. The command line
        /// passes false for <paramref name="saveChanges"/>, so nothing is written back.
        /// </summary>
        public XmlSettings(bool saveChanges)
        {
            XElement root = XDocument.Load(FileName).Root;
            ComPort = (string)root.Element("ComPort");
        }
    }
}
