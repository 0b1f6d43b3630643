/*
 * Carries a single string payload in its settable Data property.
 */
namespace NorsaLix.BaseKit.Infrastructure.Messaging
{
  public class TitleMessage
  {
    public string Data { get; set; }
  }
}
