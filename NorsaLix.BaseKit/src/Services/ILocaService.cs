/*
 * Returns the string stored for a key.
 */
namespace NorsaLix.BaseKit.Services
{
    public interface ILocaService
    {
        string Get(string key);
    }
}
