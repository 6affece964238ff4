/*
 * Supplies the current time in milliseconds to TimeWatch; the base returns 0.
 */
namespace UnityEngine.PerformanceTesting
{
    internal abstract class TimeProvider
    {
        public virtual float TimeSinceStartupInMilliseconds
        {
            get { return 0.0F; }
        }
    }
}
