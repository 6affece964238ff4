/*
 * Holds the state of one performance test run: the name, category and version read from the test
 * class attributes, sample lists keyed by group name, and one timer per group. Calls must
 * alternate between InitializeMeasurements and FinishMeasurements; starting twice, or finishing
 * without a start, throws InvalidPerformanceTestState. StartTimer, RecordElapsedTime and
 * SetContextForTimer share the timer for a group name. Each recorded delta, like each direct
 * RecordSample call, is appended to Samples under that same name. FinishMeasurements prints if
 * asked, then discards samples and timers and removes the frame time component.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.PerformanceTesting
{
    internal class PerformanceTestMeasurement
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_TestName;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_TestCategory;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_TestVersion;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Dictionary<string, List<PerformanceTestSample>> m_Samples;
        /// <summary>
        /// Every TimeMeasurement handle shares this one watch for the life of the object, and
        /// FinishMeasurements does not replace it. The handle constructor throws while the watch
        /// runs, so handles cannot nest.
        /// </summary>
        public TimeWatch TimeMeasurementTimeWatch;

        public PerformanceTestMeasurement()
        {
            // Starting as Finished lets the first InitializeMeasurements pass its guard, and makes
            // FinishMeasurements throw if it is called before any start.
            m_State = State.Finished;
            m_PrintSamples = false;
            m_TimeWatches = new Dictionary<string, TimeWatch>();
            Samples = new Dictionary<string, List<PerformanceTestSample>>();
            TimeMeasurementTimeWatch = new TimeWatch(new UnityTimeProvider());
        }

        public string TestName
        {
            get => m_TestName;
            private set => m_TestName = value;
        }

        public string TestCategory
        {
            get => m_TestCategory;
            set => m_TestCategory = value;
        }

        public string TestVersion
        {
            get => m_TestVersion;
            set => m_TestVersion = value;
        }

        public Dictionary<string, List<PerformanceTestSample>> Samples
        {
            get => m_Samples;
            private set => m_Samples = value;
        }

        public void InitializeMeasurements<T>(T monoBehaviour) where T : MonoBehaviour
        {
            var testType = typeof(T);

            if (m_State == State.Started) {
                throw new InvalidPerformanceTestState("PerformanceTest already started");
            }

            m_MonoBehaviour = monoBehaviour;
            
            // The lookup uses typeof(T), the static type argument, not the runtime type. Passing
            // the script through a base-typed variable therefore checks the base class.
            var attribute = Attribute.GetCustomAttribute(testType,
                typeof(PerformanceTestAttribute)) as PerformanceTestAttribute;
            
            if (attribute == null)
            {
                throw new NotPerformanceTestException(testType);
            }

            // Short type name only, without the namespace.
            TestName = testType.Name;
            TestCategory = attribute.Category;
            TestVersion = attribute.Version;
            m_PrintSamples = attribute.PrintSamples;

            var measureAttribute = Attribute.GetCustomAttribute(testType,
                typeof(MeasureFrameTimeAttribute)) as MeasureFrameTimeAttribute;
            
            if (measureAttribute != null)
            {
                // The component goes on the test's game object. Its Update starts and records
                // frame timers and calls PerformanceTest.End, which comes back into
                // FinishMeasurements here.
                var measurement = monoBehaviour.gameObject.AddComponent<TimeMeasurementScript>();
                measurement.SetFrameCount(measureAttribute.FrameCount);
            }

            m_State = State.Started;
        }

        public void FinishMeasurements()
        {
            if (m_State == State.Finished)
            {
                throw new InvalidPerformanceTestState("PerformanceTest not started");
            }
            
            // Printing has to come before the reset below, which drops every recorded sample.
            if (m_PrintSamples)
            {
                PrintSamples();
            }

            // Fresh dictionaries are assigned rather than cleared, so a dictionary returned
            // earlier by GetRecordedSamples keeps its samples after the test ends.
            Samples = new Dictionary<string, List<PerformanceTestSample>>();
            m_TimeWatches = new Dictionary<string, TimeWatch>();
            m_State = State.Finished;
            
            // Unity's null comparison is also true for a destroyed behaviour, so component cleanup
            // is skipped when the test object is already gone.
            if (m_MonoBehaviour == null)
                return;

            var sc = m_MonoBehaviour.GetComponent<TimeMeasurementScript>();
            if (sc != null)
            {
                UnityEngine.Object.Destroy(sc);
            }
        }

        public void StartTimer(string sampleGroup)
        {
            var tw = GetTimeWatchForSampleGroup(sampleGroup);

            // RecordElapsedTime restarts the watch, so a second StartTimer for a running group
            // throws until FinishMeasurements replaces the timers.
            if (tw.IsRunning)
            {
                throw new InvalidPerformanceTestState("PerformanceTest timer already started for: " + sampleGroup);
            }

            tw.Start();
        }

        public void RecordElapsedTime(string sampleGroup)
        {
            // This checks the dictionary directly because GetTimeWatchForSampleGroup would create
            // a watch. A group that only had context set has a stopped watch and fails the next
            // check.
            if (!m_TimeWatches.ContainsKey(sampleGroup))
            {
                throw new InvalidPerformanceTestState("PerformanceTest timer not started for: " + sampleGroup);
            }
            
            var tw = m_TimeWatches[sampleGroup];

            if (!tw.IsRunning)
            {
                throw new InvalidPerformanceTestState("PerformanceTest timer not started for: " + sampleGroup);
            }
            
            tw.Stop();
            
            // Both context fields must be set; a context name without a value gives a plain
            // sample.
            if (tw.ContextName != null && tw.ContextValue != null)
            {
                RecordSample(sampleGroup, tw.Delta, tw.ContextName, tw.ContextValue);
            }
            else
            {
                RecordSample(sampleGroup, tw.Delta);
            }
            
            // Restarting at once makes successive calls record back-to-back intervals. A timer
            // started at 100 ms and recorded at 116 and 133 gives samples of about 16 and 17.
            tw.Start();
        }

        public void SetContextForTimer(string sampleGroup, string context, string contextValue)
        {
            // Creates the watch without starting it. The context stays on the watch for every
            // later recording until it is set again.
            var tw = GetTimeWatchForSampleGroup(sampleGroup);
            tw.ContextName = context;
            tw.ContextValue = contextValue;
        }

        public void RecordSample(string sampleGroup, double value)
        {
            // A group's first sample creates its list, and samples keep their insertion order.
            if (!Samples.ContainsKey(sampleGroup))
            {
                Samples.Add(sampleGroup, new List<PerformanceTestSample>());
            }

            var sampleList = Samples[sampleGroup];

            var sample = new PerformanceTestSample
            {
                Value = value
            };
            
            sampleList.Add(sample);
        }

        public void RecordSample(string sampleGroup, double value, string context, string contextValue)
        {
            if (!Samples.ContainsKey(sampleGroup))
            {
                Samples.Add(sampleGroup, new List<PerformanceTestSample>());
            }

            var sampleList = Samples[sampleGroup];

            var sample = new PerformanceTestSample
            {
                Value = value,
                ContextName = context,
                ContextValue = contextValue
            };
            
            sampleList.Add(sample);
        }

        public void PrintSamples()
        {
            var res = "";
            foreach (var sampleGroupName in Samples.Keys)
            {
                if (Samples[sampleGroupName].Count == 0)
                {
                    continue;
                }

                // The header shows only the first sample's context name. FrameTime samples tagged
                // 1 and 2 with values 16.67 and 16.6 print as FrameTime [FrameNumber: value]:
                // [1:16.7], [2:16.6].
                var context = Samples[sampleGroupName][0].ContextName;
                if (context != null)
                {
                    res += sampleGroupName + " [" + context + ": value]: ";
                }
                else
                {
                    res += sampleGroupName + ": ";
                }

                foreach (var sample in Samples[sampleGroupName])
                {
                    if (sample.ContextValue != null)
                    {
                        res += "[" + sample.ContextValue + ":" + sample.Value.ToString("F1") + "], ";
                    }
                    else
                    {
                        res += sample.Value.ToString("F1") + ", ";
                    }
                }

                // Strips the separator left after the last value.
                res = res.TrimEnd(',', ' ');
                res += "\n";
            }
            Debug.Log(res);
        }

        private TimeWatch GetTimeWatchForSampleGroup(string sampleGroup)
        {            
            TimeWatch outTimeWatch;

            if (!m_TimeWatches.ContainsKey(sampleGroup))
            {
                outTimeWatch = new TimeWatch(new UnityTimeProvider());
                m_TimeWatches.Add(sampleGroup, outTimeWatch);
            }
            else
            {
                outTimeWatch = m_TimeWatches[sampleGroup];
            }
            
            return outTimeWatch;
        }
        private enum State
        {
            Started,
            Finished
        }

        private MonoBehaviour m_MonoBehaviour;
        private Dictionary<string, TimeWatch> m_TimeWatches;
        private bool m_PrintSamples;

        private State m_State;
    }

    public class NotPerformanceTestException : Exception
    {
        public NotPerformanceTestException(Type type) 
            : base(type.FullName + " does not have PerformanceTest attribute") {}
    }

    public class InvalidPerformanceTestState : Exception
    {
        public InvalidPerformanceTestState(string message) : base(message) {}
    }
}
