/*
 * A label that shows hours, minutes and seconds, either as a fixed time or as a running stopwatch.
 * The stopwatch keeps only its start time and the time that elapsed before it. A 200 ms timer
 * recomputes the shown time from these two on each tick, and every method that shows a fixed time
 * stops that timer first.
 */
using System;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Shows a time as hh:mm:ss, or runs as a stopwatch.
    /// </summary>
    public class ClockControl : Label, IPanelControl, IClockControl
    {
        private bool m_IsVisibleByLoad = true;
        private Timer m_StopWatchTimer = new Timer();
        private DateTime m_StartTime;
        private TimeSpan m_AddTime;

        public ClockControl()
        {
            // Five redraws a second keep the seconds digit close to real time; because each tick
            // recomputes from the clock, a late or missed tick causes no drift.
            m_StopWatchTimer.Interval = 200;
            m_StopWatchTimer.Tick += StopWatchTimer_Tick;
            ShowTime(TimeSpan.Zero);
        }

        public string ControlName
        {
            get { return Name; }
        }

        public bool IsVisibleByLoad
        {
            get { return m_IsVisibleByLoad; }
            set { m_IsVisibleByLoad = value; }
        }

        public void MeasurementStarted(int time)
        {
            m_StopWatchTimer.Stop();
            ShowTime(TimeSpan.FromSeconds(time));
        }

        /// <summary>
        /// Halts a running stopwatch at its elapsed time, addTime.
        /// </summary>
        public void MeasurementStopped(int time, ControlUpdateInfo.ClockStates state, TimeSpan addTime)
        {
            if (state == ControlUpdateInfo.ClockStates.STOPWATCH_START)
                StopStopWatch(addTime, false);
        }

        public void SetClockTime(int time, bool toSend)
        {
            ShowTime(TimeSpan.FromSeconds(time));
        }

        /// <summary>
        /// Runs from startTime on, with addTime already elapsed before it.
        /// </summary>
        public void StartStopWatch(DateTime startTime, TimeSpan addTime, bool toSend)
        {
            m_StartTime = startTime;
            m_AddTime = addTime;
            m_StopWatchTimer.Start();
            // Shows the start value at once instead of after the first 200 ms interval.
            StopWatchTimer_Tick(this, EventArgs.Empty);
        }

        public void StopStopWatch(TimeSpan addTime, bool toSend)
        {
            m_StopWatchTimer.Stop();
            ShowTime(addTime);
        }

        public void ResetStopWatch()
        {
            m_StopWatchTimer.Stop();
            ShowTime(TimeSpan.Zero);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_StopWatchTimer.Dispose();
            base.Dispose(disposing);
        }

        private void StopWatchTimer_Tick(object sender, EventArgs e)
        {
            // With start 10:00:00, addTime 00:01:30 and now 10:00:05, this shows 00:01:35.
            ShowTime(DateTime.Now - m_StartTime + m_AddTime);
        }

        private void ShowTime(TimeSpan time)
        {
            // Hours come from TotalHours, so they go past 24: 27 h 5 min shows as 27:05:00.
            Text = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }
    }
}
