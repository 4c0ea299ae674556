namespace Velmetor.Service
{
    using System;
    using System.ComponentModel;
    using System.ServiceProcess;

    internal class MainClient : ServiceBase
    {
        internal MainClient()
            : base()
        {
            this.InitializeComponent();

            _functionDelegate = Velmetor.Bootstrapper.Bootstrapper.Start;
        }

        protected override void OnStart(string[] args)
        {
            // Start runs on a thread-pool thread so OnStart returns without waiting; the callback
            // ends the call, so an exception from Start is thrown again there and not lost.
            _functionDelegate.BeginInvoke(_functionDelegate.EndInvoke, null);
        }

        protected override void OnStop()
        {
            // An exit code of 1 passes false to Stop; any other value, including the default 0,
            // passes true.
            if (Environment.ExitCode == 1)
            {
                Velmetor.Bootstrapper.Bootstrapper.Stop(false);
            }
            else
            {
                Velmetor.Bootstrapper.Bootstrapper.Stop(true);
            }
        }

        private readonly FunctionDelegate _functionDelegate;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private delegate void FunctionDelegate();

        private void InitializeComponent()
        {
            this.ServiceName = "Velmetor Service";
        }

        private IContainer components;
    }
}
