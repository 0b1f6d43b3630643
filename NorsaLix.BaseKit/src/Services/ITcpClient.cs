/*
 * Sends an object to a scheme, host and port; reports success as a bool.
 */
using System;
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Services
{
    public interface ITcpClient
    {
        Task<bool> SendData(string scheme, string hostname, int port, Object payload);
    }
}
