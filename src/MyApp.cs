using System;
using System.IO;
using Aves.Net.Tools.SDK.Core;

namespace Braranex.VisualizzaDoc.WinApp
{
    /// <summary>
    /// State of the running program: its folders, its log and its progress dialog.
    /// </summary>
    internal static class MyApp
    {
        public static bool Initialized { get; private set; }

        public static AppLogs Logs { get; private set; }

        public static ProgressDialogHide ProgressDialog { get; private set; }

        public static string FullAppTitle
        {
            get
            {
                return $"{My.MyProject.Application.Info.Title} {My.MyProject.Application.Info.Version}";
            }
        }

        /// <summary>
        /// The program's folder under the system temp folder, where documents are extracted.
        /// </summary>
        public static string AppTempDirPath
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), My.MyProject.Application.Info.AssemblyName);
            }
        }

        /// <summary>
        /// The folder the program stands in.
        /// </summary>
        public static string AppWorkingDirectory
        {
            get
            {
                return My.MyProject.Application.Info.DirectoryPath;
            }
        }

        public static void Initialize()
        {
            try
            {
                if (!DirectoriesUtils.TryToCreate(AppTempDirPath))
                    return;
                Logs = new AppLogs(Path.Combine(AppTempDirPath, My.MyProject.Application.Info.AssemblyName + ".log"));
                ProgressDialog = new ProgressDialogHide();
                Initialized = true;
            }
            catch (Exception)
            {
                Initialized = false;
            }
        }

        public static void Dispose()
        {
            if (ProgressDialog != null)
                ProgressDialog.Dispose();
            ProgressDialog = null;
            Initialized = false;
        }
    }
}
