/*
 * Holds the parallel cap; each thread manager also locks on its instance to guard its queues.
 */
namespace GaldaLor.Framework.Threading.Types
{
    class MaxParallelThread
    {
        int threadCount;
        public int Count
        {
            get
            {
                return threadCount;
            }
            set
            {
                threadCount = value;
            }
        }

    }
}
