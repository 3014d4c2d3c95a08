using System;
using System.Linq;
using System.Xml.Linq;

namespace BSL_Tools.Settings
{
    /// <summary>
    /// The selected target of TargetConfiguration.xml and the parameters of the connection and
    /// the erase.
    /// </summary>
    public class BslConfiguration
    {
        private const string FileName = "TargetConfiguration.xml";

        #region private properties

        private XElement _target;

        #endregion

        #region public properties

        /// <summary>
        /// Takes only a name that TargetConfiguration.xml lists and keeps its value otherwise.
        /// </summary>
        public string TargetName
        {
            get { return (string)_target?.Attribute("Name"); }
            set
            {
                XElement target = XDocument.Load(FileName).Root.Elements("Target")
                    .FirstOrDefault(t => (string)t.Attribute("Name") == value);
                if (target != null)
                {
                    _target = target;
                    Protocol = (BslProtocol)Enum.Parse(typeof(BslProtocol), (string)target.Attribute("Protocol"));
                }
            }
        }

        public int Baudrate { get; set; }

        public ConnectionMode ConnectionMode { get; set; }

        public EraseMode EraseMode { get; set; }

        public uint EraseStart { get; set; }

        public uint EraseEnd { get; set; }

        /// <summary>
        /// The index into the list of LIN delays.
        /// </summary>
        public int LinDelay { get; set; }

        /// <summary>
        /// The duration of the RESET pulse in ms.
        /// </summary>
        public uint ReserDuration2 { get; set; }

        /// <summary>
        /// The protocol of the selected target.
        /// </summary>
        public BslProtocol Protocol { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// True when the whole inclusive range lies in the RAM of the selected target.
        /// </summary>
        public bool IsInRam(uint start, uint end)
        {
            return IsIn("Ram", start, end);
        }

        /// <summary>
        /// True when the whole inclusive range lies in the NVM of the selected target.
        /// </summary>
        public bool IsInNvm(uint start, uint end)
        {
            return IsIn("Nvm", start, end);
        }

        #endregion

        #region private methods

        private bool IsIn(string memory, uint start, uint end)
        {
            if (_target == null)
            {
                return false;
            }
            ulong first = Utils.ConvertHex((string)_target.Attribute(memory + "Start"));
            ulong last = first + Utils.ConvertHex((string)_target.Attribute(memory + "Size")) - 1;
            return start >= first && start <= last && end >= first && end <= last;
        }

        #endregion
    }
}
