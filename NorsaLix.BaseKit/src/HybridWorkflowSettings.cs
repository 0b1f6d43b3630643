/*
 * Mutable workflow reload timings: retry delays of 1000 and 2000 milliseconds, three retries, and
 * two further delays.
 */
namespace NorsaLix.BaseKit
{
    public static class HybridWorkflowSettings
    {
        public static int reloadDelayMillisRetryOne = 1000;
        public static int reloadDelayMillisRetryTwo = 2000;
        public static int retryCount = 3;
        public static int workflowButtonDeactivationDurationMillis = 2000;
        public static int enableDelay = 3000;
    }
}
