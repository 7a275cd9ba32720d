/*
 * Keeps a running time of day that is seeded from the database server's clock and advanced locally
 * by a one-second Windows Forms timer. One instance is shared. GetInstance(tickHandler) attaches a
 * caller's handler, replacing any previous one, and enables the timer, while plain GetInstance
 * only returns the instance. During minute zero of each hour, every tick resyncs the time from the
 * server.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace DrariNix
{
    class Time
    {
        private const int INTERVAL = 1000;

        private Timer _timer;
        private TimeSpan _time;
        private static Time _instance;

        private EventHandler _tickHandler;

        public TimeSpan ActTime { get { return _time; } }

        public static Time GetInstance()
        {
            if (_instance == null)
                _instance = new Time();
            return _instance;
        }

        /// <summary>
        /// timeTick was added in the constructor first, so it runs before the caller's handler, and
        /// ActTime is already advanced when that handler reads it.
        /// </summary>
        public static Time GetInstance(EventHandler tickHandler)
        {
            if (_instance == null)
                _instance = new Time();
            else
                if (_instance._tickHandler != null)
                    _instance._timer.Tick -= _instance._tickHandler;
            _instance._tickHandler = tickHandler;
            _instance._timer.Tick += _instance._tickHandler;
            _instance._timer.Enabled = true;
            return _instance;
        }

        private Time()
        {
            _timer = new Timer();
            _timer.Interval = INTERVAL;
            _time = getTime(DateTime.Now.TimeOfDay);
            _timer.Tick += new EventHandler(timeTick);
        }

        private void timeTick(object sender, EventArgs e)
        {
            // For example, at 09:00:30 Minutes is 0, so the server time is fetched; at 09:01:00
            // only one second is added. A failed fetch still advances the time by one second.
            if (_time.Minutes == 0)
                _time = getTime(_time.Add(
                    TimeSpan.FromMilliseconds(INTERVAL)));
            else
                _time = _time.Add(TimeSpan.FromMilliseconds(INTERVAL));
        }

        private TimeSpan getTime(TimeSpan oldTime)
        {
            DataTable dt;

            try
            {
                dt = SqlHelper.Query(
                    "select CAST(GETDATE() as Time)", new SqlParameter[] { });

                if (dt != null && dt.Rows.Count > 0)
                    return (TimeSpan)dt.Rows[0][0];
            }
            catch (Exception) { }

            return oldTime;
        }
    }
}
