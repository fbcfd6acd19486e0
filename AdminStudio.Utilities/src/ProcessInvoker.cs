/*
 * Runs an external program with no window, captures both output streams and returns its exit code
 * paired with one message: standard error if the program wrote any, otherwise standard output.
 */
using System;
using System.Diagnostics;

namespace AdminStudio.Utilities
{
    public class ProcessInvoker
    {
        public static Tuple<int, string> Invoke(string fileName, string arguments)
        {
            using (var remoteProcess = Process.Start(GetSignProcessStartInfo(fileName, arguments)))
            {
                // Process.Start returns null when no new process was started.
                if (remoteProcess == null)
                    throw new Exception("Error while initializing sign process.");

                // Both redirected streams are read before waiting so the child cannot block on a
                // full pipe buffer.
                var errorTask = remoteProcess.StandardError.ReadToEndAsync();
                var outputMessage = remoteProcess.StandardOutput.ReadToEnd();
                var errorMessage = errorTask.Result;

                remoteProcess.WaitForExit();

                // For example, exit code 1 with both streams non-empty returns the error text, and
                // the output text is dropped.
                var message = string.IsNullOrEmpty(errorMessage) ? outputMessage : errorMessage;

                return Tuple.Create(remoteProcess.ExitCode, message);
            }
        }

        private static ProcessStartInfo GetSignProcessStartInfo(string signToolPath, string arguments)
        {
            // UseShellExecute must be false for the redirected streams to work.
            return new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = signToolPath,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
        }

    }
}
