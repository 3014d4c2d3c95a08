/*
 * Entry point of the command-line tool. It prepares settings and the BSL interface for non-GUI
 * use, prints the header, then parses the arguments and runs the actions. The return value is the
 * exit code: 0 on success, 1 when fewer than two arguments are given, 100 when parsing fails, and
 * 10 when execution fails or an exception escapes.
 */
using System;
using System.IO;
using BSL_Tools;
using BSL_Tools.Settings;

namespace Bsl_Cmd
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            int errorCode = 0;
            try
            {
                AppComponents.XmlSettings = new XmlSettings(false);
                AppComponents.BslInterface.GuiMode = false;

                var commander = new Commander();
                commander.PrintHeader();

                // At least two arguments are required; a single argument prints the usage text and
                // returns 1.
                if (args.Length > 1)
                {
                    if (commander.Analyze(args))
                    {
                        if (commander.Execute())
                        {
                            if (AppComponents.BslInterface.Verbose)
                                AppComponents.CommonDataViewModel.AddApplicationMessage("SUCCESS", "command execution finished successful");
                        }
                        else
                        {
                            AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "command execution error");
                            errorCode = 10;
                        }
                    }
                    else
                    {
                        // Analyze has already reported the bad argument, so only the exit code is
                        // set here.
                        errorCode = 100;
                    }
                }
                else
                {
                    AppComponents.CommonDataViewModel.AddApplicationMessage("ERROR", "missing arguments");
                    commander.PrintUsage();
                    return 1;
                }
            }
            catch (Exception e)
            {
                // A missing file is reported as running outside the GUI directory when the GUI
                // (Bsl_Tool.exe) is not in the working directory, because the tool loads
                // components that the GUI ships with.
                if (e is FileNotFoundException && File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "Bsl_Tool.exe")) == false)
                {
                    Console.WriteLine("ERROR: the current working directory does not contain the GUI (BSL_Tool.exe)!");
                    Console.WriteLine("------ The Command Line Tool uses components of the GUI and cannot work standalone!");
                }
                else
                {
                    Console.WriteLine("ERROR: " + e.Message);
                }
                // Any exception gives exit code 10, the same code as a failed execution.
                return 10;
            }
            return errorCode;
        }
    }
}
