/*
 * Entry point of the agent. It sets process-wide COM security, parses the command line, refuses to
 * go on when another process with the configured name exists, and then runs the uninstaller, the
 * batch backup (console or windowed) or the configuration GUI. The debug flag adds a timestamped
 * trace file in the user's Personal folder and prunes older ones. All progress goes through Trace,
 * so console mode only needs to add a console listener. The finally block closes the debug log
 * and, if a console was opened, counts down up to ten seconds before releasing it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Security.Principal;
using System.IO;
using System.Runtime.InteropServices;
using RalraLin.BackupAgent.win32.ole32; //to initialze COM Security Context
using RalraLin.BackupAgent.win32.kernel32;
using RalraLin.BackupAgent.win32; //for platfrom invoke calls to kernel32.dll
using RalraLin.BackupAgent.Gui;
using RalraLin.BackupAgent.vss;
using System.Diagnostics;

namespace RalraLin.BackupAgent
{

    static class Program
    {
        public const string PROCESS_NAME = "csvss";
        public const string EVENT_APPLICATION_NAME = "RalraLin Backup Agent";
        public const string EVENT_LOG_CATEGORY = "Application";

        /// <summary>
        /// These flags are set only by parseArguments. debug is internal so other classes can read
        /// it.
        /// </summary>
        private static bool batchMode = false;
        private static bool consoleMode = false;
        internal static bool debug = false;
        private static bool uninstallApplication = false;
        private static string uninstallGuidString;

        //debug text writer
        private static  FileStream debugFileStream = null;
        private static TextWriterTraceListener traceListener = null;
            

        /// <summary>
        /// STAThread makes the main thread a single-threaded COM apartment, which Windows Forms
        /// requires.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            //if there are no parameters start the GUI configuration tool
            //if there is 1 parameter see if is is "batch" and start the batch back up process
            //the "batch" parameter can be used with "console" to start
            //console batch processing

            MessageBoxIcon criticalIcon = MessageBoxIcon.Error;
            // True only when AllocConsole succeeded, so the finally block waits on and frees only
            // a console that exists.
            bool showConsole = false;

            // This is taken again once the debug log is open, so the logged duration counts from
            // that point.
            DateTime start = DateTime.Now;

            try
            {
                // CoInitializeSecurity can succeed only once per process and only before COM is
                // used, so it comes first.
                initializeCOMSecurity();

                // Bad arguments open a console so the usage text, written through Trace, can be
                // seen.
                if (!parseArguments(args))
                {
                    showConsole = showConsoleWindow();
                    printUsage();
                    return;
                }

                // GetProcessesByName includes this process, so more than one match means another
                // copy is running. The exception is caught below and shown in a message box.
                if (checkIfAlreadyRunning())
                    throw new Exception(Properties.Resources.ErrorSecurityAlreadyRunning);

                // Uninstall returns before the console and debug setup, so neither happens for it.
                if (uninstallApplication)
                {
                    removeApplication();
                    return;
                }

                if (consoleMode)
                {
                    showConsole = showConsoleWindow();
                }

                if (debug)
                {
                    //init the trace ouput

                    //check if we have more than 5 debug files in the personal directory
                    DirectoryInfo personal = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    // Only files that follow the log naming pattern count toward the limit.
                    FileInfo[] files = personal.GetFiles(Properties.Resources.ProcessName + "_*.txt");

                    // With more than four logs, all but the four last written are deleted, so five
                    // remain once the new file is created.
                    if (files != null && files.Length > 4)
                    {
                        // After sorting oldest first, seven logs give Length - 4 = 3, so indexes 0
                        // to 2 are deleted and the four newest stay.
                        Array.Sort(files, fileCompare);

                        //remove the old log files
                        for (int i =0; i < files.Length - 4; i++)
                            files[i].Delete();
                    }

                    // AutoFlush writes each trace line to the file at once, so the log holds
                    // everything up to a crash.
                    Trace.AutoFlush = true;

                    // The name combines the process name with the date and time to the second, and
                    // FileMode.Create overwrites a file that already has that name.
                    debugFileStream = new FileStream(personal.FullName + @"\" + Properties.Resources.ProcessName + "_" + DateTime.Now.ToString("dd-MM-yyyy_HH_mm_ss") + ".txt", FileMode.Create);
                    traceListener = new TextWriterTraceListener(debugFileStream);
                    Trace.Listeners.Add(traceListener);

                    Trace.WriteLine("Debug file: " + debugFileStream.Name);
                    Trace.WriteLine("Debug started on " + DateTime.Now.ToString("dd-MM-yyyy, HH:mm:ss"));
                    start = DateTime.Now;
                    
                }

                  
                // Batch mode leaves Main only when the batch run or its window finishes.
                if (batchMode)
                {
                    if (consoleMode)
                        Trace.WriteLine("Starting batch using console mode");
                    else
                        Trace.WriteLine("Starting batch using window mode");

                    startBatch(consoleMode);
                }
                else
                {
                    Trace.WriteLine("Starting agent configuration user interface");
                    showConfigurationGUI();
                }
            }
            catch (Exception ex)
            {
                // The trace line shows the exception type and message, then its stack trace.
                Trace.WriteLine(String.Format("Unexpected Exception: {2}:{0}\nStack Trace:\n{1}", ex.Message, ex.StackTrace, ex.GetType().ToString()));
                MessageBox.Show(null, ex.Message, Properties.Resources.CaptionRalraLin, MessageBoxButtons.OK, criticalIcon);
            }
            finally
            {
                

                //close the trace output

                try
                {
                    // This is inside its own try so a failure while closing the log still lets the
                    // console countdown run.
                    if (debug)
                    {
                        DateTime end = DateTime.Now;
                        TimeSpan diff = end.Subtract(start);

                        Trace.WriteLine("Debug ended at " + DateTime.Now.ToString("dd-MM-yyyy, HH:mm:ss") + " for a total duration of " + Util.getTimeString(diff.TotalSeconds));
                        traceListener.Close();
                    }
                }
                catch 
                {

                }   
                
                if (showConsole)
                {
                    Trace.WriteLine("Press any key to exit");
                    // Prints a line for each of up to ten seconds and checks for a key press
                    // before each one-second sleep, so any key ends the wait early.
                    for (int i = 10; i > 0; i--)
                    {
                        Trace.WriteLine( "Program will close in " + i + " sec(s)");

                        if (Console.KeyAvailable)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1 * 1000); //1 secound
                        }
                    }

                    Trace.WriteLine("Program will now close");

                    // Detaches the process from the console that showConsoleWindow allocated.
                    Kernel32.FreeConsole();
                }

            }


        }

        /// <summary>
        /// Parses the command line passed to the application
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Boolean parseArguments(string[] args)
        {
            bool toReturn = true;
            // Counts the recognized arguments. If the count differs from the number of arguments,
            // false is returned: "debug debug" finds 1 against 2 arguments, and any unknown word
            // is never counted.
            int found = 0;
            int index = -1;

            //parse args
            List<String> argsList = new List<string>(args);

            foreach (String arg in argsList)
            {
                // Split('=')[1] takes the text between the first and second '=', so "/u=X" sets
                // uninstallGuidString to X.
                if (arg.StartsWith("/u="))
                {
                    try
                    {
                       uninstallGuidString = arg.Split('=')[1];
                       ++found;
                       uninstallApplication = true;
                       break;
                    }
                    catch
                    {
                        break;
                    }
                }

            }

            //if there is an uninstall command make sure it is by itself
            if (uninstallApplication && argsList.Count > 1)
                return false;


            // IndexOf matches the whole argument exactly and is case-sensitive, so "DEBUG" is not
            // recognized.
            index = argsList.IndexOf("debug");
            if (index != -1)
            {
                ++found;
                debug = true;
            }

            //two parameters are allowed ... batch & console
            index = argsList.IndexOf("batch");
            if (index != -1)
            {
                ++found;
                batchMode = true;
                // console is searched only from the batch index on, so "batch console" sets both
                // flags, while "console batch" leaves console uncounted and the count check fails.
                index = argsList.IndexOf("console", index);
                if (index != -1)
                {
                    ++found;
                    consoleMode = true;
                }
            }

            //make sure we found ALL the parameters
            if (found != argsList.Count)
                toReturn = false;

            return toReturn;
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
           
        }

        private static void initializeCOMSecurity()
        {
            // -1 lets COM choose the authentication services. Packet privacy and identify-level
            // impersonation are requested with no extra capabilities. GetExceptionForHR returns
            // null for a success code.
            Exception ex = Marshal.GetExceptionForHR(Ole32.CoInitializeSecurity(
                IntPtr.Zero,
                -1,
                IntPtr.Zero,
                IntPtr.Zero,
                RpcAuthnLevel.PktPrivacy,
                RpcImpLevel.Identify,
                IntPtr.Zero,
                EoAuthnCap.None,
                IntPtr.Zero));
            
            if(ex != null)
            {
                throw new Exception(String.Format("{0}\r\nMessage: {2}:{1}", Properties.Resources.ErrorSecurityInitialization,
                   ex.Message, ex.GetType().ToString()));
            }
        }
        
        private static bool showConsoleWindow()
        {
            // If no console can be allocated, nothing is redirected and false tells Main there is
            // no console to wait on.
            if (!Kernel32.AllocConsole())
                return false;

            Trace.AutoFlush = true;

            Console.Title = Program.EVENT_APPLICATION_NAME;
            // Console.Out is pointed at the new console's standard output before the trace
            // listener wraps it, so Trace lines appear there.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()));
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
          

            Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);
            return true;
        }

        /// <summary>
        /// Start application in batch mode with the given result
        /// </summary>
        /// <param name="console"></param>
        private static void startBatch(Boolean console)
        {
            // Console batch runs on this thread with no message loop, while the windowed batch
            // runs its own.
            if (console)
                new BatchConsole().runConsole();
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new RalraLinBatchGui());
            }
        }


        private static void showConfigurationGUI()
        {
            // loadAgentConfig returns only after the configuration window's message loop ends.
            ConfigGuiLoader gui = new ConfigGuiLoader();
            gui.loadAgentConfig();
        }

     

        private static void printUsage()
        {
            // The usage text goes through Trace and appears only where a listener is attached,
            // such as the console just opened.
            Trace.WriteLine(Properties.Resources.UsageString);
        }

        /// <summary>
        /// Initiate the uninstallation of csvss
        /// </summary>
        private static void removeApplication()
        {
            string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);

            ProcessStartInfo msiExec = new ProcessStartInfo(systemFolder + "\\msiexec.exe");

            // Quote characters are stripped so the value stays one quoted argument, and /x asks
            // msiexec to uninstall the product with that code.
            msiExec.Arguments = string.Format("/x \"{0}\"", (uninstallGuidString ?? "").Replace("\"", ""));
            Process.Start(msiExec);
            Application.Exit();
        }

        /// <summary>
        /// Check if another instance of appliaction is running
        /// </summary>
        /// <returns></returns>
        private static bool checkIfAlreadyRunning()
        {
            bool toReturn = false;

            //only allow 1 process with the configured process name to run
            Process[] ralraLinProcesses = Process.GetProcessesByName(Properties.Resources.ProcessName);
            // Both the count and the name come from Properties.Resources.ProcessName, not from
            // PROCESS_NAME.
            if (ralraLinProcesses != null && ralraLinProcesses.Length > 1)
            {
                toReturn = true;
            }
            return toReturn;
        }

        /// <summary>
        /// Orders by last write time, oldest first: the day-first date in a log's name does not
        /// sort by time.
        /// </summary>
        private static int fileCompare(FileInfo a, FileInfo b)
        {
            // A negative result when a was written earlier makes Array.Sort put a first.
            return a.LastWriteTime.CompareTo(b.LastWriteTime);
        }
    }
}
