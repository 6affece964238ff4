/*
 * Marks a test class for per-frame timing. InitializeMeasurements then adds TimeMeasurementScript
 * and passes FrameCount, which defaults to 0, as the frame limit.
 */
using System;
using System.Diagnostics;

namespace UnityEngine.PerformanceTesting
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MeasureFrameTimeAttribute : Attribute
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_FrameCount;

        public MeasureFrameTimeAttribute()
        {
        }

        public int FrameCount
        {
            get => m_FrameCount;
            set => m_FrameCount = value;
        }
    }
}
