/*
 * Retrieves jobs and shows a push payload; ShowPush's callback defaults to null and show to true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Push;

namespace NorsaLix.BaseKit.Services
{
    public interface IJobService
    {
        Task<List<Job>> GetJobsAsync();
        void ShowPush(PushPayload payload, Action onFinished = null, bool show = true);
    }
}
