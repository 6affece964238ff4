using System;
using System.Collections.Generic;

namespace UnityEngine.PerformanceTesting
{
    public class PerformanceTest
    {
        /// <summary>
        /// Assigned in the private constructor; Current creates it lazily and it is never reset.
        /// </summary>
        private static PerformanceTest s_CurrentInstance;

        private PerformanceTest()
        {
            s_CurrentInstance = this;
        }

        /// <summary>
        /// Category and version live in the shared measurement, and Start overwrites both from the
        /// attribute.
        /// </summary>
        public static string TestCategory
        {
            get { return m_Measurement.TestCategory; }
            set { m_Measurement.TestCategory = value; }
        }

        public static string TestVersion
        {
            get { return m_Measurement.TestVersion; }
            set { m_Measurement.TestVersion = value; }
        }

        internal static PerformanceTest Current
        {
            get
            {
                if (s_CurrentInstance == null)
                    s_CurrentInstance = new PerformanceTest();

                return s_CurrentInstance;
            }
        }

        /// <summary>
        /// Starts performance tests
        /// </summary>
        /// <param name="scriptInstance">
        /// Test script instance; frame time measurement is attached to its game object
        /// </param>
        /// <typeparam name="T">Performance test class that derives from MonoBehaviour and has PerformanceTest attribute</typeparam>
        public static void Start<T>(T scriptInstance) where T : MonoBehaviour
        {
            // Throws if a test is already started or the script type lacks
            // PerformanceTestAttribute.
            m_Measurement.InitializeMeasurements(scriptInstance);
        }

        /// <summary>
        /// Ends performance test
        /// </summary>
        public static void End()
        {
            // The callback runs before FinishMeasurements, so it can still read samples that are
            // cleared right after.
            if (onTestEnded != null)
            {
                onTestEnded();
            }

            m_Measurement.FinishMeasurements();
        }
        
        public delegate void PerformanceTestCallbackFunction();

        /// <summary>
        /// Callback for when the test ends.
        /// The callback is invoked for each test with PerformanceTestAttribute when test ends.
        /// </summary>
        public static PerformanceTestCallbackFunction onTestEnded;

        /// <summary>
        /// Starts timer for sample group
        /// </summary>
        /// <param name="timerName">Sample group name</param>
        public static void StartTimer(string timerName)
        {
            // Throws if this group's timer is already running; a stopped timer may be restarted.
            m_Measurement.StartTimer(timerName);
        }

        /// <summary>
        /// Ends the timer and saves the result for this group.
        /// The timer for this sample group is then restarted.
        /// </summary>
        /// <param name="timerName">Sample group name</param>
        public static void RecordElapsedTime(string timerName)
        {
            // The sample keeps the timer's context if both context name and value are set.
            m_Measurement.RecordElapsedTime(timerName);
        }

        /// <summary>
        /// Saves context for timer sample. Sample group has a list of context groups for sample group name.
        /// </summary>
        /// <param name="timerName">Timer name</param>
        /// <param name="context">Context name</param>
        /// <param name="contextValue">Context value</param>
        public static void SetContextForTimer(string timerName, string context, string contextValue)
        {
            // The context stays on the timer and applies to every later RecordElapsedTime for that
            // group until changed.
            m_Measurement.SetContextForTimer(timerName, context, contextValue);
        }

        /// <summary>
        /// Saves generic sample
        /// </summary>
        /// <param name="sampleGroupName">Sample group name</param>
        /// <param name="value">Value for sample being recorded</param>
        public static void RecordSample(string sampleGroupName, double value)
        {
            m_Measurement.RecordSample(sampleGroupName, value);
        }

        /// <summary>
        /// Saves generic sample
        /// </summary>
        /// <param name="sampleGroupName">Sample group name</param>
        /// <param name="value">Value for sample being recorded</param>
        /// <param name="context">Context name</param>
        /// <param name="contextValue">Context value</param>
        public static void RecordSample(string sampleGroupName, double value, string context, string contextValue)
        {
            m_Measurement.RecordSample(sampleGroupName, value, context, contextValue);
        }

        /// <summary>
        /// Returns the live dictionary; FinishMeasurements replaces it, so a held reference keeps
        /// old samples.
        /// </summary>
        public static Dictionary<string, List<PerformanceTestSample>> GetRecordedSamples()
        {
            return m_Measurement.Samples;
        }

        /// <summary>
        /// Writes all samples to the debug log
        /// </summary>
        public static void PrintRecordedSamples()
        {
            m_Measurement.PrintSamples();
        }

        /// <summary>
        /// Utility to time execution of code. TimeMeasurement handle should be used within a using statement to execute the timer.
        /// </summary>
        public static TimeMeasurement MeasureTime(string timerName)
        {
            return new TimeMeasurement(timerName);
        }
        
        /// <summary>
        /// Every TimeMeasurement shares one watch, so measurements cannot nest or overlap.
        /// </summary>
        public struct TimeMeasurement: IDisposable 
        {
            private string m_SampleGroupName;

            public TimeMeasurement(string timerName)
            {
                m_SampleGroupName = timerName;
                if (m_Measurement.TimeMeasurementTimeWatch.IsRunning)
                {
                    // Thrown only while another TimeMeasurement is undisposed, since Dispose stops
                    // the shared watch.
                    throw new InvalidPerformanceTestState("TimeMeasurement already started");
                }
                m_Measurement.TimeMeasurementTimeWatch.Start();
            }

            public void Dispose()
            {
                m_Measurement.TimeMeasurementTimeWatch.Stop();
                // The sample is stored without context, in milliseconds.
                m_Measurement.RecordSample(m_SampleGroupName, m_Measurement.TimeMeasurementTimeWatch.Delta);
            }
        }
        
        
        /// <summary>
        /// One static measurement serves every test, so only one test can be running at a time.
        /// </summary>
        private static readonly PerformanceTestMeasurement m_Measurement = new PerformanceTestMeasurement();
    }
}
