// Stand-in for the maker's DG.Common.Bases.DGSleeperBase: a worker thread that calls
// RunThreadCycle() and sleeps the milliseconds it returns, until Stop() or Die().
using System.Threading;

namespace DG.Common.Bases
{
    public abstract class DGSleeperBase
    {
        public delegate void MessageEventHandler(string sMessage);
        public event MessageEventHandler Message;

        // How long Stop() lets a running cycle finish before ending the thread.
        private const int StopWaitMillis = 5000;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        protected abstract int RunThreadCycle();

        protected void OnMessage(string sMessage)
        {
            MessageEventHandler handler = Message;
            if (handler != null)
                handler(sMessage);
        }

        public void Start()
        {
            _stop.Reset();
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Name = GetType().Name;
            _thread.Start();
        }

        private void Run()
        {
            while (!_stop.WaitOne(0))
            {
                int iSleep = RunThreadCycle();
                if (_stop.WaitOne(iSleep))
                    break;
            }
        }

        public void Stop()
        {
            _stop.Set();
            // A cycle may be polling a child process with no timeout.
            if (_thread != null && !_thread.Join(StopWaitMillis))
                Die();
        }

        public void Die()
        {
            _stop.Set();
            if (_thread != null && _thread.IsAlive)
                _thread.Abort();
        }
    }
}
