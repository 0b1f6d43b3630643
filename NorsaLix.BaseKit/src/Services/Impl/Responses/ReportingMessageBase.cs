/*
 * Holds raw JSON text in a public field; the class has no base type.
 */
namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ReportingMessageBase
    {
        public string jsonRawData;
    }
}
