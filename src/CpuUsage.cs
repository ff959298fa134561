using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// Measures how idle the processors were since the previous sample, from GetSystemTimes.
    /// </summary>
    internal class CpuUsage
    {
        // Samples closer together than this return the previous result.
        private const int MinSampleInterval = 250;

        private readonly object m_Lock = new object();
        private long m_LastIdle;
        private long m_LastTotal;
        private int m_LastTick;
        private bool m_HasSample;
        private int m_IdlePercentage = 100;

        /// <summary>
        /// Returns the idle time in percent (0..100) since the previous call; the first call
        /// measures since system start.
        /// </summary>
        public int GetIdlePercentage()
        {
            lock (m_Lock)
            {
                if (m_HasSample && unchecked(Environment.TickCount - m_LastTick) < MinSampleInterval)
                    return m_IdlePercentage;

                long idle, total;
                if (!ReadTimes(out idle, out total))
                    return m_IdlePercentage;

                long idleDelta = idle - m_LastIdle;
                long totalDelta = total - m_LastTotal;
                if (totalDelta > 0)
                    m_IdlePercentage = (int)Math.Max(0, Math.Min(100, idleDelta * 100 / totalDelta));

                m_LastIdle = idle;
                m_LastTotal = total;
                m_LastTick = Environment.TickCount;
                m_HasSample = true;
                return m_IdlePercentage;
            }
        }

        private static bool ReadTimes(out long idle, out long total)
        {
            total = 0;
            long kernel, user;
            if (!GetSystemTimes(out idle, out kernel, out user))
                return false;
            // Kernel time includes the idle time.
            total = kernel + user;
            return true;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetSystemTimes(out long lpIdleTime, out long lpKernelTime, out long lpUserTime);
    }
}
