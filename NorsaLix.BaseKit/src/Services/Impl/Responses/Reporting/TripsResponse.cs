/*
 * Adds nothing, so it reads exactly the shape of ReportingBaseResponse.
 */
namespace NorsaLix.BaseKit.Services.Impl.Responses.Reporting
{
    public class TripsResponse : ReportingBaseResponse
    {
    }
}
