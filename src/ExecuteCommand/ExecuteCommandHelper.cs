using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ExecuteCommand
{
    public class ExecuteCommandHelper
    {
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr hProcess,
                                                            int processInformationClass,
                                                            ref PROCESS_BASIC_INFORMATION processBasicInformation,
                                                            uint processInformationLength,
                                                            out uint returnLength);

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public int ExitStatus;
            public int PebBaseAddress;
            public int AffinityMask;
            public int BasePriority;
            /// <summary>
            /// UniqueProcessId and InheritedFromUniqueProcessId are matched against the ids of
            /// running processes, which is how the tree walk finds each child of the tool.
            /// </summary>
            public uint UniqueProcessId;
            public uint InheritedFromUniqueProcessId;
        }

        #region 내가 실행한 프로세스 죽이기

        [DllImport("kernel32.dll")]
        private static extern bool TerminateProcess(uint hProcess, int exitCode);


        public void TerminateProcessTree(IntPtr hProcess, uint processID, int exitCode)
        {

            System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcesses();

            foreach (Process p in procs)
            {
                PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
                // Process.Handle throws for processes that cannot be opened or have already
                // exited, and those are skipped, so one inaccessible process never stops the walk.
                try
                {
                    uint dummy;
                    NtQueryInformationProcess(
                        p.Handle,
                        0, // 0 = ProcessBasicInformation
                        ref pbi,
                        (uint)Marshal.SizeOf(pbi),
                        out dummy);

                    // A process is a child when its recorded parent id equals processID, so
                    // children are killed depth first before the parent itself is terminated
                    // below.
                    if (pbi.InheritedFromUniqueProcessId == processID)
                        TerminateProcessTree(p.Handle, pbi.UniqueProcessId, exitCode);
                }
                catch (Exception)
                {
                }
            }
            // GetProcessById throws if processID has already exited; the message is printed before
            // TerminateProcess, so the name is still available.
            PrintMessage(@"Ternimate process : " + Process.GetProcessById((int)processID).ProcessName, true);
            TerminateProcess((uint)(int)hProcess, exitCode);

            return;
        }
        #endregion

        public delegate void dPrintMessage(string strLine, bool bForceFlush);
        public delegate bool dbNeedInterrupt();

        private static void PrintMessageFake(string strLine, bool bForceFlush)
        {
        }
        private static bool bNeedInterruptFake()
        {
            return false;
        }
        /// <summary>
        /// The no-op defaults cover the moment before the constructor assigns the caller's
        /// callbacks.
        /// </summary>
        dPrintMessage PrintMessage = new dPrintMessage(PrintMessageFake);
        dbNeedInterrupt bNeedInterrupt = new dbNeedInterrupt(bNeedInterruptFake);


        public ExecuteCommandHelper(dPrintMessage _PrintMessage, dbNeedInterrupt _bNeedInterrupt)
        {
            PrintMessage = _PrintMessage;
            bNeedInterrupt = _bNeedInterrupt;
        }
        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="Command">Command you want to execute</param>
        /// <param name="workingDirectory">working directory for command, empty for none</param>
        /// <param name="argument">argument for command</param>
        /// <returns>0 if interrupted before start, otherwise 1</returns>
        private int RunCommandInteral(string Command, string workingDirectory, string argument)
        {
            try
            {
                if (bNeedInterrupt()) return 0; // Interrupt;

                // The process starts with the application folder as the current directory, so a
                // relative Command path is looked up from there.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                Process proc = new Process();
                proc.StartInfo.FileName = Command;
                proc.StartInfo.Arguments = argument;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                // An empty string leaves the working directory unset, so the tool inherits the
                // current directory set above.
                if(workingDirectory != "") proc.StartInfo.WorkingDirectory = workingDirectory;
                proc.Start();
                if (workingDirectory != "") PrintMessage(@"Set current directory: " + workingDirectory, true);
                PrintMessage(Command + " " + argument, true);


                StreamReader goout = proc.StandardOutput;

                string Line = goout.ReadLine();

                while (Line != null && !bNeedInterrupt())
                {
                    PrintMessage(Line, false);
                    Line = goout.ReadLine();
                }
                // The interrupt flag is checked again because the loop above also ends at end of
                // output; only a real stop request kills the tree.
                if (bNeedInterrupt())
                {
                    TerminateProcessTree(proc.Handle, (uint)proc.Id, 0); // zero terminate current process
                }

                // WaitForExit is reached in both cases, so the method returns only after the tool
                // has exited, whether normally or by termination.
                proc.WaitForExit();

                proc.Close();

                goout.Close();

            }
            catch (Win32Exception ex)
            {
                // Code 2 means the file was not found and 5 means access was denied; any other
                // Win32 error is ignored without a message.
                if (ex.NativeErrorCode == 2)
                {
                    PrintMessage(ex.Message + ". Check the path." + Command, true);
                }
                else if (ex.NativeErrorCode == 5)
                {
                    PrintMessage(ex.Message + ". You do not have permission to print this file.", true);
                }
            }
            // Both a finished run and a failed start return 1; only an interrupt before start
            // returns 0.
            return 1;
        }
        public int RunCommand(string Command, string argument) 
        {
            return RunCommandInteral(Command, "", argument);
        }
        public int RunCommand(string Command, string working_dir, string argument)
        {
            return RunCommandInteral(Command, working_dir, argument);
        }
    }
}
