/*
 * Measures elapsed milliseconds with the Windows CE high-resolution performance counter. The
 * static constructor reads the counter frequency once and scales it to ticks per millisecond. Each
 * instance records a start count in Start, and Stop divides the elapsed ticks by that scaled
 * frequency. Stop with an index also stores the result in a static array shared by all instances,
 * which the two string properties format for display. If the frequency query fails or throws, the
 * frequency stays zero and every Stop returns 0.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace EVNEBEX.Utility.CF
{
    public class Timer
    {
        #region Wellknown Timer Definition
        public enum WellKnownTimer
        {
            /// <summary>
            /// Each value is an index into _timers; userStart marks the first slot left for
            /// numbered timers.
            /// </summary>
            dataLoad = 0,
            appReady,
            pickDlgLoad,
            nearbyDlgLoad,
            userStart
        };
        #endregion

        #region Public Members
        public const int MAX_TIMERS = 12;

        //Supported by UI
        public static string WellknownTimers
        {
            get
            {
                return "DataLoad: " + _timers[(int) WellKnownTimer.dataLoad] +
                       "\r\nAppReady " + _timers[(int) WellKnownTimer.appReady] +
                       "\r\npickDialogLoad " + _timers[(int) WellKnownTimer.pickDlgLoad] +
                       "\r\nnearbyDialogLoad " + _timers[(int) WellKnownTimer.nearbyDlgLoad] + "\r\n";
            }
        }

        public static string OtherTimers
        {
            get
            {
                System.Text.StringBuilder sb = new StringBuilder();
                // With userStart at 4 and MAX_TIMERS at 12, this lists slots 4 through 11.
                for (int i = (int) WellKnownTimer.userStart; i < MAX_TIMERS; i++)
                {
                    sb.Append("Timer" + i + ": " + _timers[i] + "\r\n");
                }
                return sb.ToString();
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Each slot holds the last result stored for it by Stop(int), in milliseconds, and stays 0
        /// until then.
        /// </summary>
        private static long[] _timers = new long[MAX_TIMERS];
        private static long m_frequency = 0;
        private long m_start = 0;
        #endregion

        #region APIs
        // Routines for precision timing on CE.
        [DllImport("coredll.dll")]
        private static extern int QueryPerformanceCounter(ref long perfCounter);

        [DllImport("coredll.dll")]
        private static extern int QueryPerformanceFrequency(ref long frequency);
        #endregion

        #region Constructor
        static Timer()
        {
            try
            {
                // A nonzero return means success; integer division turns ticks per second into
                // ticks per millisecond, so 3,686,400 becomes 3,686.
                if (0 != QueryPerformanceFrequency(ref m_frequency))
                    m_frequency /= 1000; //Make it millisec;
            }
            catch
            {
                // We're probably not running on a CE device.
            }
        }
        #endregion

        #region Public memebers

        public void Start()
        {
            if (m_frequency != 0)
                QueryPerformanceCounter(ref m_start);
        }

        // Note. Call this routine only once for a given timer object.
        public long Stop()
        {
            long stop = 0;
            // For example, 7,372,800 elapsed ticks at 3,686 ticks per millisecond gives 2000,
            // since the remainder is dropped.
            if ((m_frequency == 0) || (0 == QueryPerformanceCounter(ref stop)))
                return 0;
            else
                return (stop - m_start) / m_frequency;
        }

        public long Stop(WellKnownTimer ti)
        {
            return Stop((int)ti);
        }

        public long Stop(int ti)
        {
            // An index at or above MAX_TIMERS stores nothing and returns 0.
            if (ti >= MAX_TIMERS)
                return 0;
            _timers[ti] = Stop();
            return _timers[ti];
        }
        #endregion
    }
}
