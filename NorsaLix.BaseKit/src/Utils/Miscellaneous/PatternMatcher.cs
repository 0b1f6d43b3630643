namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    using System;
    using System.Text.RegularExpressions;
    using NorsaLix.BaseKit.Services;
    using XLabs.Ioc;

    /// <summary>
    /// Static pattern matching service, which allows to retrieve placeholders from templated urls and replaces them with persisted values.
    /// </summary>
    public static class PatternMatcher
    {
        /// <summary>
        /// Resolved from the IoC container on first access and cached, so later calls reuse the
        /// same instance.
        /// </summary>
        private static IKeyValueStoreService keyValueStoreService;
        private static IKeyValueStoreService KeyValueStoreService
            => (keyValueStoreService ?? (keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>()));

        /// <summary>
        /// Retrieves all place holders that are delimited by <see cref="delimiter0"/> and <see cref="delimiter1"/> within <see cref="templateUrl"/>.
        /// </summary>
        /// <param name="templateUrl">The url that contains the templates.</param>
        /// <param name="delimiter0">The first delimiter.</param>
        /// <param name="delimiter1">The second delimiter.</param>
        /// <returns>A string array that contains all placeholders.</returns>
        public static string[] GetPlaceholders(string templateUrl, string delimiter0, string delimiter1)
        {
            // The delimiters go into the pattern unescaped, so regex metacharacters in them act as
            // syntax. The lazy "+?" stops at the nearest closing delimiter, so with "<" and ">"
            // the text "<a>/<b>" yields "a" and "b", not "a>/<b". An empty pair never matches.
            Regex regex = new Regex(delimiter0 + "(.+?)" + delimiter1);
            MatchCollection matches = regex.Matches(templateUrl);
            string[] resultMatches = new string[matches.Count];

            for (int index = 0; index < matches.Count; index++)
            {
                // Group 1 is the name without delimiters. A repeated placeholder appears once per
                // occurrence.
                resultMatches[index] = matches[index].Groups[1].Value;
            }

            return resultMatches;
        }

        /// <summary>
        /// Retrieves any place holders that can be found in the given string, looks up their values from a persistent object store and replaces them.
        /// </summary>
        /// <param name="str">The string which holds place holders.</param>
        /// <returns>The string with replaced place holders or the string itself, if not any are found in the persistent store.</returns>
        public static string ReplaceValues(string str)
        {
            return ReplaceValues(str, KeyValueStoreService);
        }

        /// <summary>
        /// Retrieves any place holders that can be found in the given string, looks up their values from a persistent object store and replaces them.
        /// </summary>
        /// <param name="str">The string which holds place holders.</param>
        /// <param name="keyValueStoreService">The key value store service used for look up actions.</param>
        /// <returns>The string with replaced place holders or the string itself, if not any are found in the persistent store.</returns>
        public static string ReplaceValues(string str, IKeyValueStoreService keyValueStoreService)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            // The names are collected before any replacement, so inserted values are never scanned
            // for further placeholders.
            string[] placeHolders = GetPlaceholders(str, DefaultSettings.UrlDelimiter0, DefaultSettings.UrlDelimiter1);
            if (placeHolders != null)
            {
                // Duplicates do no harm: the first Replace swaps every occurrence, and later
                // passes find nothing left.
                foreach (string placeHolder in placeHolders)
                {
                    string replacement = keyValueStoreService.Load(placeHolder);
                    // A null lookup leaves that placeholder in the string; an empty string removes
                    // it.
                    if (replacement != null)
                    {
                        string oldValue = DefaultSettings.UrlDelimiter0 + placeHolder + DefaultSettings.UrlDelimiter1;
                        str = str.Replace(oldValue, replacement);
                    }
                }
            }
            return str;
        }
    }
}
