/*
 * Reports the current locale as a string.
 */
namespace NorsaLix.BaseKit.Services
{
    public interface ILocale
    {
        string GetCurrent();
    }
}
