namespace Braranex.VisualizzaDoc.WinApp.My
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining | global::System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        [global::System.Diagnostics.DebuggerHidden()]
        [global::System.STAThread()]
        internal static void Main(string[] Args)
        {
            try
            {
                global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase.UseCompatibleTextRendering);
            }
            finally { }
            global::Braranex.VisualizzaDoc.WinApp.My.MyProject.Application.Run(Args);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining | global::System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void MyApplication_Startup(object sender, global::Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            MyApp.Initialize();
            if (!MyApp.Initialized)
            {
                System.Windows.Forms.MessageBox.Show("Errore imprevisto durante l'inizializzazione del programma. Consultare i file di log per maggiori informazioni", global::Braranex.VisualizzaDoc.WinApp.My.MyProject.Application.Info.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                e.Cancel = true;
            }
            else
            {
                MyApp.Logs.AppendInfo(string.Format("{0} avviato con la seguente linea di comando: {1}", MyApp.FullAppTitle, global::System.Environment.CommandLine));
            }

        }

        private void MyApplication_Shutdown(object sender, global::System.EventArgs e)
        {
            if (MyApp.Initialized)
                MyApp.Logs.AppendInfo("Applicazione terminata");
            MyApp.Dispose();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining | global::System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void MyApplication_UnhandledException(object sender, global::Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            if (MyApp.Initialized)
                MyApp.Logs.AppendError(e.Exception);
            System.Windows.Forms.MessageBox.Show("Si è verificato un errore imprevisto e l'applicazione verrà terminata.\r\n" + e.Exception.Message, global::Braranex.VisualizzaDoc.WinApp.My.MyProject.Application.Info.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            e.ExitApplication = true;
        }

        [global::System.Diagnostics.DebuggerStepThrough()]
        public MyApplication() : base(global::Microsoft.VisualBasic.ApplicationServices.AuthenticationMode.Windows)
        {
            this.Shutdown += this.MyApplication_Shutdown;
            this.Startup += this.MyApplication_Startup;
            this.UnhandledException += this.MyApplication_UnhandledException;
            this.IsSingleInstance = false;
            this.EnableVisualStyles = true;
            this.SaveMySettingsOnExit = false;
            this.ShutdownStyle = global::Microsoft.VisualBasic.ApplicationServices.ShutdownMode.AfterMainFormCloses;
        }

        [global::System.Diagnostics.DebuggerStepThrough()]
        protected override void OnCreateMainForm()
        {
            this.MainForm = global::Braranex.VisualizzaDoc.WinApp.My.MyProject.Forms.MainHiddenForm;
        }
    }
}
