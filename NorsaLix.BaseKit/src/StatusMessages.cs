/*
 * Groups mutable static strings for email verification states and condition operator names, plus
 * the app version reload interval in seconds.
 */
namespace NorsaLix.BaseKit
{
   public static class  StatusMessages
    {

        public static string EmailVerification_ACTIVE = "ACTIVE";
        public static string EmailVerification_PENDING = "PENDING";
        public static string EmailVerification_UNVERIFIED = "UNVERIFIED";
        /// <summary>
        /// Starts as null until some code assigns it.
        /// </summary>
        public static string CurrentState;
    }

    public static class ConditionOperations
    {
        /// <summary>
        /// Each operator constant's value is the same text as its name.
        /// </summary>
        public static string IN = "IN";
        public static string EQUALS = "EQUALS";
        public static string GREATER_EQUALS = "GREATER_EQUALS";
        public static string LESS_EQUALS = "LESS_EQUALS";
        public static string IS_NOT_NULL = "IS_NOT_NULL";
    }

    public static class AppVersionReloadSettings
    {
        public static readonly int reloadIntervalSeconds = 7200; //2 Hours
    }
}
