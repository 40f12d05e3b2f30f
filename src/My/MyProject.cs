namespace Braranex.VisualizzaDoc.WinApp.My
{
    /// <summary>
    /// The My objects of the program: the application, the computer and the default form instances.
    /// </summary>
    internal static class MyProject
    {
        private static MyApplication _Application;
        private static MyComputer _Computer;
        private static readonly MyForms _Forms = new MyForms();

        internal static MyApplication Application
        {
            get
            {
                if (_Application == null)
                    _Application = new MyApplication();
                return _Application;
            }
        }

        internal static MyComputer Computer
        {
            get
            {
                if (_Computer == null)
                    _Computer = new MyComputer();
                return _Computer;
            }
        }

        internal static MyForms Forms
        {
            get
            {
                return _Forms;
            }
        }

        internal sealed class MyForms
        {
            private MainHiddenForm _MainHiddenForm;

            /// <summary>
            /// The default instance: a new one when there is none or it was disposed.
            /// </summary>
            public MainHiddenForm MainHiddenForm
            {
                get
                {
                    if (_MainHiddenForm == null || _MainHiddenForm.IsDisposed)
                        _MainHiddenForm = new MainHiddenForm();
                    return _MainHiddenForm;
                }
            }
        }
    }
}
