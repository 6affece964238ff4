using System;
using System.Diagnostics;

namespace UnityEngine.PerformanceTesting
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PerformanceTestAttribute : Attribute
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Category;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Version;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_PrintSamples;

        /// <summary>
        /// Tag every MonoBehaviour implementing performance test with [PerformanceTest] attribute.
        /// </summary>
        public PerformanceTestAttribute()
        {
            // Samples are only written to the log on End when this is set.
            PrintSamples = false;
        }

        /// <summary>
        /// Performance test category
        /// </summary>
        public string Category { 
            // Copied into PerformanceTest.TestCategory when the test starts.
            get => m_Category; 
            set => m_Category = value; 
        }

        /// <summary>
        /// Performance test version
        /// </summary>
        public string Version {
            // Copied into PerformanceTest.TestVersion when the test starts.
            get => m_Version; 
            set => m_Version = value; 
        }

        /// <summary>
        /// Enable or disable printing of recorded samples when the test ends
        /// </summary>
        public bool PrintSamples {
            get => m_PrintSamples;
            set => m_PrintSamples = value;
        }
    }
}
