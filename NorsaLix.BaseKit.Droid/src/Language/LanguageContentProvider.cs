/*
 * Android implementation of the provider that maps a language name to a content stream.
 */
using System;
using System.IO;

namespace NorsaLix.BaseKit.Droid.Language
{
    public class LanguageContentProvider : ILanguageContentProvider
    {
        public Stream GetContent(string language)
        {
            throw new NotImplementedException();
        }
    }
}
