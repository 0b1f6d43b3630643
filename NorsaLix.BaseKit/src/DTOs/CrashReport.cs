/*
 * Keeps an exception's message and stack trace as plain strings. With a null exception or the
 * parameterless constructor, both stay null.
 */
using System;

namespace NorsaLix.BaseKit.DTOs
{
    public class CrashReport
    {
        public string StackTrace { get; set; }

        public string Message { get; set; }

        public CrashReport() { }

        public CrashReport(Exception exc)
        {
            if (exc != null)
            {
                StackTrace = exc.StackTrace;
                Message = exc.Message;
            }
        }
    }
}
