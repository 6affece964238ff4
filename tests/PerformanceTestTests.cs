/*
 * Each test builds a fresh TestScript through the field initializer, starts a measurement on it,
 * calls the static PerformanceTest API and checks what it records or throws. Because the
 * measurement is static, a test left running would break the next Start, so Dispose ends it.
 * Frames are driven by calling SendMessage("Update") by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace UnityEngine.PerformanceTesting.Tests
{
    /// <summary>
    /// Start_ReadsCategoryAndVersionFromAttribute expects these two values back from TestCategory
    /// and TestVersion.
    /// </summary>
    [PerformanceTest(Category = "Tests", Version = "2")]
    public class TestScript : MonoBehaviour
    {
    }

    /// <summary>
    /// PrintSamples makes End print the samples too, so the print test expects the same text twice.
    /// </summary>
    [PerformanceTest(PrintSamples = true)]
    public class PrintingScript : MonoBehaviour
    {
    }

    /// <summary>
    /// With FrameCount 3, the frame test expects FrameTime samples 1 to 3 and one TotalTime, with
    /// the test ended by the updates alone.
    /// </summary>
    [PerformanceTest]
    [MeasureFrameTime(FrameCount = 3)]
    public class FrameScript : MonoBehaviour
    {
    }

    /// <summary>
    /// Has no PerformanceTest attribute, so Start must reject it.
    /// </summary>
    public class PlainScript : MonoBehaviour
    {
    }

    /// <summary>
    /// PerformanceTest holds one static measurement, so these tests share one class and never run
    /// in parallel; Dispose ends whatever test is still running.
    /// </summary>
    public class PerformanceTestTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own game object
        /// and script.
        /// </summary>
        private readonly TestScript m_Script = new GameObject().AddComponent<TestScript>();

        public void Dispose()
        {
            try
            {
                // The state exception means no test is running: the test already called End, or
                // the frame measurement ended it.
                PerformanceTest.End();
            }
            catch (InvalidPerformanceTestState)
            {
            }
        }

        [Fact]
        public void Start_ReadsCategoryAndVersionFromAttribute()
        {
            PerformanceTest.Start(m_Script);

            Assert.Equal("Tests", PerformanceTest.TestCategory);
            Assert.Equal("2", PerformanceTest.TestVersion);
        }

        [Fact]
        public void Start_ThrowsWithoutAttributeOrWhileATestRuns()
        {
            Assert.Throws<NotPerformanceTestException>(() => PerformanceTest.Start(new GameObject().AddComponent<PlainScript>()));

            var gameObject = new GameObject();
            PerformanceTest.Start(gameObject.AddComponent<FrameScript>());
            // A second Start while FrameScript's test runs must throw and leave that test running,
            // so the End below still ends it.
            Assert.Throws<InvalidPerformanceTestState>(() => PerformanceTest.Start(m_Script));
            PerformanceTest.End();

            // The rejected Start must not keep End from removing the first test's frame measurement.
            PerformanceTest.Start(m_Script);
            // If FrameScript's frame measurement were still attached, these updates would add
            // FrameTime samples to the new test.
            gameObject.SendMessage("Update");
            gameObject.SendMessage("Update");
            Assert.Empty(PerformanceTest.GetRecordedSamples());
        }

        [Fact]
        public void End_CallsOnTestEndedBeforeClearingSamples()
        {
            PerformanceTest.Start(m_Script);
            PerformanceTest.RecordSample("Count", 1.0);
            var seen = 0;
            // The handler runs inside End; seen being 1 proves the samples still exist when
            // onTestEnded fires.
            PerformanceTest.PerformanceTestCallbackFunction handler = () => seen = PerformanceTest.GetRecordedSamples()["Count"].Count;
            PerformanceTest.onTestEnded += handler;
            try
            {
                PerformanceTest.End();
            }
            finally
            {
                // The event is static, so the handler is removed even on failure to keep it out of
                // later tests' End calls.
                PerformanceTest.onTestEnded -= handler;
            }

            Assert.Equal(1, seen);
            Assert.Empty(PerformanceTest.GetRecordedSamples());
            // No test is running any more, so a second End throws.
            Assert.Throws<InvalidPerformanceTestState>(() => PerformanceTest.End());
        }

        [Fact]
        public void RecordElapsedTime_RestartsTimerAndUsesItsContext()
        {
            PerformanceTest.Start(m_Script);
            PerformanceTest.StartTimer("Load");
            Thread.Sleep(50);
            PerformanceTest.RecordElapsedTime("Load");
            // The context applies only to later samples; the first sample keeps a null
            // ContextName.
            PerformanceTest.SetContextForTimer("Load", "Level", "B");
            // Recording restarts the timer, so this second sample is only checked to be
            // non-negative.
            PerformanceTest.RecordElapsedTime("Load");

            var samples = PerformanceTest.GetRecordedSamples()["Load"];
            Assert.Equal(2, samples.Count);
            Assert.True(samples[0].Value >= 20.0);
            Assert.Null(samples[0].ContextName);
            Assert.True(samples[1].Value >= 0.0);
            Assert.Equal("Level", samples[1].ContextName);
            Assert.Equal("B", samples[1].ContextValue);
        }

        [Fact]
        public void Timers_ThrowWhenAlreadyStartedOrNeverStarted()
        {
            PerformanceTest.Start(m_Script);
            PerformanceTest.StartTimer("Load");

            Assert.Throws<InvalidPerformanceTestState>(() => PerformanceTest.StartTimer("Load"));
            // A timer that was never started cannot be recorded.
            Assert.Throws<InvalidPerformanceTestState>(() => PerformanceTest.RecordElapsedTime("Never"));
        }

        [Fact]
        public void RecordSample_KeepsValueAndContext()
        {
            PerformanceTest.Start(m_Script);
            PerformanceTest.RecordSample("Count", 2.0);
            PerformanceTest.RecordSample("Load", 12.5, "Level", "A");

            var samples = PerformanceTest.GetRecordedSamples();
            Assert.Equal(2.0, samples["Count"].Single().Value);
            Assert.Null(samples["Count"].Single().ContextName);
            var load = samples["Load"].Single();
            Assert.Equal(12.5, load.Value);
            Assert.Equal("Level", load.ContextName);
            Assert.Equal("A", load.ContextValue);
        }

        [Fact]
        public void PrintRecordedSamples_WritesGroupsAndEndPrintsThemWhenAsked()
        {
            PerformanceTest.Start(new GameObject().AddComponent<PrintingScript>());
            PerformanceTest.RecordSample("Load", 12.5, "Level", "A");
            PerformanceTest.RecordSample("Load", 3.0, "Level", "B");
            PerformanceTest.RecordSample("Count", 1.0);
            PerformanceTest.RecordSample("Count", 2.0);
            var output = new StringWriter();
            var console = Console.Out;
            // Output is captured here and Console.Out is restored in finally even if printing
            // throws.
            Console.SetOut(output);
            try
            {
                PerformanceTest.PrintRecordedSamples();
                PerformanceTest.End();
            }
            finally
            {
                Console.SetOut(console);
            }

            // Groups keep recording order, context samples appear as [value:number], and whole
            // numbers print with one decimal, as 3 gives 3.0. The final NewLine follows the
            // block's closing "\n".
            var groups = "Load [Level: value]: [A:12.5], [B:3.0]\nCount: 1.0, 2.0\n" + Environment.NewLine;
            Assert.Equal(groups + groups, output.ToString());
        }

        [Fact]
        public void MeasureTime_RecordsOneSampleAndCannotNest()
        {
            PerformanceTest.Start(m_Script);
            // Disposing the returned object records the Work sample.
            using (PerformanceTest.MeasureTime("Work"))
            {
                // Only one MeasureTime can be open at a time.
                Assert.Throws<InvalidPerformanceTestState>(() => PerformanceTest.MeasureTime("Other"));
            }

            Assert.True(PerformanceTest.GetRecordedSamples()["Work"].Single().Value >= 0.0);
        }

        [Fact]
        public void MeasureFrameTime_RecordsFramesAndEndsTheTest()
        {
            var gameObject = new GameObject();
            PerformanceTest.Start(gameObject.AddComponent<FrameScript>());
            Dictionary<string, List<PerformanceTestSample>> samples = null;
            // The samples are captured inside the handler, while End has not yet cleared them.
            PerformanceTest.PerformanceTestCallbackFunction handler = () => samples = PerformanceTest.GetRecordedSamples();
            PerformanceTest.onTestEnded += handler;
            try
            {
                // Four updates, frames 0 through 3, are enough for three FrameTime samples and the
                // end of the test.
                for (var frame = 0; frame <= 3; frame++)
                {
                    gameObject.SendMessage("Update");
                }
            }
            finally
            {
                PerformanceTest.onTestEnded -= handler;
            }

            Assert.Equal(new[] { "1", "2", "3" }, samples["FrameTime"].Select(s => s.ContextValue));
            Assert.All(samples["FrameTime"], s => Assert.Equal("FrameNumber", s.ContextName));
            Assert.Single(samples["TotalTime"]);
            // This Start succeeds only because the frame measurement has already ended the test.
            PerformanceTest.Start(m_Script);
        }
    }
}
