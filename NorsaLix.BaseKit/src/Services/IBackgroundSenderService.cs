/*
 * Controls a background sender: configuration, start, stop, running check and manual sends whose
 * extra parameters default to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    public interface IBackgroundSenderService
    {
        void Configure(BackgroundSenderConfig config);
        void Start();
        void Stop();
        Task SendManualUpdate(bool ignorePosition, Dictionary<string, string> parameters = null);
        bool IsRunning();
    }
}
