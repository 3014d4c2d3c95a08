// STAND-IN: the interface hardware and the target's bootstrap loader are a device that these
// machines lack. This program plays both at a pseudo-terminal, so that Bsl_Cmd can do every job
// against it: it answers the frames of the serial link (command, payload length, payload, XOR)
// and does the target's work on memory, 100TP pages, protection and NAD that it keeps in RAM.
// Usage: BslTarget <link path> [NAD, default 0x7F]; it runs until it is killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BslTarget
{
    internal static class Program
    {
        #region libc

        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int master, out int slave, byte[] name, IntPtr termios, IntPtr winsize);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int actions, byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern nint read(int fd, byte[] buffer, nint count);

        [DllImport("libc", SetLastError = true)]
        private static extern nint write(int fd, byte[] buffer, nint count);

        #endregion

        #region private properties

        private static int _master;
        private static readonly Dictionary<uint, byte> _memory = new Dictionary<uint, byte>();
        private static readonly byte[][] _pages = Enumerable.Range(0, 8).Select(i => Enumerable.Repeat((byte)0xff, 128).ToArray()).ToArray();
        private static byte _nad = 0x7f;
        private static bool _connected;
        private static bool _protected;
        private static byte _password;

        #endregion

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BslTarget <link path> [NAD]");
                return 1;
            }
            if (args.Length > 1)
                _nad = Convert.ToByte(args[1], args[1].StartsWith("0x") ? 16 : 10);

            // The slave stays open here too, so the master never reads EIO between two runs of
            // the tool.
            byte[] name = new byte[4096];
            if (openpty(out _master, out int slave, name, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                Console.Error.WriteLine("openpty failed: " + Marshal.GetLastWin32Error());
                return 1;
            }
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);

            File.Delete(args[0]);
            File.CreateSymbolicLink(args[0], Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0)));
            Console.WriteLine(args[0]);

            while (true)
            {
                byte[] header = ReadBytes(3);
                byte[] payload = ReadBytes(header[1] | header[2] << 8);
                byte checksum = ReadBytes(1)[0];
                Handle(header[0], payload, (Xor(header) ^ Xor(payload)) == checksum);
            }
        }

        #region private methods

        /// <summary>
        /// Answers one request; a target that is not connected answers only a Connect with its NAD.
        /// </summary>
        private static void Handle(byte command, byte[] payload, bool checksumOk)
        {
            if (command == 0x01 && checksumOk)
            {
                _connected = payload.Length == 6 && payload[1] == _nad;
                if (_connected)
                    Answer(0);
                return;
            }
            if (!_connected)
                return;
            if (!checksumOk)
            {
                Answer(1);
                return;
            }
            if (_protected && (command == 0x02 || command == 0x03 || command == 0x04 || command == 0x08 || command == 0x09))
            {
                Answer(3);
                return;
            }

            uint address = payload.Length >= 4 ? BitConverter.ToUInt32(payload, 0) : 0;
            switch (command)
            {
                case 0x02 when payload.Length == 0: // erase full chip
                    _memory.Clear();
                    Answer(0);
                    break;
                case 0x02 when payload.Length == 8: // erase range
                    uint end = BitConverter.ToUInt32(payload, 4);
                    foreach (uint a in _memory.Keys.Where(a => a >= address && a <= end).ToList())
                        _memory.Remove(a);
                    Answer(0);
                    break;
                case 0x03 when payload.Length > 4 && payload.Length <= 132: // write
                    for (int i = 4; i < payload.Length; i++)
                        _memory[address + (uint)(i - 4)] = payload[i];
                    Answer(0);
                    break;
                case 0x04 when payload.Length == 6 && BitConverter.ToUInt16(payload, 4) is > 0 and <= 128: // read
                    byte[] data = new byte[BitConverter.ToUInt16(payload, 4)];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = _memory.TryGetValue(address + (uint)i, out byte b) ? b : (byte)0xff;
                    Answer(0, data);
                    break;
                case 0x05 when payload.Length == 1 && payload[0] <= 1: // run: leave the loader
                    Answer(0);
                    _connected = false;
                    break;
                case 0x06 when payload.Length == 1: // protection
                    if (!_protected)
                    {
                        _protected = true;
                        _password = payload[0];
                    }
                    else if (payload[0] == _password)
                    {
                        _protected = false;
                        _memory.Clear();
                    }
                    else
                    {
                        Answer(4);
                        break;
                    }
                    Answer(0);
                    break;
                case 0x07 when payload.Length == 3: // NAC, NAD and mode
                    _nad = payload[1];
                    Answer(0);
                    break;
                case 0x08 when payload.Length == 1 && payload[0] is >= 1 and <= 8: // read 100TP
                    Answer(0, _pages[payload[0] - 1]);
                    break;
                case 0x09 when payload.Length >= 2 && payload.Length <= 128 && payload[0] is >= 1 and <= 8: // write 100TP
                    Array.Copy(payload, 1, _pages[payload[0] - 1], 0, payload.Length - 1);
                    Answer(0);
                    break;
                default:
                    Answer(2);
                    break;
            }
        }

        private static void Answer(byte status, byte[] payload = null)
        {
            payload ??= new byte[0];
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = status;
            frame[1] = (byte)payload.Length;
            frame[2] = (byte)(payload.Length >> 8);
            payload.CopyTo(frame, 3);
            frame[frame.Length - 1] = Xor(frame.AsSpan(0, frame.Length - 1).ToArray());
            write(_master, frame, frame.Length);
        }

        private static byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = (int)read(_master, buffer, count - done);
                if (n <= 0)
                    throw new IOException("read failed: " + Marshal.GetLastWin32Error());
                Array.Copy(buffer, 0, data, done, n);
                done += n;
            }
            return data;
        }

        private static byte Xor(byte[] data)
        {
            byte x = 0;
            foreach (byte b in data)
                x ^= b;
            return x;
        }

        #endregion
    }
}
