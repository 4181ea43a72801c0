using System;
using System.Threading;

namespace reddit_for_blind.Utils
{
    public static class Retry
    {
        /// <summary>
        /// Sometimes APIs get stuck even if we give it the right request, maybe wait and retry just in case.
        /// 
        /// Keep in mind that if the second attempt by some chance fails, the entire command will fail with an uncaught exception.
        /// </summary>
        public static void RetryFunction(Action f)
        {
            try
            {
                f();
            }
            catch (Exception)
            {
                Thread.Sleep(10000);
                f();
            }
        }

        /// <summary>
        /// Swallows every exception from f, so a failure leaves no trace.
        /// </summary>
        public static void IgnoreIfFail(Action f)
        {
            try
            {
                f();
            }
            catch (Exception)
            {
                
            }
        }
    }
}
