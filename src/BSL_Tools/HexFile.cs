using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BSL_Tools
{
    /// <summary>
    /// A memory image read from or written to an Intel HEX file.
    /// </summary>
    public class HexFile
    {
        #region public types

        public enum ContentType
        {
            Data,
            Tp100,
            Download
        }

        #endregion

        #region private properties

        private readonly Dictionary<uint, byte> _data = new Dictionary<uint, byte>();
        private uint _lowest = UInt32.MaxValue;
        private uint _highest;

        #endregion

        #region public properties

        public string Name { get; set; }

        public ContentType Type { get; set; }

        /// <summary>
        /// The byte that stands for the gaps between the data.
        /// </summary>
        public byte PlaceHolder { get; set; } = 0xff;

        public uint LowestAddress
        {
            get { return _lowest; }
        }

        /// <summary>
        /// The address of the last byte (inclusive).
        /// </summary>
        public uint HighestAddress
        {
            get { return _highest; }
        }

        #endregion

        #region public methods

        public HexFile()
        {
        }

        /// <summary>
        /// An image of length bytes from lowest on, each set to fill.
        /// </summary>
        public HexFile(uint lowest, uint length, byte fill)
        {
            PlaceHolder = fill;
            byte[] data = new byte[length];
            Array.Fill(data, fill);
            Load(data, lowest);
        }

        /// <summary>
        /// Copies data into the image from address on.
        /// </summary>
        public void Load(byte[] data, uint address)
        {
            for (int i = 0; i < data.Length; i++)
            {
                uint a = address + (uint)i;
                _data[a] = data[i];
                _lowest = Math.Min(_lowest, a);
                _highest = Math.Max(_highest, a);
            }
        }

        /// <summary>
        /// Reads the Intel HEX file Name; a missing file, a bad checksum or a malformed line
        /// returns false.
        /// </summary>
        public bool Load()
        {
            _data.Clear();
            _lowest = UInt32.MaxValue;
            _highest = 0;
            uint upper = 0;
            try
            {
                foreach (string line in File.ReadAllLines(Name))
                {
                    string text = line.Trim();
                    if (text.Length == 0)
                        continue;
                    if (text[0] != ':' || text.Length % 2 == 0)
                        return false;

                    byte[] record = Convert.FromHexString(text.Substring(1));
                    byte sum = 0;
                    foreach (byte b in record)
                        sum += b;
                    if (sum != 0 || record.Length < 5 || record.Length != record[0] + 5)
                        return false;

                    byte[] data = record.AsSpan(4, record[0]).ToArray();
                    switch (record[3])
                    {
                        case 0x00: // data
                            Load(data, upper + (uint)(record[1] << 8 | record[2]));
                            break;
                        case 0x01: // end of file
                            return true;
                        case 0x04: // extended linear address
                            upper = (uint)(data[0] << 24 | data[1] << 16);
                            break;
                        case 0x03: // start segment address
                        case 0x05: // start linear address
                            break;
                        default:
                            return false;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException || e is IndexOutOfRangeException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns length bytes from address on, PlaceHolder past the data; null when the address
        /// lies outside the file.
        /// </summary>
        public byte[] GetData(uint address, uint length)
        {
            if (address < _lowest || address > _highest)
                return null;

            byte[] data = new byte[length];
            for (uint i = 0; i < length; i++)
            {
                byte b;
                data[i] = _data.TryGetValue(address + i, out b) ? b : PlaceHolder;
            }
            return data;
        }

        /// <summary>
        /// Writes data from address on to the file Name as Intel HEX; false when the file can't be
        /// written.
        /// </summary>
        public bool Save(uint address, byte[] data)
        {
            var text = new StringBuilder();
            uint upper = 0;
            int i = 0;
            while (i < data.Length)
            {
                uint a = address + (uint)i;
                if ((a >> 16) != upper)
                {
                    upper = a >> 16;
                    AppendRecord(text, 0, 0x04, new[] { (byte)(upper >> 8), (byte)upper });
                }
                int count = (int)Math.Min(Math.Min(16, data.Length - i), 0x10000 - (a & 0xffff));
                AppendRecord(text, (ushort)a, 0x00, data.AsSpan(i, count).ToArray());
                i += count;
            }
            AppendRecord(text, 0, 0x01, new byte[0]);
            try
            {
                File.WriteAllText(Name, text.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region private methods

        private static void AppendRecord(StringBuilder text, ushort address, byte type, byte[] data)
        {
            byte[] record = new byte[data.Length + 5];
            record[0] = (byte)data.Length;
            record[1] = (byte)(address >> 8);
            record[2] = (byte)address;
            record[3] = type;
            data.CopyTo(record, 4);
            byte sum = 0;
            for (int i = 0; i < record.Length - 1; i++)
                sum += record[i];
            record[record.Length - 1] = (byte)-sum;
            text.Append(':').Append(Convert.ToHexString(record)).Append('\n');
        }

        #endregion
    }
}
