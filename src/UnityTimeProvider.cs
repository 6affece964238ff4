/*
 * Converts Unity's realtimeSinceStartup from seconds to milliseconds, so 2.5 s gives 2500.
 */
namespace UnityEngine.PerformanceTesting
{
    internal class UnityTimeProvider : TimeProvider
    {
        public override float TimeSinceStartupInMilliseconds
        {
            get { return Time.realtimeSinceStartup*1000.0f; }
        }
    }
}
