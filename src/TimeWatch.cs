/*
 * Times one interval from a TimeProvider and carries the optional context name and value that
 * RecordElapsedTime attaches to its samples. Start stores the current time and clears Delta. Stop
 * sets Delta to the time elapsed since that Start, so Delta reads 0 while running and keeps its
 * value until the next Start.
 */
using System.Diagnostics;

namespace UnityEngine.PerformanceTesting
{
    internal class TimeWatch
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_ContextName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_ContextValue;

        private readonly TimeProvider m_TimeProvider;
        private float m_Started;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_IsRunning;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float m_Delta;

        public TimeWatch(TimeProvider timeProvider)
        {
            m_TimeProvider = timeProvider;
            Delta = 0f;
            IsRunning = false;
        }

        public string ContextName
        {
            get => m_ContextName;
            set => m_ContextName = value;
        }

        public string ContextValue
        {
            get => m_ContextValue;
            set => m_ContextValue = value;
        }

        public bool IsRunning
        {
            get => m_IsRunning;
            private set => m_IsRunning = value;
        }

        public void Start()
        {
            m_Started = m_TimeProvider.TimeSinceStartupInMilliseconds;
            Delta = 0f;
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
            // Values are float milliseconds: started at 1000.0 and stopped at 1016.5 gives 16.5. A
            // Stop with no prior Start measures from m_Started's default of 0.
            Delta = m_TimeProvider.TimeSinceStartupInMilliseconds - m_Started;
        }

        public float Delta
        {
            get => m_Delta;
            private set => m_Delta = value;
        }
    }
}
