/*
 * Collects shared Error values, each pairing a numeric code with a description string. Codes are
 * grouped by range: 1000s for communication errors, 2000s for configuration errors and 3000 for
 * logic errors. NorsaLixException takes one of these when built from an Error; otherwise it
 * defaults to Unknown.
 */
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Exceptions
{
    public class ErrorTypes
    {
        /// <summary>
        /// Definition for communication errors
        /// </summary>
        public static readonly Error Unknown                    = new Error(1000, "ErrorUnknown");
        /// <summary>
        /// Codes in this group rise by one from 1000 to 1013 with no gaps. Codes stay unique only
        /// because distinct numbers are chosen here.
        /// </summary>
        public static readonly Error NoInternetConnection       = new Error(1001, "ErrorNoInternetConnection");
        public static readonly Error ServerNotReachable         = new Error(1002, "ErrorServerNotReachable");
        public static readonly Error ServerCommunicationError   = new Error(1003, "ErrorServerCommunication");
        public static readonly Error InternalServerError        = new Error(1004, "ErrorInternalServer");
        public static readonly Error NoRootContainer            = new Error(1005, "ErrorNoRootContainer");
        public static readonly Error DeniedRequest              = new Error(1006, "ErrorDeniedRequest");
        public static readonly Error Unauthorized               = new Error(1007, "ErrorUnauthorized");
        public static readonly Error Forbidden                  = new Error(1008, "ErrorForbidden");
        public static readonly Error BadGateway                 = new Error(1009, "ErrorBadGateway");
        public static readonly Error ServiceUnavailable         = new Error(1010, "ErrorServiceUnavailable");
        public static readonly Error RequestTimeout             = new Error(1011, "ErrorRequestTimeout");
        public static readonly Error ResponseEmpty              = new Error(1012, "ErrorResponseEmpty");
        /// <summary>
        /// Unlike the entries above, its description string has no Error prefix.
        /// </summary>
        public static readonly Error DatasourceNotFound         = new Error(1013, "DatasourceNotFound");

        /// <summary>
        /// Definition for configuration errors
        /// </summary>
        public static readonly Error DeviceGroupNotInStreamDefinition = new Error(2000, "DeviceGroupNotInStreamDefinition");
        /// <summary>
        /// Configuration codes start at 2000, so the thousands digit tells a code's group: 2001
        /// divided by 1000 gives 2.
        /// </summary>
        public static readonly Error FeatureNotInStreamDefinition = new Error(2001, "FeatureNotInStreamDefinition");
        public static readonly Error NoDatasourceForCustomer = new Error(2002, "NoDatasourceForCustomer");

        /// <summary>
        /// Definition for logic errors
        /// </summary>
        public static readonly Error NoDevicesSelected = new Error(3000, "NoDevicesSelected");
    }
}
