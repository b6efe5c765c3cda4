using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace ConsoleAdministratorService.Utilities
{
    public class ApplicationLauncher
    {
        public enum Role
        {
            /// <summary>
            /// Used by the Service to launch an application as the user that is currently logged into the windows session
            /// </summary>
            RunAsUser,
            /// <summary>
            /// Used to launch an application as a service.  Meant for launching C-Soft Runtimes since they cannot have GUI access because they run in Session 0
            /// </summary>
            RunAsService,
            /// <summary>
            /// Used to launch an application as a service with the ability to run and render within the context of the user session.  This is for launching the GUI.
            /// If you execute with this option but are simulating the service (running the service executable locally) you will get a GUI but may not be able to close it as it is basically run as user
            /// </summary>
            RunAsServiceWithGUICapabilities
        }

        private readonly ILogger Logger;

        public ApplicationLauncher(ILogger logger)
        {
            Logger = logger;
        }

        public bool LaunchApplication(string exeutablePath, string arguments, Role role)
        {
            var launched = false;

            if (!File.Exists(exeutablePath))
            {
                Logger.Error("Launch failed. Path does not exist. Path=" + exeutablePath);
            }
            else
            {
                Logger.Info("Launching application. Path=" + exeutablePath + " Arguments= " + arguments);

                if (role == Role.RunAsUser)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            launched = StartProcessAsUser(exeutablePath, arguments) != null;
                            if (launched) { break; }
                        }
                        catch (Win32Exception e)
                        {
                            Logger.Error(e, "Launch failed");
                            if (e.NativeErrorCode == 1314)
                            {
                                break;
                            }

                            Logger.Info("Launch failed, trying again in 5s.");
                            Thread.Sleep(5000);
                        }
                    }
                }
                else if (role == Role.RunAsService)
                {
                    launched = StartProcess(exeutablePath, arguments);
                }
                else if (role == Role.RunAsServiceWithGUICapabilities)
                {
                    launched = StartProcessAsServiceWithGUICapabilities(exeutablePath, arguments);
                }
            }

            return launched;
        }

        /// <summary>Starts the process as user.</summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="args">The arguments to pass with the file path</param>
        /// <returns>Process.</returns>
        public Process StartProcessAsUser(string filePath, string args)
        {
            var dupedToken = IntPtr.Zero;

            var pi = new NativeMethods.PROCESS_INFORMATION();
            var sa = new NativeMethods.SECURITY_ATTRIBUTES();
            sa.Length = Marshal.SizeOf(sa);

            try
            {
                //Get the handle for the impersonated user to duplicate their token and run the console in their security context
                var token = WindowsIdentity.GetCurrent().Token;

                //Initialize the startup info struct with values to display the window within the RDP Session of the logged in user.
                var si = new NativeMethods.STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                si.lpDesktop = "";
                si.dwFlags = NativeMethods.STARTF_USESHOWWINDOW;

                var dir = Path.GetDirectoryName(filePath);    //sets the working directory to the executable's directory
                var fileName = Path.GetFileName(filePath);

                /* The Token we have represents the identity of the LocalSystem account (what we're running as).
                 * We must duplicate the token to create a new identity that we will run the console as.
                 * We have to duplicate the token as a Primary for CreateProcessAsUser to run.
                 * See: http://www.pinvoke.net/default.aspx/advapi32/duplicatetokenex.html for more info
                */
                if (!NativeMethods.DuplicateTokenEx(token, 0x10000000 /* GENERIC_ALL */, ref sa, (int)NativeMethods.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (int)NativeMethods.TOKEN_TYPE.TokenPrimary, ref dupedToken))
                {
                    var ex = new Win32Exception(Marshal.GetLastWin32Error());
                    Logger.Debug(ex, string.Format("Failure when duplicating token (CurrentToken={0})", token));
                    throw ex;
                }

                //Get the SessionID of the logged in user, so we can log that user in on the right desktop.
                var sessionID = (uint)GetCurrentUserSessionID();

                //Get the Token using the sessionID, this token will be used to execute the console on the users RDP session.
                //http://stackoverflow.com/a/18241345
                if (!NativeMethods.WTSQueryUserToken(sessionID, out dupedToken))
                {
                    var ex = new Win32Exception(Marshal.GetLastWin32Error());
                    Logger.Debug(ex, string.Format("Failure when querying user token (SessionID={0})", sessionID));
                    throw ex;
                }

                //Display the Consle under the context of the logged in user
                WindowsIdentity.RunImpersonated(WindowsIdentity.GetCurrent().AccessToken, () =>
                {
                    if (!NativeMethods.CreateProcessAsUser(
                        dupedToken, //The handle of our primary, duplicated token
                        filePath,   //filePath to the file we want to execute
                        string.Format("\"{0}\" {1}", fileName.Replace("\"", "\"\""), args), //new string to pass to the file path as an argument
                        ref sa,     //reference to the security attribute for the process, default values.
                        ref sa,     //reference to the security attribue for the thread
                        false,      //inherited has access to the tokens attributes.
                        (int)NativeMethods.CREATE_NEW_CONSOLE,   //We want to create an application window.
                        IntPtr.Zero,    //Null, Sets an environment block with the environment variables of the user.  For now there is no specific environment required so using Null
                        dir,    //sets the working directory to the executable's directory
                        ref si, //The structure used when creating the process, just sets the size of the structure and display settings for within the user session
                        ref pi)) //A handle to the process itself
                    {
                        var ex = new Win32Exception(Marshal.GetLastWin32Error());
                        Logger.Debug(ex, "Failure when creating process as user. (ImpersonatedUser=" + WindowsIdentity.GetCurrent().Name + ")");
                        throw ex;
                    }
                });

                //Return the process for return, this return value will be used to open up another thread to see if the process shuts down, or forces it to shut down preemptively.
                return Process.GetProcessById(pi.dwProcessID);
            }
            finally
            {
                //Closing the any handles that we have open at the end of the run, this will make sure that they are always closed.
                if (pi.hProcess != IntPtr.Zero)
                    NativeMethods.CloseHandle(pi.hProcess);
                if (pi.hThread != IntPtr.Zero)
                    NativeMethods.CloseHandle(pi.hThread);
                if (dupedToken != IntPtr.Zero)
                    NativeMethods.CloseHandle(dupedToken);
            }
        }

        /// <summary>
        /// Launching the process as the same user that is running the service.  The service is running as local system which will allow us to 
        /// duplicate LocalSystem's token and launch with that identity which will essentially allow the executable to access resources in 
        /// both Session 0 and the session currently logged into the windows Machine
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool StartProcessAsServiceWithGUICapabilities(string filePath, string args)
        {
            //get the session Id of the current user
            uint dwSessionId = (uint)NativeMethods.WTSGetActiveConsoleSessionId();

            //get the process through winlogon
            uint dwExplorerLogonPID = 0;
            foreach (Process proc in Process.GetProcessesByName("winlogon"))
            {
                if (proc.SessionId == dwSessionId)
                {
                    dwExplorerLogonPID = (uint)proc.Id;
                }
            }

            //Open a handle to the process using the process id.
            IntPtr hProcess = NativeMethods.OpenProcess(NativeMethods.MAXIMUM_ALLOWED, false, dwExplorerLogonPID);

            if (hProcess == IntPtr.Zero)
            {
                int nError = Marshal.GetLastWin32Error();
                Logger.Error("OpenProcess error: Code=" + nError);
                return false;
            }

            //Open the access token associated with the process, all attributes are included, The values we need are basically that of TOKEN_QUERY and TOKEN_DUPLICATE.
            IntPtr phToken = IntPtr.Zero;
            if (!NativeMethods.OpenProcessToken(hProcess, (int)NativeMethods.TOKEN_ACCESS.TOKEN_QUERY | (int)NativeMethods.TOKEN_ACCESS.TOKEN_DUPLICATE, ref phToken))
            {
                int nError = Marshal.GetLastWin32Error();
                Logger.Error("OpenProcessToken error: Code=" + nError);
                NativeMethods.CloseHandle(hProcess);
                return false;
            }

            //identifies a privilege on the system by the privilege LUID
            NativeMethods.LUID luid = new NativeMethods.LUID();
            if (!NativeMethods.LookupPrivilegeValue(IntPtr.Zero, NativeMethods.SE_DEBUG_NAME, ref luid))
            {
                int nError = Marshal.GetLastWin32Error();
                Logger.Error("LookupPrivilegeValue error: Code=" + nError);
            }

            //Duplicate the access token from above
            NativeMethods.SECURITY_ATTRIBUTES sa = new NativeMethods.SECURITY_ATTRIBUTES();
            sa.Length = Marshal.SizeOf(sa);

            var hUserToken = IntPtr.Zero;

            if (!NativeMethods.DuplicateTokenEx(phToken, NativeMethods.MAXIMUM_ALLOWED, ref sa, (int)NativeMethods.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (int)NativeMethods.TOKEN_TYPE.TokenPrimary, ref hUserToken))
            {
                int nError = Marshal.GetLastWin32Error();
                Logger.Error("DuplicateTokenEx error: Code=" + nError);
                NativeMethods.CloseHandle(hProcess);
                NativeMethods.CloseHandle(phToken);
                return false;
            }

            //Initialize the startup info struct with values to display the window within the RDP Session of the logged in user.
            NativeMethods.STARTUPINFO si = new NativeMethods.STARTUPINFO();
            si.cb = Marshal.SizeOf(si);
            si.lpDesktop = null;
            si.dwFlags = 0x41; // STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK
            si.wShowWindow = 5; // SW_SHOW

            //Set creation flags
            int dwCreationFlags = (int)(NativeMethods.CREATE_NEW_CONSOLE | NativeMethods.NORMAL_PRIORITY_CLASS);

            NativeMethods.SECURITY_ATTRIBUTES attributes = new NativeMethods.SECURITY_ATTRIBUTES();
            attributes.Length = Marshal.SizeOf(attributes);

            //Create process under session with same id as the user
            NativeMethods.PROCESS_INFORMATION pi = new NativeMethods.PROCESS_INFORMATION();
            bool result = NativeMethods.CreateProcessAsUser(hUserToken, filePath, args, ref sa, ref attributes, false, dwCreationFlags, IntPtr.Zero, null, ref si, ref pi);

            if (!result)
            {
                int error = Marshal.GetLastWin32Error();
                Logger.Error("CreateProcessAsUser error: Code=" + error);
            }

            NativeMethods.CloseHandle(hProcess);
            NativeMethods.CloseHandle(phToken);
            NativeMethods.CloseHandle(hUserToken);
            return result;
        }

        /// <summary>Gets the current user session identifier.</summary>
        /// <returns>System.Int32.</returns>
        private int GetCurrentUserSessionID()
        {
            uint dwSessionId = (uint)NativeMethods.WTSGetActiveConsoleSessionId();

            foreach (Process proc in Process.GetProcessesByName("winlogon"))
                if (proc.SessionId == dwSessionId)
                    return proc.SessionId;

            return -1;
        }

        private bool StartProcess(string exeutablePath, string arguments)
        {
            bool success = false;
            var process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = exeutablePath,
                    Arguments = arguments
                }
            };

            if (process != null)
            {
                success = process.Start();
                process.WaitForExit();
            }

            return success;
        }

        internal static bool IsCSoftRunning()
        {
            return IsProcessRunning("csoftruntime");
        }

        internal static bool IsGUIRunning()
        {
            return IsProcessRunning("Console Administrator Tool");
        }

        internal static bool IsConsoleLauncherRunning()
        {
            return IsProcessRunning("Console Launcher App");
        }

        internal static bool IsProcessRunning(string processName)
        {
            return Process.GetProcesses().Any(p => p.ProcessName.Contains(processName));
        }
    }
}
