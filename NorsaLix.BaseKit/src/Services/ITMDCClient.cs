/*
 * Sends an object payload with an auth value to a host and port, over HTTP returning a response or
 * over TCP returning none.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services
{
    public interface ITMDCClient
    {
        Task<TMDCResponse> SendDataHttp(string hostname, int port, Object payload, string auth);
        Task SendDataTcp(string hostname, int port, Object payload, string auth);
    }
}
