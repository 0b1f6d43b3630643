namespace NorsaLix.BaseKit.Pages.Branded
{
    /// <summary>
    /// Register page of the branded heads; the presenter maps RegisterPage to it.
    /// </summary>
    public class BrandedRegisterPage : RegisterPage
    {
    }
}
