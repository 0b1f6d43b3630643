/*
 * Keeps a map from a requested page type to the type that is actually created, so a subclass page
 * can replace a base page. LoginPage and CompanyKeyPage start out mapped to themselves, AddPage
 * adds or overwrites a mapping, and GetPage creates the mapped type or falls back to new T().
 */
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Pages.Navigation
{
    public class PagePresenter : IPagePresenter
    {
        protected Dictionary<Type, Type> _pages;

        public PagePresenter()
        {
            _pages = new Dictionary<Type, Type>();
            InitDefaultPages();
        }

        public Dictionary<Type, Type> Pages
        {
            get
            {
                return _pages;
            }
            private set
            {
                _pages = value;
            }
        }

        private void InitDefaultPages()
        {
            _pages.Add(typeof(LoginPage), typeof(LoginPage));
            _pages.Add(typeof(CompanyKeyPage), typeof(CompanyKeyPage));
        }

        public T GetPage<T>() where T : BaseContentPage, new()
        {
            if (_pages.ContainsKey(typeof(T)))
            {
                // If the mapped type does not derive from T, the "as" cast gives null instead of
                // throwing.
                return Activator.CreateInstance(_pages[typeof(T)]) as T;
            }

            return new T();
        }

        public void AddPage<TIn, TOut>()
        {
            if (_pages.ContainsKey(typeof(TIn)))
            {
                _pages[typeof(TIn)] = typeof(TOut);
            }
            else
            {
                _pages.Add(typeof(TIn), typeof(TOut));
            }
        }
    }
}
