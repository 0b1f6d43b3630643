/*
 * Pairs a language-change event with a method to announce a change.
 */
using System;

namespace NorsaLix.BaseKit.Language
{
    public interface ILanguageChanged
    {
        event EventHandler LanguageChangedEvent;
        void NotifyLanguageChange();
    }
}
