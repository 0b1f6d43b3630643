/*
 * Android language class whose content stream comes from the constructor's provider, queried with
 * CurrentLanguage; string-mapping processing is overridden with an empty body.
 */
using System.IO;

using Xamarin.Forms;


namespace NorsaLix.BaseKit.Droid.Language
{
    public  class Language: NorsaLix.BaseKit.Language.Language
    {
        protected ILanguageContentProvider _provider = null;

        public Language(ILanguageContentProvider provider)
        {
            _provider = provider;
        }

        protected override Stream GetLanguageContent()
        {
            return _provider.GetContent(CurrentLanguage);

        }

        protected override void ProcessStringMapping()
        {
        }
    }
}
