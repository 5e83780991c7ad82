/*
 * Windows service shell that owns one ExecuteService worker. OnStart builds the worker, sends its
 * messages to the event log, runs Init and starts it; OnStop stops the worker and drops it.
 */
using DG.Common.Bases;
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace da_DataProcessService
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Held as object and cast to ExecuteService at each use.
        /// </summary>
        private object _svc;

        public Service1()
        {
            InitializeComponent();
            DG.Utils.AsMgr asm = new DG.Utils.AsMgr();
            asm.Hook(AppDomain.CurrentDomain);
            asm.Init("");
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // A repeated OnStart first shuts down the existing worker with Die before building
                // a new one.
                if (_svc != null)
                {
                    ((ExecuteService)_svc).Die();
                    _svc = null;
                }
                svc_Message("Begin service initialization...");
                _svc = new ExecuteService();
                ((ExecuteService)_svc).Message += new DGSleeperBase.MessageEventHandler(svc_Message);
                if (((ExecuteService)_svc).Init())
                    ((ExecuteService)_svc).Start();
                else
                    throw new System.ApplicationException("Service initialization failed.");
            }
            catch (Exception exc)
            {
                svc_Message(exc.Message);
                // Rethrowing after logging makes the start fail instead of leaving a running
                // service with no worker.
                throw;
            }
        }//OnStart

        private void svc_Message(string sMessage)
        {
            // Event log write errors are swallowed, so a failed write never breaks the worker that
            // raised the message.
            try
            {
                EventLog.WriteEntry("da_DataProcessService", sMessage);
            }
            catch
            {
            }
        }

        protected override void OnStop()
        {
            // A null worker, as after an earlier stop, makes this do nothing.
            if (_svc != null)
            {
                ((ExecuteService)_svc).Stop();
                _svc = null;
            }
        }
    }
}
