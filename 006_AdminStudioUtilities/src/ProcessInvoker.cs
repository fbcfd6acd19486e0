using System;
using System.Diagnostics;

namespace AdminStudio.Utilities
{
    public class ProcessInvoker
    {
        /// <summary>
        /// Runs a tool hidden and returns its exit code with stderr, or stdout when stderr is
        /// empty.
        /// </summary>
        public static Tuple<int, string> Invoke(string fileName, string arguments)
        {
            using (var remoteProcess = Process.Start(GetSignProcessStartInfo(fileName, arguments)))
            {
                if (remoteProcess == null)
                    throw new Exception("Error while initializing sign process.");

                // Waiting before reading both redirected streams can stall if the child fills a
                // pipe buffer and blocks.
                remoteProcess.WaitForExit();

                var errorMessage = remoteProcess.StandardError.ReadToEnd();
                var outputMessage = remoteProcess.StandardOutput.ReadToEnd();

                var message = string.IsNullOrEmpty(errorMessage) ? outputMessage : errorMessage;

                return Tuple.Create(remoteProcess.ExitCode, message);
            }
        }

        private static ProcessStartInfo GetSignProcessStartInfo(string signToolPath, string arguments)
        {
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
