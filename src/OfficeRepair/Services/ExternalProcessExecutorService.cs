/*
 * Starts external processes and blocks until they exit, returning the exit code; with runAsAdmin
 * it asks for elevation through the shell. GetCommand only formats a start info as command text
 * for logs or display and runs nothing.
 */
using System;
using System.Diagnostics;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
        internal class ExternalProcessExecutorService : IExternalProcessExecutorService
        {
                public int ExecuteProcess(ProcessStartInfo processInfo, bool runAsAdmin)
                {
                        // The runas verb is honoured only through the shell, hence
                        // UseShellExecute. The caller's ProcessStartInfo is changed in place and
                        // keeps these settings afterwards.
                        if (runAsAdmin)
                        {
                            processInfo.Verb = "runas";
                            processInfo.UseShellExecute = true;
                        }

                        using (var process = Process.Start(processInfo))
                        {

                                // Process.Start can return null when the shell starts no new
                                // process; that case is turned into a RepairActionException.
                                if (process == null)
                                {
                                    throw new RepairActionException($"Could not start process {processInfo.FileName} with arguments {processInfo.Arguments}");
                                }

                                // Blocks the calling thread for as long as the process runs.
                                process.WaitForExit();
                                return process.ExitCode;
                        }
                    
                }

                /// <summary>
                /// Arguments are appended as they are, so any quoting they need must already be in
                /// them.
                /// </summary>
                public string GetCommand(ProcessStartInfo processInfo)
                {
                  if (processInfo == null) { throw new ArgumentException(nameof(processInfo)); }
                  // The program is quoted, so a folder with spaces stays one part of the command.
                  return $"\"{processInfo.FileName}\" {processInfo.Arguments}";
                }
        }
}
