namespace NorsaLix.BaseKit.Services.CostCenters
{
    /// <summary>
    /// Answer to a cost-center PUT; only the error state is read.
    /// </summary>
    public class CostCenterUpdateResponse : AbstractResponse
    {
    }
}
