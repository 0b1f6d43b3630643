namespace NorsaLix.BaseKit.Services.CostCenters
{
    /// <summary>
    /// All cost centers in one unpaged list.
    /// </summary>
    public class CostCentersNoPageResponse : ListResponse<CostCenterResponse>
    {
    }
}
