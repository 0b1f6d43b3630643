namespace NorsaLix.BaseKit.Views.ViewElements
{
    /// <summary>
    /// An item the device search can test against a text; MatchingSearch holds the last result.
    /// </summary>
    public interface ISearchService
    {
        bool MatchingSearch { get; }

        void SearchFor(string text, object sender);
    }
}
