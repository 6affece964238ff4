using System;
using System.Diagnostics;

namespace UnityEngine.PerformanceTesting
{
    /// <summary>
    /// Holds data for performance test sample.
    /// </summary>
    [Serializable]
    public class PerformanceTestSample
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double m_Value;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_ContextName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_ContextValue;
        
        /// <summary>
        /// Value of this sample
        /// </summary>
        public double Value
        {
            get => m_Value;
            set => m_Value = value;
        }

        /// <summary>
        /// Name category for a sample. Each value can be decorated with name such as FrameNumber.
        /// </summary>
        public string ContextName
        {
            get => m_ContextName; 
            set => m_ContextName = value; 
        }

        /// <summary>
        /// Value for the context name
        /// </summary>
        public string ContextValue
        {
            get => m_ContextValue;
            set => m_ContextValue = value;
        }
    }
}
