/*
 * Polls checker every delayCheck milliseconds. It returns true once the checker passes, or false
 * when the summed delays reach a positive timeout. A timeout of 0 or less waits without limit.
 */
using System;
using System.Threading.Tasks;

namespace NumbersAndCards.Droid.Utils
{
    public static class TaskUtils
    {
        public static async Task<bool> WaitTask(Func<bool> checker, int delayCheck, int timeout = 0)
        {
            var result = true;
            var currentTime = 0;
            while (!checker())
            {
                await Task.Delay(delayCheck);
                if (timeout > 0)
                {
                    // Only delays are counted, not time spent in checker. With delay 100 and
                    // timeout 250, the call returns false right after the third delay (300),
                    // without checking one last time.
                    currentTime += delayCheck;
                    if (currentTime >= timeout)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
