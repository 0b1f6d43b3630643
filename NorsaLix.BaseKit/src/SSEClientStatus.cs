/*
 * Defines an enum with two values: keep trying, or stop the stream.
 */
using Newtonsoft.Json.Linq;

enum SSEClientStatus
{
    KEEP_TRYING = 0,
    STOP_STREAM = 1
}
