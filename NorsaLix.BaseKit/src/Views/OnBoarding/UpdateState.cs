namespace NorsaLix.BaseKit.Views.OnBoarding
{
    /// <summary>
    /// Outcome of an onboarding update step.
    /// </summary>
    public enum UpdateState
    {
        OK,
        NOK,
        Updating,
        Abort
    }
}
