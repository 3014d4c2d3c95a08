using System;
using System.IO;
using System.IO.Ports;
using BSL_Tools.Settings;

namespace BSL_Tools.Communication
{
    /// <summary>
    /// Talks to the interface hardware and the target's bootstrap loader over the serial port of
    /// Settings.xml. A request is the command, the payload length (2 bytes, little-endian), the
    /// payload and the XOR of all bytes before it; the answer has a status in place of the command.
    /// </summary>
    public class BslInterface
    {
        #region constants

        /// <summary>
        /// The error code for a missing or broken answer; the target's own codes are below 0x100.
        /// </summary>
        public const int ErrorNoAnswer = 0x100;

        private const byte CmdConnect = 0x01;
        private const byte CmdErase = 0x02;
        private const byte CmdWrite = 0x03;
        private const byte CmdRead = 0x04;
        private const byte CmdRun = 0x05;
        private const byte CmdProtection = 0x06;
        private const byte CmdNacNad = 0x07;
        private const byte CmdRead100Tp = 0x08;
        private const byte CmdWrite100Tp = 0x09;
        private const uint BlockSize = 128;

        #endregion

        #region private properties

        private SerialPort _port;

        #endregion

        #region public properties

        public bool GuiMode { get; set; }

        public bool Verbose { get; set; }

        /// <summary>
        /// The result of the last request.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// The error code of the last failed request.
        /// </summary>
        public int LastErrorCode { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Opens the serial port on the first call and connects to the target with the NAD; true
        /// only when the target answered OK.
        /// </summary>
        public bool Connect(byte nad, byte vsPowerOff)
        {
            BslConfiguration config = AppComponents.BslConfiguration;
            try
            {
                if (_port == null)
                {
                    _port = new SerialPort(AppComponents.XmlSettings.ComPort, config.Baudrate, Parity.None, 8, StopBits.One);
                    _port.ReadTimeout = 1000;
                    _port.Open();
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is InvalidOperationException)
            {
                _port = null;
                AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "cannot open " + AppComponents.XmlSettings.ComPort + ": " + e.Message);
                return false;
            }

            ushort reset = (ushort)config.ReserDuration2;
            Request(CmdConnect, new[] { (byte)config.ConnectionMode, nad, vsPowerOff, (byte)reset, (byte)(reset >> 8), (byte)config.LinDelay });
            if (Success)
            {
                AppComponents.OnConnectionStateChanged();
            }
            return Success;
        }

        /// <summary>
        /// Erases the full chip or the range of BslConfiguration, by its EraseMode.
        /// </summary>
        public void Erase()
        {
            BslConfiguration config = AppComponents.BslConfiguration;
            byte[] payload = new byte[0];
            if (config.EraseMode == EraseMode.Range)
            {
                payload = new byte[8];
                BitConverter.TryWriteBytes(payload.AsSpan(0), config.EraseStart);
                BitConverter.TryWriteBytes(payload.AsSpan(4), config.EraseEnd);
            }
            Request(CmdErase, payload);
        }

        /// <summary>
        /// Writes CommonDataViewModel.HexFile from its lowest address to its highest.
        /// </summary>
        public void Download()
        {
            HexFile hexFile = AppComponents.CommonDataViewModel.HexFile;
            ForEachBlock(hexFile.LowestAddress, hexFile.HighestAddress, (address, length) =>
            {
                byte[] payload = new byte[4 + length];
                BitConverter.TryWriteBytes(payload, address);
                hexFile.GetData(address, length).CopyTo(payload, 4);
                Request(CmdWrite, payload);
            });
        }

        /// <summary>
        /// Reads the memory of CommonDataViewModel.HexFile back; any difference is a failure.
        /// </summary>
        public void Verify()
        {
            HexFile hexFile = AppComponents.CommonDataViewModel.HexFile;
            ForEachBlock(hexFile.LowestAddress, hexFile.HighestAddress, (address, length) =>
            {
                byte[] data = Read(address, length);
                if (Success && !data.AsSpan().SequenceEqual(hexFile.GetData(address, length)))
                    Success = false;
            });
        }

        /// <summary>
        /// Reads the inclusive range and saves it to file as Intel HEX.
        /// </summary>
        public void ReadOut(string file, uint start, uint end)
        {
            byte[] image = new byte[end - start + 1];
            ForEachBlock(start, end, (address, length) =>
            {
                byte[] data = Read(address, length);
                if (Success)
                    data.CopyTo(image, address - start);
            });
            if (Success && new HexFile { Name = file }.Save(start, image) == false)
            {
                AppComponents.CommonDataViewModel.AddApplicationMessage("READ OUT", "cannot write file " + file);
                Success = false;
            }
        }

        /// <summary>
        /// Starts the code in NVM or in RAM; the target leaves the bootstrap loader.
        /// </summary>
        public void Run(bool startInNvm)
        {
            Request(CmdRun, new[] { (byte)(startInNvm ? 1 : 0) });
        }

        /// <summary>
        /// Sets the protection with the password, or removes it when it is set.
        /// </summary>
        public void Protection(byte password)
        {
            Request(CmdProtection, new[] { password });
        }

        public void ProgramNacNad(byte nac, byte nad, bool fastLin)
        {
            Request(CmdNacNad, new[] { nac, nad, (byte)(fastLin ? 1 : 0) });
        }

        /// <summary>
        /// Reads the 128 bytes of 100TP page 1..8.
        /// </summary>
        public void ReadTp100Page(byte page, out byte[] data)
        {
            data = Request(CmdRead100Tp, new[] { page });
        }

        /// <summary>
        /// Writes data to 100TP page 1..8 from offset 0 on.
        /// </summary>
        public void WriteTp100Page(byte page, byte[] data)
        {
            byte[] payload = new byte[1 + data.Length];
            payload[0] = page;
            data.CopyTo(payload, 1);
            Request(CmdWrite100Tp, payload);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Calls action for each block from start to end (inclusive) that does not cross a 128-byte
        /// boundary, while the requests succeed, and raises the progress from 0 on after each block.
        /// </summary>
        private void ForEachBlock(uint start, uint end, Action<uint, uint> action)
        {
            Success = true;
            AppComponents.OnSetProgressValue(0);
            ulong total = (ulong)end - start + 1;
            ulong address = start;
            while (Success && address <= end)
            {
                uint length = (uint)Math.Min(BlockSize - (address % BlockSize), (ulong)end - address + 1);
                action((uint)address, length);
                address += length;
                if (Success)
                    AppComponents.OnSetProgressValue((int)((address - start) * 100 / total));
            }
        }

        private byte[] Read(uint address, uint length)
        {
            byte[] payload = new byte[6];
            BitConverter.TryWriteBytes(payload, address);
            BitConverter.TryWriteBytes(payload.AsSpan(4), (ushort)length);
            byte[] data = Request(CmdRead, payload);
            if (Success && data.Length != length)
            {
                Success = false;
                LastErrorCode = ErrorNoAnswer;
            }
            return data;
        }

        /// <summary>
        /// Sends one request and returns the payload of the answer; sets Success and, on failure,
        /// LastErrorCode.
        /// </summary>
        private byte[] Request(byte command, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = command;
            frame[1] = (byte)payload.Length;
            frame[2] = (byte)(payload.Length >> 8);
            payload.CopyTo(frame, 3);
            frame[frame.Length - 1] = Xor(frame, frame.Length - 1);

            Success = false;
            LastErrorCode = ErrorNoAnswer;
            try
            {
                _port.DiscardInBuffer();
                _port.Write(frame, 0, frame.Length);

                byte[] header = ReadBytes(3);
                byte[] rest = ReadBytes(header[1] | header[2] << 8);
                byte[] checksum = ReadBytes(1);
                if (checksum[0] != (Xor(header, header.Length) ^ Xor(rest, rest.Length)))
                    return new byte[0];

                LastErrorCode = header[0];
                Success = header[0] == 0;
                return rest;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException)
            {
                return new byte[0];
            }
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                done += _port.Read(data, done, count - done);
            }
            return data;
        }

        private static byte Xor(byte[] data, int count)
        {
            byte x = 0;
            for (int i = 0; i < count; i++)
                x ^= data[i];
            return x;
        }

        #endregion
    }
}
