/*
 * Supplies the content stream for a given language name.
 */
using System.IO;

namespace NorsaLix.BaseKit.Droid.Language
{
    public interface ILanguageContentProvider
    {
        Stream GetContent(string language);
    }
}
