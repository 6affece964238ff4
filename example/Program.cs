using System.Threading;
using UnityEngine;
using UnityEngine.PerformanceTesting;

namespace Example
{
    /// <summary>
    /// A test script as a user writes one: it starts the test and records a sample of its own;
    /// the frame time measurement ends the test after three frames and prints the samples.
    /// </summary>
    [PerformanceTest(Category = "Example", Version = "1", PrintSamples = true)]
    [MeasureFrameTime(FrameCount = 3)]
    public class ExamplePerformanceTest : MonoBehaviour
    {
        void Start()
        {
            PerformanceTest.Start(this);
            PerformanceTest.RecordSample("SceneObjects", 42, "Level", "Menu");
        }
    }

    /// <summary>
    /// Does the engine's part: adds the script to a game object, starts it, then runs frames.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var gameObject = new GameObject();
            gameObject.AddComponent<ExamplePerformanceTest>();
            gameObject.SendMessage("Start");

            for (var frame = 0; frame < 6; frame++)
            {
                Thread.Sleep(10);
                gameObject.SendMessage("Update");
            }
        }
    }
}
