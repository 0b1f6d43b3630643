/*
 * Sends crash reports built either from a raw exception or a CrashReport.
 */
using System;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    public interface ICrashReportService
    {
        void SendCrashReport(Exception exc);
        void SendCrashReport(CrashReport crashReport);
    }
}
