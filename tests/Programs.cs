/*
 * Test base class. Each instance copies the sample content to a temporary file. It starts the
 * built programs under mono with SHAREPOINT_CONTENT naming that copy, so a test can change the
 * content without touching the sample. Dispose deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Runs the built programs under mono, as their users do, on a temporary copy of the sample content.
    public class Programs : IDisposable
    {
        /// <summary>
        /// Four levels up from the test output folder.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        public static readonly string HostExe = Path.Combine(Root, "example/bin/Host.exe");
        /// <summary>
        /// GetTempFileName creates an empty file, which is why the copy below must overwrite it.
        /// </summary>
        public readonly string Content = Path.GetTempFileName();

        public Programs()
        {
            File.Copy(Path.Combine(Root, "stubs/content.xml"), Content, true);
        }

        public void Dispose() => File.Delete(Content);

        public Process Start(string exe, string arguments)
        {
            // Only the program path is quoted; the arguments go to mono as given.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Set on the child's environment only, not the test process's own.
            start.EnvironmentVariables["SHAREPOINT_CONTENT"] = Content;
            return Process.Start(start);
        }

        // The program's standard output, and its standard error.
        public string[] Run(string exe, string arguments)
        {
            using (Process process = Start(exe, arguments))
            {
                // Standard error is drained in the background while standard output is read to its
                // end. Otherwise a full error pipe could block the child and the stdout read would
                // never finish.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new[] { output, error.Result };
            }
        }

        public string[] Host(string arguments) => Run(HostExe, arguments);
    }
}
