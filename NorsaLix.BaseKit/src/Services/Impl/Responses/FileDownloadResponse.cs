/*
 * Holds a file path string with no JSON mapping attribute.
 */
namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class FileDownloadResponse : AbstractResponse
    {
        public string Filapath { get; set; }
    }
}
