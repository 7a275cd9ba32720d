/*
 * Runs a work callback up to 100 times on the form's UI thread, sleeping a slice of the total time
 * between calls, and raises WorkerDone only when no stop was requested.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace DrariNix
{
    class BackgroundWorker
    {
        public event EventHandler WorkerDone;

        private const int STEPS_COUNT = 100;

        private int _time;
        /// <summary>
        /// Volatile, so a stop set from another thread is seen by the loop.
        /// </summary>
        private volatile bool _shouldStop;
        private WorkDelegate _workMethod;
        private Form _activeForm;

        public delegate void WorkDelegate();

        public BackgroundWorker(int time, WorkDelegate workMethod, Form formInstance)
        {
            _time = time;
            _workMethod = workMethod;
            _activeForm = formInstance;
        }

        public void DoWork()
        {
            for (int i = 0; !_shouldStop && i < STEPS_COUNT; i++)
            {
                _activeForm.Invoke(_workMethod);
                // With time 1000, each step sleeps 10 ms; integer division gives zero sleep for
                // times under 100.
                Thread.Sleep(_time / STEPS_COUNT);
            }

            // A stopped run raises no completion event.
            if (!_shouldStop && WorkerDone != null)
                WorkerDone(this, EventArgs.Empty);
        }

        public void RequestStop() { _shouldStop = true; }

        public bool StopRequested { get { return _shouldStop; } }
    }
}
