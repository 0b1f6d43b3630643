/*
 * Reports crashes by sending a manual background update that carries the stack trace and exception
 * message as extra parameters. The background sender is resolved lazily on first use. A null
 * report or null fields become empty strings, so both keys are always present.
 */
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using XLabs.Platform.Device;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class CrashReportService : ICrashReportService
    {
        private const string STACK_TRACE_KEY = "crashreport-stacktrace";
        private const string EXCEPTION_MSG_KEY = "crashreport-msg";

        private IBackgroundSenderService backGroundSenderService;
        private IBackgroundSenderService BackGroundSenderService
        {
            get
            {
                if (backGroundSenderService == null)
                {
                    backGroundSenderService = Resolver.Resolve<IBackgroundSenderService>();
                }
                return backGroundSenderService;
            }
        }
        public void SendCrashReport(Exception exc)
        {
            SendCrashReport(new CrashReport(exc));
        }
        public void SendCrashReport(CrashReport crashReport)
        {
            var parameters = new Dictionary<string, string>();
            // A null report sends both keys blank, the same as a report whose fields are both
            // null.
            if (crashReport == null)
            {
                parameters = GetBlankParameters();
            }
            else
            {
                if (crashReport.StackTrace == null)
                {
                    parameters.Add(STACK_TRACE_KEY, "");
                }
                else
                {
                    parameters.Add(STACK_TRACE_KEY, crashReport.StackTrace);
                }
                if (crashReport.Message == null)
                {
                    parameters.Add(EXCEPTION_MSG_KEY, "");
                }
                else
                {
                    parameters.Add(EXCEPTION_MSG_KEY, crashReport.Message);
                }
            }
            // The returned task is not awaited, so this method returns before the position is
            // fetched or the update queued. Passing false includes a position when geolocation is
            // enabled.
            BackGroundSenderService.SendManualUpdate(false, parameters);
        }

        private Dictionary<string, string> GetBlankParameters()
        {
            var parameters = new Dictionary<string, string>
                {
                    { STACK_TRACE_KEY, "" },
                    { EXCEPTION_MSG_KEY, "" }
                };

            return parameters;
        }
    }
}
