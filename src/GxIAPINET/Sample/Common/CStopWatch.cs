/*
 * Measures elapsed milliseconds from Stopwatch ticks. The constructor starts timing, ElapsedTime
 * reads without resetting, and Stop returns that reading and restarts from it, so repeated Stop
 * calls give lap times.
 */
using System.Diagnostics;

namespace GxIAPINET.Sample.Common
{
    public class CStopWatch
    {
        private double m_dStartTime = 0;
        private double m_dStopTime = 0;

        public CStopWatch()
        {
            Start();
        }
        public void Start()
        {
            m_dStartTime = Stopwatch.GetTimestamp();
        }
        public double Stop()
        {
            m_dStopTime = Stopwatch.GetTimestamp();
            double dElapsedTime = ElapsedTime();
            m_dStartTime = m_dStopTime;
            return dElapsedTime;
        }
        public double ElapsedTime()
        {
            m_dStopTime = Stopwatch.GetTimestamp();
            // Multiplying the tick difference by 1000 and dividing by Frequency gives
            // milliseconds; a difference of Frequency / 2 ticks gives 500.
            double dElapsedTime = (m_dStopTime - m_dStartTime) * 1000;
            return dElapsedTime / Stopwatch.Frequency;
        }
    }
}
