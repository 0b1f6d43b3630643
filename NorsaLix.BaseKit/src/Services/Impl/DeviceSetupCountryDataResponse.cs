/*
 * A reply type that adds no members beyond what AbstractResponse provides.
 */
namespace NorsaLix.BaseKit.Services.Impl
{
	public class DeviceSetupCountryDataResponse:AbstractResponse
	{
	}
}
