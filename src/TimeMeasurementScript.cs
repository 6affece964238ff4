/*
 * Drives frame timing once a test class has MeasureFrameTime. Its first Update starts the
 * TotalTime and FrameTime timers. Each later Update up to FrameCount records one FrameTime sample
 * tagged with the frame number, and the Update where the counter equals FrameCount also records
 * TotalTime and ends the test.
 */
namespace UnityEngine.PerformanceTesting
{
    internal class TimeMeasurementScript : MonoBehaviour
    {
        private bool m_MeasurementStarted;
        private int m_FrameCount;
        private int m_CurrentFrame;

        public void SetFrameCount(int frameCount)
        {
            m_FrameCount = frameCount;
        }

        void Awake()
        {
            m_CurrentFrame = 0;
            m_MeasurementStarted = false;
        }

        void Update()
        {
            const string measurementTotalTime = "TotalTime";
            const string measurementFrameTime = "FrameTime";
            const string measurementFrameNumber = "FrameNumber";

            PerformanceTest.SetContextForTimer(measurementFrameTime, measurementFrameNumber, m_CurrentFrame.ToString());
            
            if (m_CurrentFrame <= m_FrameCount)
            {
                if (!m_MeasurementStarted)
                {
                    PerformanceTest.StartTimer(measurementTotalTime);
                    PerformanceTest.StartTimer(measurementFrameTime);
                    m_MeasurementStarted = true;
                }
                else
                {
                    PerformanceTest.RecordElapsedTime(measurementFrameTime);
                }
            }

            // With FrameCount 3, frames 1 to 3 record FrameTime samples tagged 1 to 3, and frame 3
            // also records TotalTime. With 0, TotalTime is recorded in the same Update that
            // started it.
            if (m_CurrentFrame == m_FrameCount)
            {
                PerformanceTest.RecordElapsedTime(measurementTotalTime);
                PerformanceTest.End();
            }

            m_CurrentFrame++;
        }
    }
}
