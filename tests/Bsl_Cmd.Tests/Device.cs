using System;
using System.Diagnostics;
using System.IO;
using BSL_Tools;

namespace Bsl_Cmd.Tests
{
    /// <summary>
    /// A working folder that holds the two XML files, with ComPort pointed at a stand-in target
    /// of its own, and the built Bsl_Cmd run in it as its users run it.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private readonly Process _target;

        public string Folder { get; } = Directory.CreateTempSubdirectory("bsl-").FullName;

        public Device()
        {
            string link = Path.Combine(Folder, "tty");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "TargetConfiguration.xml"), Path.Combine(Folder, "TargetConfiguration.xml"));
            File.WriteAllText(Path.Combine(Folder, "Settings.xml"), "<Settings><ComPort>" + link + "</ComPort></Settings>");
            _target = Start("BslTarget", link);
            _target.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Runs Bsl_Cmd with the arguments and returns its exit code and what it printed.
        /// </summary>
        public (int ExitCode, string Output) Run(params string[] args)
        {
            using Process tool = Start("Bsl_Cmd", args);
            string output = tool.StandardOutput.ReadToEnd();
            tool.WaitForExit();
            return (tool.ExitCode, output);
        }

        /// <summary>
        /// Writes an Intel HEX file into the folder and returns its name.
        /// </summary>
        public string Hex(string name, uint address, byte[] data)
        {
            new HexFile { Name = Path.Combine(Folder, name) }.Save(address, data);
            return name;
        }

        /// <summary>
        /// Loads a hex file that the tool wrote into the folder.
        /// </summary>
        public HexFile Load(string name)
        {
            var hexFile = new HexFile { Name = Path.Combine(Folder, name) };
            Assert.True(hexFile.Load());
            return hexFile;
        }

        public void Dispose()
        {
            _target.Kill();
            _target.WaitForExit();
            Directory.Delete(Folder, true);
        }

        private Process Start(string program, params string[] args)
        {
            var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, program), args)
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true
            };
            return Process.Start(info);
        }
    }
}
