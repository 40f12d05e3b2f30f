/*
 * Static helpers for a Windows desktop app: moving another process's main window when its title
 * mentions a file, starting a command through cmd.exe or the OS shell, and reading INI values. The
 * window and INI work goes through ANSI Win32 imports. ExecuteShellCommand catches start-up
 * failures and returns them, or the started Process, inside ExecuteShellCommandResultInfo for
 * callers to inspect.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Braranex.VisualizzaDoc.WinApp
{
    internal abstract class Utils
    {
        /// <summary>
        /// VBByRefStr passes each string as a writable buffer, so the native call can fill
        /// lpReturnedString in place; the caller must size that string to at least nSize
        /// characters.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int _GetPrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpKeyName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpDefault, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpReturnedString, int nSize, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);


        [DllImport("user32", EntryPoint = "GetWindowTextA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int _GetWindowText(int hwnd, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpString, int cch);



        [DllImport("user32", EntryPoint = "PostMessageA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int _PostMessage(int hwnd, int wMsg, int wParam, int lParam);

        [DllImport("user32", EntryPoint = "SetWindowPos", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int _SetWindowPos(int hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        /// <summary>
        /// Returns 0 when the process is null or has no main window, 1 after the window has been
        /// handled, and -1 if any step throws.
        /// </summary>
        public static int ActivateOpenedFileForm(Process procToActivate, string fileName)
        {
            int result;
            try
            {
                if (procToActivate == null)
                {
                    result = 0;
                }
                else
                {
                    if (procToActivate.MainWindowHandle == IntPtr.Zero)
                    {
                        result = 0;
                    }
                    else
                    {
                        // A 260-space string gives the native call room to write the title, and
                        // the matching 260 caps how much it writes.
                        string lpString = new string(' ', 260);
                        _GetWindowText(procToActivate.MainWindowHandle.ToInt32(), ref lpString, 260);
                        // Case-insensitive substring match under the current culture, so fileName
                        // "report.pdf" matches a title such as "report.pdf - Viewer".
                        if (lpString.IndexOf(fileName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            _PostMessage(procToActivate.MainWindowHandle.ToInt32(), 274, 61488, 0);
                            _SetWindowPos(procToActivate.MainWindowHandle.ToInt32(), -1, 0, 0, My.MyProject.Computer.Screen.Bounds.Width, My.MyProject.Computer.Screen.Bounds.Height, 0x40);
                        }
                        // Runs whether or not the title matched, so any process with a main window
                        // is placed at 0,0 and sized to the reported screen bounds; the result is
                        // 1 either way.
                        _SetWindowPos(procToActivate.MainWindowHandle.ToInt32(), -1, 0, 0, My.MyProject.Computer.Screen.Bounds.Width, My.MyProject.Computer.Screen.Bounds.Height, 0x40);
                        result = 1;
                    }
                }
            }
            catch (Exception)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Helper method for running a shell command
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static ExecuteShellCommandResultInfo ExecuteShellCommand(string command, string args, bool execFromShell)
        {
            // The Process is not disposed here; on success it is handed to the caller inside the
            // result object.
            Process p = new Process();
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                string cmd, argum;

                // With execFromShell, cmd.exe runs the text after /C, so command "dir" with args
                // "C:\temp" gives arguments "/C dir C:\temp". Otherwise the OS shell receives the
                // command as given and can open a document by its file association.
                if (execFromShell)
                {
                    psi.UseShellExecute = false;
                    cmd = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\\cmd.exe", System.Environment.SystemDirectory);
                    argum = string.Format(System.Globalization.CultureInfo.InvariantCulture, "/C {0}", command);
                    if (args != null && args.Length > 0)
                    {
                        argum += string.Format(System.Globalization.CultureInfo.InvariantCulture, " {0}", args);
                    }
                }
                else
                {
                    psi.UseShellExecute = true;
                    cmd = command;
                    argum = args;
                }
                psi.FileName = cmd;
                psi.Arguments = argum;
                // CreateNoWindow has effect only when UseShellExecute is false, that is, in the
                // cmd.exe branch.
                psi.CreateNoWindow = true;
                p.StartInfo = psi;
                // This is set after StartInfo was assigned, but psi is the same object that
                // p.StartInfo refers to, so the style still applies when Start runs.
                psi.WindowStyle = ProcessWindowStyle.Maximized;
                p.Start();

                return new ExecuteShellCommandResultInfo(p);
            }
            catch (System.ComponentModel.Win32Exception win32Ex)
            {
                // Both catch blocks reach the same Exception constructor, which tests the
                // exception type itself.
                return new ExecuteShellCommandResultInfo(win32Ex);
            }
            catch (Exception ex)
            {
                return new ExecuteShellCommandResultInfo(ex);
            }
        }


        /// <summary>
        /// Helper method for access API GetPrivateProfileString
        /// </summary>
        /// <param name="lpApplicationName"></param>
        /// <param name="lpKeyName"></param>
        /// <param name="lpDefault"></param>
        /// <param name="lpReturnedString"></param>
        /// <param name="nSize"></param>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        public static int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, ref string lpReturnedString, int nSize, string lpFileName)
        {
            // The wrapper's parameters are local copies, so only lpReturnedString, passed by ref,
            // carries the native result back to the caller; the return value is the native count
            // of characters copied.
            return _GetPrivateProfileString(ref lpApplicationName, ref lpKeyName, ref lpDefault, ref lpReturnedString, nSize, ref lpFileName);
        }

        /// <summary>
        /// Always returns false, whatever the arguments.
        /// </summary>
        public static bool Unzip(string zipFilePath, string destinationDir, string password)
        {
            try
            {

            }
            catch (Exception)
            {

            }
            return false;
        }

        public class ExecuteShellCommandResultInfo
        {
            private Process _Process;

            private ShellErrors _ShellError;
            public enum ShellErrors
            {
                NoError = 0,
                UnknownError = -1,
                ApplicationNotFound = -20
            }

            public Process Process
            {
                get
                {
                    return _Process;
                }
            }

            public ShellErrors ShellError
            {
                get
                {
                    return _ShellError;
                }
            }

            /// <summary>
            /// Success case: keeps the started process and reports NoError.
            /// </summary>
            public ExecuteShellCommandResultInfo(Process process)
            {
                _Process = process;
                _ShellError = ShellErrors.NoError;
            }

            public ExecuteShellCommandResultInfo(Exception exception)
            {
                _ShellError = ShellErrors.NoError;
                _Process = null;
                System.ComponentModel.Win32Exception win32Exception = exception as System.ComponentModel.Win32Exception;
                // Only a Win32Exception whose ErrorCode equals this exact value maps to
                // ApplicationNotFound. Any other exception, including other Win32 codes, yields
                // UnknownError, and Process stays null in both cases.
                if (win32Exception != null &&
                    win32Exception.ErrorCode == -2147467259)
                {
                    _ShellError = ShellErrors.ApplicationNotFound;
                }
                else
                {
                    _ShellError = ShellErrors.UnknownError;
                }
            }




        }


    }

}
